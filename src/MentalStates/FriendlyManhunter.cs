/*
 * A manhunter state whose forced hostility covers only factions and things that are hostile to the
 * pawn's own faction.
 */
using RimWorld;
using Verse;
using Verse.AI;

namespace ScaledWorld.MentalStates
{
    public class FriendlyManhunter : MentalState_Manhunter
    {
        public override bool ForceHostileTo(Faction faction)
        {
            return faction.HostileTo(pawn.Faction);
        }

        public override bool ForceHostileTo(Thing t)
        {
            return t.HostileTo(pawn.Faction);
        }
    }
}
