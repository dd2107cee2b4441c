/*
 * Harmony postfix that stops a target search from seeing through gas whose ExtraGasData sets
 * blockTurretTracking.
 */
using HarmonyLib;
using RimWorld;
using ScaledWorld.DefModExtensions;
using System.Reflection;
using Verse;
using Verse.AI;

namespace ScaledWorld.Patches
{
    [HarmonyPatch]
    public static class PatchGasBlocksTurrets
    {
        /// <summary>
        /// Picks the first nested type of AttackTargetFinder that declares a bool method taking one
        /// IntVec3, and patches that method.
        /// </summary>
        public static MethodBase TargetMethod()
        {
            MethodBase target = null;
            AccessTools.FirstInner(typeof(AttackTargetFinder), (System.Type t) =>
            {
                target = AccessTools.FirstMethod(t, (MethodInfo x) =>
                    x.ReturnType == typeof(bool)
                    && x.GetParameters().Length == 1
                    && x.GetParameters()[0].ParameterType == typeof(IntVec3)
                );
                return target != null;
            });
            return target;
        }

        public static void Postfix(IntVec3 vec3, ref bool __result, Thing ___searcherThing)
        {
            // Only true results are examined, so this can block a cell but never unblock one;
            // ___searcherThing is read from the patched instance's field.
            if (!__result)
            {
                return;
            }

            var gasDef = vec3.GetGas(___searcherThing.Map)?.def;
            var extension = gasDef?.GetModExtension<ExtraGasData>();
            if (extension == null)
            {
                return;
            }

            __result = !extension.blockTurretTracking;
        }
    }
}
