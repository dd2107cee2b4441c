using GiddyUp;
using GiddyUp.Jobs;
using GiddyUp.ResourceBank;
using JetBrains.Annotations;
using Verse;

namespace ScaledWorld.Compat;

[PublicAPI]
public static class GiddyUpCore
{
    /// <summary>
    /// Checks if the animal is currently carrying a rider, and tries to get the rider.
    /// <br/>
    /// The reference for this was taken from <see cref="GiddyUpCore"/>'s Extensions
    /// </summary>
    /// <param name="animal">The riding animal we are checking the rider of.</param>
    /// <returns>Null if the animal is not being ridden.</returns>
    public static Pawn? TryGetMountingPawn(this Pawn animal)
    {
        // Only the mounted job carries a rider, so any other job means the animal is not ridden.
        if (animal.CurJob?.def != JobDefOf.Mounted)
            return null;

        // The cast is safe because the job def was just matched to the mounted job.
        var rider = ((JobDriver_Mounted)animal.jobs.curDriver).rider;

        if (rider == null)
            return null;

        // The rider link on the driver alone is not enough; the rider must also be in the mounted
        // set.
        if (!ExtendedDataStorage.isMounted.Contains(rider.thingIDNumber))
            return null;

        return rider;
    }
}
