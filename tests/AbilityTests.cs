/*
 * Tests the abilities that the mod grants to an animal when it spawns: their verbs and managed
 * verbs, the auto-cast and gizmo rules, and the smoke, projectile, expanding, AOE, burst, building
 * and mounted-rider casts. Most tests build a fresh map with Game.NewMap and spawn a player
 * TestAbilityAnimal at (5, 5). They look each ability up by def name and cast it through
 * CreateCastJob. Effects are checked right after the call, or after Game.Tick where the result
 * lands later.
 */
using MVCF.Utilities;
using RimWorld;
using RimWorld.Planet;
using ScaledWorld.Abilities;
using VFECore.Abilities;
using Verse;
using Verse.AI;
using Xunit;

namespace ScaledWorld.Tests;

public class AbilityTests
{
    static IntVec3 C(int x, int z) => new(x, 0, z);
    static Pawn Animal(Map map, Faction faction) => Game.Spawn<Pawn>("TestAbilityAnimal", map, 5, 5, faction);
    /// <summary>
    /// Single throws when the def name matches none of the learned abilities or more than one, so a
    /// misspelt name fails the test instead of picking an ability at random.
    /// </summary>
    static Ability Of(Pawn pawn, string defName) => pawn.GetComp<CompAbilitiesAutoGrant>().LearnedAbilities.Single(a => a.def.defName == defName);
    /// <summary>
    /// CreateCastJob takes global targets, so the cell is wrapped together with the caster's own
    /// map.
    /// </summary>
    static void Cast(Ability ability, IntVec3 cell) => ability.CreateCastJob(new GlobalTargetInfo(cell, ability.pawn.Map));

    [Fact]
    public void SpawnGrantsAbilitiesAndRegistersTheirVerbs()
    {
        var animal = Animal(Game.NewMap(), Faction.OfPlayer);
        var learned = animal.GetComp<CompAbilitiesAutoGrant>().LearnedAbilities;
        // Nine is the number of abilities the test animal is granted on spawn, and each one must
        // get an animal cast verb that has a standard command.
        Assert.Equal(9, learned.Count);
        Assert.All(learned, a => Assert.True(a.GetVerb is Verb_CastAbility_Animal && a.GetVerb.verbProps.hasStandardCommand));
        // Verbs are compared in order, so the managed verbs must follow the order of the learned
        // abilities.
        Assert.Equal(learned.Select(a => a.GetVerb), animal.Manager().ManagedVerbs.Select(v => v.Verb));
        var shoot = Of(animal, "TestShoot");
        var managed = Assert.IsType<ManagedVerb_Animal>(shoot.GetVerb.ManagedVerb());
        // A managed animal verb shows no gizmos of its own. It turns available only while the
        // targeter's source is this ability, or while auto-cast is on.
        Assert.Empty(managed.GetGizmos(animal));
        Assert.False(managed.Available());
        Find.Targeter.targetingSource = shoot;
        Assert.True(managed.Available());
        Find.Targeter.targetingSource = null;
        shoot.autoCast = true;
        Assert.True(managed.Available() && shoot.GetVerb.Available());
        Cast(shoot, C(9, 5));
        // After one cast, the managed verb and the raw verb both report unavailable in the same
        // tick.
        Assert.False(managed.Available() || shoot.GetVerb.Available());
    }

    [Fact]
    public void AutoCastAndGizmoRules()
    {
        var map = Game.NewMap();
        var animal = Animal(map, Faction.OfPlayer);
        var shoot = Of(animal, "TestShoot");
        var wildShoot = Of(Animal(map, null), "TestShoot");
        Assert.False(shoot.AutoCast);
        shoot.autoCast = true;
        // A wild animal, whose faction is null, auto-casts without the flag being set. Once it is
        // despawned it no longer does.
        Assert.True(shoot.AutoCast && wildShoot.AutoCast);
        wildShoot.pawn.DeSpawn();
        Assert.False(wildShoot.AutoCast);

        // TestShoot is hidden on an undrafted player animal while TestSmoke still shows. The steps
        // below then walk through drafted, secure slave, insecure slave, an enemy host faction and
        // the friendly manhunter state, in that order.
        Assert.False(shoot.ShowGizmoOnPawn());
        Assert.True(Of(animal, "TestSmoke").ShowGizmoOnPawn());
        animal.Drafted = true;
        Assert.True(shoot.ShowGizmoOnPawn());
        animal.guest.IsSlave = true;
        Assert.True(shoot.ShowGizmoOnPawn());
        animal.guest.SlaveIsSecure = false;
        Assert.False(shoot.ShowGizmoOnPawn());
        animal.guest.IsSlave = false;
        animal.guest.HostFaction = Game.Enemy;
        Assert.False(shoot.ShowGizmoOnPawn());
        animal.guest.HostFaction = null;
        animal.mindState.mentalStateHandler.TryStartMentalState(ScaledWorldDefOf.SW_FriendlyManhunter);
        Assert.False(shoot.ShowGizmoOnPawn());
    }

    [Fact]
    public void SmokeFillsTheScaledRange()
    {
        var map = Game.NewMap();
        var animal = Animal(map, Faction.OfPlayer);
        // The broken smoke def logs the missing-extension error and spawns no gas at all, so the
        // count below covers TestSmoke alone.
        Cast(Of(animal, "TestSmokeBroken"), animal.Position);
        Assert.Contains(Log.Errors, e => e.Contains("doesn't have AbilityExtension_Gas"));
        Assert.Empty(map.things.OfType<Gas>());
        Cast(Of(animal, "TestSmoke"), animal.Position);
        // One gas per cell within radius 4 of the animal, centre included. (9, 5) is 4 cells east
        // and gets gas; (10, 5) is 5 cells away and gets none.
        Assert.Equal(GenRadial.RadialCellsAround(animal.Position, 4f, true).Count(), map.things.OfType<Gas>().Count());
        Assert.NotNull(C(9, 5).GetGas(map));
        Assert.Null(C(10, 5).GetGas(map));
    }

    [Fact]
    public void ProjectileAbilityShootsAndHoldsStanceForExpandables()
    {
        var map = Game.NewMap();
        var animal = Animal(map, Faction.OfPlayer);
        var target = Game.Spawn<Pawn>("TestAnimal", map, 9, 5, Game.Enemy);
        var shoot = Of(animal, "TestShoot");
        // The target here is a thing rather than a cell. The spawned AbilityProjectile must carry
        // the ability that shot it, and five ticks later the target has lost 10 hit points.
        shoot.CreateCastJob(new GlobalTargetInfo(target));
        Assert.Same(shoot, map.things.OfType<AbilityProjectile>().Single().ability);
        Game.Tick(5);
        Assert.Equal(90, target.HitPoints);

        Cast(Of(animal, "TestExpanding"), C(5, 9));
        var aoe = map.things.OfType<Projectile_AOE>().Single();
        var stance = Assert.IsType<Stance_ExpandableProjectile>(animal.stances.curStance);
        // The expanding cast sets maxRange 3 on its Projectile_AOE and puts the caster in a stance
        // that lists the projectile. The stance gives way to Stance_Mobile one tick after the
        // projectile despawns.
        Assert.Equal((3f, 20 * 2 + 20), (aoe.maxRange, stance.ticksLeft));
        Assert.Contains(aoe, stance.projectiles);
        while (aoe.Spawned) Game.Tick(1);
        Game.Tick(1);
        Assert.IsType<Stance_Mobile>(animal.stances.curStance);
    }

    [Fact]
    public void AoeAbilityReachesTheDefRange()
    {
        var map = Game.NewMap();
        Cast(Of(Animal(map, Faction.OfPlayer), "TestAoe"), C(5, 9));
        // Without any stance override, the AOE projectile's maxRange is 6.
        Assert.Equal(6f, map.things.OfType<Projectile_AOE>().Single().maxRange);
    }

    [Fact]
    public void BurstFiresEveryShotAndSurvivesSaveLoad()
    {
        var map = Game.NewMap();
        var animal = Animal(map, Faction.OfPlayer);
        var target = Game.Spawn<Pawn>("TestAnimal", map, 12, 5, Game.Enemy);
        Cast(Of(animal, "TestBurst"), target.Position);
        Game.Tick(5);
        var loaded = new Stance_AbilityBurst();
        // The burst stance is saved and loaded into a fresh Stance_AbilityBurst after 5 ticks,
        // then swapped in. So the shots after that point come from the loaded copy, and the target
        // must still end at 70 with the caster back in Stance_Mobile.
        Scribe.Load(Scribe.Save(animal.stances.curStance.ExposeData), loaded.ExposeData);
        animal.stances.SetStance(loaded);
        Game.Tick(30);
        Assert.Equal(70, target.HitPoints);
        Assert.IsType<Stance_Mobile>(animal.stances.curStance);

        Cast(Of(animal, "TestBurstBroken"), target.Position);
        Assert.Contains(Log.Errors, e => e.Contains("doesn't have AbilityExtension_BurstShot"));
    }

    [Fact]
    public void SpawnBuildingChecksTheCell()
    {
        var map = Game.NewMap();
        var animal = Animal(map, Faction.OfPlayer);
        var build = Of(animal, "TestBuild");
        var rock = Game.Def<TerrainDef>("TestRock");
        // Rock terrain is laid at (8, 5) and (8, 6) only. (8, 6) lets the later no-building
        // refusal pass the terrain check, while (7, 7) keeps the default terrain.
        map.terrainGrid.SetTerrain(C(8, 5), rock);
        map.terrainGrid.SetTerrain(C(8, 6), rock);
        Assert.True(build.ValidateTarget(C(8, 5)));
        Cast(build, C(8, 5));
        Assert.Equal("TestBarricade", C(8, 5).GetEdifice(map).def.defName);

        // Each refusal must be silent through CanHitTarget and post exactly its message through
        // ValidateTarget. Messages.Recent is cleared first, so First is the message from this
        // call.
        void Refused(IntVec3 cell, string message, string defName = "TestBuild")
        {
            var ability = Of(animal, defName);
            Messages.Recent.Clear();
            Assert.False(ability.CanHitTarget(cell));
            Assert.Empty(Messages.Recent);
            Assert.False(ability.ValidateTarget(cell));
            Assert.Equal(message, Messages.Recent.First());
        }
        map.fogged.Add(C(5, 8));
        Refused(C(5, 8), "Cell is fogged");
        Game.Spawn<Building>("TestWall", map, 5, 3);
        // The wall at (5, 3) lies between the animal at (5, 5) and (5, 2), which blocks sight. (5,
        // 3) is itself refused because the wall covers it.
        Refused(C(5, 2), "TestAbilityAnimal can't see that cell");
        Refused(C(5, 3), "Cell must be empty, but it is covered by TestWall");
        // (8, 5) was accepted earlier but now holds the barricade that the first cast built.
        Refused(C(8, 5), "Cell must be empty, but it is covered by barricade");
        Game.Spawn<Thing>("TestTree", map, 3, 5);
        Refused(C(3, 5), "Cell must be empty, but it is covered by tree");
        Game.Spawn<Thing>("TestPost", map, 6, 6);
        Refused(C(6, 6), "Cell must be walkable");
        Refused(C(8, 6), "No building is defined for this ability", "TestBuildNothing");
        Refused(C(7, 7), "Terrain can't support the building, it needs heavy");
    }

    [Fact]
    public void RiderCastsForTheAnimalAndHandsItBack()
    {
        var map = Game.NewMap();
        var animal = Animal(map, Faction.OfPlayer);
        var rider = Game.Spawn<Pawn>("TestHuman", map, 5, 6, Faction.OfPlayer);
        var shoot = Of(animal, "TestShoot");
        Cast(shoot, C(9, 5));
        Assert.Same(animal, map.things.OfType<AbilityProjectile>().Single().launcher);
        // The cooldown is reset so that the second cast is not refused after the first.
        shoot.cooldown = 0;
        animal.jobs.StartJob(new Job(GiddyUp.ResourceBank.JobDefOf.Mounted, rider));
        Cast(shoot, C(9, 9));
        // While the animal runs the Mounted job with the rider as target, its projectiles are
        // launched by the rider, yet the ability still belongs to the animal.
        Assert.Same(rider, map.things.OfType<AbilityProjectile>().Last().launcher);
        Assert.Same(animal, shoot.pawn);
    }
}
