/*
 * Describes a box defined by the server and turns it into an item template. updateBoxes walks the
 * list and skips null boxes and those whose uid is uint.MaxValue. It then adds or updates each
 * remaining box's ItemDesc in the given collection. A null list does nothing, while a null
 * collection is logged as an error and nothing is added.
 */
using System.Collections.Generic;
using Common.Logger;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>
    /// Особая лотерейная коробка, которую заводит сервер (onSetItemsForCredits): предмет с id uid, его картинка,
    /// цена и что в нём может выпасть. updateBoxes делает из коробок шаблоны предметов (Loot.ItemDesc);
    /// их тексты - item_system_&lt;uid&gt;_name/_description из LocalizeCustomLotteryBox.
    /// </summary>
    public class CustomLotteryBox : IDataStruct
    {
        private static readonly Logger _log = Logger.get(typeof(CustomLotteryBox));

        public uint uid = uint.MaxValue;
        public string icon = string.Empty;
        public uint price;
        public string statName = string.Empty;

        /// <summary>Что может выпасть: id предметов.</summary>
        public List<uint> items = new List<uint>();

        public CustomLotteryBox()
        {
        }

        /// <summary>Заводит или обновляет в коллекции шаблоны предметов для коробок.</summary>
        public static void updateBoxes(List<CustomLotteryBox> boxes, Loot.ItemsCollection collection)
        {
            if (boxes == null)
            {
                return;
            }
            if (collection == null)
            {
                _log.Error("CustomLotteryBox.updateBoxes(): no items collection");
                return;
            }
            foreach (CustomLotteryBox box in boxes)
            {
                if (box == null || box.uid == uint.MaxValue)
                {
                    continue;
                }
                collection.addOrUpdateItem(box.toItemDesc());
            }
        }

        public Loot.ItemDesc toItemDesc()
        {
            Loot.ItemDesc desc = new Loot.ItemDesc();
            desc.uid = uid;
            // uid and baseItemId both take the box uid, so the template is its own base item.
            desc.baseItemId = uid;
            desc.name = Loot.ItemDesc.getDefaultNameId(uid);
            desc.textDescription = Loot.ItemDesc.getDefaultDescriptionId(uid);
            desc.icon = icon;
            // The template is a stackable container, so several boxes of one kind share one
            // inventory entry.
            desc.category = Loot.ItemDecl.ItemCategories.Container;
            desc.type = Loot.ItemDecl.ItemTypes.CustomLotteryBox;
            desc.itemPrice = price;
            desc.statName = statName;
            desc.isCanBeStacked = true;
            // Each listed id becomes one content entry with count 1, and duplicates are kept. For
            // example, items [10, 10, 12] give three entries.
            foreach (uint itemId in items)
            {
                desc.itemContents.Add(new Loot.ItemDesc.ItemContent(Loot.ItemDecl.ContentType.Item, itemId, 1));
            }
            return desc;
        }

        public void serialize(ISaver saver)
        {
            // This order is the binary layout and must match on both sides.
            saver.Add(ref uid);
            saver.Add(ref icon);
            saver.Add(ref price);
            saver.Add(ref statName);
            saver.Add(ref items);
        }
    }
}
