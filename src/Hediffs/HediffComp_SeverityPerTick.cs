/*
 * Adds Props.severityPerTick to the hediff's severity adjustment on each post-tick call, after the
 * base comp's own change; e.g. 0.05 over 20 calls adds 1.
 */
using Verse;

namespace ScaledWorld.Hediffs
{
    public class HediffComp_SeverityPerTick : HediffComp
    {
        public new HediffCompProperties_SeverityPerTick Props => (HediffCompProperties_SeverityPerTick)props;


        public override void CompPostTick(ref float severityAdjustment)
        {
            base.CompPostTick(ref severityAdjustment);
            severityAdjustment += Props.severityPerTick;
        }
    }
}
