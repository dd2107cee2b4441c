/*
 * A busy stance that lasts while its listed projectiles stay spawned. It expires once none are
 * left, or when the maxTicks countdown ends. The list starts empty, so unless projectiles are
 * added before the first tick, that tick expires the stance.
 */
using System.Collections.Generic;
using System.Linq;
using VFECore.Abilities;
using VFECore;
using RimWorld.Planet;

using Verse;
using JetBrains.Annotations;

namespace ScaledWorld.Abilities;

public class Stance_ExpandableProjectile : Stance_Busy
{
    public List<Projectile> projectiles = new();

    [UsedImplicitly]
    public Stance_ExpandableProjectile() { }

    public Stance_ExpandableProjectile(
        int maxTicks, IEnumerable<GlobalTargetInfo> targets = null, Ability ability = null)
    {
        ticksLeft = maxTicks;
        // The caster keeps its weapon lowered during this stance.
        neverAimWeapon = true;

        if (targets != null && ability != null)
        {
            // The stance focuses on the first target on the caster's map, and only when both
            // targets and ability are given.
            focusTarg = (LocalTargetInfo)targets.FirstOrDefault(x => x.Map == ability.pawn.Map);
        }
    }

    public override void StanceTick()
    {
        base.StanceTick();
        projectiles.RemoveAll(x => !x.Spawned);
        if (!projectiles.Any())
        {
            Expire();
        }
    }

    public override void ExposeData()
    {
        base.ExposeData();
        // The list is recreated if null before saving or loading, so the scribe and later ticks
        // always see a list.
        projectiles ??= new List<Projectile>();
        Scribe_Collections.Look(ref projectiles, "projectiles", LookMode.Reference);
    }
}
