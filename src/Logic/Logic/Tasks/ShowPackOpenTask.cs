/*
 * Shows the contents of an opened pack. handleTask looks up the pack's item description and ends
 * the task at once when the id is unknown or PackOpen.Show returns null. Otherwise the task stays
 * executing until PackOpen calls removeTask.
 */
using System;
using Gui;
using Loot;

namespace Logic
{
    /// <summary>
    /// Герой открыл набор (предмет с содержимым): окно PackOpen показывает, что в нём было.
    /// Выполняется, пока окно открыто.
    /// </summary>
    class ShowPackOpenTask : AdventureTask
    {
        private readonly uint _itemId;

        /// <summary>
        /// The flag is static, so all pack-open tasks share one executing state.
        /// </summary>
        protected static bool _executing { get; set; }

        public override bool isExecuting
        {
            get { return _executing; }
            set { _executing = value; }
        }

        public ShowPackOpenTask(uint itemId)
        {
            _itemId = itemId;
        }

        public uint itemId
        {
            get { return _itemId; }
        }

        public override bool handleTask()
        {
            if (base.handleTask())
            {
                return true;
            }

            LogicSession session = GameCore.getSession();
            ItemDesc pack = session.itemsCollection.getItemDefaults(_itemId);
            if (pack == null)
            {
                return true;
            }

            // A non-null window means the task is pending (false) until the window's callback
            // removes it.
            return PackOpen.Show(pack, removeTask) == null;
        }
    }
}
