// Stand-in for the game's servers: the dungeon calls of the location object: getDungeonRequestLinkId (the link of the
// hero's call for help), setDungeonSendedRequestsPlayers (the friends called: each who plays gets the call in his mail,
// none can be called again before dungeonRequestCooldownHours) and getDungeonTradeContext (helpers hired at the
// mall's price of the BuyDungeonFriend item).
using System.Collections.Generic;
using Network.Core.RClasses;
using Protocol;
using SharedTypes;

namespace GameServer
{
    public sealed partial class LocationEntity
    {
        /// <summary>The dungeon calls (getDungeonTradeContext 0, setDungeonSendedRequestsPlayers 6, getDungeonRequestLinkId 61).</summary>
        private bool _callDungeon(short methodId, Dictionary<byte, object> pars, ref object result)
        {
            switch (methodId)
            {
                case 0:
                    result = _hireHelpers(u32(pars, 1), i32(pars, 2));
                    return true;
                case 6:
                    result = encode(_callFriends(_list<string>(pars, 1, ListDeserializer.fromArray_String) ?? new List<string>(), text(pars, 2)));
                    return true;
                case 61:
                    result = _requestLink(u32(pars, 1));
                    return true;
            }
            return false;
        }

        /// <summary>getDungeonRequestLinkId(armyTemplate): the id of the hero's call for that dungeon ("" when its crew is full).</summary>
        private string _requestLink(uint armyId)
        {
            string link = string.Empty;
            lock (players.sync)
            {
                HeroDungeonInfo d = connection.dungeonOf(player, armyId);
                if (d != null && !d.canStartBattle())
                {
                    if (string.IsNullOrEmpty(d.requestId))
                    {
                        d.requestId = System.Guid.NewGuid().ToString("N");
                    }
                    link = d.requestId;
                }
            }
            log("getDungeonRequestLinkId", armyId.ToString(), "=> \"" + link + "\"");
            return link;
        }

        /// <summary>
        /// setDungeonSendedRequestsPlayers(players, extLinkId): each friend of the list (social network ids) not called
        /// lately is called: a player of the game who is the hero's friend gets the call (MESSAGE_TYPE_DUNGEON_REQUEST);
        /// the answer is the time of the call (0: no such link).
        /// </summary>
        private uint _callFriends(List<string> socNetIds, string link)
        {
            uint now = (uint)GameConnection.unixTime();
            List<KeyValuePair<PlayerState, DungeonRequestInfo>> calls = new List<KeyValuePair<PlayerState, DungeonRequestInfo>>();
            HeroDungeonsCooldown cooldown = new HeroDungeonsCooldown { cooldown = new List<DungeonRequestCooldown>() };
            HeroDungeonInfo d = null;
            lock (players.sync)
            {
                foreach (HeroDungeonInfo h in player.dungeons.Values)
                {
                    d = !string.IsNullOrEmpty(link) && h.requestId == link ? h : d;
                }
                player.dungeonCooldowns.RemoveAll(c => c.cooldownDate <= (int)now);
                foreach (string id in d != null ? socNetIds : new List<string>())
                {
                    if (player.dungeonCooldowns.Exists(c => c.socNetId == id))
                    {
                        continue;
                    }
                    player.dungeonCooldowns.Add(new DungeonRequestCooldown { socNetId = id,
                        cooldownDate = (int)now + world.coefficients.dungeonRequestCooldownHours * 3600 });
                    PlayerState friend = players.bySocNetworkId(id);
                    if (friend != null && player.friends.Contains(friend.heroId))
                    {
                        DungeonRequestInfo info = new DungeonRequestInfo { fromPlayer = (ulong)player.clientId, nodeId = d.nodeId,
                            armyId = d.armyId, time = now, requestId = d.requestId };
                        friend.dungeonRequests.Add(info);
                        calls.Add(new KeyValuePair<PlayerState, DungeonRequestInfo>(friend, info));
                    }
                }
                cooldown.cooldown.AddRange(player.dungeonCooldowns);
            }
            log("setDungeonSendedRequestsPlayers", "[" + string.Join(", ", socNetIds) + "], \"" + link + "\"", d == null
                ? "=> 0: no such call" : "=> " + now + ": " + calls.Count + " friends in the game called");
            if (d == null)
            {
                return 0;
            }
            calls.ForEach(c => connection.deliver(c.Key, EVENT_MESSAGE_TYPES.MESSAGE_TYPE_DUNGEON_REQUEST, c.Value, true));
            connection.deliver(player, EVENT_MESSAGE_TYPES.MESSAGE_TYPE_DUNGEON_INVITE_COOLDOWN, cooldown, false);
            return now;
        }

        /// <summary>getDungeonTradeContext(armyTemplate, friendsCount): helpers hired for the dungeon, at most as many as it still needs.</summary>
        private string _hireHelpers(uint armyId, int count)
        {
            TradeOffer offer = null;
            uint nodeId = 0;
            lock (players.sync)
            {
                HeroDungeonInfo d = connection.dungeonOf(player, armyId);
                if (d != null && count > 0 && count <= d.getNeededFriends())
                {
                    nodeId = d.nodeId;
                    offer = mallOffer(world.dungeonFriendItemId, int.MinValue);
                }
            }
            string context = string.Empty;
            if (offer != null)
            {
                PlayerState p = player;
                uint hired = 0;
                offer.what = "helpers for dungeon army " + armyId + " of node " + nodeId;
                offer.apply = n => hired = n;
                offer.notify = () => connection.helpersCome(p, nodeId, armyId, int.MinValue + (int)hired);
                context = openTrade(offer);
            }
            log("getDungeonTradeContext", armyId + ", " + count, offer != null
                ? "=> \"" + context + "\" (" + offer.price + " " + offer.currency + " each)" : "=> \"\": no dungeon of army " + armyId + " needs " + count + " helpers");
            return context;
        }
    }
}
