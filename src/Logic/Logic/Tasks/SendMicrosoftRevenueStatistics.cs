/*
 * Reports the real-money price of a purchased item to the revenue tracker. The constructor is
 * private, so the task is created and queued only through AddTask. The task waits until the
 * player's items-for-credits data exists, then looks the item up and tracks its cent price.
 */
using Common;
using Common.Statistics.Standalone;
using UnityEngine;

namespace Logic
{
    class SendMicrosoftRevenueStatistics : AdventureTask
    {
        private static Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(SetItemsForCreditsTask));
        private uint _itemId;

        private SendMicrosoftRevenueStatistics(uint itemId)
        {
            _itemId = itemId;
        }

        public static void AddTask(uint itemId)
        {
            GameCore.getSession().addTask(new SendMicrosoftRevenueStatistics(itemId));
        }

        /// <summary>
        /// An instance property, unlike the static flags of the other tasks, so each instance keeps
        /// its own executing state.
        /// </summary>
        public override bool isExecuting { get; set; }

        public override bool canHandle()
        {
            if (!base.canHandle())
                return false;

            return GameCore.getSession().playerData != null &&
                   GameCore.getSession().playerData.itemsForCredits != null;
        }

        public override bool handleTask()
        {
            if (base.handleTask())
                return true;

            LogicSession logic = GameCore.getSession();
            // The red-brilliant list is searched only when the first list has no entry with this
            // item id.
            SharedTypes.CrystalForReal crystalForReal =
                logic.playerData.itemsForCredits.crystalForReal.Find(x => x.itemId == _itemId) ??
                logic.playerData.itemsForCredits.crystalForRedBrilliant.Find(x => x.itemId == _itemId);
            if (crystalForReal != null)
            {
                // When no entry matches, nothing is sent and the task still ends.
                Kontagent.Singleton.TrackRevenue(crystalForReal.centPrice.ToString());
            }

            return true;
        }
    }
}
