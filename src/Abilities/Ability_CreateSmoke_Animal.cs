/*
 * Animal ability that, when cast, sets off a smoke explosion centred on the caster, using the gas
 * from the def's AbilityExtension_Gas and a radius scaled by the caster's stats. CreateCastJob
 * calls HandleGiddyUpStuff before the base job is made, and both Cast and PostCast call
 * CleanupGiddyUpStuff afterwards.
 */
using System.Linq;
using RimWorld;
using RimWorld.Planet;
using VFECore;
using VFECore.Abilities;
using Verse;

namespace ScaledWorld.Abilities;

public class Ability_CreateSmoke_Animal : VFECore.Abilities.Ability
{
    public override bool AutoCast => this.ShouldAutoCast();
    public override bool ShowGizmoOnPawn() => this.ShouldShowGizmo();


    public override void Cast(params GlobalTargetInfo[] targets)
    {
        base.Cast(targets);

        var ext = def.GetModExtension<AbilityExtension_Gas>();
        // The same check as the extension's ConfigErrors, repeated here so a bad def only logs an
        // error instead of creating no cloud silently.
        if (ext?.gasDef?.gas == null)
            Log.Error($"{CasterPawn} tried to use {nameof(Ability_CreateSmoke_Animal)}, but it doesn't have {nameof(AbilityExtension_Gas)} or has incorrect {nameof(AbilityExtension_Gas.gasDef)}");
        else
            CreateSmoke(ext);

        this.CleanupGiddyUpStuff();
    }

    public virtual void CreateSmoke(AbilityExtension_Gas gas)
    {
        // The targets are not used: the cloud always forms at the caster's position on its held
        // map.
        GenExplosion.DoExplosion(CasterPawn.Position, CasterPawn.MapHeld, GetRangeForPawn(), DamageDefOf.Smoke, null, -1, -1, Projectile_Explosive_ExtraDamage.noSound, null, null, null,
            gas.gasDef, 1f);
    }

    public override float GetRangeForPawn()
    {
        // Starts from def.range and multiplies in stat value × factor for each entry; e.g. range 4
        // with one factor of stat 1.5 and value 1 gives 6, and no factors leave 4.
        return def.rangeStatFactors.Aggregate(def.range, (current, statFactor) => current * (pawn.GetStatValue(statFactor.stat) * statFactor.value));
    }


    public override void CreateCastJob(params GlobalTargetInfo[] targets)
    {
        this.HandleGiddyUpStuff();
        base.CreateCastJob(targets);
    }

    public override void PostCast(params GlobalTargetInfo[] targets)
    {
        this.CleanupGiddyUpStuff();
        base.PostCast(targets);
    }
}
