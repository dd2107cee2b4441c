// Stand-in for the laser weapons mod's beam: a projectile that explodes at what it hits.
using Verse;

namespace VanillaWeaponsExpandedLaser
{
    public class LaserBeam : Projectile
    {
        protected override void Impact(Thing hitThing, bool blockedByShield = false) => Explode(hitThing, true);

        protected virtual void Explode(Thing hitThing, bool destroy = false)
        {
            hitThing?.TakeDamage(new DamageInfo(def.projectile.damageDef, DamageAmount, ArmorPenetration, -1f, launcher));
            if (destroy) Destroy();
        }
    }
}
