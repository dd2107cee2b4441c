/*
 * Checks what loading the mod leaves behind: its Harmony patches, the MVCF ranged-animal feature,
 * DefOf fields, Multiplayer sync registration and Giddy-up detection. It also checks the config
 * errors that deliberately invalid Check defs report, and the values those defs are clamped to.
 * Every check reads Game.LoadErrors, because NewMap clears the live log.
 */
using HarmonyLib;
using Multiplayer.API;
using RimWorld;
using ScaledWorld.Comps;
using ScaledWorld.DefModExtensions;
using ScaledWorld.Hediffs;
using UnityEngine;
using Verse;
using Xunit;

namespace ScaledWorld.Tests;

public class LoadTests
{
    [Fact]
    public void ModLoadAppliesPatchesFlagsDefOfsAndSync()
    {
        // The only errors allowed are the expected ones from the Check defs and the
        // severityPerTick check; any other load error fails the test.
        Assert.DoesNotContain(Game.LoadErrors, e => !e.StartsWith("Config error in Check") && !e.StartsWith("severityPerTick"));
        var patched = Harmony.GetAllPatchedMethods().Where(m => Harmony.GetPatchInfo(m).Owners.Contains("ScaledWorld.Abilities.harmony")).ToList();
        // Exactly three methods carry patches under this Harmony id, and two of them are named
        // here.
        Assert.Equal(3, patched.Count);
        Assert.Contains(patched, m => m.Name == nameof(MassUtility.Capacity));
        Assert.Contains(patched, m => m.Name == nameof(ShotReport.HitReportFor));
        Assert.True(MVCF.MVCF.Features.RangedAnimals);
        Assert.Same(Game.Def<HediffDef>("SW_CoveredInGas"), ScaledWorldDefOf.SW_CoveredInGas);
        Assert.Same(Game.Def<MentalStateDef>("SW_FriendlyManhunter"), ScaledWorldDefOf.SW_FriendlyManhunter);
        // SyncMethods is filled only by RegisterAll, so finding these methods shows that the mod
        // registered its assembly.
        Assert.Contains(MP.SyncMethods, m => m.Name == "DevSpawnPawn");
        Assert.Contains(MP.SyncMethods, m => m.Name == "DevForcePawnsLeaveMap");
        // UsingGiddyUp must follow the active mod list, which Game set to include Giddy-up before
        // loading.
        Assert.Equal(ModsConfig.ActiveModsInLoadOrder.Any(m => m.PackageId == "exampleauthor.giddyup"), ScaledWorldMod.UsingGiddyUp);
        Assert.True(ScaledWorldMod.UsingGiddyUp);
    }

    /// <summary>
    /// Matches only errors for that exact def, so a message from another Check def cannot satisfy
    /// the assertion.
    /// </summary>
    static bool Reported(string defName, string text) => Game.LoadErrors.Any(e => e.StartsWith($"Config error in {defName}:") && e.Contains(text));

    [Fact]
    public void ExtensionChecksReportAndClamp()
    {
        Assert.True(Reported("CheckBurst", "burstShotCount"));
        // After reporting a bad burst count, the extension is left with burstShotCount 1.
        Assert.Equal(1, Game.Def<VFECore.Abilities.AbilityDef>("CheckBurst").GetModExtension<Abilities.AbilityExtension_BurstShot>().burstShotCount);
        Assert.True(Reported("CheckSmokeNoGas", "gasDef must be specified"));
        Assert.True(Reported("CheckSmokeNotGas", "gasDef must have gas specified"));
        Assert.True(Reported("CheckCapacity", "value is -5"));
        // A capacity of -5 is reported and then clamped to 0.
        Assert.Equal(0f, Game.Def<ThingDef>("CheckCapacity").GetModExtension<CustomCaravanCapacity>().value);
        Assert.True(Reported("CheckPenaltyHigh", "bigger than 1"));
        // accuracyPenalty is clamped into the range 0 to 1: a value too high becomes 1, and one
        // too low becomes 0.
        Assert.Equal(1f, Game.Def<ThingDef>("CheckPenaltyHigh").GetModExtension<ExtraGasData>().accuracyPenalty);
        Assert.True(Reported("CheckPenaltyLow", "smaller than 0"));
        Assert.Equal(0f, Game.Def<ThingDef>("CheckPenaltyLow").GetModExtension<ExtraGasData>().accuracyPenalty);
    }

    [Fact]
    public void SpawnerAndSeverityChecksReportAndClamp()
    {
        Assert.True(Reported("CheckSpawnerEmpty", "possiblePawns is empty"));
        Assert.True(Reported("CheckSpawnerBad", "has weight of 0"));
        var props = (CompProperties_FriendlyPawnSpawner)Game.Def<ThingDef>("CheckSpawnerBad").comps[0];
        // A weight of 0 is raised to Mathf.Epsilon rather than dropped, so the single pawn entry
        // stays. pawnsPerSpawn stays 1 to 2, and a ticksBetweenSpawns minimum of 0 becomes 1.
        Assert.Equal(Mathf.Epsilon, props.possiblePawns.Single().Value);
        Assert.Equal((1, 2), (props.pawnsPerSpawn.min, props.pawnsPerSpawn.max));
        Assert.True(Reported("CheckSpawnerBad", "ticksBetweenSpawns is 0"));
        Assert.Equal(1, props.ticksBetweenSpawns.min);
        Assert.Contains(Game.LoadErrors, e => e.Contains("severityPerTick must be a finite number"));
        // A NaN severityPerTick is reported and replaced with 0.
        Assert.Equal(0f, ((HediffCompProperties_SeverityPerTick)Game.Def<HediffDef>("CheckSeverityNaN").comps[0]).severityPerTick);
    }
}
