// Stand-in for the game's (RimWorld's) defs: the data records that XML fills, their def databases and the built-in defs the mod names.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Verse
{
    public class Def
    {
        public string defName, label, description;
        public List<DefModExtension> modExtensions;
        public T GetModExtension<T>() where T : DefModExtension => modExtensions?.OfType<T>().FirstOrDefault();

        public virtual IEnumerable<string> ConfigErrors()
        {
            foreach (var extension in modExtensions ?? new List<DefModExtension>())
                foreach (var error in extension.ConfigErrors())
                    yield return error;
        }

        public override string ToString() => defName;
    }

    public class DefModExtension
    {
        public virtual IEnumerable<string> ConfigErrors() { yield break; }
    }

    public static class DefDatabase<T> where T : Def
    {
        public static IEnumerable<T> AllDefs => DefDatabase.All.OfType<T>();
        /// <summary>
        /// Searches one shared list of all defs on each call, where the game looks names up in a
        /// table per def type.
        /// </summary>
        public static T GetNamedSilentFail(string defName) => AllDefs.FirstOrDefault(d => d.defName == defName);
    }

    public static class DefDatabase
    {
        public static readonly List<Def> All = new();
        public static Def GetNamed(Type type, string defName) => All.FirstOrDefault(d => d.defName == defName && type.IsInstanceOfType(d));
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DefOf : Attribute { }

    public static class DefOfHelper
    {
        internal static bool binding;

        public static void EnsureInitializedInCtor(Type defOf)
        {
            if (!binding) Log.Warning($"Tried to use an uninitialized DefOf of type {defOf.Name}.");
        }
    }

    public enum ThingCategory { None, Pawn, Item, Building, Plant, Projectile, Gas, Ethereal }
    public enum FillCategory { None, Partial, Full }
    public enum Traversability { Standable, PassThroughOnly, Impassable }

    public class ThingDef : Def
    {
        public Type thingClass = typeof(ThingWithComps);
        public ThingCategory category;
        public List<CompProperties> comps = new();
        public bool useHitPoints = true;
        public int maxHitPoints = 100;
        public float fillPercent;
        public Traversability passability;
        public GasProperties gas;
        public PlantProperties plant;
        public RaceProperties race;
        public ProjectileProperties projectile;
        public TerrainAffordanceDef terrainAffordanceNeeded;
        public List<RimWorld.StatModifier> statBases;
        /// <summary>
        /// Full only at 1 and partial above 0; the game's thresholds are 0.99 and 0.01.
        /// </summary>
        public FillCategory Fillage => fillPercent >= 1f ? FillCategory.Full : fillPercent > 0f ? FillCategory.Partial : FillCategory.None;
        public TerrainAffordanceDef GetTerrainAffordanceNeed() => terrainAffordanceNeeded;

        public override IEnumerable<string> ConfigErrors()
        {
            foreach (var error in base.ConfigErrors()) yield return error;
            foreach (var comp in comps)
                foreach (var error in comp.ConfigErrors(this))
                    yield return error;
        }
    }

    public class CompProperties
    {
        public Type compClass = typeof(ThingComp);
        public CompProperties() { }
        public CompProperties(Type compClass) => this.compClass = compClass;
        public virtual IEnumerable<string> ConfigErrors(ThingDef parentDef) { yield break; }
    }

    public class GasProperties { }

    public class PlantProperties
    {
        public bool IsTree;
    }

    public class RaceProperties
    {
        public bool Humanlike;
        public float baseBodySize = 1f;
    }

    public enum GasType { BlindSmoke, ToxGas }

    public class ProjectileProperties
    {
        public DamageDef damageDef;
        public int damageAmountBase = -1;
        public float speed = 50f;
        public float explosionRadius;
        public SoundDef soundExplode;
        public EffecterDef explosionEffect;
        public ThingDef postExplosionSpawnThingDef, preExplosionSpawnThingDef;
        public float postExplosionSpawnChance, preExplosionSpawnChance, explosionChanceToStartFire;
        public int postExplosionSpawnThingCount = 1, preExplosionSpawnThingCount = 1;
        public GasType? postExplosionGasType;
        public bool applyDamageToExplosionCellsNeighbors, explosionDamageFalloff;
        public List<ExtraDamage> extraDamages = new();
        public float SpeedTilesPerTick => speed / 100f;
        public int GetDamageAmount(float multiplier) => Mathf.RoundToInt((damageAmountBase >= 0 ? damageAmountBase : damageDef.defaultDamage) * multiplier);
    }

    public class ExtraDamage
    {
        public DamageDef def;
        public float amount, chance = 1f;
    }

    public class DamageDef : Def
    {
        public Type workerClass = typeof(DamageWorker);
        public int defaultDamage = -1;
        public float defaultArmorPenetration = -1f;
        public SoundDef soundExplosion;
        DamageWorker worker;

        public DamageWorker Worker
        {
            get
            {
                if (worker == null)
                {
                    worker = (DamageWorker)Activator.CreateInstance(workerClass);
                    worker.def = this;
                }
                return worker;
            }
        }
    }

    public class HediffDef : Def
    {
        public Type hediffClass = typeof(Hediff);
        public float initialSeverity = 1f;
        public List<HediffCompProperties> comps = new();

        public override IEnumerable<string> ConfigErrors()
        {
            foreach (var error in base.ConfigErrors()) yield return error;
            foreach (var comp in comps)
                foreach (var error in comp.ConfigErrors(this))
                    yield return error;
        }
    }

    public class HediffCompProperties
    {
        public Type compClass = typeof(HediffComp);
        public virtual IEnumerable<string> ConfigErrors(HediffDef parentDef) { yield break; }
    }

    public class MentalStateDef : Def
    {
        public Type stateClass = typeof(Verse.AI.MentalState);
    }

    public class PawnKindDef : Def
    {
        public ThingDef race;
    }

    public class SoundDef : Def
    {
        public bool isUndefined;
        public static SoundDef UndefinedDefNamed(string defName) => new() { defName = defName, isUndefined = true };
    }

    public class EffecterDef : Def
    {
        public Effecter Spawn() => new(this);
    }

    public class TerrainAffordanceDef : Def { }

    public class TerrainDef : Def
    {
        public Traversability passability;
        public List<TerrainAffordanceDef> affordances = new();
    }

    public class JobDef : Def
    {
        public Type driverClass;
    }

    public class MessageTypeDef : Def { }

    public class VerbProperties
    {
        public Type verbClass = typeof(Verb);
        public bool hasStandardCommand;
        public float range;
    }
}

namespace RimWorld
{
    using Verse;

    public class StatDef : Def
    {
        public float defaultBaseValue = 1f;
    }

    public class StatModifier
    {
        public StatDef stat;
        public float value;
    }

    public static class StatExtension
    {
        /// <summary>
        /// Gives only the def's statBases value or the stat's default: no stat workers, quality or
        /// equipment as in the game, and applyPostProcess is ignored.
        /// </summary>
        public static float GetStatValue(this Thing thing, StatDef stat, bool applyPostProcess = true) =>
            thing.def.statBases?.FirstOrDefault(m => m.stat == stat)?.value ?? stat.defaultBaseValue;
    }

    /// <summary>
    /// These fixed defs are built in code; the classes lack the DefOf attribute, so loading never
    /// binds them to defs read from XML as the game does for its DefOf classes.
    /// </summary>
    public static class ThingDefOf
    {
        public static ThingDef Explosion = new() { defName = "Explosion", thingClass = typeof(Explosion), useHitPoints = false, category = ThingCategory.Ethereal };
    }

    public static class DamageDefOf
    {
        public static DamageDef Smoke = new() { defName = "Smoke", defaultDamage = 0 };
    }

    public static class MessageTypeDefOf
    {
        public static MessageTypeDef RejectInput = new() { defName = "RejectInput" };
    }

    public static class TerrainDefOf
    {
        public static TerrainDef Soil = new() { defName = "Soil", label = "soil" };
    }

    public static class TexCommand
    {
        public static readonly Texture2D SelectCarriedPawn = new();
    }
}
