/*
 * An expandable projectile whose damage pass also goes through the things on each cell. For each
 * thing it runs an overridable special-effect hook, and then either impacts damageable things or
 * halts the projectile when the thing's def is in the stop list.
 */
using System.Linq;

using VFECore;
using RimWorld;
using Verse;

namespace ScaledWorld.Abilities;

public class Projectile_BreathAttack : ExpandableProjectile
{
    protected virtual bool ShouldImpact => true;

    public override void DoDamage(IntVec3 pos)
    {
        base.DoDamage(pos);
        try
        {
            // The launcher's own cell and cells off its map are skipped, so the caster is never
            // hit here.
            if (pos == launcher.Position || launcher.Map == null || !pos.InBounds(launcher.Map))
            {
                return;
            }

            // Reverse first copies the cell's list, so things removed by Impact don't break the
            // loop.
            foreach (var affectedThing in launcher.Map.thingGrid.ThingsListAt(pos).AsEnumerable().Reverse())
            {
                DoSpecialEffect(affectedThing);

                if (ShouldImpact && IsDamagable(affectedThing))
                {
                    // customImpact is set only around the Impact call; the catch below clears it
                    // too, so an exception can't leave it set.
                    customImpact = true;
                    Impact(affectedThing);
                    customImpact = false;
                }
                else if (def.stopWhenHitAt.Contains(affectedThing.def.defName))
                {
                    StopMotion();
                }
            }
        }
        catch (System.Exception e)
        {
            customImpact = false;
            Log.Error($"{this} failed to affect things at {pos}: {e}");
        }
    }

    public virtual void DoSpecialEffect(Thing hitThing)
    {
    }
}
