/*
 * Projectile ability whose Projectile_AOE shots get maxRange set to def.range, overwriting the
 * def.radius that the base sets, while its ability range is scaled by caster stats as in the smoke
 * ability.
 */
using System.Linq;
using RimWorld;
using RimWorld.Planet;

namespace ScaledWorld.Abilities;

public class Ability_ShootAoeProjectile_Animal : Ability_ShootProjectile_Animal
{
    public override Verse.Projectile ShootProjectile(GlobalTargetInfo target)
    {
        Verse.Projectile projectile = base.ShootProjectile(target);

        if (projectile is Projectile_AOE projectileAoe)
        {
            projectileAoe.maxRange = def.range;
        }
        return projectile;
    }
    public override float GetRangeForPawn()
    {
        return def.rangeStatFactors.Aggregate(def.range, (current, statFactor) => current * (pawn.GetStatValue(statFactor.stat) * statFactor.value));
    }
}
