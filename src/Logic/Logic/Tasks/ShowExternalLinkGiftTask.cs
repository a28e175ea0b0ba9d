using System;
using Common;
using Gui;
using Loot;

namespace Logic
{
    /// <summary>
    /// Награда за переход друга по ссылке героя (подарок, помощь в подземелье или своя причина с заданными
    /// заголовком и текстом): окно с предметом награды; выполняется, пока окно открыто.
    /// </summary>
    class ShowExternalLinkGiftTask : AdventureTask
    {
        public enum TaskType
        {
            Gift,
            Dungeon,
            Custom
        }

        private readonly uint _itemId;
        private readonly TaskType _type;

        /// <summary>Заголовок и текст окна (готовые строки); пустые - тексты по типу задачи.</summary>
        public string title = string.Empty;
        public string text = string.Empty;

        protected static bool _executing { get; set; }

        public override bool isExecuting
        {
            get { return _executing; }
            set { _executing = value; }
        }

        public ShowExternalLinkGiftTask(uint itemId, TaskType type)
        {
            _itemId = itemId;
            _type = type;
        }

        public override bool handleTask()
        {
            if (base.handleTask())
            {
                return true;
            }

            ItemDesc item = GameCore.getSession().itemsCollection.getItemDefaults(_itemId);
            string itemName = item != null ? TextManager.Singleton.GetText(item.name) : _itemId.ToString();
            string image = item != null && !string.IsNullOrEmpty(item.icon) ? "textures/" + System.IO.Path.ChangeExtension(item.icon, null) : string.Empty;

            string dialogTitle = string.IsNullOrEmpty(title)
                ? TextManager.Singleton.GetText("ExternalLinkGift_Title_" + _type)
                : title;
            string dialogText = string.IsNullOrEmpty(text)
                ? TextManager.Singleton.ParseAndFormat("ExternalLinkGift_Text_" + _type, itemName)
                : text;

            AwardDialog.Show(dialogTitle, dialogText, image, true, false, false, false, delegate(bool apply)
            {
                removeTask();
            });
            return false;
        }
    }
}
