/*
 * Extra settings for a gas def, read by PatchGasBlocksTurrets through blockTurretTracking and by
 * PatchGasAffectsAccuracy, which lowers a shot's factorFromCoveringGas to accuracyPenalty when the
 * factor is higher.
 */
using System.Collections.Generic;
using Verse;

namespace ScaledWorld.DefModExtensions
{
    public class ExtraGasData : DefModExtension
    {
        // will this block turret targeting
        public bool blockTurretTracking;

        // 1 - 0.5 = 0.5 (50%) lower chance they'll see their target
        public float accuracyPenalty;

        public override IEnumerable<string> ConfigErrors()
        {
            foreach (var err in base.ConfigErrors())
            {
                yield return err;
            }
            // Out-of-range values are clamped to 0 or 1 and reported as one config error.
            if (accuracyPenalty > 1f)
            {
                accuracyPenalty = 1f;
                yield return "accuracyPenalty can't be bigger than 1";
            }
            else if (accuracyPenalty < 0f)
            {
                accuracyPenalty = 0f;
                yield return "accuracyPenalty can't be smaller than 0";
            }
        }
    }
}
