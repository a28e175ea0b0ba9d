/*
 * Shows the booster form for a set of creatures, or opens their slots silently without any form.
 * The task waits while the interface is locked, a trade result is pending, or a daily reward task
 * or form is active. The visible path passes the task itself to the form and ends when the form
 * deactivates; the silent path finishes in one pass.
 */
using Common;
using System.Collections.Generic;
using Gui;
using UnityEngine;

namespace Logic
{
    class ShowBoosterFormTask : AdventureTask
    {
        /// <summary>
        /// Public, and the form receives the whole task through run, so these values travel with
        /// it.
        /// </summary>
        public List<BoosterForm.BoosterCreature> boosterCreatures;
        public bool activatedFromInventary;
        public bool isSilent;
        public readonly uint itemId;
		public readonly ulong fullBoosterRest; //полное время, оставшееся до того, как кристаллы упадут, в возможных случаях
		
        public ShowBoosterFormTask( List<BoosterForm.BoosterCreature> boosterCreatures, uint itemId, bool activatedFromInventary, bool isSilent, ulong fullBoosterRest )
        {
            this.boosterCreatures = boosterCreatures;
            this.itemId = itemId;
            this.activatedFromInventary = activatedFromInventary;
            this.isSilent = isSilent;
            this.fullBoosterRest = fullBoosterRest;
        }

        #region task
        /// <summary>
        /// Static, so all instances of this task type share one executing flag.
        /// </summary>
        protected static bool _executing
        {
            get;
            set;
        }

        public override bool isExecuting {
            get { return _executing; }
            set { _executing = value; }
        }

        public override bool canHandle ()
        {
            if ( !base.canHandle () )
                return false;

            var session = GameCore.getSession ();

            if ( session.isInterfaceLocked || session.waitingForTradeOperationResult )
                return false;

            bool dailyReward = GameCore.getSession ().hasTaskOfType<ShowDailyRewardTask> ( false ) || Gui.DailyRewardForm.Active ();
            if ( dailyReward )
                return false;

            return true;
        }

        public override bool handleTask ()
        {
            if ( base.handleTask () )
                return true;

            if ( !isSilent )
            {
                BoosterForm obj = BoosterForm.show ();
                obj.Listener = _boosterFormListener;
                obj.run ( this );
            }
            else
            {
                foreach ( BoosterForm.BoosterCreature bc in boosterCreatures )
                {
                    // Each creature's slot is opened with its count, without showing the form.
                    BoosterForm.openCreatureSlot ( bc.creatureId, bc.count );
                }
                return true;
            }

            // False keeps the task open until the form deactivates and the listener removes it.
            return false;
        }

        void _boosterFormListener ( Form theForm, FormEvent theEvent, object theParam )
        {
            // Only deactivation ends the task; other form events are ignored.
            if ( theEvent == FormEvent.Deactivate )
            {
                removeTask ();

            }
        }

        #endregion
    }
}
