// Stand-in for the game's servers: what the shops, the bag and the workshop send to the client at the entering: the
// node shops of the location and the workshop's collections.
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
            lock (_server.players.sync)
            {
                collections.collectedItems.AddRange(player.collectedTemplates);
            }
            log("-> OnSetCollectionInfo([{0}])", string.Join(",", collections.collectedItems));
            client.OnSetCollectionInfo(collections);
        }
    }
}
