/*
 * Declares a sealed Item Mall trade task for a one-time offer; its preparation is inherited from
 * ItemMallTradeTask unchanged.
 */
using System;

namespace Logic
{
	using Common;
	using Common.Statistics;
	using SharedTypes;
    using UnityEngine;

	/// <summary>
	/// Трэйн для покупки "одноразового" предложения.
	/// </summary>
	public sealed class OneTimeOfferTradeTask : ItemMallTradeTask
	{
		public OneTimeOfferTradeTask()
		{
		}

        protected override void _execute(Action<bool> callback)
        {
            throw new NotImplementedException();
        }
	}
}
