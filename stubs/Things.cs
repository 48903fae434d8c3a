/*
 * Stand-in for the host game, not the game itself: things, pawns and corpses, a pawn's race,
 * mind state, mental states, rest need and jobs, and spawning things and filth on a map.
 */
using System.Collections.Generic;
using RimWorld;
using Verse.AI;

namespace Verse
{
    public class Thing : IExposable
    {
        public ThingDef def;
        public string label;
        public int thingIDNumber = Current.Game?.NextThingID() ?? 0;
        public int HitPoints = 100;
        public int MaxHitPoints = 100;
        public IntVec3 Position;
        public Map Map;

        public bool Spawned => Map != null;

        public string LabelShort => label;

        public Room GetRoom() => Map?.RoomAt(Position);

        public virtual void ExposeData()
        {
            Scribe_Values.Look(ref label, "label");
            Scribe_Values.Look(ref thingIDNumber, "id");
            Scribe_Values.Look(ref Position.x, "x");
            Scribe_Values.Look(ref Position.z, "z");
        }
    }

    public class FleshTypeDef : Def
    {
        public bool isOrganic = true;
    }

    public class RaceProperties
    {
        public bool Animal;
        public FleshTypeDef FleshType = new FleshTypeDef();
    }

    public class Pawn : Thing
    {
        public RaceProperties RaceProps = new RaceProperties();
        public Pawn_HealthTracker health = new Pawn_HealthTracker();
        public Pawn_MindState mindState;
        public Pawn_JobTracker jobs = new Pawn_JobTracker();
        public Pawn_NeedsTracker needs = new Pawn_NeedsTracker();
        public bool Dead;

        public Pawn(string label, bool animal = false)
        {
            this.label = label;
            RaceProps.Animal = animal;
            mindState = new Pawn_MindState(this);
        }

        public bool InMentalState => mindState.mentalStateHandler.CurStateDef != null;

        public MentalStateDef MentalStateDef => mindState.mentalStateHandler.CurStateDef;

        public Job CurJob => jobs.curJob;

        public void Tick()
        {
            health.HealthTick();
            mindState.mentalStateHandler.MentalStateTick();
        }

        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Values.Look(ref RaceProps.Animal, "animal");
            Scribe.LookList(health.hediffSet.hediffs, "hediffs",
                () => HediffMaker.MakeHediff(DefDatabase<HediffDef>.GetNamedSilentFail(Scribe.Read("def")), this));
        }
    }

    public class Corpse : Thing
    {
        public Pawn InnerPawn;
    }

    public struct LocalTargetInfo
    {
        private readonly Thing thing;

        public LocalTargetInfo(Thing thing)
        {
            this.thing = thing;
        }

        public bool IsValid => thing != null;

        public Pawn Pawn => thing as Pawn;

        public static implicit operator LocalTargetInfo(Thing thing) => new LocalTargetInfo(thing);
    }

    public static class GenSpawn
    {
        public static Thing Spawn(Thing thing, IntVec3 cell, Map map)
        {
            thing.Position = cell;
            thing.Map = map;
            map.listerThings.things.Add(thing);
            if (thing is Pawn pawn) map.mapPawns.AllPawnsSpawned.Add(pawn);
            return thing;
        }

        public static void DeSpawn(Thing thing)
        {
            thing.Map.listerThings.things.Remove(thing);
            if (thing is Pawn pawn) thing.Map.mapPawns.AllPawnsSpawned.Remove(pawn);
            thing.Map = null;
        }
    }
}

namespace Verse.AI
{
    public class MentalStateHandler
    {
        public MentalStateDef CurStateDef;
        private int stateAge;
        private readonly Pawn pawn;

        public MentalStateHandler(Pawn pawn)
        {
            this.pawn = pawn;
        }

        /// <summary>Starts the state only when the pawn is alive and in no other state.</summary>
        public bool TryStartMentalState(MentalStateDef stateDef)
        {
            if (CurStateDef != null || pawn.Dead) return false;
            CurStateDef = stateDef;
            stateAge = 0;
            Messages.Message($"{pawn.LabelShort}: {stateDef.label}", pawn, MessageTypeDefOf.NeutralEvent);
            return true;
        }

        public void MentalStateTick()
        {
            if (CurStateDef != null && CurStateDef.durationTicks > 0 && ++stateAge >= CurStateDef.durationTicks)
            {
                CurStateDef = null;
            }
        }
    }

    public class Pawn_MindState
    {
        public MentalStateHandler mentalStateHandler;
        public LocalTargetInfo lastAttackedTarget;
        public int lastAttackTargetTick = -99999;

        public Pawn_MindState(Pawn pawn)
        {
            mentalStateHandler = new MentalStateHandler(pawn);
        }
    }

    public enum JobCondition
    {
        InterruptForced
    }

    public class Job
    {
        public JobDef def;

        public Job(JobDef def)
        {
            this.def = def;
        }
    }

    public class Pawn_JobTracker
    {
        public Job curJob;

        /// <summary>
        /// Unlike the game, where ending a job also cleans it up and looks for the next one, this
        /// stub ignores the condition and only clears curJob. A test that waits for CurJob to
        /// become null therefore sees the interrupt directly.
        /// </summary>
        public void EndCurrentJob(JobCondition condition) => curJob = null;
    }
}

namespace RimWorld
{
    using Verse;

    public class Need_Rest
    {
        private float curLevel = 1f;

        public float CurLevel
        {
            get => curLevel;
            set => curLevel = value < 0f ? 0f : value > 1f ? 1f : value;
        }
    }

    public class Pawn_NeedsTracker
    {
        public Need_Rest rest = new Need_Rest();
    }

    public enum FilthSourceFlags
    {
        None
    }

    public static class FilthMaker
    {
        /// <summary>
        /// The flags argument is ignored here. In the game, filth dropped on a cell that already
        /// holds the same filth thickens that filth. This stub instead spawns a separate Thing for
        /// each count, so the tests count dirt as things on the map.
        /// </summary>
        public static bool TryMakeFilth(IntVec3 cell, Map map, ThingDef filthDef, int count, FilthSourceFlags flags)
        {
            if (!cell.InBounds(map)) return false;
            for (int i = 0; i < count; i++)
            {
                GenSpawn.Spawn(new Thing { def = filthDef, label = filthDef.label }, cell, map);
            }
            return true;
        }
    }
}
