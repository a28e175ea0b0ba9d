using System;
using System.Text;
using Common;
using Gui;
using Loot;

namespace Logic
{
    /// <summary>
    /// Герой открыл набор (предмет с содержимым): окно показывает, что в нём было.
    /// Выполняется, пока окно открыто.
    /// </summary>
    class ShowPackOpenTask : AdventureTask
    {
        private const string IMAGE_FORMAT = "textures/{0}";

        private readonly uint _itemId;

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

            StringBuilder text = new StringBuilder();
            foreach (ItemDesc.ItemContent content in pack.itemContents)
            {
                string name;
                if (content.type == ItemDecl.ContentType.Unit)
                {
                    name = TextManager.Singleton.GetText("army_unit_" + content.uid + "_name");
                }
                else
                {
                    ItemDesc item = session.itemsCollection.getItemDefaults(content.uid);
                    name = item != null ? TextManager.Singleton.GetText(item.name) : content.uid.ToString();
                }
                text.AppendLine(TextManager.Singleton.ParseAndFormat("PackOpen_Content", name, content.count));
            }

            string image = string.IsNullOrEmpty(pack.icon) ? string.Empty : string.Format(IMAGE_FORMAT, pack.icon);
            AwardDialog.Show(
                TextManager.Singleton.ParseAndFormat("PackOpen_Title", TextManager.Singleton.GetText(pack.name)),
                text.ToString(), image, true, false, false, false,
                delegate(bool apply)
                {
                    removeTask();
                });
            return false;
        }
    }
}
