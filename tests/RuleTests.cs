/*
 * Tests of the rules and branches the jobs rest on: the phase thresholds, the victim filters of
 * pawn-to-pawn spread, the warning limit and the biters of the manhunter scan, the corpse meal
 * keys, and a save without the rolled-animal set.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Verse;
using Xunit;

namespace Rabies.Tests
{
    public class RuleTests : World
    {
        [Fact]
        public void PhaseThresholds()
        {
            Pawn ann = Spawn("Ann");
            Pawn bob = Spawn("Bob");
            Pawn wolf = Spawn("Wolf", animal: true);
            Hediff prodromal = Give(ann, "Rabies", 0.2499f);
            Give(bob, "Rabies", 0.65f);
            Give(wolf, "Rabies", 0.3f);
            Tick(1);
            // One tick at 0.2499 adds 0.1 / 60000, a daily rate of 0.1. The human's rest is
            // untouched at this phase, while the wolf at 0.3 already loses rest.
            Assert.Equal(0.2499f + 0.1f / 60000f, prodromal.Severity, 6);
            Assert.Equal(1f, ann.needs.rest.CurLevel);
            Assert.True(wolf.needs.rest.CurLevel < 1f);
            // Starting at 0.65 gives Bob two letters in a single tick, and the wolf gets none, so
            // there are two letters in all.
            Assert.Equal(2, Letters.Count(l => l.lookTarget == bob));
            Assert.Equal(2, Letters.Count);

            // From 0.65 the pawn no longer passes exposure on to its victims.
            Pawn cat = Spawn("Cat");
            for (int i = 0; i < 4000; i++)
            {
                Attack(bob, cat);
                Tick(1);
            }
            Assert.Null(Get(cat, "RabiesExposure"));
        }

        [Fact]
        public void TransmissionVictimFilters()
        {
            Pawn ann = Spawn("Ann");
            Give(ann, "Rabies", 0.25f);
            Pawn dead = Spawn("Dead");
            dead.Dead = true;
            Pawn robot = Spawn("Robot");
            robot.RaceProps.FleshType.isOrganic = false;
            Pawn stale = Spawn("Stale");
            // "Away" is never spawned. The other victims are dead, non-organic, stale, already
            // exposed, already rabid, carriers or under penoxycyline, and none of them may be
            // exposed.
            var victims = new[] { dead, new Pawn("Away"), robot, stale, Spawn("Exposed"), Spawn("Rabid"), Spawn("Carrier"), Spawn("Penoxy") };
            Give(victims[4], "RabiesExposure", 0.01f);
            Give(victims[5], "Rabies", 0.01f);
            Give(victims[6], "RabiesCarrier");
            Give(victims[7], "PenoxycylineHigh");
            foreach (Pawn victim in victims)
            {
                for (int i = 0; i < 4000; i++)
                {
                    Attack(ann, victim);
                    // Attack stamps the current tick, and subtracting 501 right after it keeps
                    // this attack 501 ticks old at every check.
                    if (victim == stale) ann.mindState.lastAttackTargetTick -= 501;
                    Tick(1);
                }
            }
            Assert.DoesNotContain(Messages, m => m.text.Contains("exposed"));

            // A fresh cat exposed within 5000 ticks shows that the attacker could still spread, so
            // the earlier silence comes from the victim filters.
            Pawn cat = Spawn("Cat");
            for (int i = 0; i < 5000 && Get(cat, "RabiesExposure") == null; i++)
            {
                Attack(ann, cat);
                Tick(1);
            }
            Assert.Single(Of(Messages, "Rabies_ExposurePawn", "Cat", "Ann"));
        }

        [Fact]
        public void ManhunterWarningLimitAndBiters()
        {
            Pawn ann = Spawn("Ann");
            Pawn carrier = Spawn("Wolf", animal: true);
            Pawn rabid = Spawn("Boar", animal: true);
            Pawn berserk = Spawn("Bear", animal: true);
            Give(carrier, "RabiesCarrier");
            Give(rabid, "Rabies", 0.01f);
            Give(berserk, "RabiesCarrier");
            StartState(carrier, "ManhunterPermanent");
            StartState(rabid, "Manhunter");
            StartState(berserk, "Berserk");
            // Ann's hediffs are cleared every tick so that she can be exposed again. Over 25000
            // ticks each manhunting biter may warn only three times, 10000 ticks apart, for
            // example at t, t + 10000 and t + 20000.
            for (int i = 0; i < 25000; i++)
            {
                Attack(carrier, ann);
                Attack(rabid, ann);
                Attack(berserk, ann);
                ann.health.hediffSet.hediffs.Clear();
                Tick(1);
            }

            foreach (Pawn animal in new[] { carrier, rabid })
            {
                var ticks = Of(Messages, "Rabies_ManhunterWarning", "Ann", animal.LabelShort).Select(m => m.tick).ToList();
                Assert.Equal(3, ticks.Count);
                Assert.Equal(new[] { 10000, 10000 }, ticks.Skip(1).Zip(ticks, (later, earlier) => later - earlier));
            }
            // The bear is berserk, not manhunting, so it never warns. The boar already has Rabies,
            // so it is never made a carrier, yet it still exposes Ann.
            Assert.Empty(Of(Messages, "Rabies_ManhunterWarning", "Ann", "Bear"));
            Assert.Null(Get(rabid, "RabiesCarrier"));
            Assert.NotEmpty(Of(Messages, "Rabies_ExposureAnimal", "Ann", "Boar"));

            // An attack more than 1000 ticks old no longer exposes anyone.
            ann.health.hediffSet.hediffs.Clear();
            // Setting the last attack 1001 ticks back makes it older than the 1000-tick window, so
            // no exposure may follow.
            carrier.mindState.lastAttackTargetTick -= 1001;
            rabid.mindState.lastAttackTargetTick -= 1001;
            Tick(5000);
            Assert.Null(Get(ann, "RabiesExposure"));
        }

        [Fact]
        public void CorpseMealKeysArePruned()
        {
            Pawn ann = Spawn("Ann", 5, 5);
            Pawn far = Spawn("Far", 7, 7);
            // A corpse at full health is not eaten, so the first 1000 ticks must pass with no
            // message at all.
            Corpse corpse = SpawnCorpse("Fox", "Rabies", 100, 5, 6);
            Tick(1000);
            Assert.Empty(Messages);

            corpse.HitPoints = 50;
            TickUntil(() => Get(ann, "RabiesExposure") != null, 5000);
            // A second meal from the same corpse exposes Ann again but does not make a second
            // message.
            ann.health.hediffSet.hediffs.Clear();
            TickUntil(() => Get(ann, "RabiesExposure") != null, 5000);
            Assert.Single(Of(Messages, "Rabies_CorpseIngestion", "Ann", "Fox"));

            ann.health.hediffSet.hediffs.Clear();
            // Despawning the corpse and spawning it again is expected to drop its meal keys, so
            // Ann's next meal is announced once more. Far, at (7,7), is never adjacent to (5,6)
            // and is never exposed.
            GenSpawn.DeSpawn(corpse);
            Tick(500);
            GenSpawn.Spawn(corpse, new IntVec3(5, 0, 6), map);
            TickUntil(() => Get(ann, "RabiesExposure") != null, 5000);
            Assert.Equal(2, Of(Messages, "Rabies_CorpseIngestion", "Ann", "Fox").Count);
            Tick(2000);
            Assert.Null(Get(far, "RabiesExposure"));
        }

        [Fact]
        public void SaveWithoutRolledAnimalsLoadsAsEmptySet()
        {
            Spawn("Wolf", animal: true);
            string path = Path.GetTempFileName();
            Scribe.SaveGame(path);
            string saved = File.ReadAllText(path);
            // The regex removes the rolledAnimals element, whether it is written empty as a
            // self-closing tag or with content.
            File.WriteAllText(path, Regex.Replace(saved, @"<rolledAnimals\s*/>|<rolledAnimals>.*?</rolledAnimals>", "", RegexOptions.Singleline));

            Scribe.LoadGame(path);
            Pawn wolf = Current.Game.maps[0].mapPawns.AllPawnsSpawned.Single();
            StartState(wolf, "ManhunterPermanent");
            Tick(500);
            Scribe.SaveGame(path);
            // The wolf that turned manhunter after the load is recorded by its id. The missing
            // element must therefore load as an empty set that still takes new entries.
            Assert.Contains($"<li>{wolf.thingIDNumber}</li>", File.ReadAllText(path));
        }
    }
}
