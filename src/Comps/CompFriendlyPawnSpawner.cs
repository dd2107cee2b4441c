/*
 * Spawns batches of pawns of the parent's faction beside the parent, puts each into the
 * SW_FriendlyManhunter mental state, and keeps a tracked list capped by Props.maxPawns.
 * PostSpawnSetup schedules the first spawn time. CompTick arms a batch in pawnsToSpawn once that
 * time has passed and the list is under the cap. SpawnPawn then releases one pawn per 60-tick hash
 * interval until the batch is spent, after which a new wait is rolled. The tracked list comes from
 * SimplePool, is saved by reference and goes back to the pool on destroy, and gizmos select the
 * tracked pawns or, with dev gizmos shown, force a spawn or send the pawns off the map.
 */
using Multiplayer.API;
using RimWorld;
using System.Collections.Generic;
using System.Text;
using Verse;
using Verse.Sound;

namespace ScaledWorld.Comps
{
    public class CompFriendlyPawnSpawner : ThingComp
    {
        /// <summary>
        /// Any negative value means no spawn time is scheduled yet; the save default matches, so a
        /// loaded non-negative time is kept rather than rerolled.
        /// </summary>
        public int nextSpawnTick = int.MinValue;
        public int pawnsToSpawn;
        public List<Pawn> spawnedPawns;

        public CompFriendlyPawnSpawner()
        {
            // Cleared so the list starts empty whatever a pooled list held before.
            spawnedPawns = SimplePool<List<Pawn>>.Get();
            spawnedPawns.Clear();
        }

        public new CompProperties_FriendlyPawnSpawner Props => (CompProperties_FriendlyPawnSpawner)props;

        public override void PostSpawnSetup(bool respawningAfterLoad)
        {
            if (nextSpawnTick < 0)
            {
                // For example, with ticksBeforeInitialSpawn of 100~200 at game tick 5000, the
                // first batch can arm between ticks 5100 and 5200.
                nextSpawnTick = Find.TickManager.TicksGame + Props.ticksBeforeInitialSpawn.RandomInRange;
            }
        }

        public override void CompTick()
        {
            int ticksGame = Find.TickManager.TicksGame;
            if (pawnsToSpawn > 0)
            {
                // The hash interval staggers spawners by their hash, so each one releases at most
                // one pawn every 60 ticks.
                if (parent.IsHashIntervalTick(60))
                {
                    SpawnPawn();
                }

                // Reached when SpawnPawn used up the batch or zeroed it at the cap; ticks that
                // spawn nothing leave pawnsToSpawn positive and skip this.
                if (pawnsToSpawn <= 0)
                {
                    nextSpawnTick = Find.TickManager.TicksGame + Props.ticksBetweenSpawns.RandomInRange;
                    return;
                }
            }
            else if (spawnedPawns.Count < Props.maxPawns
                && ticksGame >= nextSpawnTick)
            {
                // A roll of zero leaves this branch eligible again on the next tick, so the count
                // is simply rerolled without a new wait.
                pawnsToSpawn = Props.pawnsPerSpawn.RandomInRange;
            }
        }

        protected Command_Action selectPawnsGizmo;

        /// <summary>
        /// Built once and reused; its action replaces the current selection with every tracked
        /// pawn.
        /// </summary>
        protected Command_Action SelectPawnsGizmo
        {
            get
            {
                if (selectPawnsGizmo == null)
                {
                    selectPawnsGizmo = new Command_Action
                    {
                        defaultLabel = "SW_PawnSpawner_SelectAll".Translate(),
                        icon = TexCommand.SelectCarriedPawn,
                        action = () =>
                        {
                            Find.Selector.ClearSelection();
                            foreach (Pawn pawn in spawnedPawns)
                            {
                                Find.Selector.Select(pawn);
                            }
                        }
                    };
                }
                return selectPawnsGizmo;
            }
        }

        protected Command_Action trySpawnGizmo;

        protected Command_Action TrySpawnGizmo
        {
            get
            {
                if (trySpawnGizmo == null)
                {
                    trySpawnGizmo = new Command_Action
                    {
                        defaultLabel = "DEV: Try spawn now",
                        action = DevSpawnPawn
                    };
                }
                return trySpawnGizmo;
            }
        }

        /// <summary>
        /// Registered for Multiplayer sync by MP.RegisterAll in ScaledWorldMod; the dev gizmo's
        /// call goes through it.
        /// </summary>
        [SyncMethod(debugOnly = true)]
        protected void DevSpawnPawn()
        {
            // Overwrites any pending batch with a fresh roll and spawns one pawn at once; CompTick
            // releases the rest.
            pawnsToSpawn = Props.pawnsPerSpawn.RandomInRange;
            SpawnPawn();
        }

        protected void SpawnPawn()
        {
            // Pruning first lets pawns that died or left the map free their slots before the cap
            // check.
            spawnedPawns.RemoveAll(static pawn => pawn == null || pawn.Dead || !pawn.Spawned);

            if (spawnedPawns.Count >= Props.maxPawns)
            {
                // When called from CompTick, zeroing the batch makes it roll the next wait right
                // after this call.
                pawnsToSpawn = 0;
            }
            if (pawnsToSpawn <= 0)
            {
                return;
            }

            pawnsToSpawn--;

            // Generates a pawn of Props.RandomPawn in the parent's faction, limited to the adult
            // developmental stage.
            var pawn = PawnGenerator.GeneratePawn(new PawnGenerationRequest(Props.RandomPawn, parent.Faction, PawnGenerationContext.NonPlayer, -1, false, false, false, true, false, 1f)
            {
                AllowedDevelopmentalStages = DevelopmentalStage.Adult
            });
            // Tracked before spawning, so the pawn counts toward the cap from this point.
            spawnedPawns.Add(pawn);
            // Lands on a random close walkable cell within radius 2 of the parent.
            GenSpawn.Spawn(
                pawn,
                CellFinder.RandomClosewalkCellNear(parent.Position, parent.Map, 2),
                parent.Map
            );

            pawn.mindState.mentalStateHandler.TryStartMentalState(ScaledWorldDefOf.SW_FriendlyManhunter);

            Props.spawnSound?.PlayOneShot(parent);
        }

        public override void PostDestroy(DestroyMode mode, Map previousMap)
        {
            if (Props.pawnsLeaveMapOnDestroyed)
            {
                // Runs before the list is cleared, since ForcePawnsLeaveMap walks it.
                ForcePawnsLeaveMap();
            }

            spawnedPawns.Clear();
            // The list goes back to the pool and the field is nulled, so this comp stops holding
            // it.
            SimplePool<List<Pawn>>.Return(spawnedPawns);
            spawnedPawns = null;
        }

        protected Command_Action forcePawnsLeaveMapGizmo;

        protected Command_Action ForcePawnsLeaveMapGizmo
        {
            get
            {
                if (forcePawnsLeaveMapGizmo == null)
                {
                    forcePawnsLeaveMapGizmo = new Command_Action
                    {
                        defaultLabel = "DEV: Force pawns to leave map",
                        action = DevForcePawnsLeaveMap
                    };
                }
                return forcePawnsLeaveMapGizmo;
            }
        }

        [SyncMethod(debugOnly = true)]
        protected void DevForcePawnsLeaveMap()
        {
            ForcePawnsLeaveMap();
        }

        public void ForcePawnsLeaveMap()
        {
            foreach (var pawn in spawnedPawns)
            {
                if (pawn != null)
                {
                    // Zero is already in the past for any running game, so each tracked pawn's
                    // leave-map time counts as reached.
                    pawn.mindState.exitMapAfterTick = 0;
                }
            }
        }

        public override IEnumerable<Gizmo> CompGetGizmosExtra()
        {
            // The select gizmo shows only while pawns are tracked; the two dev gizmos need
            // DebugSettings.ShowDevGizmos.
            if (spawnedPawns.Count > 0)
            {
                yield return SelectPawnsGizmo;
            }
            if (DebugSettings.ShowDevGizmos)
            {
                yield return TrySpawnGizmo;
                yield return ForcePawnsLeaveMapGizmo;
            }
        }

        public override void PostExposeData()
        {
            Scribe_Values.Look(ref nextSpawnTick, nameof(nextSpawnTick), int.MinValue);
            Scribe_Values.Look(ref pawnsToSpawn, nameof(pawnsToSpawn), 0);

            // Only null and dead pawns are dropped before saving; despawned pawns stay listed and
            // are written as references.
            spawnedPawns.RemoveAll(pawn => pawn == null || pawn.Dead);

            Scribe_Collections.Look(ref spawnedPawns, nameof(spawnedPawns), LookMode.Reference);
        }

        public override string CompInspectStringExtra()
        {
            // The count is formatted before the prune below, so it can include pawns that have
            // since died or despawned.
            var str = new StringBuilder("SW_PawnSpawner_SpawnedCount".Translate(
                spawnedPawns.Count, Props.maxPawns
            ));
            spawnedPawns.RemoveAll(pawn => pawn == null || pawn.Dead || !pawn.Spawned);

            // Skipped while no spawn time is set (negative) or at zero; e.g. nextSpawnTick 6000 at
            // tick 5400 shows a wait of 600 ticks.
            if (nextSpawnTick > 0)
            {
                str.AppendInNewLine(Find.TickManager.TicksGame >= nextSpawnTick
                        ? "SW_PawnSpawner_CanSpawn".Translate()
                        : "SW_PawnSpawner_SpawnPossibleIn".Translate(
                            (nextSpawnTick - Find.TickManager.TicksGame).ToStringTicksToPeriod()
                      )
                );
            }

            return str.ToString();
        }
    }
}
