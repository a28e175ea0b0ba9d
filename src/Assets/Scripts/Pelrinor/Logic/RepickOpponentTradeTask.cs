using System;
using Common;

namespace Logic
{
    /// <summary>
    /// Трейн для покупки смены соперника в рейде (асинхронном PvP). После покупки сервер присылает
    /// MESSAGE_TYPE_RESET_APVP_OPPONENT, и формы берут нового соперника из APvpCache.
    /// </summary>
    public sealed class RepickOpponentTradeTask : ItemMallTradeTask
    {
        public RepickOpponentTradeTask()
        {
            this.isSilent = true;
        }

        protected override void _execute(Action<bool> callback)
        {
            var session = GameCore.getSession();
            session.serverLocation.getRePickApvpOpponentTradeContext((context, status) =>
            {
                this._sendBuyRequest(context != null ? context.tradeContext : null, status, callback);
            });
        }
    }
}
