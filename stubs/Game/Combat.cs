// Stand-in for the game's (RimWorld's) combat: damage, projectiles in flight, explosions, sight lines, shot reports, turret targeting, effecters and sounds.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RimWorld;
using UnityEngine;
using Verse.Sound;

namespace Verse
{
    public struct DamageInfo(DamageDef def, float amount, float armorPenetration = -1f, float angle = -1f, Thing instigator = null)
    {
        public DamageDef Def => def;
        public float Amount => amount;
    }

    public class DamageWorker
    {
        public DamageDef def;

        /// <summary>
        /// Returns nothing, where the game's worker returns a DamageResult, and applies no armor:
        /// the rounded amount comes straight off HitPoints, so 7.6 takes 8, and a thing at 0 or
        /// below is destroyed.
        /// </summary>
        public virtual void Apply(DamageInfo dinfo, Thing victim)
        {
            if (!victim.def.useHitPoints || dinfo.Amount <= 0) return;
            victim.HitPoints -= Mathf.RoundToInt(dinfo.Amount);
            if (victim.HitPoints <= 0) victim.Destroy(DestroyMode.KillFinalize);
        }

        /// <summary>
        /// The line-of-sight cells and the angle are ignored here, so a cell is hit only with a
        /// clear line from the center; the game's worker takes them into account.
        /// </summary>
        public virtual IEnumerable<IntVec3> ExplosionCellsToHit(IntVec3 center, Map map, float radius, IntVec3? needLOSToCell1 = null, IntVec3? needLOSToCell2 = null, FloatRange? affectedAngle = null) =>
            GenRadial.RadialCellsAround(center, radius, true).Where(c => c.InBounds(map) && GenSight.LineOfSight(center, c, map));
    }

    /// <summary>
    /// Empty here, so it adds no injuries and only does the base hit-point loss, unlike the game's
    /// worker, which injures pawns.
    /// </summary>
    public class DamageWorker_AddInjury : DamageWorker { }

    [Flags]
    public enum ProjectileHitFlags { None = 0, IntendedTarget = 1, NonTargetPawns = 2, All = 3 }

    public class Projectile : ThingWithComps
    {
        public Thing launcher;
        public Vector3 origin, destination;
        public LocalTargetInfo usedTarget, intendedTarget;
        public ThingDef equipmentDef;
        protected int ticksToImpact;
        public Thing Launcher => launcher;
        public int DamageAmount => def.projectile.GetDamageAmount(1f);
        public float ArmorPenetration => DamageAmount * 0.015f;

        public virtual void Launch(Thing launcher, Vector3 origin, LocalTargetInfo usedTarget, LocalTargetInfo intendedTarget, ProjectileHitFlags hitFlags, Thing equipment = null)
        {
            this.launcher = launcher;
            this.origin = origin;
            this.usedTarget = usedTarget;
            this.intendedTarget = intendedTarget;
            equipmentDef = equipment?.def;
            destination = usedTarget.HasThing ? usedTarget.Thing.DrawPos : usedTarget.Cell.ToVector3Shifted();
            ticksToImpact = Math.Max(1, (int)MathF.Ceiling((destination - origin).magnitude / def.projectile.SpeedTilesPerTick));
        }

        public override void Tick()
        {
            base.Tick();
            if (--ticksToImpact > 0)
            {
                Position = Vector3.MoveTowards(DrawPos, destination, def.projectile.SpeedTilesPerTick).ToIntVec3();
                return;
            }
            Position = destination.ToIntVec3();
            // There is no miss or hit-chance roll as in the game: the target is hit if it still
            // stands on the landing cell, otherwise the first thing with hit points there.
            var hit = usedTarget.HasThing && usedTarget.Thing.Spawned && usedTarget.Thing.Position == Position
                ? usedTarget.Thing
                : Position.GetThingList(Map).FirstOrDefault(t => t != this && t.def.useHitPoints);
            Impact(hit);
        }

        protected virtual void Impact(Thing hitThing, bool blockedByShield = false)
        {
            hitThing?.TakeDamage(new DamageInfo(def.projectile.damageDef, DamageAmount, ArmorPenetration, -1f, launcher));
            Destroy();
        }
    }

    public class Projectile_Explosive : Projectile
    {
        protected override void Impact(Thing hitThing, bool blockedByShield = false) => Explode();

        public virtual void Explode()
        {
            var map = Map;
            var p = def.projectile;
            Destroy();
            GenExplosion.DoExplosion(Position, map, p.explosionRadius, p.damageDef, launcher, DamageAmount, ArmorPenetration, p.soundExplode, equipmentDef, def,
                intendedTarget.Thing, p.postExplosionSpawnThingDef, p.postExplosionSpawnChance, p.postExplosionSpawnThingCount, p.postExplosionGasType,
                p.applyDamageToExplosionCellsNeighbors, p.preExplosionSpawnThingDef, p.preExplosionSpawnChance, p.preExplosionSpawnThingCount,
                p.explosionChanceToStartFire, p.explosionDamageFalloff, origin.AngleToFlat(destination));
        }
    }

    public class Explosion : Thing
    {
        public float radius, armorPenetration, chanceToStartFire, postExplosionSpawnChance;
        public DamageDef damType;
        public Thing instigator, intendedTarget;
        public int damAmount, postExplosionSpawnThingCount;
        public ThingDef projectile, postExplosionSpawnThingDef;
        public bool applyDamageToExplosionCellsNeighbors, damageFalloff;
        public IntVec3? needLOSToCell1, needLOSToCell2;

        /// <summary>
        /// The game's explosion spreads over several ticks; here every cell is damaged at once,
        /// with no falloff, fire or neighbor damage, and the spawn count is ignored.
        /// </summary>
        public void StartExplosion(SoundDef explosionSound, List<Thing> ignoredThings)
        {
            var map = Map;
            (explosionSound ?? damType.soundExplosion)?.PlayOneShot(new TargetInfo(Position, map));
            var cells = damType.Worker.ExplosionCellsToHit(Position, map, radius, needLOSToCell1, needLOSToCell2).ToList();
            foreach (var cell in cells)
                foreach (var thing in cell.GetThingList(map).ToList())
                    if (thing != this && ignoredThings?.Contains(thing) != true)
                        thing.TakeDamage(new DamageInfo(damType, damAmount, armorPenetration, -1f, instigator));
            if (postExplosionSpawnThingDef?.gas != null)
            {
                foreach (var cell in cells.Where(c => c.GetGas(map) == null && Rand.Chance(postExplosionSpawnChance)))
                    GenSpawn.Spawn(postExplosionSpawnThingDef, cell, map);
            }
            else if (postExplosionSpawnThingDef != null && Rand.Chance(postExplosionSpawnChance))
            {
                GenSpawn.Spawn(postExplosionSpawnThingDef, Position, map);
            }
            Destroy();
        }
    }

    public static class GenExplosion
    {
        public static void DoExplosion(IntVec3 center, Map map, float radius, DamageDef damType, Thing instigator, int damAmount = -1, float armorPenetration = -1f,
            SoundDef explosionSound = null, ThingDef weapon = null, ThingDef projectile = null, Thing intendedTarget = null, ThingDef postExplosionSpawnThingDef = null,
            float postExplosionSpawnChance = 0f, int postExplosionSpawnThingCount = 1, GasType? postExplosionGasType = null, bool applyDamageToExplosionCellsNeighbors = false,
            ThingDef preExplosionSpawnThingDef = null, float preExplosionSpawnChance = 0f, int preExplosionSpawnThingCount = 1, float chanceToStartFire = 0f,
            bool explosionDamageFalloff = false, float? direction = null)
        {
            if (map == null)
            {
                Log.Warning("Tried to do explosion in a null map.");
                return;
            }
            if (damAmount < 0)
            {
                damAmount = damType.defaultDamage;
                armorPenetration = damType.defaultArmorPenetration;
            }
            var explosion = (Explosion)GenSpawn.Spawn(ThingDefOf.Explosion, center, map);
            explosion.radius = radius;
            explosion.damType = damType;
            explosion.instigator = instigator;
            explosion.damAmount = damAmount;
            explosion.armorPenetration = armorPenetration;
            explosion.projectile = projectile;
            explosion.intendedTarget = intendedTarget;
            explosion.postExplosionSpawnThingDef = postExplosionSpawnThingDef;
            explosion.postExplosionSpawnChance = postExplosionSpawnChance;
            explosion.postExplosionSpawnThingCount = postExplosionSpawnThingCount;
            explosion.applyDamageToExplosionCellsNeighbors = applyDamageToExplosionCellsNeighbors;
            explosion.chanceToStartFire = chanceToStartFire;
            explosion.damageFalloff = explosionDamageFalloff;
            if (direction != null) CalculateNeededLOSToCells(center, map, direction.Value, out explosion.needLOSToCell1, out explosion.needLOSToCell2);
            explosion.StartExplosion(explosionSound, null);
        }

        public static void CalculateNeededLOSToCells(IntVec3 position, Map map, float direction, out IntVec3? needLOSToCell1, out IntVec3? needLOSToCell2)
        {
            float radians = direction * MathF.PI / 180f;
            var behind = position - new IntVec3((int)MathF.Round(MathF.Cos(radians)), 0, (int)MathF.Round(MathF.Sin(radians)));
            needLOSToCell1 = behind.InBounds(map) ? behind : null;
            needLOSToCell2 = null;
        }
    }

    public static class GenRadial
    {
        /// <summary>
        /// Cells come row by row within the square, not sorted by distance from the center as in
        /// the game's radial pattern.
        /// </summary>
        public static IEnumerable<IntVec3> RadialCellsAround(IntVec3 center, float radius, bool useCenter)
        {
            int r = (int)MathF.Ceiling(radius);
            for (int dx = -r; dx <= r; dx++)
                for (int dz = -r; dz <= r; dz++)
                    if (dx * dx + dz * dz <= radius * radius && (useCenter || dx != 0 || dz != 0))
                        yield return center + new IntVec3(dx, 0, dz);
        }
    }

    public static class GenSight
    {
        // The cells strictly between a and b, along a straight line.
        public static IEnumerable<IntVec3> PointsOnLineOfSight(IntVec3 a, IntVec3 b)
        {
            int steps = Math.Max(Math.Abs(b.x - a.x), Math.Abs(b.z - a.z));
            for (int i = 1; i < steps; i++)
                yield return new IntVec3((int)MathF.Round(a.x + (b.x - a.x) * (float)i / steps), 0, (int)MathF.Round(a.z + (b.z - a.z) * (float)i / steps));
        }

        public static bool LineOfSight(IntVec3 a, IntVec3 b, Map map) =>
            PointsOnLineOfSight(a, b).All(c => c.GetThingList(map).All(t => t.def.Fillage != FillCategory.Full));
    }

    public class Effecter(EffecterDef def)
    {
        /// <summary>
        /// Only records the def and cell in the map's effects list; nothing is drawn, and Cleanup
        /// does nothing.
        /// </summary>
        public void Trigger(TargetInfo a, TargetInfo b) => a.Map.effects.Add((def, a.Cell));
        public void Cleanup() { }
    }

    public struct ShotReport
    {
        public float factorFromShooterAndDist;
        public float factorFromCoveringGas;
        public float TotalEstimatedHitChance => Mathf.Clamp01(factorFromShooterAndDist * factorFromCoveringGas);

        // The IL of this method is rewritten by the mod: the report stays in local 0 and the cell enumerator in local 3.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ShotReport HitReportFor(Thing caster, Verb verb, LocalTargetInfo target)
        {
            // A simple formula instead of the game's accuracy, cover and weather factors: 20 cells
            // away gives 0.8, and any gas on the line brings the total to 0.56.
            ShotReport report = default;
            IntVec3 source = caster.Position;
            IntVec3 dest = target.Cell;
            report.factorFromShooterAndDist = 1f - source.DistanceTo(dest) / 100f;
            report.factorFromCoveringGas = 1f;
            foreach (IntVec3 cell in GenSight.PointsOnLineOfSight(source, dest))
            {
                if (cell.GetGas(caster.Map) != null)
                {
                    report.factorFromCoveringGas = 0.7f;
                }
            }
            return report;
        }
    }

    public class Verb
    {
        public VerbProperties verbProps;
        public Thing caster;
        public virtual bool Available() => caster is not Pawn { Dead: true };
    }
}

namespace Verse.AI
{
    public static class AttackTargetFinder
    {
        // The lambda below is the only one here, so its compiler-made class is the first inner class.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Thing BestAttackTarget(Thing searcherThing, float maxDist)
        {
            Func<IntVec3, bool> shotPasses = (IntVec3 vec3) => vec3.GetEdifice(searcherThing.Map)?.def.Fillage != FillCategory.Full;
            Thing best = null;
            foreach (var thing in searcherThing.Map.things)
            {
                float dist = thing.Position.DistanceTo(searcherThing.Position);
                if (thing is Pawn && dist <= maxDist && thing.HostileTo(searcherThing)
                    && (best == null || dist < best.Position.DistanceTo(searcherThing.Position))
                    && GenSight.PointsOnLineOfSight(searcherThing.Position, thing.Position).All(shotPasses))
                    best = thing;
            }
            return best;
        }
    }
}

namespace Verse.Sound
{
    public static class SoundStarter
    {
        public static readonly List<SoundDef> Played = new();

        public static void PlayOneShot(this SoundDef sound, TargetInfo info)
        {
            // Only records the sound in Played; no audio plays.
            if (!sound.isUndefined) Played.Add(sound);
        }
    }
}
