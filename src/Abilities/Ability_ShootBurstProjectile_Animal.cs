/*
 * Animal ability that fires a burst. Cast hands the targets to a Stance_AbilityBurst built from
 * the def's AbilityExtension_BurstShot, and ShootProjectile spawns and launches one projectile
 * from the def's AbilityExtension_Projectile at a thing or a cell. ShootProjectiles fires one shot
 * for each target it is given. HandleGiddyUpStuff runs before the cast job, and
 * CleanupGiddyUpStuff runs after Cast and PostCast.
 */
using VFECore.Abilities;
using Verse;
using System.Linq;
using System.Collections.Generic;

namespace ScaledWorld.Abilities;

// Based on the approach VE Framework takes for multiple shots.
// However, if we run more than one at a time, they might fire at the wrong target
// or have all their shots at maximum rate. This will only run one at a time, as VEF does.
public class Ability_ShootBurstProjectile_Animal : Ability
{
    public override bool AutoCast => this.ShouldAutoCast();
    public override bool ShowGizmoOnPawn() => this.ShouldShowGizmo();


    public override void Cast(params RimWorld.Planet.GlobalTargetInfo[] targets)
    {
        base.Cast(targets);

        var ext = def.GetModExtension<AbilityExtension_BurstShot>();
        // Without the extension no stance is set, so the burst does not start and only the error
        // is logged.
        if (ext == null)
            Log.Error($"{CasterPawn} tried to use {nameof(Ability_ShootBurstProjectile_Animal)}, but it doesn't have {nameof(AbilityExtension_BurstShot)}");
        else
            pawn.stances.SetStance(new Stance_AbilityBurst(ext.burstShotCount, ext.ticksBetweenBurstShots, targets, this));

        this.CleanupGiddyUpStuff();
    }

    public virtual void ShootProjectiles(IEnumerable<RimWorld.Planet.GlobalTargetInfo> targets)
    {
        foreach (var target in targets)
            ShootProjectile(target);
    }

    // Creates single projectile
    public virtual Verse.Projectile ShootProjectile(RimWorld.Planet.GlobalTargetInfo target)
    {
        // Spawned at the caster's cell on its current map; if the spawned thing is not a
        // Verse.Projectile the cast yields null, and both Launch calls are skipped.
        Verse.Projectile projectile = GenSpawn.Spawn(def.GetModExtension<AbilityExtension_Projectile>().projectile, pawn.Position, pawn.Map, WipeMode.Vanish) as Verse.Projectile;

        // Ability projectiles get a reference back to this ability before launch.
        if (projectile is AbilityProjectile abilityProjectile)
        {
            abilityProjectile.ability = this;
        }
        // Thing targets are passed as the thing for both aim and intended target; any other target
        // uses its cell.
        if (target.HasThing)
        {
            projectile?.Launch(
                pawn,
                pawn.DrawPos,
                target.Thing,
                target.Thing,
                ProjectileHitFlags.IntendedTarget);
        }
        else
        {
            projectile?.Launch(
                pawn,
                pawn.DrawPos,
                target.Cell,
                target.Cell,
                ProjectileHitFlags.IntendedTarget);
        }
        return projectile;
    }

    public override void CheckCastEffects(
        RimWorld.Planet.GlobalTargetInfo[] targetsInfos,
        out bool cast,
        out bool target,
        out bool hediffApply)
    {
        // Only the cast flag comes from the base; target and hediff effects are always reported as
        // off for this ability.
        base.CheckCastEffects(targetsInfos, out cast, out _, out _);
        target = false;
        hediffApply = false;
    }

    public override void CreateCastJob(params RimWorld.Planet.GlobalTargetInfo[] targets)
    {
        this.HandleGiddyUpStuff();
        base.CreateCastJob(targets);
    }

    public override void PostCast(params RimWorld.Planet.GlobalTargetInfo[] targets)
    {
        this.CleanupGiddyUpStuff();
        base.PostCast(targets);
    }
}
