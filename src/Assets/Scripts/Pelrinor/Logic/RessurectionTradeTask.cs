/*
 * Buys a creature's resurrection through the Item Mall flow: execution requests a trade context by
 * creature id and hands it to the buy request.
 */
using System;
using Common; 

namespace Logic
{
	/// <summary>
	/// Трейн для ревайва юнитов.
	/// </summary>
	public sealed class RessurectionTradeTask : ItemMallTradeTask
	{

		public RessurectionTradeTask()
		{
			this.isSilent = true;
		}
		public uint creatureId
		{
			get;
			set;
		}

		protected override void _execute(Action<bool> callback)
		{
			var session = GameCore.getSession();
			session.serverLocation.getUnitResurrectionTradeContext(this.creatureId, (context, status) =>
			{
				this._sendBuyRequest(context, status, callback);
			});
		}
	}
}
