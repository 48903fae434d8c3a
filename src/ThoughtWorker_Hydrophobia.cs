/*
 * Activates a thought for a pawn with rabies severity of at least 0.25 while water-like terrain
 * lies within 8 cells on both axes. The terrain scan result is cached per pawn ID for 500 ticks in
 * static dictionaries, so evaluations within that window reuse it. The dictionaries are shared
 * across maps, and entries are not removed.
 */
using System;
using System.Collections.Generic;
using Verse;
using RimWorld;

namespace Rabies
{
    public class ThoughtWorker_Hydrophobia : ThoughtWorker
    {
        private const int WaterCheckRange = 8;
        private const int CacheIntervalTicks = 500;

        private static readonly Dictionary<int, bool> s_nearWaterCache = new Dictionary<int, bool>();
        private static readonly Dictionary<int, int> s_cacheTickByPawn = new Dictionary<int, int>();

        protected override ThoughtState CurrentStateInternal(Pawn p)
        {
            if (p.Dead || !p.Spawned || p.Map == null) return ThoughtState.Inactive;

            HediffDef rabiesDef = DefDatabase<HediffDef>.GetNamedSilentFail("Rabies");
            if (rabiesDef == null) return ThoughtState.Inactive;

            Hediff hediff = p.health.hediffSet.GetFirstHediffOfDef(rabiesDef);
            if (hediff == null || hediff.Severity < 0.25f) return ThoughtState.Inactive; // only furious+

            int currentTick = Find.TickManager.TicksGame;
            int pawnId = p.thingIDNumber;
            // The cache is reused only when all three hold: a timestamp exists, it is under 500
            // ticks old, and a stored result exists.
            if (s_cacheTickByPawn.TryGetValue(pawnId, out int lastTick)
                && currentTick - lastTick < CacheIntervalTicks
                && s_nearWaterCache.TryGetValue(pawnId, out bool cachedResult))
            {
                if (!cachedResult) return ThoughtState.Inactive;
                return ThoughtState.ActiveDefault;
            }

            bool nearWater = IsNearWater(p);
            s_nearWaterCache[pawnId] = nearWater;
            s_cacheTickByPawn[pawnId] = currentTick;

            if (!nearWater) return ThoughtState.Inactive;
            return ThoughtState.ActiveDefault;
        }

        private static bool IsNearWater(Pawn p)
        {
            IntVec3 origin = p.Position;
            // Checks a 17 by 17 square (offsets -8 to 8 on x and z), up to 289 cells, and returns
            // on the first water cell; cells off the map are skipped.
            for (int dx = -WaterCheckRange; dx <= WaterCheckRange; dx++)
            {
                for (int dz = -WaterCheckRange; dz <= WaterCheckRange; dz++)
                {
                    IntVec3 cell = new IntVec3(origin.x + dx, origin.y, origin.z + dz);
                    if (cell.InBounds(p.Map))
                    {
                        TerrainDef terrain = p.Map.terrainGrid.TerrainAt(cell);
                        if (IsWaterTerrain(terrain)) return true;
                    }
                }
            }
            return false;
        }

        private static bool IsWaterTerrain(TerrainDef terrain)
        {
            if (terrain == null) return false;
            string defName = terrain.defName;
            // Matches by defName substring, ignoring case, so any terrain whose name contains
            // Water, Ocean or Marsh counts.
            return defName.IndexOf("Water", StringComparison.OrdinalIgnoreCase) >= 0
                || defName.IndexOf("Ocean", StringComparison.OrdinalIgnoreCase) >= 0
                || defName.IndexOf("Marsh", StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
