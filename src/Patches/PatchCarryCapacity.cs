/*
 * Harmony prefix on MassUtility.Capacity: for a pawn whose def has CustomCaravanCapacity, the
 * capacity is that value outright and the original body is skipped; other pawns run the original.
 */
using HarmonyLib;
using RimWorld;
using ScaledWorld.DefModExtensions;
using System.Text;
using Verse;

namespace ScaledWorld.Patches
{
    [HarmonyPatch(typeof(MassUtility), nameof(MassUtility.Capacity))]
    public static class PatchCarryCapacity
    {
        public static bool Prefix(Pawn p, StringBuilder explanation, ref float __result)
        {
            var extension = p.def.GetModExtension<CustomCaravanCapacity>();
            if (extension == null)
            {
                return true; // continue running code
            }

            __result = extension.value;

            if (explanation != null)
            {
                // Starts a new line only when the explanation already has text.
                if (explanation.Length > 0)
                {
                    explanation.AppendLine();
                }
                explanation.Append("  - " + p.LabelShortCap + ": " + __result.ToStringMassOffset());
            }

            return false; // skip the body of the method
        }
    }
}
