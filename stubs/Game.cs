/*
 * Stand-in for the host game, not the game itself: the game with its maps and tick, letters and
 * messages kept in order and printed, seeded Rand, date and math helpers, and thought workers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;

namespace Verse
{
    public static class Current
    {
        public static Game Game;
    }

    /// <summary>A letter or a message as the player saw it, with the tick it came on.</summary>
    public class Message
    {
        public int tick;
        public Def def;
        public string label;
        public string text;
        public Thing lookTarget;

        public override string ToString() => $"[tick {tick}] {def.defName}: {(label == null ? "" : label + " - ")}{text}";
    }

    public class Game : IExposable
    {
        public TickManager tickManager = new TickManager();
        public LetterStack letterStack = new LetterStack();
        public List<Message> messages = new List<Message>();
        public List<Map> maps = new List<Map>();
        private int nextThingID = 1;

        public int NextThingID() => nextThingID++;

        public Map MakeMap(int sizeX, int sizeZ)
        {
            Map map = new Map(sizeX, sizeZ);
            maps.Add(map);
            return map;
        }

        public void ExposeData()
        {
            Scribe_Values.Look(ref tickManager.ticksGame, "ticksGame");
            List<Map> loaded = maps.ToList();
            Scribe.LookList(loaded, "maps", () => MakeMap(int.Parse(Scribe.Read("sizeX")), int.Parse(Scribe.Read("sizeZ"))));
            // Read after the maps, whose pawns draw IDs while they are made.
            Scribe_Values.Look(ref nextThingID, "nextThingID");
        }
    }

    public static class Find
    {
        public static TickManager TickManager => Current.Game.tickManager;

        public static LetterStack LetterStack => Current.Game.letterStack;
    }

    public class TickManager
    {
        public int ticksGame;

        public int TicksGame => ticksGame;

        /// <summary>Raises the tick, ticks every spawned pawn, then every map component.</summary>
        public void DoSingleTick()
        {
            ticksGame++;
            foreach (Map map in Current.Game.maps)
            {
                foreach (Pawn pawn in map.mapPawns.AllPawnsSpawned)
                {
                    pawn.Tick();
                }
                foreach (MapComponent component in map.components)
                {
                    component.MapComponentTick();
                }
            }
        }
    }

    public class LetterStack
    {
        public List<Message> letters = new List<Message>();

        public void ReceiveLetter(string label, string text, LetterDef textLetterDef, Thing lookTargets)
        {
            Message letter = new Message { tick = Find.TickManager.TicksGame, def = textLetterDef, label = label, text = text, lookTarget = lookTargets };
            letters.Add(letter);
            Console.WriteLine(letter);
        }
    }

    public static class Messages
    {
        public static void Message(string text, Thing lookTargets, MessageTypeDef def, bool historical = true)
        {
            Verse.Message message = new Verse.Message { tick = Find.TickManager.TicksGame, def = def, text = text, lookTarget = lookTargets };
            Current.Game.messages.Add(message);
            Console.WriteLine(message);
        }
    }

    public static class Rand
    {
        private static Random random = new Random();

        public static int Seed
        {
            set => random = new Random(value);
        }

        public static float Value => (float)random.NextDouble();

        public static float Range(float min, float max) => min + (max - min) * Value;

        /// <summary>An int from min up to, not including, max.</summary>
        public static int Range(int min, int max) => random.Next(min, max);

        public static bool Chance(float chance) => Value < chance;

        /// <summary>One check of an event whose mean time between occurrences is mtb units.</summary>
        public static bool MTBEventOccurs(float mtb, float mtbUnit, float checkDuration) => Value < checkDuration / (mtb * mtbUnit);
    }
}

namespace UnityEngine
{
    public static class Mathf
    {
        public static float Max(float a, float b) => a > b ? a : b;
    }
}

namespace RimWorld
{
    using Verse;

    public static class GenDate
    {
        public const int TicksPerDay = 60000;
    }

    public struct ThoughtState
    {
        public bool Active;
        public int StageIndex;

        public static ThoughtState Inactive => new ThoughtState();

        public static ThoughtState ActiveDefault => ActiveAtStage(0);

        public static ThoughtState ActiveAtStage(int stageIndex) => new ThoughtState { Active = true, StageIndex = stageIndex };
    }

    public abstract class ThoughtWorker
    {
        public ThoughtDef def;

        public ThoughtState CurrentState(Pawn p) => CurrentStateInternal(p);

        protected abstract ThoughtState CurrentStateInternal(Pawn p);
    }
}
