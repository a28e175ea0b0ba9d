/*
 * Buys a dungeon for the given army through the Item Mall flow: execution requests a trade context
 * for the army id and the current count and forwards it.
 */
using System;
using Common; 

namespace Logic
{
	/// <summary>
	/// Трейн для покупки данжа пинков.
	/// </summary>
	public sealed class DungeonFriendTradeTask : ItemMallTradeTask
	{

		public DungeonFriendTradeTask()
		{
			this.isSilent = true;
		}

		public uint armyId
		{
			get;
			set;
		}
		
		protected override void _execute(Action<bool> callback)
		{
			var session = GameCore.getSession();
			session.serverLocation.getDungeonTradeContext(this.armyId, (int)this.count, (context, status) =>
			{
				this._sendBuyRequest(context, status, callback);
			});
		}
	}
}
