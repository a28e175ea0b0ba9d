/*
 * Applies the items-for-credits list to the session when the task is handled. The lottery-box and
 * localization parts of the same update are applied earlier, in the constructor.
 */
using Common;
using UnityEngine;

namespace Logic
{
    class SetItemsForCreditsTask : AdventureTask
    {
        private static Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(SetItemsForCreditsTask));
        private SharedTypes.ItemForCreditList2 _items;

        public SetItemsForCreditsTask(SharedTypes.ItemForCreditList2 info, System.Collections.Generic.List<SharedTypes.CustomLotteryBox> listCustomLotteryBox, SharedTypes.LocalizeCustomLotteryBox localizeData)
        {
            // Runs at construction rather than when the task is handled, so boxes and texts are
            // updated even before the queue reaches this task.
            SharedTypes.CustomLotteryBox.updateBoxes(listCustomLotteryBox, GameCore.getSession().itemsCollection);
            Common.TextContainer.addValuesEx(localizeData);
            _items = info;
        }

        protected static bool _executing
        {
            get;
            set;
        }

        public override bool isExecuting {
            get { return _executing; }
            set { _executing = value; }
        }
        public override bool handleTask ()
        {
            if ( base.handleTask () )
                return true;

            GameCore.getSession ().setItemsForCredits ( _items );
            
            return true;
        }
    }
}
