/*
 * A laser beam whose explosion first applies the projectile's own explosion at the hit thing's
 * position, or at the beam's destination if nothing was hit. It then rolls each extra damage entry
 * and makes one further explosion over the same radius for every entry that passes its chance.
 */
using VanillaWeaponsExpandedLaser;
using UnityEngine;
using Verse;

namespace ScaledWorld.Abilities;

public class LaserBeam_ExtraDamage : LaserBeam
{
    protected override void Explode(Thing hitThing, bool destroy = false)
    {
        // The map and the centre are read before the optional Destroy so they don't depend on the
        // beam still being spawned.
        Map map = Map;
        IntVec3 explosionCenter = hitThing?.PositionHeld ?? destination.ToIntVec3();
        var extraProps = def.projectile;

        if (destroy)
        {
            Destroy(DestroyMode.Vanish);
        }

        if (extraProps.explosionEffect != null)
        {
            Effecter effecter = extraProps.explosionEffect.Spawn();
            effecter.Trigger(new TargetInfo(explosionCenter, map, false), new TargetInfo(explosionCenter, map, false));
            effecter.Cleanup();
        }

        // The main blast uses the def's base damage at multiplier 1, and the beam's armour
        // penetration.
        GenExplosion.DoExplosion(explosionCenter, map, extraProps.explosionRadius, extraProps.damageDef,
            launcher, extraProps.GetDamageAmount(1f), ArmorPenetration,
            extraProps.soundExplode, equipmentDef, def, null, extraProps.postExplosionSpawnThingDef,
            extraProps.postExplosionSpawnChance, extraProps.postExplosionSpawnThingCount, extraProps.postExplosionGasType,
            extraProps.applyDamageToExplosionCellsNeighbors, extraProps.preExplosionSpawnThingDef, extraProps.preExplosionSpawnChance,
            extraProps.preExplosionSpawnThingCount, extraProps.explosionChanceToStartFire, extraProps.explosionDamageFalloff);
        
        foreach (var extraDamage in def.projectile.extraDamages)
        {
            if (Rand.Chance(extraDamage.chance))
            {
                // Extra blasts are silent, spawn nothing and use the entry's damage def, with the
                // amount rounded to the nearest whole number (7.4 becomes 7). Each roll is
                // independent, so any number of extra blasts can occur.
                GenExplosion.DoExplosion(explosionCenter, map, extraProps.explosionRadius, extraDamage.def,  launcher,
                    Mathf.RoundToInt(extraDamage.amount), ArmorPenetration,
                    Projectile_Explosive_ExtraDamage.noSound, equipmentDef, def, null,
                    null, 0f, 0, null, extraProps.applyDamageToExplosionCellsNeighbors,
                    preExplosionSpawnThingCount: 0, explosionDamageFalloff: extraProps.explosionDamageFalloff);
            }
        }
    }
}
