/*
 * Maps the pawn's own rabies state to a thought stage: 0 for exposure alone, 1 for rabies below
 * 0.25, 2 from 0.25 and 3 from 0.65. With neither exposure nor rabies there is no thought.
 */
using Verse;
using RimWorld;

namespace Rabies
{
    public class ThoughtWorker_RabiesInfected : ThoughtWorker
    {
        protected override ThoughtState CurrentStateInternal(Pawn p)
        {
            if (p.Dead || !p.Spawned)
                return ThoughtState.Inactive;

            HediffDef rabiesDef = DefDatabase<HediffDef>.GetNamedSilentFail("Rabies");
            // Rabies is checked first, so a pawn with both hediffs gets the rabies stage; severity
            // 0.3, for example, gives stage 2.
            if (rabiesDef != null)
            {
                Hediff hediff = p.health.hediffSet.GetFirstHediffOfDef(rabiesDef);
                if (hediff != null)
                {
                    if (hediff.Severity >= 0.65f) return ThoughtState.ActiveAtStage(3); // Terminal
                    if (hediff.Severity >= 0.25f) return ThoughtState.ActiveAtStage(2); // Furious
                    return ThoughtState.ActiveAtStage(1);
                }
            }

            HediffDef exposureDef = DefDatabase<HediffDef>.GetNamedSilentFail("RabiesExposure");
            if (exposureDef != null && p.health.hediffSet.HasHediff(exposureDef))
                return ThoughtState.ActiveAtStage(0);

            return ThoughtState.Inactive;
        }
    }
}
