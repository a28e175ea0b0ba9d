// Stand-in for the game's servers: what the shops, the bag and the workshop send to the client: the node shops of
// the location and the workshop's collections at the entering, and stored events (purchases, items used or sold,
// requests of friends), also to another player, who gets them when he is online.
using System.Collections.Generic;
using Protocol;
using SharedTypes;

namespace GameServer
{
    public sealed partial class GameConnection
    {
        partial void _enterShop()
        {
            LocationMap map = world.getMap(player.locationId) ?? world.startLocation;
            LocationNodesShopInfo shops = world.nodeShops(map);
            log("-> onSetNodeShoplInfo(location {0}, {1} node shops)", shops.locationId, shops.nodesShop.Count);
            client.onSetNodeShoplInfo(shops);

            HeroCollection collections = new HeroCollection();
            List<PlayerRuntimeEventsData> waiting;
            lock (_server.players.sync)
            {
                collections.collectedItems.AddRange(player.collectedTemplates);
                waiting = new List<PlayerRuntimeEventsData>(player.waitingEvents);
                player.waitingEvents.Clear();
            }
            log("-> OnSetCollectionInfo([{0}])", string.Join(",", collections.collectedItems));
            client.OnSetCollectionInfo(collections);
            foreach (PlayerRuntimeEventsData evt in waiting)
            {
                sendStoredEvent(evt);
            }
        }

        /// <summary>A stored event for the player of this connection, now (onPopStoredEvents).</summary>
        public void sendStoredEvent(PlayerRuntimeEventsData evt)
        {
            evt.time = unixTime();
            PlayerRuntimeEventsDataList events = new PlayerRuntimeEventsDataList();
            events.events.Add(evt);
            log("-> onPopStoredEvents([{0}])", evt);
            client.onPopStoredEvents(events);
        }

        /// <summary>A stored event for another player: sent on his connection if he is online, else when he enters.</summary>
        public void sendStoredEvent(PlayerState to, PlayerRuntimeEventsData evt)
        {
            GameConnection other;
            lock (_server.players.sync)
            {
                other = to.connection;
                if (other == null)
                {
                    to.waitingEvents.Add(evt);
                }
            }
            if (other == null)
            {
                Log.line(to.ToString(), "stored event {0} waits for the player to enter", evt);
            }
            else if (other == this)
            {
                sendStoredEvent(evt);
            }
            else if (other != null)
            {
                other.later(0, () => other.sendStoredEvent(evt));
            }
        }
    }
}
