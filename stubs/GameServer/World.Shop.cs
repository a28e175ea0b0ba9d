// Stand-in for the game's servers: the data of the shops and the bag, read from the program's own data files through
// the program's own loaders: the items (data/items.xml, data/equipment_desc.xml), the base coefficients
// (data/rpg_params.xml), the licences (data/GlobalBuffs), the workshop's collections (data/item_collection_templates.xml) and the goods of the node
// shops (the "shop" folder of a node in the map data: the ids of the items it sells, at the items' prices).
using System.Collections.Generic;
using Logic;
using Loot;
using Shared.GlobalImpacts;
using SharedTypes;
using Storage;

namespace GameServer
{
    public sealed partial class World
    {
        /// <summary>The licences and other impacts (data/GlobalBuffs): how long one lasts.</summary>
        public readonly GlobalImpactsCollection shopImpacts = new GlobalImpactsCollection();
        /// <summary>The goods of the node shops: location id -> node uid -> item ids.</summary>
        private readonly Dictionary<int, Dictionary<uint, List<uint>>> _nodeShops = new Dictionary<int, Dictionary<uint, List<uint>>>();

        partial void _loadShop()
        {
            shopImpacts.loadAllData(ResourceLoader.loadData(LogicSession.GLOBAL_BUFFS_FOLDER_NAME, null, true, true));
            ItemsCollections.Manager.loadDataForClientCode();

            CStorageFolder worlds = ResourceLoader.loadAllAdventureLocations();
            foreach (LocationMap map in _maps.Values)
            {
                CStorageFolder world = worlds.GetFolder(map.description.clientName);
                CStorageFolder nodes = world.GetFolder("game_location_map_c").GetFolder("kbamap");
                Dictionary<uint, List<uint>> shops = new Dictionary<uint, List<uint>>();
                foreach (CStorageItem item in nodes.Items)
                {
                    CStorageFolder node = item as CStorageFolder;
                    CStorageFolder goods = node != null ? node.GetFolder("shop") : null;
                    if (goods == null)
                    {
                        continue;
                    }
                    List<uint> ids = new List<uint>();
                    foreach (CStorageItem good in goods.Items)
                    {
                        ids.Add(good.asUInt());
                    }
                    shops[node.GetItemAsUInt("uid", uint.MaxValue)] = ids;
                }
                _nodeShops[map.locationId] = shops;
            }
        }

        /// <summary>What the node shop sells, at the items' prices, in gold, without end.</summary>
        public List<NodeShopItemDescription> nodeShop(int locationId, uint nodeUid)
        {
            List<NodeShopItemDescription> goods = new List<NodeShopItemDescription>();
            Dictionary<uint, List<uint>> shops;
            List<uint> ids;
            if (!_nodeShops.TryGetValue(locationId, out shops) || !shops.TryGetValue(nodeUid, out ids))
            {
                return goods;
            }
            foreach (uint id in ids)
            {
                ItemDesc item;
                if (items.dictItemDefaults.TryGetValue(id, out item))
                {
                    NodeShopItemDescription good = new NodeShopItemDescription();
                    good.itemId = id;
                    good.actualPrice.moneyPrice = item.itemPrice;
                    good.actualPrice.isGold = false;
                    goods.Add(good);
                }
            }
            return goods;
        }

        /// <summary>The node shops of a map, as onSetNodeShoplInfo sends them (global node ids).</summary>
        public LocationNodesShopInfo nodeShops(LocationMap map)
        {
            LocationNodesShopInfo info = new LocationNodesShopInfo();
            info.locationId = map.locationId;
            Dictionary<uint, List<uint>> shops;
            if (_nodeShops.TryGetValue(map.locationId, out shops))
            {
                foreach (uint node in shops.Keys)
                {
                    NodeShopInfo shop = new NodeShopInfo();
                    shop.globalNodeId = map.toGlobalNodeId(node);
                    shop.items = nodeShop(map.locationId, node);
                    info.nodesShop.Add(shop);
                }
            }
            return info;
        }
    }
}
