// Stand-in for VFECore's abilities: ability defs, the comp that holds a pawn's abilities, casting, projectile and building abilities.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using RimWorld.Planet;
using Verse;

namespace VFECore
{
    public class CompProperties_ShieldBubble : CompProperties { }
}

namespace VFECore.Abilities
{
    public class AbilityDef : Def
    {
        public Type abilityClass = typeof(Ability);
        public float range, radius;
        public int cooldownTime;
        public List<StatModifier> rangeStatFactors = new();
        public bool requireLineOfSight, showUndrafted;
        public VerbProperties verbProperties = new();
    }

    public class AbilityExtension_Projectile : DefModExtension
    {
        public ThingDef projectile;
    }

    public class AbilityExtension_Building : DefModExtension
    {
        public ThingDef building;
    }

    public class AbilityProjectile : Projectile
    {
        public Ability ability;
    }

    public class Verb_CastAbility : Verb
    {
        public Ability ability;
    }

    public class CompAbilities : ThingComp
    {
        readonly List<Ability> learnedAbilities = new();
        public Pawn Pawn => parent as Pawn;
        public List<Ability> LearnedAbilities => learnedAbilities;

        public void GiveAbility(AbilityDef def)
        {
            if (learnedAbilities.Any(a => a.def == def)) return;
            var ability = (Ability)Activator.CreateInstance(def.abilityClass);
            ability.pawn = Pawn;
            ability.holder = parent;
            ability.def = def;
            learnedAbilities.Add(ability);
        }
    }

    public class Ability
    {
        public Pawn pawn;
        public Thing holder;
        public AbilityDef def;
        public bool autoCast;
        public int cooldown;
        Verb verb;

        public Pawn CasterPawn => pawn;
        public virtual bool AutoCast => autoCast;
        public bool CanAutoCast => IsEnabledForPawn(out _);
        public virtual bool ShowGizmoOnPawn() => true;

        public Verb GetVerb
        {
            get
            {
                if (verb == null)
                {
                    verb = (Verb)Activator.CreateInstance(def.verbProperties.verbClass);
                    verb.verbProps = def.verbProperties;
                    verb.caster = pawn;
                    if (verb is Verb_CastAbility castAbility) castAbility.ability = this;
                }
                return verb;
            }
        }

        public bool IsEnabledForPawn(out string reason)
        {
            // Only death and cooldown are checked here; VFECore's version checks more before it
            // enables an ability.
            reason = pawn.Dead ? "dead" : cooldown > Find.TickManager.TicksGame ? "on cooldown" : null;
            return reason == null;
        }

        public virtual float GetRangeForPawn() => def.range;

        public virtual bool CanHitTarget(LocalTargetInfo target) => target.Cell.DistanceTo(pawn.Position) <= GetRangeForPawn()
            && (!def.requireLineOfSight || GenSight.LineOfSight(pawn.Position, target.Cell, pawn.Map));

        public virtual bool ValidateTarget(LocalTargetInfo target, bool showMessages = true)
        {
            if (CanHitTarget(target)) return true;
            if (showMessages) Messages.Message("Can't hit that target.", new LookTargets(target.Cell, pawn.Map), MessageTypeDefOf.RejectInput, false);
            return false;
        }

        public virtual void CheckCastEffects(GlobalTargetInfo[] targetsInfos, out bool cast, out bool target, out bool hediffApply)
        {
            cast = target = hediffApply = true;
        }

        public virtual void CreateCastJob(params GlobalTargetInfo[] targets)
        {
            // Casts at once in this stub; VFECore's CreateCastJob instead gives the pawn a job
            // that casts the ability when it runs.
            Cast(targets);
            PostCast(targets);
        }

        public virtual void Cast(params GlobalTargetInfo[] targets) => cooldown = Find.TickManager.TicksGame + def.cooldownTime;
        public virtual void PostCast(params GlobalTargetInfo[] targets) { }
    }

    public class Ability_ShootProjectile : Ability
    {
        public override void Cast(params GlobalTargetInfo[] targets)
        {
            base.Cast(targets);
            foreach (var target in targets) ShootProjectile(target);
        }

        public virtual Projectile ShootProjectile(GlobalTargetInfo target)
        {
            var projectile = (Projectile)GenSpawn.Spawn(def.GetModExtension<AbilityExtension_Projectile>().projectile, pawn.Position, pawn.Map);
            if (projectile is AbilityProjectile abilityProjectile) abilityProjectile.ability = this;
            var local = (LocalTargetInfo)target;
            projectile.Launch(pawn, pawn.DrawPos, local, local, ProjectileHitFlags.IntendedTarget);
            return projectile;
        }
    }

    public class Ability_SpawnBuilding : Ability
    {
        public override void Cast(params GlobalTargetInfo[] targets)
        {
            base.Cast(targets);
            foreach (var target in targets)
                GenSpawn.Spawn(def.GetModExtension<AbilityExtension_Building>().building, target.Cell, pawn.Map).Faction = pawn.Faction;
        }
    }
}
