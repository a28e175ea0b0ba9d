/*
 * Keeps item templates in two views: a list in load order and a dictionary by uid, holding the
 * same objects. loadTemplatesFromStorageFolder fills both from subfolders, and addOrUpdateItem
 * appends a template or replaces one in place. loadEquipmentDescription then puts equipment params
 * onto templates already present, so templates must be loaded first or their params are dropped
 * with a warning. getItemDefaults is the lookup by id.
 */
using System.Collections.Generic;
using Common.Logger;
using Storage;

namespace Loot
{
    /// <summary>
    /// Все шаблоны предметов (таблица items) по id и описание экипировки (таблица equipment_desc).
    /// LogicSession загружает их при старте (_loadItemsData) и держит в itemsCollection.
    /// </summary>
    public class ItemsCollection
    {
        private static readonly Logger _log = Logger.get(typeof(ItemsCollection));

        /// <summary>
        /// Order of first addition; a template replaced by addOrUpdateItem keeps its old position.
        /// </summary>
        private readonly List<ItemDesc> _itemDefaults = new List<ItemDesc>();
        private readonly Dictionary<uint, ItemDesc> _dictItemDefaults = new Dictionary<uint, ItemDesc>();
        /// <summary>
        /// Starts empty, so getEquipmentDescription never returns null; replaced only after a whole
        /// folder deserializes.
        /// </summary>
        private EquipmentDescription _equipmentDescription = new EquipmentDescription();

        public ItemsCollection()
        {
        }

        /// <summary>Шаблоны в порядке таблицы.</summary>
        public List<ItemDesc> itemDefaults
        {
            get { return _itemDefaults; }
        }

        /// <summary>Шаблоны по id предмета.</summary>
        public Dictionary<uint, ItemDesc> dictItemDefaults
        {
            get { return _dictItemDefaults; }
        }

        /// <summary>Шаблон предмета; null (с ошибкой в лог), если такого предмета нет.</summary>
        public ItemDesc getItemDefaults(uint itemId)
        {
            ItemDesc desc;
            if (_dictItemDefaults.TryGetValue(itemId, out desc))
            {
                return desc;
            }
            _log.Error("ItemsCollection.getItemDefaults(): unknown item id {0}", itemId);
            return null;
        }

        /// <summary>Загружает шаблоны: каждая вложенная папка - предмет (ItemDesc.deserialize). Плохие предметы пропускаются.</summary>
        public bool loadTemplatesFromStorageFolder(CStorageFolder folder)
        {
            if (folder == null)
            {
                _log.Error("ItemsCollection.loadTemplatesFromStorageFolder(): null folder");
                return false;
            }
            int loaded = 0;
            // Entries that are not folders are skipped silently and not counted.
            foreach (CStorageItem item in folder.Items)
            {
                CStorageFolder itemFolder = item as CStorageFolder;
                if (itemFolder == null)
                {
                    continue;
                }
                ItemDesc desc = new ItemDesc();
                // A template that fails to read is logged and dropped, and loading goes on with
                // the next folder.
                if (!desc.deserialize(itemFolder))
                {
                    _log.Error("ItemsCollection: can't read item '{0}'", itemFolder.Name);
                    continue;
                }
                // The first definition of a uid wins; a second folder with uid 5 is logged and
                // skipped. Calls are additive, so a uid from an earlier call also blocks a later
                // one.
                if (_dictItemDefaults.ContainsKey(desc.uid))
                {
                    _log.Error("ItemsCollection: item id {0} is defined again, skipped", desc.uid);
                    continue;
                }
                _itemDefaults.Add(desc);
                _dictItemDefaults.Add(desc.uid, desc);
                ++loaded;
            }
            _log.Info("ItemsCollection: {0} items loaded", loaded);
            // True when at least one new template was added; false for a folder of only bad or
            // duplicate items, though earlier templates stay.
            return loaded > 0;
        }

        /// <summary>Заводит шаблон или заменяет шаблон с тем же id (предметы, которые заводит сервер: CustomLotteryBox).</summary>
        public void addOrUpdateItem(ItemDesc desc)
        {
            // A null template, or one whose uid is uint.MaxValue, is ignored without logging.
            if (desc == null || desc.uid == uint.MaxValue)
            {
                return;
            }
            ItemDesc old;
            if (_dictItemDefaults.TryGetValue(desc.uid, out old))
            {
                // The new object takes the old one's list slot; equipmentParams set on the old
                // template by loadEquipmentDescription are not copied over.
                int index = _itemDefaults.IndexOf(old);
                _itemDefaults[index] = desc;
            }
            else
            {
                _itemDefaults.Add(desc);
            }
            // The indexer both inserts and overwrites, covering both branches.
            _dictItemDefaults[desc.uid] = desc;
        }

        /// <summary>Загружает equipment_desc и переносит параметры экипировки в шаблоны предметов.</summary>
        public bool loadEquipmentDescription(CStorageFolder folder)
        {
            if (folder == null)
            {
                _log.Error("ItemsCollection.loadEquipmentDescription(): null folder");
                return false;
            }
            // Read into a fresh object so a failed read leaves the previous description and
            // template params untouched.
            EquipmentDescription equipment = new EquipmentDescription();
            if (!equipment.deserialize(folder))
            {
                _log.Error("ItemsCollection.loadEquipmentDescription(): bad equipment description '{0}'", folder.Name);
                return false;
            }
            _equipmentDescription = equipment;
            foreach (KeyValuePair<uint, List<ItemDesc.EquipmentParamDecs>> pair in equipment.itemParams)
            {
                ItemDesc desc;
                if (_dictItemDefaults.TryGetValue(pair.Key, out desc))
                {
                    // The template gets the same list object held in the description's itemParams,
                    // not a copy.
                    desc.equipmentParams = pair.Value;
                }
                else
                {
                    // Params for an unknown uid only warn; the load still returns true.
                    _log.Warn("ItemsCollection: equipment params for unknown item {0}", pair.Key);
                }
            }
            return true;
        }

        public EquipmentDescription getEquipmentDescription()
        {
            return _equipmentDescription;
        }
    }
}
