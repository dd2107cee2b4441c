/*
 * Configures HediffComp_SeverityPerTick with a per-tick severity change, default 0.05, and binds
 * that comp class in the constructor.
 */
using System.Collections.Generic;
using Verse;

namespace ScaledWorld.Hediffs
{
    public class HediffCompProperties_SeverityPerTick : HediffCompProperties
    {
        public float severityPerTick = 0.05f;


        public HediffCompProperties_SeverityPerTick()
        {
            compClass = typeof(HediffComp_SeverityPerTick);
        }


        public override IEnumerable<string> ConfigErrors(HediffDef parentDef)
        {
            foreach (var err in base.ConfigErrors(parentDef))
            {
                yield return err;
            }
            // NaN or infinity is reset to 0 and logged directly instead of being yielded as a
            // config error.
            if (!float.IsFinite(severityPerTick))
            {
                severityPerTick = 0f;
                Log.Error("severityPerTick must be a finite number (cannot be infinity or NaN)");
            }
        }
    }
}
