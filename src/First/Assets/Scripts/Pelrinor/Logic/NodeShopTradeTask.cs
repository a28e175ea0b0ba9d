/*
 * Buys an item from a node's own shop, paid in money. Preparation first settles the count, asking
 * the player for creatures and scrolls when no count is set, then checks the balance. Execution
 * sends the buy request for the node directly, with an empty context and no server context step,
 * and reports success at once, so the trade waits for the session's result.
 */
using System;

namespace Logic
{
    using Gui;
    using Loot;
    using SharedTypes;
    using UnityEngine;
    using Common.Statistics;

    /// <summary>
    /// Трейн для покупки предмета в магазине сгенерированном для NODE локации.
    /// </summary>
    public sealed class NodeShopTradeTask : TradeTask
    {
        public uint globalNodeId
        {
            get;
            set;
        }
        public NodeShopItemDescription shopItem
        {
            get;
            set;
        }

        protected override void _prepare(Action<bool> callback)
        {
            this._checkCount(checkCountResult =>
            {
                if (checkCountResult)
                {
                    this._checkMoney(callback);
                }
                else
                {
                    callback(false);
                }
            });
        }

        private void _checkCount(Action<bool> callback)
        {
            var session = GameCore.getSession();
            // A zero count means the player picks it; any preset count skips the dialog.
            if (this.count == 0)
            {
                // покупка в несколько кликов
                // используется для покупки юнитов и улучшалок
                Action<bool, uint> mutiCountCallback =
                    (doProceed, buyedCount) =>
                    {
                        // The chosen count is stored even when the dialog is declined. Statistics
                        // are sent only on proceed and only after the callback, whatever the
                        // following money check then decides.
                        this.count = buyedCount;
                        callback(doProceed);
                        if (doProceed)
                        {
                            this._sendStatistics(buyedCount);
                        }
                    };
                // Всякие слоты выбора количества
                if (itemDesc.category == ItemDecl.ItemCategories.Creature)
                {
                    //leadership юнита * коэффициент / цена покупки на 1 лидерства
                    var maxPurchaseUnitCount =
                        (uint)((int)session.playerData.description.buffedLeadership(true) * session.baseCoefficients.maxBuyingUnitsLeadershipCoeff) /
                        DataStructs.ArmyUnit.getDescByCreatureId(this.itemDesc.tryGetCreatureUid(true)).leaderShipCost;
                    // The cap above is buffed leadership times the coefficient, divided by one
                    // unit's leadership cost: 1000 leadership, a coefficient of 0.5 and a cost of
                    // 20 give 25. An infinite stock counts as uint.MaxValue, and the dialog limit
                    // is the smaller of the two, so 25 against a stock of 10 gives 10.
                    var availableToPurchaseUnitCount = (uint)(this.shopItem.isInfinite ? uint.MaxValue : this.shopItem.actualCount);
                    ShopHelper.SelectCountDialog(this.itemDesc, (uint)this.shopItem.actualPrice.moneyPrice, Math.Min(availableToPurchaseUnitCount, maxPurchaseUnitCount), mutiCountCallback);
                }
                else if (itemDesc.type == ItemDecl.ItemTypes.Scroll)
                {
                    // Scrolls are capped the same way, by the maxBuyingScrolls coefficient and the
                    // stock.
                    var maxPurchaseUpgraderCount = (uint)session.baseCoefficients.maxBuyingScrolls;
                    var availableToPurchaseUpgraderCount = (uint)(this.shopItem.isInfinite ? uint.MaxValue : this.shopItem.actualCount);

                    ShopHelper.SelectCountDialog(this.itemDesc, (uint)this.shopItem.actualPrice.moneyPrice, Math.Min(availableToPurchaseUpgraderCount, maxPurchaseUpgraderCount), mutiCountCallback);
                }
                
                else
                {
                    // Any other item is bought once, without a dialog.
                    this.count = 1;
                    callback(true);
                }
            }
            else
            {
                callback(true);
            }
            
        }

        private void _checkMoney(Action<bool> callback)
        {
            var session = GameCore.getSession();
            // Only money is checked, at price times count: 30 times 4 gives 120. A short balance
            // opens buyMoneyMessage, and the balance is checked again afterwards.
            var price = (uint)this.shopItem.actualPrice.moneyPrice * this.count;

            if ((uint)session.playerData.description.GetMoney(MoneyType.Money) >= price)
            {
                callback(true);
            }
            else
            {
                // проверяем, может можно продать немного ресурсов чтобы достичь нужной суммы
                session.buyMoneyMessage(
                    this.itemDesc.name,
                    false,
                    MoneyType.Money,
                    doProceed =>
                        callback(doProceed && !((uint)session.playerData.description.GetMoney(MoneyType.Money) < price))
                        );
            }

        }

        protected override void _execute(Action<bool> callback)
        {
            var session = GameCore.getSession();
            // The callback reports true right after sending, so the trade goes Pending and waits
            // for the session result.
            session.sendBuyItemInNodeShop(this.globalNodeId, this.itemDesc.uid, (int)count, string.Empty);

            callback(true);
        }

        /// <summary>
        /// Reports only creature and scroll purchases, checking the categories in the same order as
        /// _checkCount, and does nothing without a social network API.
        /// </summary>
        private void _sendStatistics(uint buyedCount)
        {
            String category;
            if (this.itemDesc.category == ItemDecl.ItemCategories.Creature)
            {
                category = "Creature";
            }
            else if (this.itemDesc.type == ItemDecl.ItemTypes.Scroll)
            {
                category = "Scroll";
            }
            else
            {
                return;
            }

            var socialNetworkApi = GameCore.getSocialNetworkApi();
            if (socialNetworkApi == null)
            {
                return;
            }

            socialNetworkApi.SendCustomEventStatisticsJS(
                Statistics.getItemNameForStatistics(this.itemDesc.uid),
                "BuyNode",
                category,
                this.shopItem.actualPrice.moneyPrice.ToString(),
                buyedCount.ToString());
        }
    }
}
