// Stand-in for the game's servers: the dungeons' data: the helpers that each dungeon army asks (battle.xml's
// dungeon_friends) and the mall's item that hires one (data/feature_shop_items.xml, BuyDungeonFriend).
using System.Collections.Generic;
using Logic;

namespace GameServer
{
    public sealed partial class World
    {
        /// <summary>The helpers that a dungeon army asks, by army template (battle.xml: army dungeon_friends).</summary>
        public readonly Dictionary<uint, int> dungeonFriends = new Dictionary<uint, int>();
        private FeatureItemsContainer _features;

        public int dungeonLimit(uint armyId)
        {
            int count;
            return dungeonFriends.TryGetValue(armyId, out count) ? count : 0;
        }

        /// <summary>The item whose mall lot hires a helper (0: none).</summary>
        public uint dungeonFriendItemId
        {
            get
            {
                if (_features == null)
                {
                    _features = new FeatureItemsContainer();
                    _features.Deserialize(ResourceLoader.loadData(LogicSession.FEATURE_ITEMS_FILE_NAME));
                }
                FeatureItem item = _features.getFeature(FeatureBuyType.BuyDungeonFriend);
                return item != null ? item.itemId : 0;
            }
        }
    }
}
