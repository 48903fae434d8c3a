/*
 * Stand-in for the host game, not the game itself: the def types that the mod and its XML name,
 * the def database, and the host's own defs that the mod looks up by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Verse
{
    public class Def
    {
        public string defName;
        public string label;
    }

    public static class DefDatabase<T> where T : Def
    {
        private static readonly Dictionary<string, T> defs = new Dictionary<string, T>();

        public static IEnumerable<T> AllDefs => defs.Values;

        public static void Add(T def) => defs[def.defName] = def;

        public static T GetNamedSilentFail(string defName) => defs.TryGetValue(defName, out T def) ? def : null;
    }

    public class HediffStage
    {
        public float minSeverity;
        public string label;
    }

    public class HediffDef : Def
    {
        /// <summary>
        /// Unlike the game, where hediffClass defaults to Hediff, this stub defaults to
        /// HediffWithComps, so a def without a hediffClass still gets its comps.
        /// </summary>
        public Type hediffClass = typeof(HediffWithComps);
        public float maxSeverity = float.MaxValue;
        public List<HediffCompProperties> comps = new List<HediffCompProperties>();
        public List<HediffStage> stages = new List<HediffStage>();
    }

    public class ThingDef : Def
    {
    }

    public class TerrainDef : Def
    {
    }

    public class MentalStateDef : Def
    {
        /// <summary>Ticks until the pawn recovers; 0 means the state lasts for good.</summary>
        public int durationTicks;
    }

    public class JobDef : Def
    {
    }

    public class LetterDef : Def
    {
    }

    public class MessageTypeDef : Def
    {
    }

    public static class CoreDefs
    {
        /// <summary>Adds the host's own defs that the mod names: a hediff, mental states, filth,
        /// terrain, a job and the letter and message types.</summary>
        public static void Load()
        {
            DefDatabase<HediffDef>.Add(new HediffDef { defName = "PenoxycylineHigh", label = "penoxycyline" });
            foreach (var (name, ticks) in new[] { ("ManhunterPermanent", 0), ("Manhunter", 30000), ("WanderConfused", 2500),
                ("Tantrum", 2500), ("CatatonicBreakdown", 5000), ("Berserk", 2500) })
            {
                DefDatabase<MentalStateDef>.Add(new MentalStateDef { defName = name, label = name, durationTicks = ticks });
            }
            DefDatabase<ThingDef>.Add(new ThingDef { defName = "Filth_Dirt", label = "dirt" });
            foreach (string name in new[] { "Soil", "WaterShallow", "Marsh" })
            {
                DefDatabase<TerrainDef>.Add(new TerrainDef { defName = name, label = name });
            }
            DefDatabase<JobDef>.Add(new JobDef { defName = "LayDown", label = "sleeping" });
            foreach (string name in new[] { "NegativeEvent", "ThreatBig" })
            {
                DefDatabase<LetterDef>.Add(new LetterDef { defName = name });
            }
            foreach (string name in new[] { "PositiveEvent", "NeutralEvent", "CautionInput", "ThreatSmall", "NegativeHealthEvent" })
            {
                DefDatabase<MessageTypeDef>.Add(new MessageTypeDef { defName = name });
            }
        }
    }
}

namespace RimWorld
{
    using Verse;

    public class ThoughtStage
    {
        public string label;
        public float baseMoodEffect;
    }

    public class ThoughtDef : Def
    {
        public Type workerClass;
        public List<ThoughtStage> stages = new List<ThoughtStage>();
        private ThoughtWorker worker;

        public ThoughtWorker Worker
        {
            get
            {
                if (worker == null)
                {
                    // A def with no workerClass throws here, while the game's getter returns a
                    // null worker.
                    worker = (ThoughtWorker)Activator.CreateInstance(workerClass);
                    worker.def = this;
                }
                return worker;
            }
        }
    }

    /// <summary>
    /// Each member of these DefOf classes looks its def up by name on every read and gives null if
    /// the def is not loaded; in the game they are static fields filled once at startup.
    /// </summary>
    public static class MentalStateDefOf
    {
        public static MentalStateDef Berserk => DefDatabase<MentalStateDef>.GetNamedSilentFail("Berserk");
    }

    public static class JobDefOf
    {
        public static JobDef LayDown => DefDatabase<JobDef>.GetNamedSilentFail("LayDown");
    }

    public static class LetterDefOf
    {
        public static LetterDef NegativeEvent => DefDatabase<LetterDef>.GetNamedSilentFail("NegativeEvent");
        public static LetterDef ThreatBig => DefDatabase<LetterDef>.GetNamedSilentFail("ThreatBig");
    }

    public static class MessageTypeDefOf
    {
        public static MessageTypeDef PositiveEvent => Named("PositiveEvent");
        public static MessageTypeDef NeutralEvent => Named("NeutralEvent");
        public static MessageTypeDef CautionInput => Named("CautionInput");
        public static MessageTypeDef ThreatSmall => Named("ThreatSmall");
        public static MessageTypeDef NegativeHealthEvent => Named("NegativeHealthEvent");

        private static MessageTypeDef Named(string name) => DefDatabase<MessageTypeDef>.GetNamedSilentFail(name);
    }
}
