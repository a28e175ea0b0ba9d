/*
 * The constructor looks up the item's name and queues a yes/no message on the current session,
 * with _onButton as its callback. The sale is sent later, and only when that callback receives
 * YES. Each step fetches the session afresh, so nothing happens if there is no session at that
 * moment.
 */
using Common;
using Logic;

namespace Gui
{
    /// <summary>
    /// Вопрос "продать предмет экипировки?" (да/нет); при "да" один такой предмет продаётся на сервере
    /// (LogicSession.sendSellInventoryItem). Вопрос ставится в очередь задач сессии при создании.
    /// </summary>
    public class InventorySellItemConfirm
    {
        public const string TextId = "InventoryForm_SellItemConfirm";
        public const string TitleTextId = "InventoryForm_SellItemTitle";

        private readonly uint _itemId;

        public InventorySellItemConfirm(uint itemId)
        {
            _itemId = itemId;
            LogicSession session = GameCore.getSession();
            // Without a session no dialog is queued, though the id is already stored.
            if (session == null)
            {
                return;
            }
            // An unknown item or a missing items collection leaves the name argument empty.
            Loot.ItemDesc item = session.itemsCollection != null ? session.itemsCollection.getItemDefaults(itemId) : null;
            InfoMessageTask task = new InfoMessageTask(InfoMessageForm.DialogMode.YesNo, InfoMessageForm.BackType.Money, _onButton);
            task.setTitle(TitleTextId);
            task.setText(TextId, item != null ? item.getNameTag() : string.Empty);
            session.addTask(task);
        }

        public uint itemId
        {
            get { return _itemId; }
        }

        private void _onButton(InfoMessageForm.InfoButton button)
        {
            // Any button other than YES, including NO, just ends the dialog without a sale.
            if (button != InfoMessageForm.InfoButton.YES)
            {
                return;
            }
            LogicSession session = GameCore.getSession();
            if (session != null)
            {
                // Sells exactly one unit of the item.
                session.sendSellInventoryItem(_itemId, 1);
            }
        }
    }
}
