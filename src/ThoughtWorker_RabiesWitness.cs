/*
 * Gives a pawn a mood thought while it shares a room that is not huge with another living pawn
 * whose rabies is at least 0.25: stage 1 if that pawn's severity is 0.65 or more, otherwise stage
 * 0.
 */
using Verse;
using RimWorld;

namespace Rabies
{
    public class ThoughtWorker_RabiesWitness : ThoughtWorker
    {
        protected override ThoughtState CurrentStateInternal(Pawn p)
        {
            if (p.Dead || !p.Spawned || p.Map == null)
                return ThoughtState.Inactive;

            Room room = p.GetRoom();
            if (room == null || room.IsHuge)
                return ThoughtState.Inactive;

            HediffDef rabiesDef = DefDatabase<HediffDef>.GetNamedSilentFail("Rabies");
            if (rabiesDef == null)
                return ThoughtState.Inactive;

            // The first qualifying pawn in the map's spawned list decides the stage, so a terminal
            // case later in the list does not raise a furious result.
            foreach (Pawn other in p.Map.mapPawns.AllPawnsSpawned)
            {
                if (other == p) continue;
                if (other.Dead) continue;
                if (other.GetRoom() != room) continue;

                Hediff hediff = other.health.hediffSet.GetFirstHediffOfDef(rabiesDef);
                if (hediff == null) continue;
                if (hediff.Severity < 0.25f) continue; // prefurious doesn't count

                if (hediff.Severity >= 0.65f) // terminal
                    return ThoughtState.ActiveAtStage(1);
                return ThoughtState.ActiveAtStage(0); // furious
            }

            return ThoughtState.Inactive;
        }
    }
}
