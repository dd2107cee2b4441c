/*
 * Extension helpers that decide whether an ability auto-casts or shows its gizmo, based on whether
 * its pawn is under player control. They also swap the ability's pawn between a mount and its
 * rider when Giddy-Up support is on. Calling HandleGiddyUpStuff and then CleanupGiddyUpStuff puts
 * the mount back as the pawn, because the rider is humanlike.
 */
using VFECore.Abilities;
using UnityEngine;
using Verse;

namespace ScaledWorld.Abilities;

public static class DragonAbilityExtensions
{
    public static bool ShouldAutoCast(this Ability ability)
    {
        if (!ability.pawn.Spawned)
        {
            return false;
        }

        // Pawns outside player control ignore the player's toggle and use CanAutoCast, while
        // player pawns follow the autoCast toggle.
        if (!ability.pawn.IsColonistOrAnimalPlayerControlled())
        {
            return ability.CanAutoCast;
        }
        return ability.autoCast;
    }
    
    public static bool ShouldShowGizmo(this Ability ability)
    {
        return ability.pawn.IsColonistOrAnimalPlayerControlled() && (ability.def.showUndrafted || ability.pawn.Drafted);
    }


    public static bool IsColonistOrAnimalPlayerControlled(this Pawn pawn)
    {
        // A player-faction pawn counts only if it is spawned and not in a mental state, and it
        // must either have no host faction or be a slave whose slavery is secure.
        return pawn != null && pawn.Spawned && pawn.Faction is { IsPlayer: true }
            && (!pawn.IsSlave || pawn.guest.SlaveIsSecure)
            && pawn.MentalStateDef == null
            && (pawn.HostFaction == null || pawn.IsSlave);
    }
    public static void HandleGiddyUpStuff(this Ability ability)
    {
        // Only a non-humanlike holder is swapped, so the rider acts as the caster; with no rider,
        // the mount stays the pawn.
        if (ScaledWorldMod.UsingGiddyUp && !ability.pawn.RaceProps.Humanlike && ability.holder is Pawn horse) 
        {
            var rider = ScaledWorld.Compat.GiddyUpCore.TryGetMountingPawn(ability.pawn);
            ability.pawn = rider ?? horse;
        }
    }
    
    public static void CleanupGiddyUpStuff(this Ability ability)
    {
        if (ScaledWorldMod.UsingGiddyUp && ability.pawn.RaceProps.Humanlike && ability.holder is Pawn horse)
        {
            // A humanlike pawn here is the rider set by HandleGiddyUpStuff, so the holding mount
            // is restored.
            ability.pawn = horse;
        }
    }
}
