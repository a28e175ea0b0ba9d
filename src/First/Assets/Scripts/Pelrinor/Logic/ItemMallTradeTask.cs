/*
 * Adds Item Mall purchase steps to the trade flow. Preparation asks for confirmation on crystal
 * lots, then checks the balance and computes the price. Subclasses execute by getting a server
 * trade context and passing it to _sendBuyRequest, which sends the buy with that price, so
 * preparation must run before the request is sent.
 */
using System;

namespace Logic
{
    using Gui;
    using Loot;
    using SharedTypes;
    using UnityEngine;

    /// <summary>
    /// Предоставляет базовый функционал для покупки предмета в Item Mall.
    /// </summary>
    public abstract class ItemMallTradeTask : TradeTask
    {
        /// <summary>
        /// Computed in _checkMoney and reused in the buy request.
        /// </summary>
        private uint _price;

        public bool autoConfirmPurchase;

        public ItemMallTradeTask()
        {
            // int.MinValue marks that no feature price applies, and _checkMoney then uses the
            // lot's own price.
            this.featureKey = int.MinValue;
            this.count = 1;
        }

        public virtual ItemForCredits2 shopItem
        {
            get;
            set;
        }
        public virtual int featureKey
        {
            get;
            set;
        }

        protected override void _prepare(Action<bool> callback)
        {
            if (this.count == 0)
            {
                throw new NotImplementedException("Item count selection for ItemMall purchases is not implemented!");
            }

            // Only crystal-priced lots ask for confirmation; money lots go straight to the balance
            // check.
            if (this.shopItem.credits)
            {
                this._confirmPurchase(askUserResult =>
                {
                    if (askUserResult)
                    {
                        this._checkMoney(checkMoneyResult =>
                        {
                            callback(checkMoneyResult);
                        });
                    }
                    else
                    {
                        callback(false);
                    }
                });
            }
            else
            {
                this._checkMoney(checkMoneyResult =>
                {
                    callback(checkMoneyResult);
                });
            }
        }

        protected void _checkMoney(Action<bool> callback)
        {
            var session = GameCore.getSession();
            if (this.featureKey != int.MinValue)
            {
                // Unit price times count: a price of 40 and a count of 3 give 120. The feature
                // price replaces the lot price when a feature key is set.
                this._price = (uint)this.shopItem.getFeaturePriceItem(this.featureKey).actualPrice * this.count;
            }
            else
            {
                this._price = (uint)this.shopItem.actualPrice * this.count;
            }

            var currency = this.shopItem.credits ? MoneyType.Crystal : MoneyType.Money;

            // A short balance does not end the purchase at once: the buyMoneyMessage dialog runs,
            // and its callback checks the balance again before reporting true.
            if ((uint)session.playerData.description.GetMoney(currency) >= this._price)
            {
                callback(true);
            }
            else
            {
                session.buyMoneyMessage(
                    this.itemDesc.name,
                    false,
                    currency,
                    doProceed =>
                        callback(doProceed && !((uint)session.playerData.description.GetMoney(currency) < this._price))
                        );
            }
        }

        private void _confirmPurchase(Action<bool> callback)
        {
            // autoConfirmPurchase skips the dialog and treats the purchase as confirmed; otherwise
            // only the YES button confirms.
            if (!this.autoConfirmPurchase)
            {
                var dialogTask = new InfoMessageTask(
                    InfoMessageForm.DialogMode.YesNo,
                    InfoMessageForm.BackType.Princess,
                    button => { callback(button == InfoMessageForm.InfoButton.YES); });
                GameCore.getSession().addTask(dialogTask);
                dialogTask.setText("purchase_confirm.text");
                dialogTask.setTitle("purchase_confirm.title");
            }
            else
            {
                callback(true);
            }
        }

        protected void _sendBuyRequest(string context, int status, Action<bool> callback)
        {
            // Only a zero status with a non-empty context sends the request, together with the
            // count, lot id, computed price and feature key.
            if (status == 0)
            {
                if (!string.IsNullOrEmpty(context))
                {
                    var session = GameCore.getSession();
                    session.sendBuyItemInItemMall(this.itemDesc.uid, context, (int)this.count, this.shopItem.lotId, this._price, this.featureKey);

                    callback(true);
                }
                else
                {
                    callback(false);
                }
            }
            else
            {
                callback(false);
            }
        }
    }
}
