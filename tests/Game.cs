/*
 * Shared fixture for every test class. The static constructor sets up the game a single time, and
 * the helpers make a fresh map, look up defs by name, spawn things and advance ticks. Test
 * parallelization is turned off because all tests share global state such as Find.Maps, Log,
 * Messages and the tick manager.
 */
using Multiplayer.API;
using RimWorld;
using Verse;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ScaledWorld.Tests;

// Loads the mod once, as the game does, with Multiplayer and Giddy-up active and the test defs beside it.
public static class Game
{
    /// <summary>
    /// A snapshot of the errors logged while loading. It is taken before any NewMap call clears the
    /// live log.
    /// </summary>
    public static readonly List<string> LoadErrors;
    public static readonly Faction Enemy = new("Enemy");

    static Game()
    {
        // Walks up from the test output folder to the first folder holding About/About.xml.
        string root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "About", "About.xml"))) root = Path.GetDirectoryName(root)!;
        // Multiplayer, Giddy-up and the random seed are set before LoadMod, so loading sees them.
        // A fixed seed keeps rolled values the same on every run.
        MP.enabled = true;
        ModsConfig.SetActive("exampleauthor.giddyup", true);
        Rand.Seed = 1;
        ModLoader.LoadMod(root, typeof(ScaledWorldMod).Assembly, Path.Combine(root, "tests", "Defs"));
        LoadErrors = Log.Errors.ToList();
        Enemy.SetHostileTo(Faction.OfPlayer);
    }

    public static T Def<T>(string defName) where T : Def => DefDatabase<T>.GetNamedSilentFail(defName) ?? throw new ArgumentException(defName);

    public static Map NewMap()
    {
        // Clears the previous maps, errors and messages, so each test's assertions see only what
        // the test itself caused.
        Find.Maps.Clear();
        Log.Clear();
        Messages.Recent.Clear();
        return new Map(15, 15);
    }

    public static T Spawn<T>(string defName, Map map, int x, int z, Faction faction = null) where T : Thing
    {
        var thing = ThingMaker.MakeThing(Def<ThingDef>(defName));
        thing.Faction = faction;
        return (T)GenSpawn.Spawn(thing, new IntVec3(x, 0, z), map);
    }

    public static void Tick(int ticks)
    {
        for (int i = 0; i < ticks; i++) Find.TickManager.DoSingleTick();
    }
}
