/*
 * Runs a purchase as a queued task through fixed stages: handleTask starts it, a subclass prepares
 * and then executes it, and a session-wide trade result ends it. Each stage change updates state
 * and raises stateChanged. On cancel, failure or completion the subscribers are dropped and the
 * task is removed.
 */
using System;

namespace Logic
{
    using ItemDesc = Loot.ItemDesc;

    /// <summary>
    /// Предоставляет базовый функционал для выполнения транзакций торговли.
    /// </summary>
    public abstract class TradeTask : CommonTask
    {
        public enum State
        {
            None,
            Started,
            Pending,
            Completed,
            Canceled,
            Failed,
        }
        /// <summary>
        /// Cleared in _endTrade after the final state is raised, so listeners receive every change
        /// up to the terminal one and no later calls.
        /// </summary>
        public event Action<State> stateChanged;

        public State state
        {
            get;
            private set;
        }

        public virtual ItemDesc itemDesc
        {
            get;
            set;
        }
        public virtual uint count
        {
            get;
            set;
        }
        /// <summary>
        /// When set, the item uid is added to the shop's silent purchase list once execution
        /// succeeds.
        /// </summary>
        public virtual bool isSilent
        {
            get;
            set;
        }

        private void _raiseStateChangedEvent()
        {
            if (this.stateChanged != null)
            {
                this.stateChanged(this.state);
            }
        }

        private void _beginTrade()
        {
            this.state = State.Started;
            this._raiseStateChangedEvent();

            // A false prepare result ends the trade as Canceled, and _execute is never called.
            this._prepare(doProceed =>
            {
                if (doProceed)
                {
                    this._proceedTrade();
                }
                else
                {
                    this.state = State.Canceled;
                    this._raiseStateChangedEvent();
                    this._endTrade();
                }
            });
        }

        private void _proceedTrade()
        {
            this._execute(doProceed =>
            {
                if (doProceed)
                {
                    // Subscribes to the session trade result only after execution reports success;
                    // _completeTrade unsubscribes, so each task handles one result.
                    GameCore.getSession().tradeOperationResultSet += this._completeTrade;
                    if (this.isSilent)
                    {
                        ShopHelper.SilentPurchasesList.Add(this.itemDesc.uid);
                    }
                    this.state = State.Pending;
                    this._raiseStateChangedEvent();
                }
                else
                {
                    this.state = State.Failed;
                    this._raiseStateChangedEvent();
                    this._endTrade();
                }
            });
        }

        private void _completeTrade(bool isSuccess)
        {
            GameCore.getSession().tradeOperationResultSet -= this._completeTrade;
            this.state = isSuccess ? State.Completed : State.Failed;
            this._raiseStateChangedEvent();
            this._endTrade();
        }

        private void _endTrade()
        {
            // Cleared before removal so the task holds no listeners afterwards.
            this.stateChanged = null;
            this.removeTask();
        }

        protected abstract void _prepare(Action<bool> callback);

        protected abstract void _execute(Action<bool> callback);

        #region implementation of LogicTask (override)

        /// <summary>
        /// Per instance here, unlike the static flag of the message tasks.
        /// </summary>
        public override bool isExecuting
        {
            get;
            set;
        }

        public override bool handleTask()
        {
            if (base.handleTask())
            {
                return true;
            }

            this._beginTrade();

            return false;
        }

        #endregion
    }
}
