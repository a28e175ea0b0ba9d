/*
 * Reads the equipment table from a storage folder into two maps: slot descriptions keyed by item
 * type, and equipment parameter lists keyed by item id. deserialize fills both maps, and
 * getSlotDesc and the two properties read them; the properties return the live dictionaries
 * themselves. On the first malformed slot, item or parameter, deserialize logs an error and
 * returns false at once, leaving the entries read so far in the maps.
 */
using System.Collections.Generic;
using Common.Logger;
using Storage;

namespace Loot
{
    /// <summary>
    /// Таблица equipment_desc: ячейки экипировки героя (папка slots: по папке на ячейку, EquipmentSlotDesc)
    /// и параметры предметов экипировки (папка items: папки с id предмета и папкой params из
    /// ItemDesc.EquipmentParamDecs). Параметры ItemsCollection.loadEquipmentDescription переносит в ItemDesc.equipmentParams.
    /// </summary>
    public class EquipmentDescription
    {
        private static readonly Logger _log = Logger.get(typeof(EquipmentDescription));

        public const string STR_SLOTS = "slots";
        public const string STR_ITEMS = "items";
        public const string STR_ITEM_ID = "id";
        public const string STR_PARAMS = "params";

        private readonly Dictionary<ItemDecl.ItemTypes, EquipmentSlotDesc> _slots = new Dictionary<ItemDecl.ItemTypes, EquipmentSlotDesc>();
        private readonly Dictionary<uint, List<ItemDesc.EquipmentParamDecs>> _itemParams = new Dictionary<uint, List<ItemDesc.EquipmentParamDecs>>();

        public EquipmentDescription()
        {
        }

        public Dictionary<ItemDecl.ItemTypes, EquipmentSlotDesc> slots
        {
            get { return _slots; }
        }

        public Dictionary<uint, List<ItemDesc.EquipmentParamDecs>> itemParams
        {
            get { return _itemParams; }
        }

        /// <summary>Ячейка для предметов этого типа; null, если такие предметы не надеваются.</summary>
        public EquipmentSlotDesc getSlotDesc(ItemDecl.ItemTypes type)
        {
            EquipmentSlotDesc slot;
            return _slots.TryGetValue(type, out slot) ? slot : null;
        }

        public bool deserialize(CStorageFolder folder)
        {
            // Clearing first makes a repeated deserialize replace the earlier contents instead of
            // merging with them.
            _slots.Clear();
            _itemParams.Clear();

            CStorageFolder slotsFolder = folder.GetFolder(STR_SLOTS);
            // A missing slots or items folder is not an error; that map simply stays empty.
            if (slotsFolder != null)
            {
                foreach (CStorageItem item in slotsFolder.Items)
                {
                    CStorageFolder slotFolder = item as CStorageFolder;
                    EquipmentSlotDesc slot = new EquipmentSlotDesc();
                    if (slotFolder == null || !slot.deserialize(slotFolder))
                    {
                        _log.Error("EquipmentDescription: bad slot '{0}'", item.Name);
                        return false;
                    }
                    // Slots are keyed by the type parsed from their contents, not by folder name,
                    // so a later folder with the same type overwrites an earlier one.
                    _slots[slot.type] = slot;
                }
            }

            CStorageFolder itemsFolder = folder.GetFolder(STR_ITEMS);
            if (itemsFolder != null)
            {
                foreach (CStorageItem item in itemsFolder.Items)
                {
                    CStorageFolder itemFolder = item as CStorageFolder;
                    // uint.MaxValue marks both a non-folder entry and a missing id, so one check
                    // rejects both.
                    uint itemId = itemFolder != null ? itemFolder.GetItemAsUInt(STR_ITEM_ID, uint.MaxValue) : uint.MaxValue;
                    if (itemId == uint.MaxValue)
                    {
                        _log.Error("EquipmentDescription: item '{0}' has no id", item.Name);
                        return false;
                    }
                    List<ItemDesc.EquipmentParamDecs> list = new List<ItemDesc.EquipmentParamDecs>();
                    // itemFolder cannot be null here, because a non-folder entry already returned
                    // false above.
                    CStorageFolder paramsFolder = itemFolder.GetFolder(STR_PARAMS);
                    if (paramsFolder != null)
                    {
                        foreach (CStorageItem paramItem in paramsFolder.Items)
                        {
                            CStorageFolder paramFolder = paramItem as CStorageFolder;
                            ItemDesc.EquipmentParamDecs param = new ItemDesc.EquipmentParamDecs();
                            if (paramFolder == null || !param.deserialize(paramFolder))
                            {
                                _log.Error("EquipmentDescription: item {0}: bad param '{1}'", itemId, paramItem.Name);
                                return false;
                            }
                            list.Add(param);
                        }
                    }
                    // Every listed item gets an entry, with an empty list when it has no params
                    // folder. A duplicate id replaces the earlier list.
                    _itemParams[itemId] = list;
                }
            }
            return true;
        }
    }
}
