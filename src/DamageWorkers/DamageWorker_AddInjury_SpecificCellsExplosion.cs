using System.Collections.Generic;
using Verse;
namespace ScaledWorld.DamageWorkers
{
    /// <summary>
    /// Explosion limited to a preset cell set, ignoring radius, line of sight and angle.
    /// </summary>
    public class DamageWorker_AddInjury_SpecificCellsExplosion : DamageWorker_AddInjury
    {
        /// <summary>
        /// Must be set before the explosion asks for cells; it is returned as is, not copied.
        /// </summary>
        public HashSet<IntVec3> cellsToAffect;

        public override IEnumerable<IntVec3> ExplosionCellsToHit(IntVec3 center, Map map, float radius, IntVec3? needLOSToCell1 = null, IntVec3? needLOSToCell2 = null, FloatRange? affectedAngle = null)
        {
            return cellsToAffect;
        }

        /// <summary>
        /// Held while cellsToAffect is set, so only one explosion at a time uses this shared worker.
        /// </summary>
        public object lockObject = new object();
    }
}
