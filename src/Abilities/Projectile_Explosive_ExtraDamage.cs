/*
 * An explosive projectile that, after its normal explosion, rolls every extra damage entry and
 * makes a silent extra blast at the same position for each one that succeeds.
 */
using UnityEngine;
using Verse;

namespace ScaledWorld.Abilities;

public class Projectile_Explosive_ExtraDamage : Projectile_Explosive
{
    /// <summary>
    /// UndefinedDefNamed yields a sound def under that name even when no matching def is defined.
    /// </summary>
    public static readonly SoundDef noSound = SoundDef.UndefinedDefNamed("ScaledWorld_NoSound");

    public override void Explode()
    {
        var extraProps = def.projectile;
        // This writes into the def's projectile properties, so it changes the explode sound for
        // every projectile of this def.
        if (extraProps.soundExplode is null)
        {
            extraProps.soundExplode = noSound;
        }

        // The map is read before base.Explode, since that call destroys the projectile.
        var map = Map;
        base.Explode();

        foreach (var extraDamage in def.projectile.extraDamages)
        {
            if (Rand.Chance(extraDamage.chance))
            {
                GenExplosion.DoExplosion(Position, map, extraProps.explosionRadius, extraDamage.def,  launcher,
                    Mathf.RoundToInt(extraDamage.amount), ArmorPenetration,
                    noSound, equipmentDef, def, intendedTarget.Thing, null, 0f, 0, extraProps.postExplosionGasType,
                    extraProps.applyDamageToExplosionCellsNeighbors, null, 0f, 0, 0f, extraProps.explosionDamageFalloff,
                    origin.AngleToFlat(destination));
            }
        }
    }
}
