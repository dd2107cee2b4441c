/*
 * Comp properties for a spawner of friendly pawns: the weighted pawn kinds, the pawn cap, the
 * batch size and the timing ranges in ticks. RandomPawn picks a kind by weight. ConfigErrors
 * reports problems and also repairs some of them: a null table becomes empty, and weights of 0 or
 * less are raised to Mathf.Epsilon, so later weighted picks see only positive weights.
 */
using System.Collections.Generic;
using System.Linq;
using ScaledWorld.Extensions;
using UnityEngine;
using Verse;

namespace ScaledWorld.Comps;

/// <summary>
/// Same as <see cref="CompProperties_PawnSpawnerPawns"/> but it spawns friendly pawns
/// </summary>
public class CompProperties_FriendlyPawnSpawner : CompProperties
{
    #region Serialized
    public Dictionary<PawnKindDef, float> possiblePawns;
    public int maxPawns = 1;

    /// <summary>
    /// "Spawn this many pawns at each interval.
    /// (max pawns will still be checked before each spawn)"
    /// </summary>
    public IntRange pawnsPerSpawn = IntRange.one;
    public IntRange ticksBetweenSpawns = new IntRange(60000, 60000);
    public IntRange ticksBeforeInitialSpawn = new IntRange(2500, 2500);

    public bool pawnsLeaveMapOnDestroyed = true;
    public SoundDef spawnSound;
    #endregion


    /// <summary>
    /// Each kind's chance is its weight over the total; e.g. weights 3 and 1 give 75% and 25%.
    /// </summary>
    public PawnKindDef RandomPawn => possiblePawns.RandomElementByWeight((KeyValuePair<PawnKindDef, float> kvp) => kvp.Value).Key;

    public CompProperties_FriendlyPawnSpawner() : base(typeof(CompFriendlyPawnSpawner)) {}


    public override IEnumerable<string> ConfigErrors(ThingDef parentDef)
    {
        foreach (string error in base.ConfigErrors(parentDef))
            yield return error;


        if (possiblePawns.NullOrEmpty())
        {
            // Replacing a null table lets the weight loop below run.
            possiblePawns ??= new Dictionary<PawnKindDef, float>();
            yield return $"{nameof(possiblePawns)} is empty";
        }

        List<PawnKindDef> pawnsToClamp = null;
        // Clamping is deferred to after the loop because the dictionary cannot change while it is
        // being enumerated.
        foreach (var (pawn, weight) in possiblePawns)
        {
            if (weight <= 0)
            {
                yield return $"{pawn} from {nameof(possiblePawns)} has weight of {weight}, it must be bigger than 0";
                pawnsToClamp ??= new List<PawnKindDef>();
                pawnsToClamp.Add(pawn);
            }
        }
        if (pawnsToClamp != null)
        {
            foreach (var pawn in pawnsToClamp)
            {
                // Epsilon keeps the entry but makes it almost never chosen next to any normal
                // weight.
                possiblePawns[pawn] = Mathf.Epsilon;
            }
        }

        foreach (string error in maxPawns.EnsureMin(1, nameof(maxPawns)))
            yield return error;
        foreach (string error in pawnsPerSpawn.EnsureMin(1, nameof(pawnsPerSpawn)))
            yield return error;
        foreach (string error in ticksBetweenSpawns.EnsureMin(1, nameof(ticksBetweenSpawns)))
            yield return error;
        // The initial delay may be 0, unlike the other values, which need at least 1.
        foreach (string error in ticksBeforeInitialSpawn.EnsureMin(0, nameof(ticksBeforeInitialSpawn)))
            yield return error;
    }
}
