// Stand-in for the game's (RimWorld's) things and maps: a map holds things in cells, things spawn, tick, take damage and are destroyed.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;

namespace Verse
{
    public enum DestroyMode { Vanish, KillFinalize, Deconstruct }
    public enum WipeMode { Vanish, FullRefund }

    public class Thing
    {
        static int nextId;
        public ThingDef def;
        public int thingIDNumber = ++nextId;
        public int HitPoints;
        public bool Destroyed;
        public Faction Faction { get; set; }
        IntVec3 position;
        Map map;

        public Map Map => map;
        public bool Spawned => map != null;
        public IntVec3 PositionHeld => position;
        public Map MapHeld => map;
        public virtual Vector3 DrawPos => position.ToVector3Shifted();
        public virtual string LabelShort => def.label ?? def.defName;
        public string LabelShortCap => LabelShort.CapitalizeFirst();
        public string ThingID => def.defName + thingIDNumber;
        public override string ToString() => ThingID;

        public IntVec3 Position
        {
            get => position;
            set
            {
                map?.thingGrid.ThingsListAt(position).Remove(this);
                position = value;
                map?.thingGrid.ThingsListAt(position).Add(this);
            }
        }

        public virtual void PostMake() => HitPoints = def.maxHitPoints;

        public virtual void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            this.map = map;
            map.things.Add(this);
            map.thingGrid.ThingsListAt(position).Add(this);
        }

        public virtual void DeSpawn(DestroyMode mode = DestroyMode.Vanish)
        {
            map.things.Remove(this);
            map.thingGrid.ThingsListAt(position).Remove(this);
            map = null;
        }

        public virtual void Destroy(DestroyMode mode = DestroyMode.Vanish)
        {
            if (Destroyed) return;
            Destroyed = true;
            var previousMap = map;
            if (Spawned) DeSpawn(mode);
            PostDestroy(mode, previousMap);
        }

        protected virtual void PostDestroy(DestroyMode mode, Map previousMap) { }
        public virtual void Tick() { }
        public virtual void Draw() { }
        public virtual void ExposeData() { }
        public void TakeDamage(DamageInfo dinfo) => dinfo.Def.Worker.Apply(dinfo, this);

        /// <summary>
        /// Adds the raw ID, whereas the game adds a hash of the ID. So here, with interval 2,
        /// things with IDs 3 and 4 fire on alternate ticks.
        /// </summary>
        public bool IsHashIntervalTick(int interval) => (Find.TickManager.TicksGame + thingIDNumber) % interval == 0;
    }

    public class ThingWithComps : Thing
    {
        public List<ThingComp> comps = new();
        public T GetComp<T>() where T : ThingComp => comps.OfType<T>().FirstOrDefault();

        public override void PostMake()
        {
            base.PostMake();
            foreach (var props in def.comps)
            {
                var comp = (ThingComp)Activator.CreateInstance(props.compClass);
                comp.parent = this;
                comp.props = props;
                comps.Add(comp);
            }
        }

        public override void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            base.SpawnSetup(map, respawningAfterLoad);
            foreach (var comp in comps) comp.PostSpawnSetup(respawningAfterLoad);
        }

        protected override void PostDestroy(DestroyMode mode, Map previousMap)
        {
            foreach (var comp in comps) comp.PostDestroy(mode, previousMap);
        }

        public override void Tick()
        {
            foreach (var comp in comps) comp.CompTick();
        }

        public override void ExposeData()
        {
            foreach (var comp in comps) comp.PostExposeData();
        }
    }

    public class ThingComp
    {
        public ThingWithComps parent;
        public CompProperties props;
        public virtual void PostSpawnSetup(bool respawningAfterLoad) { }
        public virtual void CompTick() { }
        public virtual void PostDestroy(DestroyMode mode, Map previousMap) { }
        public virtual void PostExposeData() { }
        public virtual IEnumerable<Gizmo> CompGetGizmosExtra() { yield break; }
        public virtual string CompInspectStringExtra() => null;
    }

    public class Building : ThingWithComps { }
    public class Gas : Thing { }
    public class Fire : Thing { }

    public class Map
    {
        public readonly IntVec3 Size;
        public readonly List<Thing> things = new();
        public readonly ThingGrid thingGrid;
        public readonly TerrainGrid terrainGrid;
        public readonly HashSet<IntVec3> fogged = new();
        public readonly List<(EffecterDef def, IntVec3 cell)> effects = new();

        public Map(int sizeX, int sizeZ)
        {
            Size = new IntVec3(sizeX, 1, sizeZ);
            thingGrid = new ThingGrid(this);
            terrainGrid = new TerrainGrid(this);
            Find.Maps.Add(this);
        }

        public IntVec3 Center => new(Size.x / 2, 0, Size.z / 2);
        internal int CellIndex(IntVec3 c) => c.z * Size.x + c.x;
    }

    public class ThingGrid
    {
        readonly Map map;
        readonly List<Thing>[] cells;

        public ThingGrid(Map map)
        {
            this.map = map;
            cells = new List<Thing>[map.Size.x * map.Size.z];
            for (int i = 0; i < cells.Length; i++) cells[i] = new List<Thing>();
        }

        public List<Thing> ThingsListAt(IntVec3 c) => c.InBounds(map) ? cells[map.CellIndex(c)] : new List<Thing>();
    }

    public class TerrainGrid
    {
        readonly Map map;
        readonly TerrainDef[] terrain;

        public TerrainGrid(Map map)
        {
            this.map = map;
            terrain = Enumerable.Repeat(TerrainDefOf.Soil, map.Size.x * map.Size.z).ToArray();
        }

        public TerrainDef TerrainAt(IntVec3 c) => terrain[map.CellIndex(c)];
        public void SetTerrain(IntVec3 c, TerrainDef def) => terrain[map.CellIndex(c)] = def;
    }

    public static class ThingMaker
    {
        /// <summary>
        /// The stuff argument is ignored here. The game's MakeThing sets it on the new thing.
        /// </summary>
        public static Thing MakeThing(ThingDef def, ThingDef stuff = null)
        {
            var thing = (Thing)Activator.CreateInstance(def.thingClass);
            thing.def = def;
            thing.PostMake();
            return thing;
        }
    }

    public static class GenSpawn
    {
        public static Thing Spawn(ThingDef def, IntVec3 loc, Map map, WipeMode wipeMode = WipeMode.Vanish) => Spawn(ThingMaker.MakeThing(def), loc, map, wipeMode);

        /// <summary>
        /// wipeMode is ignored, so things already in the cell stay. The game's Spawn clears them
        /// according to the wipe mode.
        /// </summary>
        public static Thing Spawn(Thing thing, IntVec3 loc, Map map, WipeMode wipeMode = WipeMode.Vanish)
        {
            thing.Position = loc;
            thing.SpawnSetup(map, false);
            return thing;
        }
    }

    public static class GridsUtility
    {
        public static List<Thing> GetThingList(this IntVec3 c, Map map) => map.thingGrid.ThingsListAt(c);
        public static Gas GetGas(this IntVec3 c, Map map) => c.GetThingList(map).OfType<Gas>().FirstOrDefault();
        public static Building GetEdifice(this IntVec3 c, Map map) => c.GetThingList(map).OfType<Building>().FirstOrDefault();
        public static bool Fogged(this IntVec3 c, Map map) => map.fogged.Contains(c);

        public static bool Walkable(this IntVec3 c, Map map) => c.InBounds(map)
            && map.terrainGrid.TerrainAt(c).passability != Traversability.Impassable
            && c.GetThingList(map).All(t => t.def.passability != Traversability.Impassable);

        public static bool SupportsStructureType(this IntVec3 c, Map map, TerrainAffordanceDef need) =>
            need == null || map.terrainGrid.TerrainAt(c).affordances.Contains(need);
    }

    public static class FireUtility
    {
        public static bool IsBurning(this Thing t) => t.Spawned && t.Position.GetThingList(t.Map).Any(x => x is Fire);
    }

    public class TickManager
    {
        public int TicksGame;

        /// <summary>
        /// Every spawned thing on every map ticks on each call. The game ticks only things
        /// registered with its tick lists by their def's ticker type.
        /// </summary>
        public void DoSingleTick()
        {
            TicksGame++;
            foreach (var map in Find.Maps.ToList())
                foreach (var thing in map.things.ToList())
                    if (thing.Spawned) thing.Tick();
        }
    }

    public class Selector
    {
        public readonly List<object> SelectedObjects = new();
        public void ClearSelection() => SelectedObjects.Clear();
        public void Select(object obj) => SelectedObjects.Add(obj);
    }

    public class Targeter
    {
        public object targetingSource;
    }

    public static class Find
    {
        public static readonly List<Map> Maps = new();
        public static readonly TickManager TickManager = new();
        public static readonly Selector Selector = new();
        public static readonly Targeter Targeter = new();
    }
}

namespace Verse
{
    public static class MeshPool
    {
        public static readonly UnityEngine.Mesh plane10 = new();
    }
}
