/*
 * Def extension holding the burst shot count and the tick gap between shots, which the burst
 * animal ability passes into its Stance_AbilityBurst; ConfigErrors passes base errors on, then
 * checks both values against a minimum of 1 via EnsureMin.
 */
using System.Collections.Generic;
using ScaledWorld.Extensions;
using Verse;

namespace ScaledWorld.Abilities;

public class AbilityExtension_BurstShot : DefModExtension
{
    public int burstShotCount = 1;
    public int ticksBetweenBurstShots = 15;


    public override IEnumerable<string> ConfigErrors()
    {
        foreach (string error in base.ConfigErrors())
            yield return error;

        foreach (string error in burstShotCount.EnsureMin(1, nameof(burstShotCount)))
            yield return error;
        foreach (string error in ticksBetweenBurstShots.EnsureMin(1, nameof(ticksBetweenBurstShots)))
            yield return error;
    }
}
