using System;
using Common.Logger;
using Loot;
using SharedTypes;

namespace Logic
{
    /// <summary>
    /// Покупка помощников в подземелье вместо друзей: лот магазина за кристаллы (особый предмет
    /// FeatureBuyType.BuyDungeonFriend) и трейд DungeonFriendTradeTask на одного или всех недостающих.
    /// </summary>
    public static class DungeonHelper
    {
        private static readonly Logger _log = Logger.get(typeof(DungeonHelper));

        /// <summary>Лот магазина "помощник в подземелье"; null - его нет (сессии или лота).</summary>
        public static ItemForCredits2 getBuyFriendShopItem()
        {
            LogicSession session = GameCore.getSession();
            if (session == null)
            {
                return null;
            }
            uint itemId = session.getFeatureItem(FeatureBuyType.BuyDungeonFriend);
            if (itemId == 0)
            {
                return null;
            }
            return ShopHelper.getPremiumShopItem(itemId);
        }

        /// <summary>
        /// Покупает одного (all = false) или всех недостающих помощников в подземелье героя.
        /// true - покупка начата (сервер пришлёт новое состояние подземелья).
        /// </summary>
        public static bool tryBuyDungeonFriend(HeroDungeonInfo info, bool all)
        {
            LogicSession session = GameCore.getSession();
            if (info == null || session == null || session.isInterfaceLocked || session.waitingForTradeOperationResult)
            {
                return false;
            }
            int count = all ? info.getNeededFriends() : Math.Min(1, info.getNeededFriends());
            if (count <= 0)
            {
                return false;
            }

            uint itemId = session.getFeatureItem(FeatureBuyType.BuyDungeonFriend);
            ItemDesc itemDesc = itemId != 0 ? session.itemsCollection.getItemDefaults(itemId) : null;
            ItemForCredits2 shopItem = getBuyFriendShopItem();
            if (itemDesc == null || shopItem == null)
            {
                _log.Error("No shop item to buy a dungeon friend (feature item {0})", itemId);
                return false;
            }

            DungeonFriendTradeTask task = new DungeonFriendTradeTask();
            task.itemDesc = itemDesc;
            task.shopItem = shopItem;
            task.count = (uint)count;
            task.armyId = info.armyId;
            session.addTask(task);
            return true;
        }
    }
}
