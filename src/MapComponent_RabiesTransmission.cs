/*
 * Scans each map every 500 ticks, at a random phase, for two routes of rabies exposure. Manhunting
 * animals get one carrier roll per thing ID, and carrier or rabid manhunters can expose a recent
 * attack victim. Damaged carrier or rabid corpses can expose one nearby organic pawn per scan.
 * Both routes skip pawns that already have exposure, rabies, carrier status or penoxycyline, and
 * both add exposure at severity 0.01 through the static helpers at the end, which
 * HediffComp_RabiesFurious also calls. Only the rolled-animal set is saved; warning times and meal
 * keys start empty after a load.
 */
using System.Collections.Generic;
using Verse;
using RimWorld;

namespace Rabies
{
    public class MapComponent_RabiesTransmission : MapComponent
    {
        /// <summary>
        /// Picked in the constructor and not saved; it shifts which ticks the scan lands on, so
        /// separate maps generally scan on different ticks.
        /// </summary>
        private int tickOffset;
        private const int CheckInterval = 500;
        private const float CarrierChance = 0.15f;
        private const float BiteChance = 0.4f;
        private const float CorpseCarrierChance = 0.85f;
        private const float CorpseRabiesChance = 0.9f;

        /// <summary>
        /// Thing IDs of manhunters that have already had their one carrier roll; saved, so the same
        /// ID is not rolled again.
        /// </summary>
        private HashSet<int> rolledAnimals = new HashSet<int>();
        /// <summary>
        /// Keys of eater/corpse pairs that have already been exposed, used to silence repeat
        /// messages; pruned on each scan.
        /// </summary>
        private readonly HashSet<long> rolledCorpseMeals = new HashSet<long>();
        /// <summary>
        /// Tick of the last bite warning per animal thing ID, which limits warnings to one per
        /// 10000 ticks per animal.
        /// </summary>
        private readonly Dictionary<int, int> lastWarnedTickByAnimal = new Dictionary<int, int>();

        public MapComponent_RabiesTransmission(Map map) : base(map)
        {
            tickOffset = Rand.Range(0, CheckInterval);
        }

        public override void MapComponentTick()
        {
            if ((Find.TickManager.TicksGame + tickOffset) % CheckInterval != 0)
                return;

            ProcessManhunters();
            CheckCorpseIngestion();
        }

        private void ProcessManhunters()
        {
            HediffDef carrierDef = DefDatabase<HediffDef>.GetNamedSilentFail("RabiesCarrier");
            HediffDef exposureDef = DefDatabase<HediffDef>.GetNamedSilentFail("RabiesExposure");
            HediffDef rabiesDef = DefDatabase<HediffDef>.GetNamedSilentFail("Rabies");
            // Defs are looked up on every scan. Without the carrier or exposure def the whole bite
            // pass is skipped, while a missing Rabies def only disables the rabid checks.
            if (carrierDef == null || exposureDef == null) return;

            HediffDef penoxDef = DefDatabase<HediffDef>.GetNamedSilentFail("PenoxycylineHigh");

            int currentTick = Find.TickManager.TicksGame;
            foreach (Pawn animal in map.mapPawns.AllPawnsSpawned)
            {
                if (!animal.RaceProps.Animal || animal.Dead || animal.mindState == null || !animal.InMentalState)
                    continue;

                // Only the Manhunter and ManhunterPermanent states count; other mental states are
                // ignored.
                string mentalDefName = animal.MentalStateDef?.defName ?? "";
                if (mentalDefName != "Manhunter" && mentalDefName != "ManhunterPermanent")
                    continue;

                bool isCarrier = animal.health.hediffSet.HasHediff(carrierDef);
                bool isRabid = rabiesDef != null && animal.health.hediffSet.HasHediff(rabiesDef);

                if (!rolledAnimals.Contains(animal.thingIDNumber))
                {
                    rolledAnimals.Add(animal.thingIDNumber);

                    // An animal that is already rabid is marked as rolled but never made a
                    // carrier; any other gets a 15% chance, decided once.
                    if (!isRabid && Rand.Chance(CarrierChance))
                    {
                        animal.health.AddHediff(HediffMaker.MakeHediff(carrierDef, animal));
                        isCarrier = true;

                        if (animal.Spawned)
                        {
                            Messages.Message(
                                "Rabies_CarrierIdentified".Translate(animal.LabelShort.CapitalizeFirst()),
                                animal,
                                MessageTypeDefOf.CautionInput
                            );
                        }
                    }
                }

                if (!isCarrier && !isRabid)
                    continue;

                int lastAttackAge = currentTick - animal.mindState.lastAttackTargetTick;
                // Only attacks in the last 1000 ticks count. With scans 500 ticks apart, one
                // attack can be rolled in two or three scans until exposure lands and the victim
                // becomes protected. Two misses at 40% each leave 0.6 × 0.6 = 36% unexposed.
                if (lastAttackAge > 1000)
                    continue;

                LocalTargetInfo target = animal.mindState.lastAttackedTarget;
                if (!target.IsValid || target.Pawn == null)
                    continue;

                Pawn victim = target.Pawn;
                if (victim.Dead || !victim.Spawned) continue;
                if (!victim.RaceProps.FleshType.isOrganic) continue;

                bool alreadyInfected = victim.health.hediffSet.HasHediff(exposureDef) ||
                                        (rabiesDef != null && victim.health.hediffSet.HasHediff(rabiesDef));

                bool alreadyCarrier = carrierDef != null && victim.health.hediffSet.HasHediff(carrierDef);
                bool alreadyPenoxy = penoxDef != null && victim.health.hediffSet.HasHediff(penoxDef);

                bool alreadyProtected = alreadyInfected || alreadyCarrier || alreadyPenoxy;

                if (!alreadyProtected)
                {
                    // A warning goes out if this animal has none recorded or its last one is at
                    // least 10000 ticks old; the limit is tied to the animal, not the victim.
                    bool firstWarn = !lastWarnedTickByAnimal.TryGetValue(animal.thingIDNumber, out int lastWarnTick)
                                   || (currentTick - lastWarnTick) >= 10000;
                    if (firstWarn)
                    {
                        lastWarnedTickByAnimal[animal.thingIDNumber] = currentTick;
                        Messages.Message(
                            "Rabies_ManhunterWarning".Translate(victim.LabelShort, animal.LabelShort),
                            victim,
                            MessageTypeDefOf.ThreatSmall
                        );
                    }
                }

                if (!alreadyProtected && Rand.Chance(BiteChance))
                {
                    ApplyExposure(victim, exposureDef, animal.LabelShort, fromAnimal: true);
                }
            }
        }

        private void CheckCorpseIngestion()
        {
            HediffDef carrierDef = DefDatabase<HediffDef>.GetNamedSilentFail("RabiesCarrier");
            HediffDef exposureDef = DefDatabase<HediffDef>.GetNamedSilentFail("RabiesExposure");
            if (carrierDef == null || exposureDef == null) return;
            HediffDef rabiesDef = DefDatabase<HediffDef>.GetNamedSilentFail("Rabies");
            HediffDef penoxDef = DefDatabase<HediffDef>.GetNamedSilentFail("PenoxycylineHigh");

            // Collects every corpse ID on the map, undamaged ones included, so the pruning at the
            // end keeps keys only for corpses still present.
            HashSet<int> liveCorpseIds = new HashSet<int>();
            foreach (Thing thing in map.listerThings.ThingsInGroup(ThingRequestGroup.Corpse))
            {
                if (!(thing is Corpse corpse)) continue;
                liveCorpseIds.Add(corpse.thingIDNumber);
                // Only corpses below full hit points can expose anyone.
                if (corpse.HitPoints >= corpse.MaxHitPoints) continue;

                Pawn deadPawn = corpse.InnerPawn;
                if (deadPawn == null) continue;

                bool isCarrier = deadPawn.health.hediffSet.HasHediff(carrierDef);
                bool isRabid = rabiesDef != null && deadPawn.health.hediffSet.HasHediff(rabiesDef);
                if (!isCarrier && !isRabid) continue;

                // A corpse with the carrier hediff uses 85% even when it is also rabid; a
                // rabid-only corpse uses 90%.
                float chance = isCarrier ? CorpseCarrierChance : CorpseRabiesChance;

                foreach (Pawn eater in map.mapPawns.AllPawnsSpawned)
                {
                    if (eater.Dead || !eater.Spawned) continue;
                    if (!eater.RaceProps.FleshType.isOrganic) continue;
                    // Any organic pawn within 2 cells by straight-line distance counts, whatever
                    // job it is doing.
                    if (eater.Position.DistanceTo(corpse.Position) > 2f) continue;

                    bool alreadyInfected = eater.health.hediffSet.HasHediff(exposureDef) ||
                                            (rabiesDef != null && eater.health.hediffSet.HasHediff(rabiesDef));
                    if (alreadyInfected) continue;

                    bool alreadyCarrier = eater.health.hediffSet.HasHediff(carrierDef);
                    if (alreadyCarrier) continue;

                    if (penoxDef != null && eater.health.hediffSet.HasHediff(penoxDef)) continue;

                    if (Rand.Chance(chance))
                    {
                        // Packs both thing IDs into one key: the eater's in the high 32 bits and
                        // the corpse's in the low 32 bits, which (int)key gives back for pruning.
                        long mealKey = ((long)eater.thingIDNumber << 32) | (uint)corpse.thingIDNumber;
                        bool silent = rolledCorpseMeals.Contains(mealKey);
                        rolledCorpseMeals.Add(mealKey);
                        ApplyExposureFromCorpse(eater, exposureDef, deadPawn.LabelShort, suppressMessage: silent);
                        // Stops after the first successful roll, so each corpse exposes at most
                        // one pawn per scan, and pawns earlier in the spawned list are rolled
                        // first.
                        break;
                    }
                }
            }

            // Prune stale rolled-meal entries for corpses no longer in scan.
            rolledCorpseMeals.RemoveWhere(key => !liveCorpseIds.Contains((int)key));
        }

        /// <summary>
        /// Adds a fresh exposure at 0.01 severity and posts a health message chosen by fromAnimal.
        /// It does not check for an existing exposure, so callers filter first.
        /// </summary>
        public static void ApplyExposure(Pawn victim, HediffDef exposureDef, string sourceName, bool fromAnimal)
        {
            Hediff exposure = HediffMaker.MakeHediff(exposureDef, victim);
            exposure.Severity = 0.01f;
            victim.health.AddHediff(exposure);

            string messageKey = fromAnimal ? "Rabies_ExposureAnimal" : "Rabies_ExposurePawn";
            Messages.Message(
                messageKey.Translate(victim.LabelShort, sourceName),
                victim,
                MessageTypeDefOf.NegativeHealthEvent
            );
        }

        private static void ApplyExposureFromCorpse(Pawn eater, HediffDef exposureDef, string deadPawnName, bool suppressMessage = false)
        {
            Hediff exposure = HediffMaker.MakeHediff(exposureDef, eater);
            exposure.Severity = 0.01f;
            eater.health.AddHediff(exposure);

            if (!suppressMessage)
            {
                Messages.Message(
                    "Rabies_CorpseIngestion".Translate(eater.LabelShort, deadPawnName),
                    eater,
                    MessageTypeDefOf.NegativeHealthEvent
                );
            }
        }

        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Collections.Look(ref rolledAnimals, "rolledAnimals", LookMode.Value);
            // A save without the rolledAnimals entry loads as null, so an empty set is created
            // after loading.
            if (Scribe.mode == LoadSaveMode.PostLoadInit && rolledAnimals == null)
            {
                rolledAnimals = new HashSet<int>();
            }
        }
    }
}
