/*
 * Runs the symptomatic phases of rabies each tick, keyed to severity. From 0.25 it speeds up
 * severity, drains rest, wakes sleeping pawns and sends non-animals a one-time letter. Between
 * 0.25 and 0.65 it rolls berserk, confused wandering and tantrum breaks, and tries to pass
 * exposure to whoever the pawn last attacked. From 0.65 it rolls catatonic breakdowns and sends a
 * second letter. Exposure is added through MapComponent_RabiesTransmission.ApplyExposure, and the
 * alert flags, throttle tick and filth countdown are saved.
 */
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;

namespace Rabies
{
    public class HediffComp_RabiesFurious : HediffComp
    {
        /// <summary>
        /// Each letter fires once per hediff; the flags are saved, so reloading does not repeat
        /// them.
        /// </summary>
        private bool terminalAlertFired;
        private bool furiousAlertFired;
        /// <summary>
        /// -1 means no roll has happened yet; TryTransmitToPawn skips its 500-tick throttle while
        /// this is not positive.
        /// </summary>
        private int lastTransmissionCheckTick = -1;
        /// <summary>
        /// Ticks left before the next filth attempt; TryGenerateFilth lowers it by one on each
        /// call.
        /// </summary>
        private int ticksUntilNextFilth = 5000;

        private static HediffDef s_exposureDef;
        private static HediffDef s_rabiesDef;
        private static HediffDef s_carrierDef;
        private static HediffDef s_penoxDef;

        /// <summary>
        /// Each def is looked up on first use and kept in a static shared by all instances. A
        /// missing def stays null and is looked up again on the next access.
        /// </summary>
        private static HediffDef ExposureDef => s_exposureDef ?? (s_exposureDef = DefDatabase<HediffDef>.GetNamedSilentFail("RabiesExposure"));
        private static HediffDef RabiesDef => s_rabiesDef ?? (s_rabiesDef = DefDatabase<HediffDef>.GetNamedSilentFail("Rabies"));
        private static HediffDef CarrierDef => s_carrierDef ?? (s_carrierDef = DefDatabase<HediffDef>.GetNamedSilentFail("RabiesCarrier"));
        private static HediffDef PenoxDef => s_penoxDef ?? (s_penoxDef = DefDatabase<HediffDef>.GetNamedSilentFail("PenoxycylineHigh"));

        private HediffCompProperties_RabiesFurious Props => (HediffCompProperties_RabiesFurious)props;

        // Disease phase derived from Severity: Prodromal (0-0.25), Furious (0.25-0.65),
        // Paralytic (0.65-1.0).
        private static readonly int[] FilthIntervalByStage = new int[] { 0, 5000, 2000 };

        public override void CompPostTick(ref float severityAdjustment)
        {
            Pawn pawn = parent.pawn;
            if (pawn == null) return;

            float severity = parent.Severity;

            // --- Phase boosts (additive-only, per HediffComp_RabiesExposure pattern) ---
            if (severity >= 0.25f)
            {
                // At the default boost of 0.5 this adds 0.5 / 60000 per tick, half a severity
                // point per day on top of any other change, and it applies for as long as severity
                // stays at 0.25 or more.
                severityAdjustment += Props.furiousSeverityBoost / GenDate.TicksPerDay;
            }

            // --- Phase-transition alerts (fire once each) ---
            if (!furiousAlertFired && severity >= 0.25f && pawn.Spawned && !pawn.RaceProps.Animal)
            {
                furiousAlertFired = true;
                Find.LetterStack.ReceiveLetter(
                    "Rabies_Furious_Label".Translate(pawn.LabelShort),
                    "Rabies_Furious_Text".Translate(pawn.LabelShort),
                    LetterDefOf.ThreatBig,
                    pawn
                );
            }
            if (!terminalAlertFired && severity >= 0.65f && pawn.Spawned && !pawn.RaceProps.Animal)
            {
                terminalAlertFired = true;
                Find.LetterStack.ReceiveLetter(
                    "Rabies_Terminal_Label".Translate(pawn.LabelShort),
                    "Rabies_Terminal_Text".Translate(pawn.LabelShort),
                    LetterDefOf.ThreatBig,
                    pawn
                );
            }

            // --- Phase 2: Furious (0.25 <= S < 0.65) ---
            if (severity >= 0.25f && severity < 0.65f && pawn.Spawned && !pawn.Dead)
            {
                // Each check is an independent per-tick roll with its configured mean days. The
                // !InMentalState guard means a break started by an earlier roll in the same tick
                // blocks the later ones, so berserk is tried first.
                if (!pawn.InMentalState && Rand.MTBEventOccurs(Props.berserkMtbDays, GenDate.TicksPerDay, 1f))
                {
                    pawn.mindState.mentalStateHandler.TryStartMentalState(MentalStateDefOf.Berserk);
                }
                if (!pawn.InMentalState && Rand.MTBEventOccurs(Props.wanderMtbDays, GenDate.TicksPerDay, 1f))
                {
                    MentalStateDef wanderDef = DefDatabase<MentalStateDef>.GetNamedSilentFail("WanderConfused");
                    if (wanderDef != null)
                    {
                        pawn.mindState.mentalStateHandler.TryStartMentalState(wanderDef);
                    }
                }
                if (!pawn.InMentalState && Rand.MTBEventOccurs(Props.panicMtbDays, GenDate.TicksPerDay, 1f))
                {
                    MentalStateDef tantrumDef = DefDatabase<MentalStateDef>.GetNamedSilentFail("Tantrum");
                    if (tantrumDef != null)
                    {
                        // The message is shown only if the tantrum actually started.
                        if (pawn.mindState.mentalStateHandler.TryStartMentalState(tantrumDef))
                        {
                            Messages.Message(
                                "Rabies_Tantrum".Translate(pawn.LabelShort),
                                pawn,
                                MessageTypeDefOf.NeutralEvent,
                                historical: false
                            );
                        }
                    }
                }

                // Transmission — attacks on organic pawns
                TryTransmitToPawn(pawn);
            }

            // --- Sleep deprivation: any severity >= 0.25 (Furious or Terminal) ---
            if (severity >= 0.25f)
            {
                // Rest drains whether or not the pawn is spawned; a pawn with no needs tracker or
                // rest need is skipped.
                Need_Rest rest = pawn.needs?.rest;
                if (rest != null)
                {
                    float drainRate = severity >= 0.65f ? 1.0f : 0.5f; // per in-game day
                    // Per tick the drop is drainRate / 60000: 0.5 per day while furious and 1.0
                    // per day from 0.65, clamped at zero.
                    rest.CurLevel = Mathf.Max(0f, rest.CurLevel - drainRate / GenDate.TicksPerDay);
                }
            }

            // --- Sleep interruption: LayDown only ---
            if (severity >= 0.25f && pawn.Spawned && !pawn.Dead)
            {
                float interruptMtbDays = severity >= 0.65f ? 0.25f : 0.5f;
                // Only a pawn currently running the LayDown job can be woken; the mean time
                // between wakings is half a day while furious and a quarter day from 0.65.
                bool sleepInterrupted = pawn.CurJob != null
                    && pawn.CurJob.def == JobDefOf.LayDown
                    && Rand.MTBEventOccurs(interruptMtbDays, GenDate.TicksPerDay, 1f);
                if (sleepInterrupted)
                {
                    pawn.jobs.EndCurrentJob(JobCondition.InterruptForced);
                    Messages.Message(
                        "Rabies_SleepInterrupt".Translate(pawn.LabelShort),
                        pawn,
                        MessageTypeDefOf.NeutralEvent,
                        historical: false
                    );
                }
            }

            // --- Phase 3: Paralytic (severity >= 0.65) ---
            if (severity >= 0.65f && pawn.Spawned && !pawn.Dead && !pawn.InMentalState)
            {
                // Skipped while any mental state is active, so a catatonic break never stacks on
                // another break.
                if (Rand.MTBEventOccurs(Props.catatonicMtbDays, GenDate.TicksPerDay, 1f))
                {
                    MentalStateDef catatonicDef = DefDatabase<MentalStateDef>.GetNamedSilentFail("CatatonicBreakdown");
                    if (catatonicDef != null)
                    {
                        if (pawn.mindState.mentalStateHandler.TryStartMentalState(catatonicDef))
                        {
                            Messages.Message(
                                "Rabies_Catatonic".Translate(pawn.LabelShort),
                                pawn,
                                MessageTypeDefOf.NeutralEvent,
                                historical: false
                            );
                        }
                    }
                }
            }

            // --- Terminal filth spray from feet ---
            TryGenerateFilth(pawn);
        }

        /// <summary>
        /// Rolls transmission to the pawn's last attack target when that attack is at most 500
        /// ticks old and the victim is alive, spawned and organic, with no exposure, rabies,
        /// carrier or penoxycyline hediff. The throttle tick is set only after every filter passes.
        /// An ineligible target is rechecked every tick, while an eligible one is rolled at most
        /// once per 500 ticks. At the default 0.3 chance, about three rolls in ten expose the
        /// victim.
        /// </summary>
        private void TryTransmitToPawn(Pawn pawn)
        {
            int tick = Find.TickManager.TicksGame;
            if (lastTransmissionCheckTick > 0 && tick - lastTransmissionCheckTick < 500)
            {
                return;
            }

            if (pawn.mindState == null)
            {
                return;
            }

            int lastAttackAge = tick - pawn.mindState.lastAttackTargetTick;
            if (lastAttackAge > 500)
            {
                return;
            }

            LocalTargetInfo target = pawn.mindState.lastAttackedTarget;
            if (!target.IsValid || target.Pawn == null)
            {
                return;
            }

            Pawn victim = target.Pawn;
            if (victim.Dead || !victim.Spawned)
            {
                return;
            }

            if (!victim.RaceProps.FleshType.isOrganic)
            {
                return;
            }

            // Without the exposure def nothing can be applied, so transmission stops here.
            if (ExposureDef == null)
            {
                return;
            }

            if (victim.health.hediffSet.HasHediff(ExposureDef))
            {
                return;
            }

            if (RabiesDef != null && victim.health.hediffSet.HasHediff(RabiesDef))
            {
                return;
            }

            if (CarrierDef != null && victim.health.hediffSet.HasHediff(CarrierDef))
            {
                return;
            }

            if (PenoxDef != null && victim.health.hediffSet.HasHediff(PenoxDef))
            {
                return;
            }

            lastTransmissionCheckTick = tick;

            if (Rand.Chance(Props.transmissionChance))
            {
                // fromAnimal: false selects the pawn-to-pawn message key.
                MapComponent_RabiesTransmission.ApplyExposure(victim, ExposureDef, pawn.LabelShort, fromAnimal: false);
            }
        }

        /// <summary>
        /// Counts down one tick per call and, on reaching zero, drops one dirt filth on the pawn's
        /// cell. The next wait comes from FilthIntervalByStage, indexed by the hediff's current
        /// stage index. A stage index of 0, an index past the array or an unspawned pawn resets the
        /// countdown to 5000 with no filth. For example, at stage 2 the base of 2000 is scaled by
        /// 0.8–1.2, giving 1600–2400 ticks.
        /// </summary>
        private void TryGenerateFilth(Pawn pawn)
        {
            ticksUntilNextFilth--;
            if (ticksUntilNextFilth > 0)
            {
                return;
            }

            if (pawn == null || !pawn.Spawned || pawn.Map == null)
            {
                ticksUntilNextFilth = 5000;
                return;
            }

            int stageIndex = parent.CurStageIndex;
            if (stageIndex <= 0 || stageIndex >= FilthIntervalByStage.Length)
            {
                ticksUntilNextFilth = 5000;
                return;
            }

            int baseInterval = FilthIntervalByStage[stageIndex];
            if (baseInterval <= 0)
            {
                ticksUntilNextFilth = 3000;
                return;
            }

            // If the Filth_Dirt def is missing no filth is made, but the countdown is still reset
            // below.
            ThingDef dirtDef = DefDatabase<ThingDef>.GetNamedSilentFail("Filth_Dirt");
            if (dirtDef != null)
            {
                FilthMaker.TryMakeFilth(pawn.Position, pawn.Map, dirtDef, 1, FilthSourceFlags.None);
            }

            ticksUntilNextFilth = (int)(baseInterval * Rand.Range(0.8f, 1.2f));
        }

        public override void CompExposeData()
        {
            base.CompExposeData();
            Scribe_Values.Look(ref terminalAlertFired, "terminalAlertFired", defaultValue: false);
            Scribe_Values.Look(ref furiousAlertFired, "furiousAlertFired", defaultValue: false);
            Scribe_Values.Look(ref lastTransmissionCheckTick, "lastTransmissionCheckTick", defaultValue: -1);
            Scribe_Values.Look(ref ticksUntilNextFilth, "ticksUntilNextFilth", defaultValue: 5000);
        }
    }
}
