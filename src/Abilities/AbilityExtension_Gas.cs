/*
 * Def extension naming the gas ThingDef that the smoke ability gives to its explosion;
 * ConfigErrors flags a missing gasDef, or one whose gas is not set.
 */
using System.Collections.Generic;
using Verse;

namespace ScaledWorld.Abilities;

public class AbilityExtension_Gas : DefModExtension
{
    public ThingDef gasDef;

    public override IEnumerable<string> ConfigErrors()
    {
        foreach (string error in base.ConfigErrors())
            yield return error;

        if (gasDef == null)
            yield return "gasDef must be specified";
        else if(gasDef.gas == null)
            yield return "gasDef must have gas specified";
    }
}
