/*
 * Test base: loads the mod folder through the stand-in host once, and gives each test a new game
 * with a seeded Rand and a 20 by 20 map, plus short ways to spawn pawns, give hediffs, run ticks
 * and count letters and messages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RimWorld;
using Verse;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Rabies.Tests
{
    public abstract class World
    {
        static World()
        {
            LoadedModManager.LoadMod(Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../..")));
        }

        protected Map map;

        protected World()
        {
            Rand.Seed = 1;
            Current.Game = new Game();
            map = Current.Game.MakeMap(20, 20);
        }

        protected static List<Message> Messages => Current.Game.messages;

        protected static List<Message> Letters => Find.LetterStack.letters;

        protected Pawn Spawn(string label, int x = 5, int z = 5, bool animal = false) =>
            (Pawn)GenSpawn.Spawn(new Pawn(label, animal), new IntVec3(x, 0, z), map);

        protected static void StartState(Pawn pawn, string defName) =>
            pawn.mindState.mentalStateHandler.TryStartMentalState(DefDatabase<MentalStateDef>.GetNamedSilentFail(defName));

        /// <summary>Spawns the corpse of a dead animal that has the given hediff.</summary>
        protected Corpse SpawnCorpse(string label, string defName, int hitPoints, int x, int z)
        {
            Pawn inner = new Pawn(label, animal: true) { Dead = true };
            Give(inner, defName);
            return (Corpse)GenSpawn.Spawn(new Corpse { InnerPawn = inner, HitPoints = hitPoints }, new IntVec3(x, 0, z), map);
        }

        protected static HediffDef Def(string defName) => DefDatabase<HediffDef>.GetNamedSilentFail(defName);

        protected static Hediff Get(Pawn pawn, string defName) => pawn.health.hediffSet.GetFirstHediffOfDef(Def(defName));

        protected static Hediff Give(Pawn pawn, string defName, float severity = 0.5f)
        {
            Hediff hediff = HediffMaker.MakeHediff(Def(defName), pawn);
            hediff.Severity = severity;
            pawn.health.AddHediff(hediff);
            return hediff;
        }

        protected static void Tick(int ticks)
        {
            for (int i = 0; i < ticks; i++) Find.TickManager.DoSingleTick();
        }

        /// <summary>Ticks until done holds, at most max ticks, and asserts that it came.</summary>
        protected static void TickUntil(Func<bool> done, int max)
        {
            for (int i = 0; i < max && !done(); i++) Find.TickManager.DoSingleTick();
            Assert.True(done());
        }

        /// <summary>Letters or messages whose label or text is the key's Keyed text.</summary>
        protected static List<Message> Of(List<Message> list, string key, params object[] args)
        {
            string text = key.Translate(args);
            Assert.DoesNotContain(key, text);
            return list.Where(m => m.text == text || m.label == text).ToList();
        }

        protected static void Attack(Pawn attacker, Pawn victim)
        {
            attacker.mindState.lastAttackedTarget = victim;
            attacker.mindState.lastAttackTargetTick = Find.TickManager.TicksGame;
        }

        protected static ThoughtState Thought(string defName, Pawn pawn) =>
            DefDatabase<ThoughtDef>.GetNamedSilentFail(defName).Worker.CurrentState(pawn);
    }
}
