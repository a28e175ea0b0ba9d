/*
 * Buys a reset of an army cooldown at a location node through the Item Mall flow: the server
 * supplies a trade context for the node and army template, and that context goes to the shared buy
 * request.
 */
using System;
using Common; 

namespace Logic
{
	/// <summary>
	/// Трейн для покупки ресета армии боссов на локации.
	/// </summary>
	public sealed class ArmyCooldownTradeTask : ItemMallTradeTask
	{
		public ArmyCooldownTradeTask()
		{
			this.isSilent = true;
		}

		public uint globalNodeId
		{
			get;
			set;
		}

		public uint armyTemplateId
		{
			get;
			set;
		}

		protected override void _execute(Action<bool> callback)
		{
            var session = GameCore.getSession();
            session.serverLocation.getResetNodeArmyCooldownTradeContext(this.globalNodeId, this.armyTemplateId, (context, status) =>
            {
                this._sendBuyRequest(context, status, callback);
            });
		}
	}
}
