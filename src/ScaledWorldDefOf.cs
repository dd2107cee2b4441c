/*
 * RimWorld's DefOf loading fills these fields with the defs of matching names; the static
 * constructor flags access before defs are loaded.
 */
using RimWorld;
using Verse;

namespace ScaledWorld
{
    [DefOf]
    public static class ScaledWorldDefOf
    {
        public static HediffDef SW_CoveredInGas;
        public static MentalStateDef SW_FriendlyManhunter;


        static ScaledWorldDefOf()
        {
            DefOfHelper.EnsureInitializedInCtor(typeof(ScaledWorldDefOf));
        }
    }
}
