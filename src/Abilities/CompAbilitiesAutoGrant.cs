/*
 * Ability component that, once spawned, grants every ability listed in its props and hooks them
 * into the MVCF verb manager. Before each grant, the ability def's verb is switched to
 * Verb_CastAbility_Animal with a standard command. Afterwards each learned ability's verb gets a
 * new ManagedVerb_Animal and is added to the pawn's manager as a manual source.
 */
using System;
using System.Collections.Generic;
using MVCF;
using MVCF.Comps;
using MVCF.Utilities;
using MVCF.VerbComps;
using VFECore;
using VFECore.Abilities;
using Verse;

namespace ScaledWorld.Abilities;

public class CompAbilitiesAutoGrant(): CompAbilities()
{
    public CompProperties_AbilitiesAutoGrant Props => (CompProperties_AbilitiesAutoGrant)props;
    public override void PostSpawnSetup(bool respawningAfterLoad)
    {
        base.PostSpawnSetup(respawningAfterLoad);
        
        if (Props.abilities == null)
            return;

        foreach (var abilityDef in Props.abilities)
        {
            // verbProperties belongs to the def, so this setting applies wherever that def is
            // used.
            abilityDef.verbProperties.verbClass = typeof(Verb_CastAbility_Animal);
            abilityDef.verbProperties.hasStandardCommand = true;

            GiveAbility(abilityDef);
        }

        // without this most things we've done up to here does nothing (aside from learning the ability)
        VerbManager mvcfManager = MVCF.Utilities.PawnVerbUtility.Manager(Pawn);
        // Without a manager the abilities stay learned, but no managed verbs are added.
        if (mvcfManager != null)
        {
            // Covers every learned ability, not only the ones granted above.
            foreach (Ability ability in LearnedAbilities)
            {
                Verb verb = ability.GetVerb;
                if (verb != null)
                {
                    // This is how Ability.VerbManaged works
                    ManagedVerb_Animal managedVerb = new();
                    managedVerb.Initialize(verb, null, respawningAfterLoad, null);
                    
                    verb.ManagedVerb() = managedVerb;
                    mvcfManager.AddVerb(verb, VerbSource.Manual);
                }
            }
        }
    }
}


/// <summary>
/// The props derive from CompProperties_ShieldBubble, and the default constructor sets compClass to
/// CompAbilitiesAutoGrant; the Type overload allows another comp class.
/// </summary>
public class CompProperties_AbilitiesAutoGrant: CompProperties_ShieldBubble
{
    public List<AbilityDef> abilities;
    public CompProperties_AbilitiesAutoGrant(): this(typeof(CompAbilitiesAutoGrant)) {}
    public CompProperties_AbilitiesAutoGrant(Type compClass)
    {
        this.compClass = compClass;
    }
}
