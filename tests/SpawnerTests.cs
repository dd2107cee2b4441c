/*
 * Tests CompFriendlyPawnSpawner on a player building at (7, 7): when it releases pawns, its cap of
 * two spawned pawns, its gizmos and inspect text, save and load, and what destroying the building
 * does. It also tests the FriendlyManhunter mental state and a severity-per-tick hediff comp.
 * NewSpawner makes a fresh map for every call.
 */
using RimWorld;
using ScaledWorld.Comps;
using ScaledWorld.MentalStates;
using Verse;
using Verse.Sound;
using Xunit;

namespace ScaledWorld.Tests;

public class SpawnerTests
{
    static (Building, CompFriendlyPawnSpawner) NewSpawner()
    {
        var spawner = Game.Spawn<Building>("TestSpawner", Game.NewMap(), 7, 7, Faction.OfPlayer);
        return (spawner, spawner.GetComp<CompFriendlyPawnSpawner>());
    }

    [Fact]
    public void SpawnerReleasesBatchesOfFriendlyManhuntersUpToTheCap()
    {
        var (spawner, comp) = NewSpawner();
        SoundStarter.Played.Clear();
        // The first release is scheduled 10 ticks after the building spawns.
        Assert.Equal(Find.TickManager.TicksGame + 10, comp.nextSpawnTick);
        var releases = new List<int>();
        // Records each tick on which the spawned list grows. Over 200 ticks there are two
        // releases, 60 ticks apart, and after the second the next spawn moves 300 ticks on.
        for (int i = 0; i < 200; i++)
        {
            int before = comp.spawnedPawns.Count;
            Game.Tick(1);
            if (comp.spawnedPawns.Count > before) releases.Add(Find.TickManager.TicksGame);
        }
        Assert.Equal(2, releases.Count);
        Assert.Equal(60, releases[1] - releases[0]);
        Assert.Equal(releases[1] + 300, comp.nextSpawnTick);
        Assert.All(comp.spawnedPawns, pawn =>
        {
            // Each released pawn is spawned within 2 cells of the building, is an adult
            // TestAnimalKind of the player faction, and is in the FriendlyManhunter mental state.
            Assert.True(pawn.Spawned && pawn.Position.DistanceTo(spawner.Position) <= 2);
            Assert.Equal((DevelopmentalStage.Adult, Faction.OfPlayer, "TestAnimalKind"), (pawn.DevelopmentalStage, pawn.Faction, pawn.kindDef.defName));
            Assert.IsType<FriendlyManhunter>(pawn.MentalState);
        });
        // The sound plays once per release.
        Assert.Equal(2, SoundStarter.Played.Count(s => s.defName == "TestSound"));

        // With both slots filled, 400 more ticks add no pawn.
        Game.Tick(400);
        Assert.Equal(2, comp.spawnedPawns.Count);
        comp.spawnedPawns[0].Destroy(DestroyMode.KillFinalize);
        // Right after one pawn is killed, the text still reads 2 / 2. Within 61 ticks a living
        // replacement brings the count of live pawns back to two.
        Assert.StartsWith("Spawned pawns: 2 / 2", comp.CompInspectStringExtra());
        Game.Tick(61);
        Assert.Equal(2, comp.spawnedPawns.Count(p => !p.Dead));
    }

    [Fact]
    public void GizmosAndInspectString()
    {
        var (_, comp) = NewSpawner();
        DebugSettings.ShowDevGizmos = false;
        Assert.Empty(comp.CompGetGizmosExtra());
        // With 10 ticks left, the text shows 0.2 seconds; once they pass, it reads Can spawn now.
        Assert.Equal("Spawned pawns: 0 / 2" + Environment.NewLine + "Next spawn possible in 0.2 seconds", comp.CompInspectStringExtra());
        Game.Tick(10);
        Assert.EndsWith("Can spawn now", comp.CompInspectStringExtra());
        DebugSettings.ShowDevGizmos = true;
        comp.CompGetGizmosExtra().Cast<Command_Action>().First(g => g.defaultLabel == "DEV: Try spawn now").action();
        // The gizmos are read while dev gizmos are on, since that gives three entries. The setting
        // is turned off again at once because DebugSettings is global and shared with the other
        // tests.
        var gizmos = comp.CompGetGizmosExtra().Cast<Command_Action>().ToList();
        DebugSettings.ShowDevGizmos = false;
        Assert.Single(comp.spawnedPawns);
        Assert.Equal(3, gizmos.Count);
        Assert.Equal("Select all spawned pawns", gizmos[0].defaultLabel);
        gizmos[0].action();
        Assert.Equal(comp.spawnedPawns, Find.Selector.SelectedObjects);
        // The third gizmo's action removes the spawned pawn from the map within one tick.
        gizmos[2].action();
        Game.Tick(1);
        Assert.False(comp.spawnedPawns[0].Spawned);
    }

    [Fact]
    public void SaveLoadKeepsStateAndDestroyingSendsPawnsAway()
    {
        var (spawner, comp) = NewSpawner();
        while (comp.spawnedPawns.Count == 0) Game.Tick(1);
        var data = Scribe.Save(spawner.ExposeData);
        var loaded = ThingMaker.MakeThing(spawner.def);
        Scribe.Load(data, loaded.ExposeData);
        var loadedComp = ((ThingWithComps)loaded).GetComp<CompFriendlyPawnSpawner>();
        // The fresh copy loaded from the saved data must have the same next spawn tick and the
        // same pawn list, with pawnsToSpawn at 1.
        Assert.Equal((comp.nextSpawnTick, 1), (loadedComp.nextSpawnTick, loadedComp.pawnsToSpawn));
        Assert.Equal(comp.spawnedPawns, loadedComp.spawnedPawns);

        var pawn = comp.spawnedPawns[0];
        // Destroying the spawner sends its pawns away; one tick later they are no longer spawned.
        spawner.Destroy();
        Game.Tick(1);
        Assert.False(pawn.Spawned);
    }

    [Fact]
    public void FriendlyManhunterIsHostileOnlyToItsFactionsEnemies()
    {
        var map = Game.NewMap();
        var manhunter = Game.Spawn<Pawn>("TestAnimal", map, 1, 1, Faction.OfPlayer);
        manhunter.mindState.mentalStateHandler.TryStartMentalState(ScaledWorldDefOf.SW_FriendlyManhunter);
        var colonist = Game.Spawn<Pawn>("TestHuman", map, 2, 2, Faction.OfPlayer);
        var raider = Game.Spawn<Pawn>("TestHuman", map, 3, 3, Game.Enemy);
        // Hostility is checked in both directions: with the enemy raider it holds both ways, and
        // with the player colonist it holds neither way.
        Assert.True(manhunter.HostileTo(raider) && raider.HostileTo(manhunter));
        Assert.False(manhunter.HostileTo(colonist) || colonist.HostileTo(manhunter));
    }

    [Fact]
    public void SeverityChangesEachTickByTheRate()
    {
        var pawn = Game.Spawn<Pawn>("TestAnimal", Game.NewMap(), 1, 1);
        var falling = pawn.health.AddHediff(Game.Def<HediffDef>("TestHediff"));
        var checkedNaN = pawn.health.AddHediff(Game.Def<HediffDef>("CheckSeverityNaN"));
        Game.Tick(3);
        // TestHediff falls to 0.2 after 3 ticks. CheckSeverityNaN had its rate clamped to 0 at
        // load, so its severity stays at 1.
        Assert.Equal(0.2f, falling.Severity, 4);
        Assert.Equal(1f, checkedNaN.Severity);
    }
}
