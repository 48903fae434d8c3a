/*
 * The start: plays the host game's part through the stand-in. It loads the mod folder, sets a scene
 * on a small map (water, a room, colonists, a manhunter that just bit a colonist, a damaged carrier
 * corpse beside a colonist, a colonist already exposed) and runs the game's ticks. The stand-in
 * prints each letter and message as it comes; once a day this prints each pawn's rabies hediffs
 * and its active rabies thoughts. Arguments: days to run (default 10), then the seed (default 42).
 */
using System;
using System.IO;
using System.Linq;
using RimWorld;
using Verse;

namespace Rabies.Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int days = args.Length > 0 ? int.Parse(args[0]) : 10;
            Rand.Seed = args.Length > 1 ? int.Parse(args[1]) : 42;
            LoadedModManager.LoadMod(Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../..")));

            Current.Game = new Game();
            Map map = Current.Game.MakeMap(30, 30);
            for (int x = 0; x < 30; x++)
            {
                map.terrainGrid.SetTerrain(new IntVec3(x, 0, 27), DefDatabase<TerrainDef>.GetNamedSilentFail("WaterShallow"));
                map.terrainGrid.SetTerrain(new IntVec3(x, 0, 28), DefDatabase<TerrainDef>.GetNamedSilentFail("Marsh"));
            }
            map.rooms.Add(new Room(new IntVec3(10, 0, 10), new IntVec3(16, 0, 16)));

            Pawn ann = Spawn(new Pawn("Ann"), 12, 12, map);
            Spawn(new Pawn("Bob"), 14, 14, map);
            Pawn cat = Spawn(new Pawn("Cat"), 5, 22, map);
            Pawn dan = Spawn(new Pawn("Dan"), 11, 15, map);
            Spawn(new Pawn("Eve"), 20, 23, map);

            Hediff exposure = HediffMaker.MakeHediff(DefDatabase<HediffDef>.GetNamedSilentFail("RabiesExposure"), dan);
            exposure.Severity = 0.5f;
            dan.health.AddHediff(exposure);

            Pawn wolf = Spawn(new Pawn("Wolf", animal: true), 6, 22, map);
            wolf.mindState.mentalStateHandler.TryStartMentalState(DefDatabase<MentalStateDef>.GetNamedSilentFail("Manhunter"));
            wolf.mindState.lastAttackedTarget = cat;
            wolf.mindState.lastAttackTargetTick = Find.TickManager.TicksGame;

            Pawn fox = new Pawn("Fox", animal: true) { Dead = true };
            fox.health.AddHediff(HediffMaker.MakeHediff(DefDatabase<HediffDef>.GetNamedSilentFail("RabiesCarrier"), fox));
            GenSpawn.Spawn(new Corpse { InnerPawn = fox, label = "fox corpse", HitPoints = 40 }, new IntVec3(21, 0, 23), map);

            for (int day = 1; day <= days; day++)
            {
                for (int tick = 0; tick < GenDate.TicksPerDay; tick++)
                {
                    Find.TickManager.DoSingleTick();
                }
                Console.WriteLine($"--- day {day} ---");
                foreach (Pawn pawn in map.mapPawns.AllPawnsSpawned)
                {
                    var hediffs = pawn.health.hediffSet.hediffs.Where(h => h.def.defName.StartsWith("Rabies"))
                        .Select(h => $"{h.def.label} {h.Severity:0.00}{(h.CurStage == null ? "" : " (" + h.CurStage.label + ")")}");
                    var thoughts = DefDatabase<ThoughtDef>.AllDefs.Select(t => (t, state: t.Worker.CurrentState(pawn)))
                        .Where(x => x.state.Active).Select(x => $"{x.t.defName}: {x.t.stages[x.state.StageIndex].label}");
                    Console.WriteLine($"{pawn.LabelShort}: {string.Join(", ", hediffs.DefaultIfEmpty("healthy"))}"
                        + $"; thoughts: {string.Join(", ", thoughts.DefaultIfEmpty("none"))}");
                }
            }
        }

        private static Pawn Spawn(Pawn pawn, int x, int z, Map map) => (Pawn)GenSpawn.Spawn(pawn, new IntVec3(x, 0, z), map);
    }
}
