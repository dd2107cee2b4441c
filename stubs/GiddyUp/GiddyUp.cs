// Stand-in for Giddy-up (riding animals): the Mounted job, its driver's rider, and the set of mounted riders.
using System.Collections.Generic;
using GiddyUp.Jobs;
using Verse;
using Verse.AI;

namespace GiddyUp
{
    public static class ExtendedDataStorage
    {
        public static readonly HashSet<int> isMounted = new();
    }
}

namespace GiddyUp.Jobs
{
    // The animal's job while ridden; its target is the rider.
    public class JobDriver_Mounted : JobDriver
    {
        public Pawn rider => job.targetA.Thing as Pawn;
        public override void Notify_Starting() => ExtendedDataStorage.isMounted.Add(rider.thingIDNumber);
    }
}

namespace GiddyUp.ResourceBank
{
    public static class JobDefOf
    {
        public static JobDef Mounted = new() { defName = "Mounted", driverClass = typeof(JobDriver_Mounted) };
    }
}
