/*
 * Opens a lottery box either silently or through LotteryBoxForm. canHandle waits until the
 * interface is unlocked and no trade operation result is pending. In silent mode, showForm credits
 * each real item straight away and returns null, so the task ends at once. Otherwise it shows the
 * form and hands it this task to read its public fields. The ShowFormTask base then keeps the task
 * alive until the form deactivates.
 */
using System;
using System.Collections.Generic;
using Gui;

namespace Logic
{
    /// <summary>
    /// Открытие лотерейного ящика: форма по очереди открывает три ячейки с выпавшими предметами.
    /// Тихое открытие (isSilent) сразу кладёт предметы без формы.
    /// </summary>
    class ShowLotteryBoxFormTask : ShowFormTask
    {
        public readonly List<LotteryBoxForm.LotteryBoxItem> lotteryBoxItems;
        /// <summary>Открытый ящик.</summary>
        public readonly uint itemId;
        public readonly bool isGift;
        public readonly bool isSilent;

        protected static bool _executing { get; set; }

        public override bool isExecuting
        {
            get { return _executing; }
            set { _executing = value; }
        }

        public ShowLotteryBoxFormTask(List<LotteryBoxForm.LotteryBoxItem> lotteryBoxItems, uint itemId)
            : this(lotteryBoxItems, itemId, false, false)
        {
        }

        public ShowLotteryBoxFormTask(List<LotteryBoxForm.LotteryBoxItem> lotteryBoxItems, uint itemId, bool isGift, bool isSilent)
        {
            // A null list becomes an empty one, so the silent loop and the form can iterate
            // without a null check.
            this.lotteryBoxItems = lotteryBoxItems ?? new List<LotteryBoxForm.LotteryBoxItem>();
            this.itemId = itemId;
            this.isGift = isGift;
            this.isSilent = isSilent;
        }

        public override bool canHandle()
        {
            if (!base.canHandle())
            {
                return false;
            }
            LogicSession session = GameCore.getSession();
            return !session.isInterfaceLocked && !session.waitingForTradeOperationResult;
        }

        protected override Form showForm()
        {
            if (isSilent)
            {
                foreach (LotteryBoxForm.LotteryBoxItem item in lotteryBoxItems)
                {
                    // Entries whose itemId is uint.MaxValue are skipped and credit nothing.
                    if (item.itemId != uint.MaxValue)
                    {
                        LotteryBoxForm.openItemSlot(item.itemId, item.count);
                    }
                }
                return null;
            }

            // If show returns null, null is returned as well and the task completes without
            // waiting.
            LotteryBoxForm form = LotteryBoxForm.show(isGift);
            if (form != null)
            {
                form.run(this);
            }
            return form;
        }
    }
}
