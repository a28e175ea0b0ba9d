/*
 * Buys clan points through the Item Mall flow. Preparation first shows the clan points form; on Ok
 * the chosen amount becomes the count and the inherited confirmation and money check run.
 * Execution then requests a trade context for that count and passes it to the buy request.
 */
using System;
using Common; 

namespace Logic
{
	using Gui;
	using UnityEngine;
	/// <summary>
	/// Трейн для покупки очков клана.
	/// </summary>
	public sealed class BuyClanPointsTradeTask : ItemMallTradeTask
	{

		public BuyClanPointsTradeTask()
		{
			
		}
		
	    protected override void _execute(Action<bool> callback)
	    {
	        var session = GameCore.getSession();
			
			session.serverLocation.getBuyClanPointsTradeContext((int)this.count, (context, status) =>
			{
				this._sendBuyRequest(context.tradeContext, status, callback);
			});
	    }

		protected override void _prepare(Action<bool> callback)
        {
            BuyingClanPoints.show(
                this.shopItem,
                (BuyingByCrystalForm buyingForm) =>
                {
                    if (buyingForm.Result == BuyingByCrystalForm.Results.Ok)
                    {
                        this.count = (uint)buyingForm.iCurrentValue;
                        isSilent = true;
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
        /// Calls the inherited Item Mall preparation and skips this class's form, so the form
        /// callback can continue the normal flow.
        /// </summary>
        private void _customPrepare(Action<bool> callback)
        {
            base._prepare(callback);
        }
	}
}
