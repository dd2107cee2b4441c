// Does the game's part: loads the mod from the repository root with the defs of a folder, then optionally spawns a thing and runs ticks.
// Usage: dotnet run --project example -- <defs folder> [ThingDef defName] [ticks]
using RimWorld;
using Verse;

if (args.Length == 0)
{
    Console.WriteLine("Usage: dotnet run --project example -- <defs folder> [ThingDef defName] [ticks]");
    return 1;
}
string root = Directory.GetCurrentDirectory();
while (!File.Exists(Path.Combine(root, "About", "About.xml")))
    root = Path.GetDirectoryName(root) ?? throw new InvalidOperationException("Run this inside the repository.");

ModLoader.LoadMod(root, typeof(ScaledWorld.ScaledWorldMod).Assembly, Path.GetFullPath(args[0]));
PrintLog();
if (args.Length < 2) return 0;

var def = DefDatabase<ThingDef>.GetNamedSilentFail(args[1]);
if (def == null)
{
    Console.WriteLine($"No ThingDef named {args[1]}");
    return 1;
}
var map = new Map(21, 21);
var thing = ThingMaker.MakeThing(def);
thing.Faction = Faction.OfPlayer;
GenSpawn.Spawn(thing, map.Center, map);
int ticks = args.Length > 2 ? int.Parse(args[2]) : 0;
for (int i = 0; i < ticks; i++) Find.TickManager.DoSingleTick();

Console.WriteLine($"After {ticks} ticks:");
PrintLog();
foreach (var t in map.things)
{
    string state = t is Pawn { MentalStateDef: { } mental } ? $", {mental.defName}" : "";
    Console.WriteLine($"{t} at {t.Position}, {t.Faction?.ToString() ?? "no faction"}{state}");
    if (t is ThingWithComps withComps)
        foreach (var text in withComps.comps.Select(c => c.CompInspectStringExtra()).Where(s => s != null))
            Console.WriteLine("  " + text.Replace("\n", "\n  "));
}
return 0;

static void PrintLog()
{
    foreach (var (kind, text) in Log.Entries) Console.WriteLine($"[{kind}] {text}");
    Log.Clear();
}
