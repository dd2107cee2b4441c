/*
 * Holds a fixed carry capacity that PatchCarryCapacity returns in place of MassUtility.Capacity;
 * config checking raises a negative value to 0 and reports it.
 */
using ScaledWorld.Extensions;
using System.Collections.Generic;
using Verse;

namespace ScaledWorld.DefModExtensions
{
    public class CustomCaravanCapacity : DefModExtension
    {
        public float value;

        public override IEnumerable<string> ConfigErrors()
        {
            foreach (var error in base.ConfigErrors())
            {
                yield return error;
            }
            foreach (var error in EnsureMinMax.EnsureMin(ref value, 0f, nameof(value)))
            {
                yield return error;
            }
        }
    }
}
