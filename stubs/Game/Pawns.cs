// Stand-in for the game's (RimWorld's) pawns: factions, generation, hediffs, stances, mental states, jobs and carrying capacity.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using RimWorld;
using Verse.AI;

namespace Verse
{
    public class Pawn : ThingWithComps
    {
        public PawnKindDef kindDef;
        public DevelopmentalStage DevelopmentalStage = DevelopmentalStage.Adult;
        public bool Drafted;
        public readonly Pawn_MindState mindState;
        public readonly Pawn_HealthTracker health;
        public readonly Pawn_GuestTracker guest = new();
        public readonly Pawn_StanceTracker stances;
        public readonly Pawn_JobTracker jobs;

        public Pawn()
        {
            mindState = new Pawn_MindState(this);
            health = new Pawn_HealthTracker(this);
            stances = new Pawn_StanceTracker(this);
            jobs = new Pawn_JobTracker(this);
        }

        public RaceProperties RaceProps => def.race;
        public float BodySize => def.race.baseBodySize;
        /// <summary>
        /// Dead here only mirrors Destroyed, unlike the game, where it is read from the health
        /// tracker.
        /// </summary>
        public bool Dead => Destroyed;
        public bool IsSlave => guest.IsSlave;
        public Faction HostFaction => guest.HostFaction;
        public MentalState MentalState => mindState.mentalStateHandler.CurState;
        public MentalStateDef MentalStateDef => MentalState?.def;
        public Job CurJob => jobs.curJob;
        public override string LabelShort => kindDef?.label ?? base.LabelShort;

        public override void Tick()
        {
            base.Tick();
            stances.StanceTrackerTick();
            health.HealthTick();
            if (Spawned && Find.TickManager.TicksGame >= mindState.exitMapAfterTick) DeSpawn();
        }
    }

    [Flags]
    public enum DevelopmentalStage { None = 0, Baby = 1, Child = 2, Adult = 4 }

    public class Pawn_MindState
    {
        public readonly MentalStateHandler mentalStateHandler;
        public int exitMapAfterTick = int.MaxValue;
        public Pawn_MindState(Pawn pawn) => mentalStateHandler = new MentalStateHandler(pawn);
    }

    public class Pawn_GuestTracker
    {
        public Faction HostFaction;
        public bool IsSlave, SlaveIsSecure = true;
    }

    public class Pawn_HealthTracker(Pawn pawn)
    {
        public readonly HediffSet hediffSet = new();

        public Hediff AddHediff(HediffDef def)
        {
            var hediff = (Hediff)Activator.CreateInstance(def.hediffClass);
            hediff.def = def;
            hediff.pawn = pawn;
            hediff.Severity = def.initialSeverity;
            foreach (var props in def.comps)
            {
                var comp = (HediffComp)Activator.CreateInstance(props.compClass);
                comp.parent = hediff;
                comp.props = props;
                hediff.comps.Add(comp);
            }
            hediffSet.hediffs.Add(hediff);
            return hediff;
        }

        public void HealthTick()
        {
            foreach (var hediff in hediffSet.hediffs.ToList()) hediff.Tick();
        }
    }

    public class HediffSet
    {
        public readonly List<Hediff> hediffs = new();
        public Hediff GetFirstHediffOfDef(HediffDef def) => hediffs.FirstOrDefault(h => h.def == def);
    }

    public class Hediff
    {
        public HediffDef def;
        public Pawn pawn;
        public float Severity;
        public readonly List<HediffComp> comps = new();

        public virtual void Tick()
        {
            float severityAdjustment = 0f;
            foreach (var comp in comps) comp.CompPostTick(ref severityAdjustment);
            Severity += severityAdjustment;
        }
    }

    public class HediffComp
    {
        public Hediff parent;
        public HediffCompProperties props;
        public virtual void CompPostTick(ref float severityAdjustment) { }
    }

    public class Pawn_StanceTracker(Pawn pawn)
    {
        public readonly Pawn pawn = pawn;
        public Stance curStance = new Stance_Mobile();

        public void SetStance(Stance stance)
        {
            stance.stanceTracker = this;
            curStance = stance;
        }

        public void StanceTrackerTick() => curStance.StanceTick();
    }

    public abstract class Stance : IExposable
    {
        public Pawn_StanceTracker stanceTracker;
        public virtual void StanceTick() { }
        public virtual void ExposeData() { }
    }

    public class Stance_Mobile : Stance { }

    public abstract class Stance_Busy : Stance
    {
        public int ticksLeft;
        public LocalTargetInfo focusTarg;
        public bool neverAimWeapon;

        public override void StanceTick()
        {
            ticksLeft--;
            if (ticksLeft <= 0) Expire();
        }

        public void Expire()
        {
            if (stanceTracker?.curStance == this) stanceTracker.SetStance(new Stance_Mobile());
        }

        public override void ExposeData()
        {
            Scribe_Values.Look(ref ticksLeft, "ticksLeft");
            Scribe_Values.Look(ref neverAimWeapon, "neverAimWeapon");
        }
    }

    public enum PawnGenerationContext { All, PlayerStarter, NonPlayer }

    public class PawnGenerationRequest(PawnKindDef kind, Faction faction, PawnGenerationContext context, int tile, bool forceGenerateNewPawn,
        bool allowDead, bool allowDowned, bool canGeneratePawnRelations, bool mustBeCapableOfViolence, float colonistRelationChanceFactor)
    {
        public PawnKindDef KindDef => kind;
        public Faction Faction => faction;
        public DevelopmentalStage AllowedDevelopmentalStages { get; set; } = DevelopmentalStage.Baby | DevelopmentalStage.Child | DevelopmentalStage.Adult;
    }

    public static class PawnGenerator
    {
        /// <summary>
        /// Only the kind, faction and allowed developmental stages are used. The other request
        /// fields are never read here, while the game's generator applies them.
        /// </summary>
        public static Pawn GeneratePawn(PawnGenerationRequest request)
        {
            var pawn = (Pawn)ThingMaker.MakeThing(request.KindDef.race);
            pawn.kindDef = request.KindDef;
            pawn.Faction = request.Faction;
            var stages = Enum.GetValues<DevelopmentalStage>().Where(s => s != 0 && request.AllowedDevelopmentalStages.HasFlag(s)).ToList();
            pawn.DevelopmentalStage = stages[Rand.RangeInclusive(0, stages.Count - 1)];
            return pawn;
        }
    }

    public static class CellFinder
    {
        public static IntVec3 RandomClosewalkCellNear(IntVec3 root, Map map, int radius)
        {
            var cells = GenRadial.RadialCellsAround(root, radius, true).Where(c => c.Walkable(map)).ToList();
            return cells.Count == 0 ? root : cells[Rand.RangeInclusive(0, cells.Count - 1)];
        }
    }
}

namespace Verse.AI
{
    public class MentalStateHandler(Pawn pawn)
    {
        public MentalState CurState;

        /// <summary>
        /// This stub always succeeds and replaces any current state without checks. The game's
        /// version checks the pawn first and can return false.
        /// </summary>
        public bool TryStartMentalState(MentalStateDef def)
        {
            CurState = (MentalState)Activator.CreateInstance(def.stateClass);
            CurState.pawn = pawn;
            CurState.def = def;
            return true;
        }
    }

    public class MentalState
    {
        public Pawn pawn;
        public MentalStateDef def;
        public virtual bool ForceHostileTo(Faction faction) => false;
        public virtual bool ForceHostileTo(Thing t) => false;
    }

    public class MentalState_Manhunter : MentalState
    {
        public override bool ForceHostileTo(Faction faction) => true;
        public override bool ForceHostileTo(Thing t) => true;
    }

    public class Job(JobDef def, LocalTargetInfo targetA)
    {
        public readonly JobDef def = def;
        public readonly LocalTargetInfo targetA = targetA;
    }

    public class JobDriver
    {
        public Pawn pawn;
        public Job job;
        public virtual void Notify_Starting() { }
    }

    public class Pawn_JobTracker(Pawn pawn)
    {
        public Job curJob;
        public JobDriver curDriver;

        public void StartJob(Job job)
        {
            curJob = job;
            curDriver = (JobDriver)Activator.CreateInstance(job.def.driverClass ?? typeof(JobDriver));
            curDriver.pawn = pawn;
            curDriver.job = job;
            curDriver.Notify_Starting();
        }
    }
}

namespace RimWorld
{
    using Verse;

    public class Faction(string name, bool isPlayer = false)
    {
        public static readonly Faction OfPlayer = new("Player", true);
        public readonly bool IsPlayer = isPlayer;
        readonly HashSet<Faction> hostile = new();
        /// <summary>
        /// Hostility here is only the pairs that SetHostileTo recorded, and a null faction is never
        /// hostile. The game works it out from faction relations instead.
        /// </summary>
        public bool HostileTo(Faction other) => other != null && hostile.Contains(other);

        public void SetHostileTo(Faction other)
        {
            hostile.Add(other);
            other.hostile.Add(this);
        }

        public override string ToString() => name;
    }

    public static class GenHostility
    {
        public static bool HostileTo(this Thing a, Thing b)
        {
            if (a == null || b == null || a == b) return false;
            if (a is Pawn pa && pa.MentalState != null && pa.MentalState.ForceHostileTo(b)) return true;
            if (b is Pawn pb && pb.MentalState != null && pb.MentalState.ForceHostileTo(a)) return true;
            return a.Faction != null && a.Faction.HostileTo(b.Faction);
        }

        public static bool HostileTo(this Thing t, Faction faction)
        {
            if (t is Pawn p && p.MentalState != null && p.MentalState.ForceHostileTo(faction)) return true;
            return t.Faction != null && t.Faction.HostileTo(faction);
        }
    }

    public static class MassUtility
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static float Capacity(Pawn p, StringBuilder explanation = null)
        {
            float capacity = p.BodySize * 35f;
            explanation?.AppendInNewLine("  - " + p.LabelShortCap + ": " + capacity.ToStringMassOffset());
            return capacity;
        }
    }
}
