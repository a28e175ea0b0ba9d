/*
 * Buys a plain Item Mall item. Preparation lets the player choose the count, except for equipment,
 * and then runs the inherited confirmation and money check. Execution requests an Item Mall trade
 * context for the item uid and count and forwards it.
 */
using System;

namespace Logic
{
    using Gui;
    using Loot;
    using SharedTypes;
    using UnityEngine;

    /// <summary>
    /// Трейн для покупки простого предмета в ItemMall.
    /// </summary>
    public sealed class SimpleItemMallTradeTask : ItemMallTradeTask
    {
        public SimpleItemMallTradeTask()
        {
        }

        protected override void _execute(Action<bool> callback)
        {
            var session = GameCore.getSession();
            session.serverLocation.getItemMallTradeContext(this.itemDesc.uid, 0, (int)this.count, (context, status) =>
            {
                this._sendBuyRequest(context, status, callback);
            });
        }
        
        protected override void _prepare(Action<bool> callback)
        {
            //снаряга("экипировка" для клиента) имеет в магазине фиксированную цену, и покупается по одной штуке за раз, поэтому вызов окна выбора всегда отключен
            if (this.itemDesc.category == ItemDecl.ItemCategories.Equipment)
            {
                this._customPrepare(callback);
                return;
            }


            // The current count is passed to the form; on Ok, the form's chosen value replaces the
            // count before the inherited checks run.
            BuyingByCrystalForm.show(
                this.shopItem,
                this.count,
                (BuyingByCrystalForm buyingForm) =>
                {
                    if (buyingForm.Result == BuyingByCrystalForm.Results.Ok)
                    {
                        this.count = (uint)buyingForm.iCurrentValue;
                        this._customPrepare(callback);
                    }
                    else
                    {
                        callback(false);
                    }
                }
                );
        }

        /// <summary>
        /// Calls the inherited Item Mall preparation directly and bypasses this class's count form.
        /// </summary>
        private void _customPrepare(Action<bool> callback)
        {
            base._prepare(callback);
        }
    }
}
