// Stand-in for the game's servers: what the server keeps of a player's dungeons (the dungeon armies of the map that
// need a crew of helpers: friends who answered his call, or helpers hired for crystals) and of the friends he called.
using System.Collections.Generic;
using SharedTypes;

namespace GameServer
{
    public sealed partial class PlayerState
    {
        /// <summary>The crew of each dungeon army, by "node:army" (client ids; int.MinValue: a hired helper).</summary>
        public readonly Dictionary<string, HeroDungeonInfo> dungeons = new Dictionary<string, HeroDungeonInfo>();
        /// <summary>The friends he called for help, who can't be called again before the cooldown's end (unix time).</summary>
        public readonly List<DungeonRequestCooldown> dungeonCooldowns = new List<DungeonRequestCooldown>();

        /// <summary>The hero's dungeon of that army (a new one has no helper yet), its army's state made.</summary>
        public HeroDungeonInfo dungeon(uint nodeId, uint armyId, int limitCount)
        {
            string key = nodeId + ":" + armyId;
            HeroDungeonInfo d;
            if (!dungeons.TryGetValue(key, out d))
            {
                d = new HeroDungeonInfo { nodeId = nodeId, armyId = armyId, acceptedClients = new List<int>(), requestId = string.Empty };
                dungeons[key] = d;
            }
            if (!nodeArmies.ContainsKey(key))
            {
                // the dungeon army's first appearance id counts apart from the node armies' (nodeArmySessions)
                nodeArmies[key] = new NodeArmyState { sessionId = (1u << 24) + (uint)nodeArmies.Count };
            }
            d.limitCount = limitCount;
            return d;
        }
    }
}
