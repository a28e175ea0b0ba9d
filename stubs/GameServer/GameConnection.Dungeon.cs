// Stand-in for the game's servers: the dungeons of a game connection: the hero's dungeons and the friends he may not
// call yet (OnSetDungeons, at the entering and after a dungeon is beaten), a helper who comes (a friend who answered
// the call, or helpers hired: MESSAGE_TYPE_DUNGEON_ACCEPT) and a beaten dungeon (MESSAGE_TYPE_DUNGEON_COMPLETE).
using System.Collections.Generic;
using Logic;
using Protocol;
using SharedTypes;

namespace GameServer
{
    public sealed partial class GameConnection
    {
        /// <summary>The hero's dungeon of that army on his map (under the players' lock); null: no such dungeon.</summary>
        public HeroDungeonInfo dungeonOf(PlayerState p, uint armyId)
        {
            LocationMap map = world.getMap(p.locationId) ?? world.startLocation;
            foreach (NodeDescription node in map.nodes.Nodes.Values)
            {
                if (node.dungeonArmyInfo != null && node.dungeonArmyInfo.Exists(a => a.armyId == armyId))
                {
                    return p.dungeon(node.uid, armyId, world.dungeonLimit(armyId));
                }
            }
            return null;
        }

        /// <summary>OnSetDungeons: each dungeon army of the hero's map with its helpers, and the friends called lately.</summary>
        public void sendDungeons()
        {
            HeroDungeons d = new HeroDungeons();
            List<string> text = new List<string>();
            lock (_server.players.sync)
            {
                LocationMap map = world.getMap(player.locationId) ?? world.startLocation;
                foreach (NodeDescription node in map.nodes.Nodes.Values)
                {
                    if (node.dungeonArmyInfo == null)
                    {
                        continue;
                    }
                    foreach (NodeDungeonArmyInfo a in node.dungeonArmyInfo)
                    {
                        HeroDungeonInfo info = player.dungeon(node.uid, a.armyId, world.dungeonLimit(a.armyId));
                        d.requests.Add(new HeroDungeonInfo { nodeId = info.nodeId, armyId = info.armyId, limitCount = info.limitCount,
                            acceptedClients = new List<int>(info.acceptedClients), requestId = info.requestId });
                        text.Add(node.uid + ":" + a.armyId + " " + info.getAcceptedRequests() + "/" + info.limitCount);
                    }
                }
                int now = unixTime();
                player.dungeonCooldowns.RemoveAll(c => c.cooldownDate <= now);
                d.cooldown.AddRange(player.dungeonCooldowns);
            }
            log("-> OnSetDungeons([{0}], {1} friends called)", string.Join(", ", text), d.cooldown.Count);
            client.OnSetDungeons(d);
        }

        /// <summary>
        /// Helpers come to the caller's dungeon: a friend (his client id) or count hired ones (int.MinValue + count), as
        /// HeroDungeonInfo.addFriend counts them; false when the dungeon's crew is full.
        /// </summary>
        public bool helpersCome(PlayerState caller, uint nodeId, uint armyId, int helper)
        {
            HeroDungeonRequest request;
            lock (_server.players.sync)
            {
                HeroDungeonInfo info = caller.dungeon(nodeId, armyId, world.dungeonLimit(armyId));
                if (info.canStartBattle() || info.acceptedClients.Contains(helper) && helper > 0)
                {
                    return false;
                }
                info.addFriend(helper);
                request = new HeroDungeonRequest { nodeId = nodeId, armyId = armyId, limitCount = info.limitCount, acceptedClient = helper };
            }
            deliver(caller, EVENT_MESSAGE_TYPES.MESSAGE_TYPE_DUNGEON_ACCEPT, request, false);
            GameConnection online;
            lock (_server.players.sync)
            {
                online = caller.connection;
            }
            if (online != null)
            {
                // the army's window shows Attack once the crew is full
                online.sendNodeArmies();
            }
            return true;
        }

        /// <summary>A won dungeon battle: its crew goes home, the dungeon stands anew for the next crew.</summary>
        public void dungeonBeaten(PlayerState p, uint nodeId, uint armyId)
        {
            lock (_server.players.sync)
            {
                p.dungeons.Remove(nodeId + ":" + armyId);
            }
            deliver(p, EVENT_MESSAGE_TYPES.MESSAGE_TYPE_DUNGEON_COMPLETE, new HeroDungeonSimpleInfo { nodeId = nodeId, armyId = armyId }, false);
            sendDungeons();
        }
    }
}
