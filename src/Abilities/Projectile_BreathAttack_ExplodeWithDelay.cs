/*
 * A breath projectile that never impacts things. Instead it covers pawns in gas and halts at the
 * first burning thing it meets, recording that cell. When destroyed, it makes one explosion
 * limited to the cells along its line. This needs a damage worker that reads a shared cell set,
 * which is set under a lock just while the explosion starts.
 */
using System;
using System.Collections.Generic;
using ScaledWorld.DamageWorkers;
using RimWorld;
using Verse;

namespace ScaledWorld.Abilities;

public class Projectile_BreathAttack_ExplodeWithDelay : Projectile_BreathAttack
{
    protected IntVec3? explosionCell;
    /// <summary>
    /// Turning impacts off makes the base damage pass call only DoSpecialEffect and the stop-list
    /// check.
    /// </summary>
    protected override bool ShouldImpact => false;

    public override void Destroy(DestroyMode mode = DestroyMode.Vanish)
    {
        // The blast centres on the recorded burning cell, or on the start point if nothing was
        // burning. Passing -1 damage makes it use the damage def's defaults, and the launcher is
        // ignored so the caster isn't hurt.
        var projectileLine = MakeProjectileLine(StartingPosition, CurPosition, Map);
        ExplosionForCells(projectileLine, explosionCell ?? StartingPosition.ToIntVec3(), Map, def.projectile.damageDef, Launcher, -1, -1, null, def, intendedTarget.Thing, true, 1f, false,
            null, new List<Thing> { Launcher });
        base.Destroy(mode);
    }

    public override void DoSpecialEffect(Thing hitThing)
    {
        // Each burning thing overwrites the cell, so the last one reached in a damage pass decides
        // where the blast centres.
        if (hitThing.IsBurning())
        {
            explosionCell = hitThing.Position;
            StopMotion();
        }

        if (hitThing is Pawn pawn)
        {
            pawn.health.AddHediff(ScaledWorldDefOf.SW_CoveredInGas);
        }
    }


    /// <summary>
    /// Spawns and starts an Explosion much as the standard helper does, but with the damage worker
    /// told to affect only the given cells.
    /// </summary>
    protected static void ExplosionForCells(HashSet<IntVec3> cells, IntVec3 origin, Map map, DamageDef damType, Thing instigator, int damAmount = -1, float armorPenetration = -1f, SoundDef explosionSound = null, ThingDef projectile = null, Thing intendedTarget = null, bool applyDamageToExplosionCellsNeighbors = false, float chanceToStartFire = 0.0f, bool damageFalloff = false, float? direction = null, List<Thing> ignoredThings = null)
    {
        if (map == null)
        {
            Log.Warning("Tried to do explosion in a null map.");
            return;
        }

        // Negative damage falls back to the def's default damage and armour penetration; if the
        // def also has none, the damage becomes 1.
        if (damAmount < 0)
        {
            damAmount = damType.defaultDamage;
            armorPenetration = damType.defaultArmorPenetration;
            if (damAmount < 0)
            {
                Log.ErrorOnce("Attempted to trigger an explosion without defined damage", 91094882);
                damAmount = 1;
            }
        }

        // Only this worker type reads cellsToAffect, so any other worker logs an error and no
        // explosion happens.
        var worker = damType.Worker as DamageWorker_AddInjury_SpecificCellsExplosion;
        
        if (worker is null)
        {
            Log.ErrorOnce($"Projectile_BreathAttack_ExplodeWithDelay requires DamageWorker_AddInjury_SpecificCellsExplosion (or its subtype) as the worker for damage.", -267273556);
            return;
        }
        
        // The cell set is one field on a worker that explosions using the same damage def share.
        // Locking and then clearing it in finally keeps it from leaking into another explosion.
        lock (worker.lockObject)
        {
            try
            {
                worker.cellsToAffect = cells;

                if (armorPenetration < 0)
                {
                    // If penetration is still unset, it becomes 1.5% of the damage; for example,
                    // 40 damage gives 0.6.
                    armorPenetration = damAmount * 0.015f;
                }

                IntVec3? needLOSToCell1;
                IntVec3? needLOSToCell2;

                needLOSToCell1 = needLOSToCell2 = default;
                var explosion = (Explosion)GenSpawn.Spawn(ThingDefOf.Explosion, origin, map);
                // Line-of-sight cells are worked out only when a direction is given; Destroy
                // passes none, so they stay null.
                if (direction != null)
                {
                    GenExplosion.CalculateNeededLOSToCells(origin, map, (float)direction, out needLOSToCell1, out needLOSToCell2);
                }


                explosion.damType = damType;
                explosion.instigator = instigator;
                explosion.damAmount = damAmount;
                explosion.armorPenetration = armorPenetration;
                explosion.projectile = projectile;
                explosion.intendedTarget = intendedTarget;
                explosion.applyDamageToExplosionCellsNeighbors = applyDamageToExplosionCellsNeighbors;
                explosion.chanceToStartFire = chanceToStartFire;
                explosion.damageFalloff = damageFalloff;
                explosion.needLOSToCell1 = needLOSToCell1;
                explosion.needLOSToCell2 = needLOSToCell2;
                explosion.StartExplosion(explosionSound ?? damType.soundExplosion, ignoredThings);
            }
            catch (Exception arg)
            {
                Log.ErrorOnce(
                    $"{nameof(Projectile_BreathAttack_ExplodeWithDelay)} caused an exception:\n\n{arg}",
                    2065853017);
            }
            finally
            {
                worker.cellsToAffect = null;
            }
        }
    }
}
