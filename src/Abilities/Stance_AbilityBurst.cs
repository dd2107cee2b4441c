using System.Collections.Generic;
using System.Linq;
using Verse;
using RimWorld;
using RimWorld.Planet;
using JetBrains.Annotations;

namespace ScaledWorld.Abilities;

/// <summary>
/// A busy stance that fires an ability's projectiles as a burst. The first volley fires in the
/// constructor, then one more every ticksPerShot ticks until the shots run out, and then the stance
/// expires. The counters, targets and ability are saved, so a burst resumes after loading.
/// </summary>
public class Stance_AbilityBurst : Stance_Busy
{
    public int shotsLeft;
    public int ticksUntilNextShot;
    public int ticksPerShot;
    public List<GlobalTargetInfo> targets;
    public Ability_ShootBurstProjectile_Animal ability;

    [UsedImplicitly]
    public Stance_AbilityBurst()
    {
    }

    public Stance_AbilityBurst(int totalShots, int ticksPerShot, IEnumerable<GlobalTargetInfo> targets,
        Ability_ShootBurstProjectile_Animal ability) : this(totalShots, ticksPerShot, targets.ToList(), ability)
    {
    }

    public Stance_AbilityBurst(int totalShots, int ticksPerShot, List<GlobalTargetInfo> targets,
        Ability_ShootBurstProjectile_Animal ability)
    {
        // The constructor fires the first shot, so shotsLeft counts only the later ones. With 3
        // shots every 10 ticks, shots fire at ticks 0, 10 and 20, and the stance ends at tick 30.
        // ticksLeft is 31, so the base countdown doesn't end it first.
        shotsLeft = totalShots - 1;
        this.ticksPerShot = ticksPerShot;
        ticksUntilNextShot = ticksPerShot;
        ticksLeft = ticksPerShot * totalShots + 1;
        this.targets = targets;
        this.ability = ability;

        // The stance looks at the first target on the pawn's map, or at nothing if no target is on
        // that map.
        focusTarg = (LocalTargetInfo)targets.FirstOrDefault(x => x.Map == ability.pawn.Map);
        ability.ShootProjectiles(targets);
    }

    public override void StanceTick()
    {
        base.StanceTick();
        ticksUntilNextShot--;

        if (ticksUntilNextShot > 0)
        {
            return;
        }

        // Ending once no shots are left, the constructor's shot included, fires totalShots in all.
        if (shotsLeft <= 0)
        {
            Expire();
            ticksLeft = 0;
            return;
        }

        shotsLeft--;
        ticksUntilNextShot = ticksPerShot;
        ability.ShootProjectiles(targets);
    }


    public override void ExposeData()
    {
        base.ExposeData();
        Scribe_Values.Look(ref shotsLeft, "shotsLeft");
        Scribe_Values.Look(ref ticksPerShot, "ticksPerShot");
        Scribe_Values.Look(ref ticksUntilNextShot, "ticksUntilNextShot");
        // The ability is saved by reference, so it is restored as the same object after loading.
        Scribe_Collections.Look(ref targets, "targets", LookMode.GlobalTargetInfo);
        Scribe_References.Look(ref ability, "ability");
    }
}
