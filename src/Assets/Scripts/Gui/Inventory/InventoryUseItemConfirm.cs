/*
 * Builds a yes/no question and queues it on the current session when it is constructed. The
 * instance keeps only the item id. Once the player answers YES, the button callback sends that id
 * to the server.
 */
using Common;
using Logic;

namespace Gui
{
    /// <summary>
    /// Вопрос "использовать предмет?" (да/нет); при "да" предмет инвентаря используется на сервере
    /// (LogicSession.sendUseInventoryItem). Вопрос ставится в очередь задач сессии при создании.
    /// Текст - overrideText или InventoryForm_UseItemConfirm, с названием предмета параметром.
    /// </summary>
    public class InventoryUseItemConfirm
    {
        public const string DefaultTextId = "InventoryForm_UseItemConfirm";
        public const string TitleTextId = "InventoryForm_UseItemTitle";

        private readonly uint _itemId;

        public InventoryUseItemConfirm(uint itemId, string overrideText)
        {
            _itemId = itemId;
            LogicSession session = GameCore.getSession();
            if (session == null)
            {
                // Without a session no task is queued, so the callback never runs and the object
                // only carries the id.
                return;
            }
            // A missing item collection or an unknown id gives an empty name parameter instead of
            // failing.
            Loot.ItemDesc item = session.itemsCollection != null ? session.itemsCollection.getItemDefaults(itemId) : null;
            InfoMessageTask task = new InfoMessageTask(InfoMessageForm.DialogMode.YesNo, InfoMessageForm.BackType.Princess, _onButton);
            task.setTitle(TitleTextId);
            task.setText(string.IsNullOrEmpty(overrideText) ? DefaultTextId : overrideText, item != null ? item.getNameTag() : string.Empty);
            session.addTask(task);
        }

        public uint itemId
        {
            get { return _itemId; }
        }

        private void _onButton(InfoMessageForm.InfoButton button)
        {
            if (button != InfoMessageForm.InfoButton.YES)
            {
                return;
            }
            // The session is read again at answer time instead of being kept from construction. If
            // there is none by then, the answer is dropped.
            LogicSession session = GameCore.getSession();
            if (session != null)
            {
                session.sendUseInventoryItem(_itemId);
            }
        }
    }
}
