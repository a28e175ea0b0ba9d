// Stand-in for the game's servers: the static game data that the server side needs, read from the program's own
// data files (src/Assets/Resources/data) through the program's own loaders, as the client reads them.
using System;
using System.Collections.Generic;
using AI;
using Logic;
using SharedTypes;
using Storage;

namespace GameServer
{
    /// <summary>One adventure map: its graph (the paths between nodes with their lengths) and its nodes.</summary>
    public sealed class LocationMap
    {
        public LocationDescription description;
        public WorldGraph graph;
        public NodeContainer nodes;

        public int locationId
        {
            get { return description.uid; }
        }

        /// <summary>The node id that the client uses for a node of this map given as a uid or a global id.</summary>
        public uint toLocalNodeId(uint nodeId)
        {
            return PlayerPersistentData.getNodeId(nodeId);
        }

        public uint toGlobalNodeId(uint localNodeId)
        {
            return PlayerPersistentData.getGlobalNodeId((uint)locationId, localNodeId);
        }

        /// <summary>The smallest node uid: where a new hero starts.</summary>
        public uint firstNodeId
        {
            get
            {
                uint first = uint.MaxValue;
                foreach (uint id in graph.nodes)
                {
                    first = Math.Min(first, id);
                }
                return first;
            }
        }
    }

    /// <summary>
    /// The data of the world: the locations (data/locations_index.xml) with their maps (data/locations/*.xml),
    /// the hero parameters (data/player_params.xml), the creatures (data/army_units.xml) and the items (data/items.xml).
    /// </summary>
    public sealed partial class World
    {
        /// <summary>Money of a new hero (the data files don't give it).</summary>
        public const long START_GOLD = 1000;
        public const long START_CRYSTALS = 50;
        /// <summary>Number of creature types in a new hero's army.</summary>
        public const int START_ARMY_STACKS = 3;

        private readonly Dictionary<int, LocationMap> _maps = new Dictionary<int, LocationMap>();

        public LocationMap startLocation { get; private set; }
        public int baseLeadership { get; private set; }
        public int leadershipPerLevel { get; private set; }
        public int maxLevel { get; private set; }
        /// <summary>Map length units walked per second.</summary>
        public float moveSpeed { get; private set; }
        /// <summary>Creature uid -> leadership of one creature, in the order of the data file.</summary>
        public readonly List<KeyValuePair<uint, uint>> creatures = new List<KeyValuePair<uint, uint>>();
        public readonly List<uint> itemIds = new List<uint>();

        public LocationMap getMap(int locationId)
        {
            LocationMap map;
            return _maps.TryGetValue(locationId, out map) ? map : null;
        }

        public uint leadershipOfLevel(uint level)
        {
            return (uint)Math.Max(0, baseLeadership + leadershipPerLevel * ((int)level - 1));
        }

        public static World load()
        {
            World w = new World();

            LocDescContainer index = new LocDescContainer();
            CStorageFolder indexFolder = ResourceLoader.loadData(LogicSession.LOC_DESC_FILE_NAME);
            if (indexFolder == null)
            {
                throw new InvalidOperationException("no data/" + LogicSession.LOC_DESC_FILE_NAME);
            }
            index.Deserialize(indexFolder);

            CStorageFolder worlds = ResourceLoader.loadAllAdventureLocations();
            if (worlds == null)
            {
                throw new InvalidOperationException("no adventure maps in data/" + ResourceLoader.ADVENTURE_LOCATIONS_FOLDER_NAME);
            }
            List<int> ids = new List<int>(index.getLocations().Keys);
            ids.Sort();
            foreach (int id in ids)
            {
                LocationDescription desc = index.getInfo(id);
                CStorageFolder worldFolder = worlds.GetFolder(desc.clientName);
                CStorageFolder mapFolder = worldFolder != null ? worldFolder.GetFolder("game_location_map_c") : null;
                CStorageFolder nodesFolder = mapFolder != null ? mapFolder.GetFolder("kbamap") : null;
                if (nodesFolder == null)
                {
                    Log.line("data", "location {0} '{1}' has no map {2}.xml: skipped", id, desc.serverName, desc.clientName);
                    continue;
                }
                LocationMap map = new LocationMap();
                map.description = desc;
                map.nodes = new NodeContainer();
                map.nodes.Deserialize(nodesFolder);
                map.graph = new WorldGraph(nodesFolder, string.Empty, desc.clientName);
                w._maps[id] = map;
                if (w.startLocation == null)
                {
                    w.startLocation = map;
                }
            }
            if (w.startLocation == null)
            {
                throw new InvalidOperationException("no location has a map");
            }

            CPlayerParamsContainer pars = new CPlayerParamsContainer();
            pars.loadData();
            w.baseLeadership = pars.getInt("leadership", 50);
            w.leadershipPerLevel = pars.getInt("leadershipPerLevel", 10);
            w.maxLevel = pars.getInt("maxLevel", 10);
            w.moveSpeed = pars.getFloat("moveSpeed", 1f);
            if (w.moveSpeed <= 0f)
            {
                w.moveSpeed = 1f;
            }

            CStorageFolder units = ResourceLoader.getArmyUnitData();
            if (units != null)
            {
                foreach (CStorageItem item in units.Items)
                {
                    CStorageFolder unit = item as CStorageFolder;
                    if (unit != null && unit.GetItemAsUInt("uid") != 0)
                    {
                        w.creatures.Add(new KeyValuePair<uint, uint>(unit.GetItemAsUInt("uid"), Math.Max(1u, unit.GetItemAsUInt("leadership", 1))));
                    }
                }
            }

            CStorageFolder items = ResourceLoader.loadData("items");
            if (items != null)
            {
                foreach (CStorageItem item in items.Items)
                {
                    CStorageFolder it = item as CStorageFolder;
                    if (it != null && it.GetItemAsUInt("id") != 0)
                    {
                        w.itemIds.Add(it.GetItemAsUInt("id"));
                    }
                }
            }
            w._loadMall(mallFile);
            w._loadCommon();
            w._loadArmy();
            w._loadShop();
            w._loadOffer();
            w._loadBattle();
            w._loadPvp();
            w._loadSocial();
            w._loadClan();
            w._loadQuest();
            w._loadTutorial();
            return w;
        }

        // The data that each part of the game reads (World.<Part>.cs).
        partial void _loadArmy();
        partial void _loadShop();
        partial void _loadOffer();
        partial void _loadBattle();
        partial void _loadPvp();
        partial void _loadSocial();
        partial void _loadClan();
        partial void _loadQuest();
        partial void _loadTutorial();

        /// <summary>A new hero's army: the first creature types of the data, each stack taking an equal share of the leadership.</summary>
        public List<StackDescription> startArmy(uint leadership)
        {
            List<StackDescription> stacks = new List<StackDescription>();
            int n = Math.Min(START_ARMY_STACKS, creatures.Count);
            for (int i = 0; i < n; ++i)
            {
                uint count = (leadership / (uint)n) / creatures[i].Value;
                if (count > 0)
                {
                    stacks.Add(new StackDescription(creatures[i].Key, count));
                }
            }
            return stacks;
        }

        public uint leadershipOf(List<StackDescription> stacks)
        {
            uint total = 0;
            foreach (StackDescription s in stacks)
            {
                uint per = 1;
                foreach (KeyValuePair<uint, uint> c in creatures)
                {
                    if (c.Key == s.creature_id)
                    {
                        per = c.Value;
                        break;
                    }
                }
                total += per * s.count;
            }
            return total;
        }
    }
}
