/*
 * Carries a rabies exposure from bite to outcome. Each exposure rolls its own incubation speed and
 * adjusts severity on every tick. Every 250 ticks it removes itself if the host is inorganic or
 * has the PenoxycylineHigh hediff, or, at severity 1, replaces itself with a Rabies hediff and
 * alerts: spawned animals go manhunter, other spawned pawns produce a letter. The converted flag
 * and the rolled multiplier are saved, so a reloaded exposure keeps its pace and cannot convert
 * twice.
 */
using RimWorld;
using Verse;

namespace Rabies
{
    public class HediffComp_RabiesExposure : HediffComp
    {
        /// <summary>
        /// Set at the start of ConvertToRabies; once true, the 250-tick checks return early, so
        /// conversion cannot repeat.
        /// </summary>
        private bool converted;
        private float incubationMultiplier = 1f;

        // Nominal severity rate at 1.0x incubation. Per-exposure
        // incubationMultiplier (0.75-1.4, rolled in CompPostMake) scales the
        // effective rate.
        private const float BaseSeverityPerDay = 0.19f;

        public override void CompPostMake()
        {
            base.CompPostMake();
            incubationMultiplier = Rand.Range(0.75f, 1.4f);
        }

        public override void CompPostTick(ref float severityAdjustment)
        {
            // additive-only — never touch existing Severity
            if (incubationMultiplier != 1f)
            {
                // Adds only the difference from 1.0x. At 1.4 this is 0.4 × 0.19 = 0.076 extra
                // severity per day, spread over 60000 ticks; at 0.75 it takes away 0.0475 per day.
                severityAdjustment += (incubationMultiplier - 1f) * BaseSeverityPerDay / GenDate.TicksPerDay;
            }

            // Everything below runs once every 250 game ticks, while the severity adjustment above
            // runs on every tick.
            if (Find.TickManager.TicksGame % 250 != 0) return;
            if (converted) return;

            Pawn pawn = parent.pawn;
            if (pawn == null) return;

            if (!pawn.RaceProps.FleshType.isOrganic)
            {
                pawn.health.RemoveHediff(parent);
                return;
            }

            if (HasPenoxycyline(pawn))
            {
                pawn.health.RemoveHediff(parent);
                Messages.Message(
                    "Rabies_PenoxyCured".Translate(pawn.LabelShort),
                    pawn,
                    MessageTypeDefOf.PositiveEvent,
                    historical: false
                );
                return;
            }

            if (parent.Severity >= 1f)
            {
                ConvertToRabies(pawn);
            }
        }

        private void ConvertToRabies(Pawn pawn)
        {
            converted = true;

            HediffDef rabiesDef = DefDatabase<HediffDef>.GetNamedSilentFail("Rabies");
            if (rabiesDef != null)
            {
                Hediff rabies = HediffMaker.MakeHediff(rabiesDef, pawn);
                rabies.Severity = 0.01f;
                pawn.health.AddHediff(rabies);
            }

            // Runs even when no Rabies def was found, so the exposure ends either way.
            pawn.health.RemoveHediff(parent);

            if (!pawn.Spawned) return;

            if (pawn.RaceProps.Animal)
            {
                // Only spawned animals reach this point; the permanent manhunter state is
                // preferred when that def exists.
                MentalStateDef manhunterDef = DefDatabase<MentalStateDef>.GetNamedSilentFail("ManhunterPermanent")
                                           ?? DefDatabase<MentalStateDef>.GetNamedSilentFail("Manhunter");
                if (manhunterDef != null && pawn.mindState != null && !pawn.Dead)
                {
                    pawn.mindState.mentalStateHandler.TryStartMentalState(manhunterDef);
                }
            }
            else
            {
                Find.LetterStack.ReceiveLetter(
                    "Rabies_Onset_Label".Translate(pawn.LabelShort),
                    "Rabies_Onset_Text".Translate(pawn.LabelShort),
                    LetterDefOf.NegativeEvent,
                    pawn
                );
            }
        }

        private static bool HasPenoxycyline(Pawn pawn)
        {
            HediffDef penoxDef = DefDatabase<HediffDef>.GetNamedSilentFail("PenoxycylineHigh");
            return penoxDef != null && pawn.health.hediffSet.HasHediff(penoxDef);
        }

        public override void CompExposeData()
        {
            base.CompExposeData();
            Scribe_Values.Look(ref converted, "converted", defaultValue: false);
            Scribe_Values.Look(ref incubationMultiplier, "incubationMultiplier", defaultValue: 1f);
        }
    }
}
