// Stand-in for MVCF (multiple verbs per pawn): a verb manager for each pawn, the managed verb slot of a verb, and the feature flags.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using MVCF.Comps;
using MVCF.Utilities;
using MVCF.VerbComps;
using Verse;

namespace MVCF
{
    public class MVCF
    {
        public static Features Features = new();
    }

    public class Features
    {
        public bool RangedAnimals;
    }

    public enum VerbSource { Apparel, Equipment, Hediff, RaceDef, Manual }

    public class ManagedVerb
    {
        public Verb Verb;
        public AdditionalVerbProps Props;

        public virtual void Initialize(Verb verb, AdditionalVerbProps props, bool fromLoad, IEnumerable<VerbCompProperties> additionalComps)
        {
            Verb = verb;
            Props = props;
        }

        public virtual IEnumerable<Gizmo> GetGizmos(Thing ownerThing)
        {
            if (Verb.verbProps.hasStandardCommand) yield return new Command_Action { defaultLabel = Verb.verbProps.verbClass.Name };
        }

        public virtual bool Available() => Verb.Available();
    }

    public class VerbManager
    {
        public readonly List<ManagedVerb> ManagedVerbs = new();

        public void AddVerb(Verb verb, VerbSource source)
        {
            ref var managed = ref verb.ManagedVerb();
            if (managed == null)
            {
                managed = new ManagedVerb();
                managed.Initialize(verb, null, false, null);
            }
            ManagedVerbs.Add(managed);
        }
    }
}

namespace MVCF.Comps
{
    public class AdditionalVerbProps { }
}

namespace MVCF.VerbComps
{
    public class VerbCompProperties { }
}

namespace MVCF.Utilities
{
    public static class PawnVerbUtility
    {
        static readonly ConditionalWeakTable<Pawn, VerbManager> managers = new();
        public static VerbManager Manager(this Pawn pawn) => pawn == null ? null : managers.GetValue(pawn, _ => new VerbManager());
    }

    public static class ManagedVerbUtility
    {
        static readonly ConditionalWeakTable<Verb, StrongBox<ManagedVerb>> slots = new();
        public static ref ManagedVerb ManagedVerb(this Verb verb) => ref slots.GetValue(verb, _ => new StrongBox<ManagedVerb>()).Value;
    }
}
