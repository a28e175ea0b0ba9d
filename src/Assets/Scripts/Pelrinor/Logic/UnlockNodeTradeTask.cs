/*
 * Buys one node unlock key through the Item Mall flow: execution requests a trade context for the
 * global node id and passes it, with its status, to the buy request.
 */
using System;
using Common;

namespace Logic
{
	/// <summary>
	/// Трейн для покупки разблокировочного ключа.
	/// </summary>
	public sealed class UnlockNodeTradeTask : ItemMallTradeTask
	{

		public UnlockNodeTradeTask()
		{
			this.isSilent = true;
			this.count = 1;
		}

		public uint globalNodeId
		{
			get;
			set;
		}


		protected override void _execute(Action<bool> callback)
		{

			var session = GameCore.getSession();
			session.serverLocation.getUnlockNodeKeyTradeContext(this.globalNodeId, (context, status) =>
			{
				this._sendBuyRequest(context, status, callback);
			});
		}
	}
}
