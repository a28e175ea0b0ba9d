/*
 * Buys an upgrade for one creature through the Item Mall flow, and it is built only through the
 * static addTask factory. Because addTask sets featureKey, the inherited money check takes its
 * price from the lot's feature price for that key, and the key is forwarded with the buy request.
 * Execution gets the trade context by creature id.
 */
using System;

namespace Logic
{
    using Gui;
    using Loot;
    using SharedTypes;
    using UnityEngine;

    /// <summary>
    /// Трейн для покупки улучшения для юнита.
    /// </summary>
    public sealed class CreatureUpgradeTradeTask : ItemMallTradeTask
    {
        private CreatureUpgradeTradeTask()
        {
            this.isSilent = true;
            this.count = 1;
        }

        public uint creatureId
        {
            get;
            set;
        }

        public static void addTask(ItemDesc upgradeItemDesc, ItemForCredits2 upgradeShopItem, uint creatureId, uint featureKey, System.Action<TradeTask.State> action)
        {
            var task = new CreatureUpgradeTradeTask();
            task.itemDesc = upgradeItemDesc;
            task.shopItem = upgradeShopItem;
            task.creatureId = creatureId;
            task.featureKey = (int)featureKey;
            task.stateChanged += action;

            GameCore.getSession().addTask(task);
        }

        protected override void _execute(Action<bool> callback)
        {
            var session = GameCore.getSession();
            session.serverLocation.getUnitUpgradeTradeContext(this.creatureId , (context, status) => this._sendBuyRequest(context, status, callback));
        }
    }
}
