/*
 * A managed verb for animal abilities that never adds gizmos of its own and bases its availability
 * on the wrapped ability.
 */
using System.Collections.Generic;
using VFECore.Abilities;
using MVCF.VerbComps;
using MVCF.Comps;
using MVCF;
using Verse;

namespace ScaledWorld.Abilities;

public class ManagedVerb_Animal : ManagedVerb
{
    private Ability ability;


    public override void Initialize(Verb verb, AdditionalVerbProps props, bool fromLoad, IEnumerable<VerbCompProperties> additionalComps)
    {
        base.Initialize(verb, props, fromLoad, additionalComps);
        // The ability is captured only for ability-cast verbs; otherwise it stays null and
        // Available always returns true.
        if (verb is Verb_CastAbility castAbility) ability = castAbility.ability;
    }

    public override IEnumerable<Gizmo> GetGizmos(Thing ownerThing)
    {
        yield break;
    }

    public override bool Available()
    {
        if (ability is null) return true;

        if (!ability.IsEnabledForPawn(out _))
        {
            return false;
        }

        // While the player is aiming this ability it counts as available; otherwise it is
        // available only when set to auto-cast.
        if (Find.Targeter.targetingSource == ability)
        {
            return true;
        }

        return ability.AutoCast;
    }
}
