/*
 * A breath projectile that grows as a circle around its starting position instead of travelling.
 * Each tick the radius grows by the projectile's speed until it passes maxRange, and every
 * tickDamageRate ticks all in-bounds cells inside the circle take damage. A lifetime counter
 * advances once per frame period and destroys the projectile when it runs out. The circle is drawn
 * as a flat plane scaled to the radius and turned by a random direction picked at spawn.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Verse;

namespace ScaledWorld.Abilities;

public class Projectile_AOE : Projectile_BreathAttack
{
    public float currentRadius = Mathf.Epsilon;
    public Vector3 randomRotation;


    public override void SpawnSetup(Map map, bool respawningAfterLoad)
    {
        base.SpawnSetup(map, respawningAfterLoad);
        randomRotation = Rand.InsideUnitCircleVec3;
    }

    public override void Tick()
    {
        if (Find.TickManager.TicksGame % def.tickDamageRate == 0)
        {
            foreach (var cell in GetAffectedCells(StartingPosition, currentRadius, Map))
            {
                DoDamage(cell);
            }
        }

        // Past maxRange, the radius is clamped and the final animations start. curDuration is
        // raised to the lifetime minus the number of fade-out materials, so only the fade-out
        // remains: with a lifetime of 20 and 5 fade materials, curDuration becomes at least 15.
        if (currentRadius > maxRange)
        {
            currentRadius = maxRange;

            doFinalAnimations = true;
            var durationFromProps = def.lifeTimeDuration - def.graphicData.MaterialsFadeOut.Length;
            if (durationFromProps > curDuration)
            {
                curDuration = durationFromProps;
            }

            if (!def.reachMaxRangeAlways && pawnMoved)
            {
                StopMotion();
            }
        }
        else
        {
            currentRadius += def.projectile.SpeedTilesPerTick;
        }

        // A lifetime of zero or less turns this countdown off, so such a projectile is never
        // destroyed here.
        if (Find.TickManager.TicksGame % TickFrameRate == 0 && def.lifeTimeDuration > 0)
        {
            // add one frame duration after each tick frame
            curDuration += 1;
            if (curDuration > def.lifeTimeDuration)
            {
                Destroy();
            }
        }
    }

    public override void Draw()
    {
        DrawAOEProjectile();
    }

    protected static IEnumerable<IntVec3> GetAffectedCells(in Vector3 center, float radius, Map map)
    {
        return GenRadial.RadialCellsAround(center.ToIntVec3(), radius, true).Where(x => x.InBounds(map));
    }

    protected void DrawAOEProjectile()
    {
        var drawPos = StartingPosition;
        drawPos.y = 0;
        var circleCenter = randomRotation * currentRadius;
        // drawPos cancels out, so the plane faces the random direction. Its size is radius times
        // totalSizeScale: radius 3 with scale 2 gives a plane 6 wide, drawn at height 10.
        var lookRotation = Quaternion.LookRotation(drawPos + circleCenter - drawPos);
        var scale = currentRadius * def.totalSizeScale;
        Vector3 scaleVector = new Vector3(scale, 0, scale);
        var matrix = new Matrix4x4();
        drawPos.y = 10f;
        matrix.SetTRS(drawPos, lookRotation, scaleVector);
        Graphics.DrawMesh(MeshPool.plane10, matrix, ProjectileMat, 0);
    }
}
