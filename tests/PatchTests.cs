/*
 * Tests the mod's patches on game code: carry capacity taken from a def extension, accuracy
 * lowered by gas lying between shooter and target, and turrets that cannot pick targets through
 * gas that blocks sight.
 */
using System.Text;
using RimWorld;
using Verse;
using Verse.AI;
using Xunit;

namespace ScaledWorld.Tests;

public class PatchTests
{
    [Fact]
    public void CarryCapacityComesFromTheExtension()
    {
        var map = Game.NewMap();
        var strong = Game.Spawn<Pawn>("TestStrongAnimal", map, 1, 1);
        var explanation = new StringBuilder("base");
        // The strong animal's 200 comes from the extension, which also appends its own labelled
        // line to the explanation. TestAnimal gets 70 with no extension.
        Assert.Equal(200f, MassUtility.Capacity(strong, explanation));
        Assert.Equal("base" + Environment.NewLine + "  - Strong animal: " + 200f.ToStringMassOffset(), explanation.ToString());
        Assert.Equal(70f, MassUtility.Capacity(Game.Spawn<Pawn>("TestAnimal", map, 2, 2)));
    }

    [Theory]
    [InlineData(new string[0], 1f)]
    [InlineData(new[] { "GasPlain" }, 0.7f)]
    [InlineData(new[] { "GasPenalty" }, 0.2f)]
    [InlineData(new[] { "GasPlain", "GasPenalty" }, 0.2f)]
    [InlineData(new[] { "GasNoBlock", "GasPlain" }, 0.5f)]
    public void GasOnTheLineLowersAccuracy(string[] gases, float factor)
    {
        var map = Game.NewMap();
        var shooter = Game.Spawn<Pawn>("TestAnimal", map, 2, 5);
        var target = Game.Spawn<Pawn>("TestAnimal", map, 10, 5);
        // Gases go on row 5 at x = 4, 6, …, between the shooter at (2, 5) and the target at (10,
        // 5).
        for (int i = 0; i < gases.Length; i++) Game.Spawn<Thing>(gases[i], map, 4 + 2 * i, 5);
        Game.Spawn<Thing>("GasPenalty", map, 0, 0); // off the line, in the enumerator's default cell
        var report = ShotReport.HitReportFor(shooter, null, target);
        // The factors do not multiply. GasPlain alone gives 0.7 and GasPenalty alone gives 0.2,
        // and both together give 0.2, not 0.14.
        Assert.Equal(factor, report.factorFromCoveringGas);
        // The total scales the no-gas chance by the gas factor. With GasPlain this is 0.92 × 0.7 =
        // 0.644, compared to 4 decimal places.
        Assert.Equal((1f - 0.08f) * factor, report.TotalEstimatedHitChance, 4);
    }

    [Theory]
    [InlineData(null, true)]
    [InlineData("GasNoBlock", true)]
    [InlineData("GasPenalty", false)]
    public void BlockingGasHidesTargetsFromTurrets(string gas, bool found)
    {
        var map = Game.NewMap();
        var turret = Game.Spawn<Building>("TestTurret", map, 2, 5, Faction.OfPlayer);
        var enemy = Game.Spawn<Pawn>("TestAnimal", map, 8, 5, Game.Enemy);
        if (gas != null) Game.Spawn<Thing>(gas, map, 5, 5);
        // The gas at (5, 5) sits between the turret at (2, 5) and the enemy at (8, 5). GasNoBlock
        // leaves the enemy as the chosen target, while GasPenalty hides it, so no target is found.
        Assert.Equal(found ? enemy : null, AttackTargetFinder.BestAttackTarget(turret, 20f));
    }
}
