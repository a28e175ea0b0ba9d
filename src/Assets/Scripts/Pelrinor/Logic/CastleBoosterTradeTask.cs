/*
 * Buys a cooldown booster for one castle structure through the Item Mall flow, one unit at a time
 * and marked silent. Execution asks the castle manager for a booster context, passing the
 * operation as its integer value with the structure id, and forwards the context and status to the
 * buy request.
 */
using System;

namespace Logic
{
    using Gui;
    using Loot;
    using ZENRAVIA.Server.Location.CastleManager;
    using SharedTypes;

    /// <summary>
    /// Трейн для покупки ускорителя строительства или тренировки/проверки/ремонта для существующего здания.
    /// </summary>
    public sealed class CastleBoosterTradeTask : ItemMallTradeTask
    {
        public CastleBoosterTradeTask()
        {
            this.isSilent = true;
            this.count = 1;
        }

        public int structureId
        {
            get;
            set;
        }

        public CooldownBoosterOperation boosterOperation
        {
            get;
            set;
        }

        protected override void _execute(Action<bool> callback)
        {
            var session = GameCore.getSession();
            session.castleManager.onGetBoosterCooldownContext(
                (int)this.boosterOperation,
                this.structureId,
                (BoosterContextResult result, int status) =>
                {
                    this._sendBuyRequest(result.tradeContext, status, callback);
                });
        }
    }
}
