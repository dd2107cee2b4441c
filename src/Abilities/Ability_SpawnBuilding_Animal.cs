/*
 * Animal version of the building-spawn ability that adds its own cell checks to targeting.
 * IsTargetValid rejects a cell that is fogged, out of sight when the def requires sight, holding a
 * filling edifice, a building or a tree, not walkable, or on terrain that cannot support the
 * building from AbilityExtension_Building, and it can show a reject message for each failure.
 * ValidateTarget runs these checks before the base check, and CanHitTarget runs them after it.
 */
using System.Runtime.CompilerServices;
using RimWorld;
using RimWorld.Planet;
using VFECore.Abilities;
using Verse;

namespace ScaledWorld.Abilities;

public class Ability_SpawnBuilding_Animal : Ability_SpawnBuilding
{
    public override bool AutoCast => this.ShouldAutoCast();
    public override bool ShowGizmoOnPawn() => this.ShouldShowGizmo();

    public override void Cast(params GlobalTargetInfo[] targets)
    {
        base.Cast(targets);
        this.CleanupGiddyUpStuff();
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

    
    public override bool ValidateTarget(LocalTargetInfo target, bool showMessages = true)
    {
        // The own checks come first, so their messages show, and the base check is skipped
        // whenever they fail.
        return IsTargetValid(target, showMessages) && base.ValidateTarget(target, showMessages);
    }


    public override bool CanHitTarget(LocalTargetInfo target)
    {
        // The base check runs first, and the own checks never post messages here.
        return base.CanHitTarget(target) && IsTargetValid(target, false);
    }

    public bool IsTargetValid(LocalTargetInfo target, bool showMessages = true)
    {
        var loc = target.Cell;
        var map = pawn.Map;
        
        if (loc.Fogged(map))
        {
            if (showMessages)
            {
                Messages.Message("SW_CellIsFogged".Translate().CapitalizeFirst(), GetLookTargets(), MessageTypeDefOf.RejectInput, false);
            }
            return false;
        }

        if (def.requireLineOfSight && !GenSight.LineOfSight(pawn.Position, loc, map))
        {
            if (showMessages)
            {
                Messages.Message("SW_PawnCantSeeCell".Translate(pawn).CapitalizeFirst(), GetLookTargets(), MessageTypeDefOf.RejectInput, false);
            }
            return false;
        }
        // Any edifice whose def has fillage other than None blocks the cell.
        if (loc.GetEdifice(map) is { def.Fillage: not FillCategory.None } edifice)
        {
            if (showMessages)
            {
                Messages.Message("SW_CellMustBeEmpty_CoveredBy".Translate(edifice), GetLookTargets(), MessageTypeDefOf.RejectInput, false);
            }
            return false;
        }
        foreach (var t in loc.GetThingList(map))
        {
            // Things that are neither buildings nor tree plants are skipped, so items, pawns and
            // non-tree plants do not block the cell.
            if (t is not Building && (t.def.category != ThingCategory.Plant || t.def.plant?.IsTree != true))
                continue;
            
            if (showMessages)
            {
                Messages.Message("SW_CellMustBeEmpty_CoveredBy".Translate(t), GetLookTargets(), MessageTypeDefOf.RejectInput, false);
            }
            return false;
        }
        if (!loc.Walkable(map))
        {
            if (showMessages)
            {
                Messages.Message("SW_MustBeWalkable".Translate(), GetLookTargets(), MessageTypeDefOf.RejectInput, false);
            }
            return false;
        }

        // A def without the extension or without a building fails every cell.
        var building = def.GetModExtension<AbilityExtension_Building>()?.building;
        if (building == null)
        {
            if (showMessages)
            {
                Messages.Message("SW_NoBuildingDefined".Translate(), GetLookTargets(), MessageTypeDefOf.RejectInput, false);
            }
            return false;
        }

        // The cell's terrain must offer the affordance the building needs.
        var needTerrain = building.GetTerrainAffordanceNeed();
        if (!loc.SupportsStructureType(map, needTerrain))
        {
            if (showMessages)
            {
                Messages.Message("SW_TerrainCannotSupportBuilding".Translate(needTerrain), GetLookTargets(), MessageTypeDefOf.RejectInput, false);
            }
            return false;
        }
        return true;

        // Local helper that points each message at the target cell on the caster's map.
        [MethodImpl(MethodImplOptions.AggressiveInlining)] LookTargets GetLookTargets() => new LookTargets(target.Cell, map);
    }
    
    
}
