/*
 * Tests the mod's projectile classes on their own, without abilities. Launch spawns each
 * projectile on the launcher's cell and passes the target as both the used and the intended
 * target. The tests cover breath beams, an area effect that grows and fades, a gas breath that
 * covers pawns and then explodes, and a shell and a laser that each deal an extra damage.
 */
using RimWorld;
using ScaledWorld.Abilities;
using UnityEngine;
using Verse;
using Verse.Sound;
using Xunit;

namespace ScaledWorld.Tests;

public class ProjectileTests
{
    static IntVec3 C(int x, int z) => new(x, 0, z);

    static T Launch<T>(string defName, Thing launcher, LocalTargetInfo target) where T : Projectile
    {
        var projectile = (T)GenSpawn.Spawn(Game.Def<ThingDef>(defName), launcher.Position, launcher.Map);
        projectile.Launch(launcher, launcher.DrawPos, target, target, ProjectileHitFlags.IntendedTarget);
        return projectile;
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void BreathHitsItsLineButNotTheLauncherCellAndStopsAtListedThings(bool post)
    {
        var map = Game.NewMap();
        var launcher = Game.Spawn<Pawn>("TestAnimal", map, 2, 5);
        var sharing = Game.Spawn<Pawn>("TestAnimal", map, 2, 5);
        var victim = Game.Spawn<Pawn>("TestAnimal", map, 6, 5);
        var aside = Game.Spawn<Pawn>("TestAnimal", map, 6, 7);
        if (post) Game.Spawn<Thing>("TestPost", map, 4, 5);
        Launch<Projectile_BreathAttack>("TestBreathProjectile", launcher, C(9, 5));
        Game.Tick(6);
        // A pawn on the launcher's own cell and one two cells off the line both stay at 100 hit
        // points.
        Assert.Equal((100, 100, 100), (launcher.HitPoints, sharing.HitPoints, aside.HitPoints));
        // With no post, the victim at (6, 5) loses 30 within six ticks. A TestPost at (4, 5) stops
        // the breath before it reaches the victim.
        Assert.Equal(post ? 100 : 70, victim.HitPoints);
    }

    [Fact]
    public void AoeGrowsHitsClampsFadesAndEnds()
    {
        var map = Game.NewMap();
        var launcher = Game.Spawn<Pawn>("TestAnimal", map, 7, 7);
        var near = Game.Spawn<Pawn>("TestAnimal", map, 8, 7);
        var far = Game.Spawn<Pawn>("TestAnimal", map, 12, 7);
        // Advances one tick only when the game tick is odd, so the launch starts on an even tick
        // wherever earlier tests left the clock, and the two-tick radius check stays fixed.
        Game.Tick(Find.TickManager.TicksGame % 2);
        var aoe = Launch<Projectile_AOE>("TestAoeProjectile", launcher, C(7, 10));
        // maxRange is set after launch; the radius is expected to stop growing at this value.
        aoe.maxRange = 3f;
        Game.Tick(2);
        // Two ticks after launch the radius is 2. It keeps growing until doFinalAnimations turns
        // on, by which point it equals 3 and at least 15 duration steps have passed.
        Assert.Equal(2f, aoe.currentRadius, 3);
        while (!aoe.doFinalAnimations) Game.Tick(1);
        Assert.Equal(3f, aoe.currentRadius);
        Assert.True(aoe.curDuration >= 15);
        int drawCalls = Graphics.drawCalls;
        aoe.Draw();
        // Graphics.drawCalls counts draws, so one Draw call must add exactly one.
        Assert.Equal(drawCalls + 1, Graphics.drawCalls);
        int ticks = 0;
        for (; aoe.Spawned; ticks++) Game.Tick(1);
        // From the final animations it takes 11 ticks to despawn. The pawn one cell away loses 8
        // hit points in total, and the one 5 cells away, beyond the radius of 3, is untouched.
        Assert.Equal((11, 92), (ticks, near.HitPoints));
        Assert.Equal(100, far.HitPoints);
    }

    [Theory]
    [InlineData("TestGasBreath", 80)]
    [InlineData("TestGasBreathWrong", 100)]
    public void GasBreathCoversPawnsStopsAtFireAndExplodesItsLine(string defName, int hitPoints)
    {
        var map = Game.NewMap();
        var launcher = Game.Spawn<Pawn>("TestAnimal", map, 2, 5);
        var onLine = Game.Spawn<Pawn>("TestAnimal", map, 4, 5);
        var aside = Game.Spawn<Pawn>("TestAnimal", map, 4, 6);
        Game.Spawn<Thing>("TestFire", map, 6, 5);
        var beyond = Game.Spawn<Pawn>("TestAnimal", map, 8, 5);
        var breath = Launch<Projectile_BreathAttack_ExplodeWithDelay>(defName, launcher, C(10, 5));
        // After 20 ticks the breath is gone. The pawn on the line is covered in gas, but the fire
        // at (6, 5) stops the line, so the pawn at (8, 5) is not covered.
        Game.Tick(20);
        Assert.False(breath.Spawned);
        Assert.NotNull(onLine.health.hediffSet.GetFirstHediffOfDef(ScaledWorldDefOf.SW_CoveredInGas));
        Assert.Null(beyond.health.hediffSet.GetFirstHediffOfDef(ScaledWorldDefOf.SW_CoveredInGas));
        Assert.Equal((hitPoints, 100, 100, 100), (onLine.HitPoints, aside.HitPoints, beyond.HitPoints, launcher.HitPoints));
        // The Wrong def deals no damage and logs the damage worker error. The correct def takes 20
        // hit points from the pawn on the line only.
        Assert.Equal(hitPoints == 100, Log.Errors.Any(e => e.Contains("requires DamageWorker_AddInjury_SpecificCellsExplosion")));
    }

    [Fact]
    public void ExplosiveExplodesSilentlyWithRolledExtraDamages()
    {
        var map = Game.NewMap();
        SoundStarter.Played.Clear();
        var target = Game.Spawn<Pawn>("TestAnimal", map, 8, 5);
        Launch<Projectile_Explosive_ExtraDamage>("TestShell", Game.Spawn<Pawn>("TestAnimal", map, 2, 5), target);
        Game.Tick(15);
        // The target loses the shell's 10 plus 7 from the rolled extra damage, and no sound is
        // played.
        Assert.Equal(100 - 10 - 7, target.HitPoints);
        Assert.Empty(SoundStarter.Played);
    }

    [Fact]
    public void LaserExplodesAtItsHitOrDestinationWithEffect()
    {
        var map = Game.NewMap();
        var shooter = Game.Spawn<Pawn>("TestAnimal", map, 2, 5);
        var target = Game.Spawn<Pawn>("TestAnimal", map, 8, 5);
        Launch<LaserBeam_ExtraDamage>("TestLaser", shooter, target);
        Launch<LaserBeam_ExtraDamage>("TestLaser", shooter, C(2, 9));
        Game.Tick(15);
        Assert.Equal(100 - 10 - 7, target.HitPoints);
        // Effects are expected at the empty cell (2, 9) before the target's cell (8, 5), although
        // the laser at the target was launched first. Both lasers are gone after 15 ticks.
        Assert.Equal(new[] { (Game.Def<EffecterDef>("TestEffect"), C(2, 9)), (Game.Def<EffecterDef>("TestEffect"), C(8, 5)) }, map.effects);
        Assert.Empty(map.things.OfType<LaserBeam_ExtraDamage>());
    }
}
