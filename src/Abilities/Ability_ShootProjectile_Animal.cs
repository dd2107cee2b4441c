/*
 * Animal ability over the framework's projectile ability. When the def's projectile is an
 * ExpandableProjectileDef, Cast puts the caster into a Stance_ExpandableProjectile before calling
 * the base Cast, and each projectile fired meanwhile through ShootProjectile is added to that
 * stance's list; the field is cleared once the base Cast returns.
 */
using System.Linq;
using RimWorld;
using RimWorld.Planet;
using VFECore;
using VFECore.Abilities;

namespace ScaledWorld.Abilities;

public class Ability_ShootProjectile_Animal : Ability_ShootProjectile
{

    /// <summary>
    /// Set only while Cast runs, so projectiles fired at any other time are not recorded in a
    /// stance.
    /// </summary>
    protected Stance_ExpandableProjectile stance;

    public override bool AutoCast => this.ShouldAutoCast();
    public override bool ShowGizmoOnPawn() => this.ShouldShowGizmo();

    public override void Cast(params GlobalTargetInfo[] targets)
    {
        if (def.GetModExtension<AbilityExtension_Projectile>().projectile is ExpandableProjectileDef expandableProjectileDef)
        {
            // Stance length in ticks; e.g. lifetime 10 with damage rate 3 gives 10 × 3 + 20 = 50.
            stance = new Stance_ExpandableProjectile(expandableProjectileDef.lifeTimeDuration * expandableProjectileDef.tickDamageRate + 20, targets, this);
            pawn.stances.SetStance(stance);
        }
        base.Cast(targets);
        stance = null;
        this.CleanupGiddyUpStuff();
    }

    public override Verse.Projectile ShootProjectile(GlobalTargetInfo target)
    {
        Verse.Projectile projectile = base.ShootProjectile(target);

        if (projectile is Projectile_AOE projectileAoe)
        {
            // AOE shots are capped at def.radius here; the AOE subclass replaces this with
            // def.range.
            projectileAoe.maxRange = def.radius;
        }

        stance?.projectiles.Add(projectile);

        return projectile;
    }

    public override void CreateCastJob(params GlobalTargetInfo[] targets)
    {
        this.HandleGiddyUpStuff();
        base.CreateCastJob(targets);
    }

    public override void PostCast(params GlobalTargetInfo[] targets)
    {
        this.CleanupGiddyUpStuff();
        base.PostCast(targets);
    }
}
