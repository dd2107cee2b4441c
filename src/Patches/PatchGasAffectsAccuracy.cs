/*
 * Harmony transpiler on ShotReport.HitReportFor that lets gases with ExtraGasData reduce shot
 * accuracy. It scans the method's IL once. Before a sequence that loads the ShotReport local and
 * the constant 0.7, it inserts a guard that skips that sequence when factorFromCoveringGas is
 * already at or below 0.7. At the next MoveNext call it inserts a per-cell gas check, after which
 * every remaining instruction passes through unchanged. It relies on local 0 holding the
 * ShotReport and local 3 holding the cell enumerator.
 */
using HarmonyLib;
using RimWorld;
using ScaledWorld.DefModExtensions;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Verse;

namespace ScaledWorld.Patches
{
    [HarmonyPatch(typeof(ShotReport), nameof(ShotReport.HitReportFor))]
    public static class PatchGasAffectsAccuracy
    {
        public static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instr, ILGenerator generator)
        {
            // Handles for every member the inserted IL calls or reads, resolved once per
            // transpile; factorFromCoveringGas is looked up by name.
            var moveNextMethod = AccessTools.Method(typeof(IEnumerator), nameof(IEnumerator.MoveNext));
            var currentGetter = AccessTools.PropertyGetter(typeof(IEnumerator<IntVec3>), nameof(IEnumerator<IntVec3>.Current));
            var mapGetter = AccessTools.PropertyGetter(typeof(Thing), nameof(Thing.Map));
            var getGasMethod = AccessTools.Method(typeof(GridsUtility), nameof(GridsUtility.GetGas));
            var getModExtension = AccessTools.Method(typeof(Def), nameof(Def.GetModExtension)).MakeGenericMethod(typeof(ExtraGasData));
            var defField = AccessTools.Field(typeof(Thing), nameof(Thing.def));
            var factorFromCoveringGasField = AccessTools.Field(typeof(ShotReport), "factorFromCoveringGas");
            var gasDataAccuracyPenaltyField = AccessTools.Field(typeof(ExtraGasData), nameof(ExtraGasData.accuracyPenalty));


            // jumpToNext only marks that a brfalse.s has been seen; targetLabel keeps the label of
            // the most recent one for the guard.
            CodeInstruction jumpToNext = null;
            Label? targetLabel = null;
            bool finished = false;

            // Copied to an array so the guard match can look one instruction ahead.
            var instructions = instr.ToArray();
            for (int i = 0; i < instructions.Length; i++)
            {
                CodeInstruction ci = instructions[i];
                if (finished)
                {
                    yield return ci;
                    continue;
                }

                if (ci.opcode == OpCodes.Brfalse_S && ci.operand is Label label)
                {
                    jumpToNext = ci;
                    targetLabel = label;
                }
                else if (targetLabel != null && ci.opcode == OpCodes.Ldloca_S && ci.operand is LocalBuilder lb
                    && lb.LocalIndex == 0 && lb.LocalType == typeof(ShotReport)
                    && instructions[i + 1].opcode == OpCodes.Ldc_R4 && instructions[i + 1].operand is float fa && fa == 0.7f)
                {
                    // ble.un.s also branches on NaN, so when the factor is unordered or not above
                    // 0.7, control goes where the last brfalse.s would, skipping the matched
                    // instructions that follow this guard.
                    yield return new CodeInstruction(OpCodes.Ldloc_0);
                    yield return new CodeInstruction(OpCodes.Ldfld, factorFromCoveringGasField);
                    yield return new CodeInstruction(OpCodes.Ldc_R4, 0.7f);
                    yield return new CodeInstruction(OpCodes.Ble_Un_S, targetLabel.Value);
                }
                else if (jumpToNext != null && ci.opcode == OpCodes.Callvirt && ci.operand is MethodInfo mi && mi == moveNextMethod)
                {
                    // newLabel marks the end of the check emitted below, so every early exit
                    // still reaches the loop's branch with MoveNext's result on the stack.
                    Label newLabel = generator.DefineLabel();
                    // Two fresh locals hold the gas and its extension for the inserted check.
                    int gasLoc = generator.DeclareLocal(typeof(Gas)).LocalIndex;
                    int extensionLoc = generator.DeclareLocal(typeof(ExtraGasData)).LocalIndex;

                    // if (enumerator.MoveNext()) checks the cell it moved to, never the default
                    // Current before the first move.
                    yield return ci;
                    yield return new CodeInstruction(OpCodes.Dup);
                    yield return new CodeInstruction(OpCodes.Brfalse_S, newLabel);

                    // Gas gas = targetA.Map.GetGas(enumerator.Current);
                    yield return new CodeInstruction(OpCodes.Ldloc_3);
                    // Because this code sits at the loop's MoveNext, it runs for every cell the
                    // enumerator visits, not just once.
                    yield return new CodeInstruction(OpCodes.Callvirt, currentGetter);
                    yield return new CodeInstruction(OpCodes.Ldarg_0);
                    yield return new CodeInstruction(OpCodes.Callvirt, mapGetter);
                    yield return new CodeInstruction(OpCodes.Call, getGasMethod);
                    yield return new CodeInstruction(OpCodes.Stloc_S, gasLoc);

                    // if(gas == null) jump to last bit
                    yield return new CodeInstruction(OpCodes.Ldloc_S, gasLoc);
                    yield return new CodeInstruction(OpCodes.Brfalse_S, newLabel);

                    // ExtraGasData extension = gas.def.GetModExtension<ExtraGasData>();
                    yield return new CodeInstruction(OpCodes.Ldloc_S, gasLoc);
                    yield return new CodeInstruction(OpCodes.Ldfld, defField);
                    yield return new CodeInstruction(OpCodes.Callvirt, getModExtension);
                    yield return new CodeInstruction(OpCodes.Stloc_S, extensionLoc);

                    // if(extension == null) jump to last bit
                    yield return new CodeInstruction(OpCodes.Ldloc_S, extensionLoc);
                    yield return new CodeInstruction(OpCodes.Brfalse_S, newLabel);

                    // if (ret.factorFromCoveringGas <= ext.accuracyPenalty) jump next
                    yield return new CodeInstruction(OpCodes.Ldloc_0);
                    yield return new CodeInstruction(OpCodes.Ldfld, factorFromCoveringGasField);
                    yield return new CodeInstruction(OpCodes.Ldloc_S, extensionLoc);
                    yield return new CodeInstruction(OpCodes.Ldfld, gasDataAccuracyPenaltyField);
                    // Example: factor 1.0 with penalty 0.5 becomes 0.5, while factor 0.3 with
                    // penalty 0.5 stays 0.3, so across cells the lowest value wins.
                    yield return new CodeInstruction(OpCodes.Ble_Un_S, newLabel);

                    // ret.factorFromCoveringGas = ext.accuracyPenalty;
                    yield return new CodeInstruction(OpCodes.Ldloca_S, 0); // ShotReport as struct!
                    yield return new CodeInstruction(OpCodes.Ldloc_S, extensionLoc);
                    yield return new CodeInstruction(OpCodes.Ldfld, gasDataAccuracyPenaltyField);
                    yield return new CodeInstruction(OpCodes.Stfld, factorFromCoveringGasField);

                    // The labelled nop gives every early exit a target without moving a label
                    // already on the next original instruction.
                    var last = new CodeInstruction(OpCodes.Nop);
                    last.labels.Add(newLabel);
                    yield return last;

                    // Only the first MoveNext after a brfalse.s is rewritten; no further matches
                    // are searched for.
                    finished = true;
                    continue;
                }
                yield return ci;
            }
        }
    }
}
