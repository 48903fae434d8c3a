/*
 * Stand-in for the host game, not the game itself: cells, the map with its pawns, things, terrain
 * grid and rooms (outdoors is one huge room), and map components, one of every MapComponent
 * subclass made for each new map.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Verse
{
    public struct IntVec3
    {
        public int x;
        public int y;
        public int z;

        public IntVec3(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float DistanceTo(IntVec3 other) => (float)Math.Sqrt((x - other.x) * (x - other.x) + (z - other.z) * (z - other.z));

        public bool InBounds(Map map) => x >= 0 && z >= 0 && x < map.Size.x && z < map.Size.z;
    }

    /// <summary>A rectangle of cells from min to max, both included.</summary>
    public class Room
    {
        public readonly bool IsHuge;
        private readonly IntVec3 min;
        private readonly IntVec3 max;

        public Room(IntVec3 min, IntVec3 max, bool isHuge = false)
        {
            this.min = min;
            this.max = max;
            IsHuge = isHuge;
        }

        public bool Contains(IntVec3 c) => c.x >= min.x && c.x <= max.x && c.z >= min.z && c.z <= max.z;
    }

    public enum ThingRequestGroup
    {
        Corpse
    }

    public class MapPawns
    {
        public List<Pawn> AllPawnsSpawned = new List<Pawn>();
    }

    public class ListerThings
    {
        public List<Thing> things = new List<Thing>();

        /// <summary>
        /// The group argument is ignored here and every corpse is returned; the game returns the
        /// things listed under the requested group.
        /// </summary>
        public List<Thing> ThingsInGroup(ThingRequestGroup group) => things.Where(t => t is Corpse).ToList();
    }

    public class TerrainGrid
    {
        private readonly Map map;
        private readonly TerrainDef[] grid;

        public TerrainGrid(Map map)
        {
            this.map = map;
            grid = Enumerable.Repeat(DefDatabase<TerrainDef>.GetNamedSilentFail("Soil"), map.Size.x * map.Size.z).ToArray();
        }

        public TerrainDef TerrainAt(IntVec3 c) => grid[c.z * map.Size.x + c.x];

        public void SetTerrain(IntVec3 c, TerrainDef def) => grid[c.z * map.Size.x + c.x] = def;
    }

    public class MapComponent : IExposable
    {
        public Map map;

        public MapComponent(Map map)
        {
            this.map = map;
        }

        public virtual void MapComponentTick()
        {
        }

        public virtual void ExposeData()
        {
        }
    }

    public class Map : IExposable
    {
        public IntVec3 Size;
        public MapPawns mapPawns = new MapPawns();
        public ListerThings listerThings = new ListerThings();
        public TerrainGrid terrainGrid;
        public List<Room> rooms = new List<Room>();
        public List<MapComponent> components;
        private readonly Room outdoors;

        /// <summary>Makes one instance of every MapComponent subclass that the loaded assemblies
        /// hold, as the host does for each new map.</summary>
        public Map(int sizeX, int sizeZ)
        {
            Size = new IntVec3(sizeX, 1, sizeZ);
            terrainGrid = new TerrainGrid(this);
            outdoors = new Room(new IntVec3(0, 0, 0), Size, isHuge: true);
            components = GenTypes.AllSubclasses(typeof(MapComponent))
                .Select(t => (MapComponent)Activator.CreateInstance(t, this)).ToList();
        }

        /// <summary>
        /// A cell's room is the first listed rectangle holding it, else one huge map-wide room; the
        /// game finds rooms from the map's regions.
        /// </summary>
        public Room RoomAt(IntVec3 c) => rooms.FirstOrDefault(r => r.Contains(c)) ?? outdoors;

        public void ExposeData()
        {
            Scribe_Values.Look(ref Size.x, "sizeX");
            Scribe_Values.Look(ref Size.z, "sizeZ");
            foreach (MapComponent component in components)
            {
                Scribe.EnterNode(component.GetType().FullName);
                component.ExposeData();
                Scribe.ExitNode();
            }
            List<Pawn> pawns = mapPawns.AllPawnsSpawned.ToList();
            Scribe.LookList(pawns, "pawns", () => new Pawn(Scribe.Read("label"), bool.Parse(Scribe.Read("animal"))));
            if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                pawns.ForEach(p => GenSpawn.Spawn(p, p.Position, this));
            }
        }
    }
}
