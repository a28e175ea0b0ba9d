namespace Gui
{
    using System.Runtime.CompilerServices;
    using Loot;
    using Logic;
    using SharedTypes;

    public static class UnlockNodeHelper
    {
        /// <summary>
        /// Returns an <see cref="ItemForCredits2"/> corresponding to the given activity information.
        /// The given activity should be locked behind a premium shop item.
        /// </summary>
        /// <param name="info">The activity information.</param>
        /// <returns>An <see cref="ItemForCredits2"/> corresponding to the given activity information.</returns>
        public static ItemForCredits2 getUnlockNodeShopItem(ActivityInfo info)
        {
            if ((GameCore.getSession() == null) || (info == null))
            {
                return null;
            }

            ItemForCredits2 shopItem = null;
            uint unlockItemId = info.unlockItemId;
            // An unlock item id of 0 means the activity has no shop item.
            if (unlockItemId != 0)
            {
                shopItem = ShopHelper.getPremiumShopItem(unlockItemId);
            }

            return shopItem;
        }

        /// <summary>
        /// Tries to buy the item corresponding to the <see cref="ActivityInfo"/>.
        /// </summary>
        /// <param name="globalNodeId">The global activity ID.</param>
        /// <param name="info">The activity information.</param>
        /// <param name="callback">The notification callback. Might be null.</param>
        /// <returns>True, if the item can be bought, and the trade task has been added for this purpose; otherwise false.</returns>
        public static bool tryBuyUnlockNode(uint globalNodeId, ActivityInfo info, startBuyDelegate callback)
        {
            if (GameCore.getSession() == null)
            {
                return false;
            }

            if (info == null)
            {
                return false;
            }

            ItemForCredits2 shopItem = getUnlockNodeShopItem(info);
            if (shopItem == null)
            {
                return false;  
            }

            ItemDesc itemDesc = GameCore.getSession().itemsCollection.getItemDefaults(shopItem.itemId);
            if (itemDesc == null)
            {
                return false;
            }

            UnlockNodeTradeTask task = new UnlockNodeTradeTask();
            GameCore.getSession().addTask(task);
            task.itemDesc = itemDesc;
            task.shopItem = shopItem;
            task.globalNodeId = globalNodeId;
            // Pending reports true; Failed and Canceled report false. Other states do not call
            // back.
            task.stateChanged += delegate(TradeTask.State newState)
            {
                switch (newState)
                {
                    case TradeTask.State.Pending:
                        if (callback != null)
                        {
                            callback(true);
                        }
                        break;

                    case TradeTask.State.Failed:
                    case TradeTask.State.Canceled:
                        if (callback != null)
                        {
                            callback(false);
                        }
                        break;
                }
            };
            // True means only that the trade task was queued. The purchase result arrives through
            // the callback.
            return true;
        }

        public delegate void startBuyDelegate(bool startBuyRes);
    }
}
