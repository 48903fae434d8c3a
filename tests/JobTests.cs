/*
 * One test for each job of the mod (../shared/jobs.md), run through the stand-in host as the game
 * joins the mod: its Defs and Keyed files, HediffMaker, the map's own component, the tick, the
 * thought defs' workers and the Scribe.
 */
using System.IO;
using System.Linq;
using RimWorld;
using Verse;
using Verse.AI;
using Xunit;

namespace Rabies.Tests
{
    public class JobTests : World
    {
        [Fact]
        public void IncubationAndOnset()
        {
            // The same exposure is given to a human and to an animal, so the two outcomes can be
            // compared after one day.
            Pawn ann = Spawn("Ann");
            Pawn wolf = Spawn("Wolf", animal: true);
            Hediff exposure = Give(ann, "RabiesExposure", 0.01f);
            Give(wolf, "RabiesExposure", 1f);

            Tick(60000);
            // 60000 ticks is one day. The bounds allow a daily gain of 0.19 scaled by a factor
            // from 0.75 to 1.4, which puts severity between 0.01 + 0.1425 = 0.1525 and 0.01 +
            // 0.266 = 0.276.
            Assert.InRange(exposure.Severity, 0.01f + 0.19f * 0.75f, 0.01f + 0.19f * 1.4f);
            // Within that day the exposed animal is expected to turn permanently manhunter and to
            // lose its exposure hediff, instead of incubating as the human does.
            Assert.Equal("ManhunterPermanent", wolf.MentalStateDef.defName);
            Assert.Null(Get(wolf, "RabiesExposure"));

            // Full severity alone does not bring on rabies. After 249 more ticks the game is at
            // tick 60249 and nothing has changed. The next tick, 60250, is a multiple of 250, and
            // only there is exposure expected to turn into Rabies at severity 0.01.
            exposure.Severity = 1f;
            Tick(249);
            Assert.Null(Get(ann, "Rabies"));
            Tick(1);
            Assert.Null(Get(ann, "RabiesExposure"));
            Assert.Equal(0.01f, Get(ann, "Rabies").Severity, 3);
            Tick(500);
            // Five hundred ticks later the exposure must be gone for good, leaving Rabies as the
            // only hediff. The onset letter must be the only letter sent.
            Assert.Single(ann.health.hediffSet.hediffs);
            Assert.Single(Of(Letters, "Rabies_Onset_Label", "Ann"));
            Assert.Single(Letters);
        }

        [Fact]
        public void ExposureEndsWithoutRabies()
        {
            Pawn robot = Spawn("Robot");
            // A non-organic pawn and a pawn under penoxycyline both lose their exposure by tick
            // 250. Only the penoxycyline cure makes a message, so the robot's exposure ends
            // silently.
            robot.RaceProps.FleshType.isOrganic = false;
            Pawn ann = Spawn("Ann");
            Give(robot, "RabiesExposure", 0.01f);
            Give(ann, "RabiesExposure", 0.01f);
            Give(ann, "PenoxycylineHigh");

            Tick(250);
            Assert.Null(Get(robot, "RabiesExposure"));
            Assert.Null(Get(ann, "RabiesExposure"));
            Assert.Single(Messages);
            Assert.Single(Of(Messages, "Rabies_PenoxyCured", "Ann"));
        }

        [Fact]
        public void FuriousPhase()
        {
            // The fixed seed makes the random choice of mental state and the filth timing repeat
            // from run to run.
            Rand.Seed = 2;
            Pawn ann = Spawn("Ann");
            Hediff rabies = Give(ann, "Rabies", 0.25f);
            ann.jobs.curJob = new Job(JobDefOf.LayDown);

            Tick(30000);
            // 30000 ticks is half a day. Severity rises 0.6 per day, from 0.25 to 0.55, and rest
            // falls from 1 to 0.75, a rate of 0.5 per day.
            Assert.Equal(0.25f + 0.6f * 0.5f, rabies.Severity, 3);
            Assert.Equal(0.75f, ann.needs.rest.CurLevel, 3);
            Assert.Single(Of(Letters, "Rabies_Furious_Label", "Ann"));
            Assert.Contains(Messages, m => m.text == "Ann: Berserk" || m.text == "Ann: WanderConfused");
            // Five or six dirt filth in half a day means one roughly every 5000 to 6000 ticks.
            Assert.InRange(map.listerThings.things.Count(t => t.def?.defName == "Filth_Dirt"), 5, 6);
            // The LayDown job set before the ticks must be interrupted within a day, with exactly
            // one sleep-interrupt message.
            TickUntil(() => ann.CurJob == null, 60000);
            Assert.Single(Of(Messages, "Rabies_SleepInterrupt", "Ann"));
        }

        [Fact]
        public void PawnToPawnSpread()
        {
            Pawn ann = Spawn("Ann");
            Pawn bob = Spawn("Bob");
            Give(ann, "Rabies", 0.3f);
            // The loop re-marks Bob as attacked on every tick and stops as soon as he is exposed,
            // so at most one exposure message can appear.
            for (int i = 0; i < 5000 && Get(bob, "RabiesExposure") == null; i++)
            {
                Attack(ann, bob);
                Tick(1);
            }

            Message exposed = Assert.Single(Of(Messages, "Rabies_ExposurePawn", "Bob", "Ann"));
            // A tick above 1 that leaves 1 when divided by 500 means 501, 1001, 1501 and so on.
            // Spread is therefore expected only on those checks, never on the very first tick.
            Assert.True(exposed.tick > 1);
            Assert.Equal(1, exposed.tick % 500);
            Assert.Equal(0.01f, Get(bob, "RabiesExposure").Severity, 3);
        }

        [Fact]
        public void ParalyticPhase()
        {
            Rand.Seed = 2;
            Pawn ann = Spawn("Ann");
            Hediff rabies = Give(ann, "Rabies", 0.65f);

            Tick(10000);
            // 10000 ticks is a sixth of a day. Severity rises 0.6 / 6 = 0.1, from 0.65 to 0.75,
            // and rest falls by 1/6, a rate of 1 per day, twice the furious rate. Three or four
            // dirt filth are expected in that time.
            Assert.Equal(0.65f + 0.6f / 6f, rabies.Severity, 3);
            Assert.Equal(1f - 1f / 6f, ann.needs.rest.CurLevel, 3);
            Assert.Single(Of(Letters, "Rabies_Terminal_Label", "Ann"));
            Assert.InRange(map.listerThings.things.Count(t => t.def?.defName == "Filth_Dirt"), 3, 4);
            // Catatonia is not asserted at a set tick. It only has to be announced within 200000
            // ticks.
            TickUntil(() => Of(Messages, "Rabies_Catatonic", "Ann").Any(), 200000);
        }

        [Fact]
        public void CarrierRollAndBitesOfManhunters()
        {
            Pawn ann = Spawn("Ann");
            // Twenty manhunter wolves all mark Ann as attacked at tick 0, so the carrier roll runs
            // on many animals at once.
            var wolves = Enumerable.Range(0, 20).Select(i => Spawn("Wolf" + i, i, 1, animal: true)).ToList();
            foreach (Pawn wolf in wolves)
            {
                StartState(wolf, "ManhunterPermanent");
                Attack(wolf, ann);
            }

            Tick(1000);
            var carriers = wolves.Where(w => Get(w, "RabiesCarrier") != null).ToList();
            Assert.NotEmpty(carriers);
            // Each carrier gets exactly one "carries rabies." message. Ann is exposed only once,
            // even though several wolves attacked her. The English text is matched directly
            // because which wolf exposes her is not known in advance.
            Assert.Equal(carriers.Count, Messages.Count(m => m.text.EndsWith("carries rabies.")));
            Assert.NotNull(Get(ann, "RabiesExposure"));
            Assert.Single(Messages, m => m.text.StartsWith("Ann was exposed to rabies by Wolf"));
            Assert.NotEmpty(Of(Messages, "Rabies_ManhunterWarning", "Ann", carriers[0].LabelShort));
            Tick(5000);
            // Five thousand more ticks add no carriers, so each animal's roll is expected to
            // happen once.
            Assert.Equal(carriers.Count, wolves.Count(w => Get(w, "RabiesCarrier") != null));
        }

        [Fact]
        public void CorpseIngestion()
        {
            Pawn ann = Spawn("Ann", 5, 5);
            Pawn bob = Spawn("Bob", 6, 6);
            // The corpse at (5,6) has half its hit points and is next to both Ann at (5,5) and Bob
            // at (6,6). Exactly one of them is expected to eat it and be exposed.
            SpawnCorpse("Wolf", "RabiesCarrier", 50, 5, 6);

            Tick(500);
            Pawn eater = new[] { ann, bob }.Single(p => Get(p, "RabiesExposure") != null);
            Assert.Single(Of(Messages, "Rabies_CorpseIngestion", eater.LabelShort, "Wolf"));

            // In the second round Bob is protected by penoxycyline, so Ann must be exposed again.
            // The message total stays 1 if Ann already ate this corpse, because her meal is not
            // announced twice, and becomes 2 if Bob was the first eater.
            bob.health.hediffSet.hediffs.Clear();
            ann.health.hediffSet.hediffs.Clear();
            Give(bob, "PenoxycylineHigh");
            Tick(500);
            Assert.NotNull(Get(ann, "RabiesExposure"));
            Assert.Equal(ann == eater ? 1 : 2, Messages.Count);
        }

        [Fact]
        public void HydrophobiaThought()
        {
            Pawn ann = Spawn("Ann", 5, 5);
            Pawn bob = Spawn("Bob", 13, 12);
            Pawn cat = Spawn("Cat", 4, 13);
            // Rabies 0.25 starts the thought for Ann. Bob at 0.24, though next to the water at
            // (13,13), does not get it, and neither does the cat at 0.9.
            Give(ann, "Rabies", 0.25f);
            Give(bob, "Rabies", 0.24f);
            Give(cat, "Rabies", 0.9f);
            map.terrainGrid.SetTerrain(new IntVec3(13, 0, 13), DefDatabase<TerrainDef>.GetNamedSilentFail("WaterShallow"));

            Assert.True(Thought("Hydrophobia", ann).Active);
            Assert.False(Thought("Hydrophobia", bob).Active);
            Assert.False(Thought("Hydrophobia", cat).Active);

            // After the water turns to soil, Ann keeps the thought for 499 ticks and loses it on
            // the 500th. The state is expected to be refreshed every 500 ticks, not read live.
            map.terrainGrid.SetTerrain(new IntVec3(13, 0, 13), DefDatabase<TerrainDef>.GetNamedSilentFail("Soil"));
            Tick(499);
            Assert.True(Thought("Hydrophobia", ann).Active);
            Tick(1);
            Assert.False(Thought("Hydrophobia", ann).Active);
        }

        [Fact]
        public void RabiesInfectedThought()
        {
            Pawn ann = Spawn("Ann");
            Assert.False(Thought("RabiesInfected", ann).Active);
            Give(ann, "RabiesExposure", 0.01f);
            // Stages expected: exposure gives 0, Rabies below 0.25 gives 1, 0.25 up to just under
            // 0.65 gives 2, and 0.65 and above gives 3. Rabies outranks exposure when a pawn has
            // both.
            Assert.Equal(0, Thought("RabiesInfected", ann).StageIndex);
            Hediff rabies = Give(ann, "Rabies", 0.2499f);
            Assert.Equal(1, Thought("RabiesInfected", ann).StageIndex);
            rabies.Severity = 0.25f;
            Assert.Equal(2, Thought("RabiesInfected", ann).StageIndex);
            rabies.Severity = 0.6499f;
            Assert.Equal(2, Thought("RabiesInfected", ann).StageIndex);
            rabies.Severity = 0.65f;
            Assert.Equal(3, Thought("RabiesInfected", ann).StageIndex);
            Assert.True(Thought("RabiesInfected", ann).Active);
        }

        [Fact]
        public void RabiesWitnessThought()
        {
            // The room spans (0,0) to (9,9). Ann and Bob are inside it. Cat and Dan are outside
            // it, and no room is made for them.
            map.rooms.Add(new Room(new IntVec3(0, 0, 0), new IntVec3(9, 0, 9)));
            Pawn ann = Spawn("Ann", 2, 2);
            Pawn bob = Spawn("Bob", 8, 8);
            Pawn cat = Spawn("Cat", 15, 15);
            Pawn dan = Spawn("Dan", 16, 16);
            Hediff rabies = Give(bob, "Rabies", 0.2499f);
            Give(dan, "Rabies", 0.9f);

            Assert.False(Thought("RabiesWitness", ann).Active);
            rabies.Severity = 0.25f;
            // A roommate's Rabies at 0.25 gives stage 0 and at 0.65 gives stage 1. The sick pawn
            // does not witness himself, the pawn outside the room gets nothing from Dan, and a
            // dead roommate stops the thought.
            Assert.Equal(ThoughtState.ActiveAtStage(0), Thought("RabiesWitness", ann));
            rabies.Severity = 0.65f;
            Assert.Equal(ThoughtState.ActiveAtStage(1), Thought("RabiesWitness", ann));
            Assert.False(Thought("RabiesWitness", bob).Active);
            Assert.False(Thought("RabiesWitness", cat).Active);
            bob.Dead = true;
            Assert.False(Thought("RabiesWitness", ann).Active);
        }

        [Fact]
        public void SaveAndLoad()
        {
            Pawn ann = Spawn("Ann");
            Pawn bob = Spawn("Bob");
            Pawn wolf = Spawn("Wolf", animal: true);
            StartState(wolf, "ManhunterPermanent");
            Give(ann, "RabiesExposure", 0.01f);
            Pawn cat = Spawn("Cat");
            Give(bob, "Rabies", 0.7f);
            Give(cat, "Rabies", 0.3f);
            Attack(cat, wolf);
            Tick(600);
            string first = Path.GetTempFileName();
            string second = Path.GetTempFileName();
            // Saving, loading and saving again must give identical text. The later checks strip
            // whitespace so that indentation in the file cannot affect them.
            Scribe.SaveGame(first);

            Scribe.LoadGame(first);
            Scribe.SaveGame(second);
            Assert.Equal(File.ReadAllText(first), File.ReadAllText(second));
            string saved = string.Concat(File.ReadAllText(first).Where(c => !char.IsWhiteSpace(c)));
            foreach (string field in new[] { "incubationMultiplier", "furiousAlertFired>True", "terminalAlertFired>True",
                "lastTransmissionCheckTick>1<", "ticksUntilNextFilth>4400<", "<rolledAnimals><li>3</li>" })
            {
                Assert.Contains(field, saved);
            }
            // No letters may appear in the 500 ticks after the load. Bob at 0.7 and the cat at 0.3
            // must not get their terminal and furious letters again, which the saved fired flags
            // are expected to prevent.
            Tick(500);
            Assert.Empty(Letters);
        }
    }
}
