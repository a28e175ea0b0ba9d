using System;
using System.Collections.Generic;
using Common.Logger;
using Storage;

namespace Loot
{
    /// <summary>
    /// Статическое описание предмета (шаблон из таблицы items): что это за предмет, как он называется и
    /// выглядит, что даёт. Сами предметы игрока - это id предметов в инвентаре (SharedTypes.InventoryItemDescription).
    ///
    /// Папка предмета в таблице items (имена полей - константы STR_*):
    /// id, baseItemId (по умолчанию id), name, desc (id текстов; по умолчанию item_system_&lt;id&gt;_name и
    /// item_system_&lt;id&gt;_description), comment (id текста), icon (путь картинки с расширением,
    /// "items/..."), category (ItemDecl.ItemCategories), type (ItemDecl.ItemTypes), subtype, quality,
    /// value (смысл - по типу: uid лицензии, руны, существа, сумма денег...), abilityToCast, stackable (0/1),
    /// price, statName, statCategory и папка contents (содержимое набора: папки type/uid/count).
    /// Параметры экипировки (equipmentParams) приходят из таблицы equipment_desc (EquipmentDescription).
    /// </summary>
    public class ItemDesc
    {
        private static readonly Logger _log = Logger.get(typeof(ItemDesc));

        public const string STR_ID = "id";
        public const string STR_BASE_ITEM_ID = "baseItemId";
        public const string STR_NAME = "name";
        public const string STR_DESC = "desc";
        public const string STR_COMMENT = "comment";
        public const string STR_ICON = "icon";
        public const string STR_CATEGORY = "category";
        public const string STR_TYPE = "type";
        public const string STR_SUBTYPE = "subtype";
        public const string STR_QUALITY = "quality";
        public const string STR_VALUE = "value";
        public const string STR_ABILITY_TO_CAST = "abilityToCast";
        public const string STR_STACKABLE = "stackable";
        public const string STR_PRICE = "price";
        public const string STR_STAT_NAME = "statName";
        public const string STR_STAT_CATEGORY = "statCategory";
        public const string STR_CONTENTS = "contents";

        /// <summary>Содержимое набора (пака, коробки): предмет, существо или лут и их количество.</summary>
        public class ItemContent
        {
            public const string STR_TYPE = "type";
            public const string STR_UID = "uid";
            public const string STR_COUNT = "count";

            public ItemDecl.ContentType type;
            public uint uid = uint.MaxValue;
            public uint count;

            public ItemContent()
            {
            }

            public ItemContent(ItemDecl.ContentType type, uint uid, uint count)
            {
                this.type = type;
                this.uid = uid;
                this.count = count;
            }

            public bool deserialize(CStorageFolder folder)
            {
                if (!ItemDesc.tryParseEnum(folder.GetItemAsString(STR_TYPE, string.Empty), out type))
                {
                    _log.Error("ItemDesc.ItemContent: bad content type '{0}' in '{1}'", folder.GetItemAsString(STR_TYPE, string.Empty), folder.Name);
                    return false;
                }
                uid = folder.GetItemAsUInt(STR_UID, uint.MaxValue);
                count = folder.GetItemAsUInt(STR_COUNT, 1);
                return uid != uint.MaxValue || type == ItemDecl.ContentType.Loot || type == ItemDecl.ContentType.LootP;
            }
        }

        /// <summary>
        /// Параметр экипировки: на кого действует (equipmentType), какой параметр (для героя - EquipmentHeroParam,
        /// для существ - EquipmentUnitParam), на сколько и в процентах ли.
        /// </summary>
        public class EquipmentParamDecs
        {
            public const string STR_TARGET = "target";
            public const string STR_PARAM = "param";
            public const string STR_VALUE = "value";
            public const string STR_IS_PERCENT = "isPercent";
            public const string STR_CREATURE_ID = "creatureId";

            public ItemDecl.EquipmentType equipmentType = ItemDecl.EquipmentType.Unknown;
            public int paramId = -1;
            public int value;
            public bool isPercent;

            /// <summary>Для SingleUnit - uid существа, для GroupOfUnits - группа (ResourceLoader.getGroupUnitsData).</summary>
            public uint creatureId = uint.MaxValue;

            public EquipmentParamDecs()
            {
            }

            public ItemDecl.EquipmentUnitParam getUnitParam()
            {
                if (equipmentType == ItemDecl.EquipmentType.Hero || equipmentType == ItemDecl.EquipmentType.Unknown)
                {
                    return ItemDecl.EquipmentUnitParam.Unknown;
                }
                return (ItemDecl.EquipmentUnitParam)paramId;
            }

            public ItemDecl.EquipmentHeroParam getHeroParam()
            {
                if (equipmentType != ItemDecl.EquipmentType.Hero)
                {
                    return ItemDecl.EquipmentHeroParam.Unknown;
                }
                return (ItemDecl.EquipmentHeroParam)paramId;
            }

            public bool deserialize(CStorageFolder folder)
            {
                if (!ItemDesc.tryParseEnum(folder.GetItemAsString(STR_TARGET, string.Empty), out equipmentType)
                    || equipmentType == ItemDecl.EquipmentType.Unknown)
                {
                    _log.Error("ItemDesc.EquipmentParamDecs: bad target '{0}'", folder.GetItemAsString(STR_TARGET, string.Empty));
                    return false;
                }
                string param = folder.GetItemAsString(STR_PARAM, string.Empty);
                bool ok;
                if (equipmentType == ItemDecl.EquipmentType.Hero)
                {
                    ItemDecl.EquipmentHeroParam heroParam;
                    ok = ItemDesc.tryParseEnum(param, out heroParam) && heroParam != ItemDecl.EquipmentHeroParam.Unknown;
                    paramId = (int)heroParam;
                }
                else
                {
                    ItemDecl.EquipmentUnitParam unitParam;
                    ok = ItemDesc.tryParseEnum(param, out unitParam) && unitParam != ItemDecl.EquipmentUnitParam.Unknown;
                    paramId = (int)unitParam;
                }
                if (!ok)
                {
                    _log.Error("ItemDesc.EquipmentParamDecs: bad param '{0}' for target {1}", param, equipmentType);
                    return false;
                }
                value = folder.GetItemAsInt(STR_VALUE, 0);
                isPercent = folder.GetItemAsInt(STR_IS_PERCENT, 0) != 0;
                creatureId = folder.GetItemAsUInt(STR_CREATURE_ID, uint.MaxValue);
                return true;
            }
        }

        public uint uid = uint.MaxValue;
        public uint baseItemId = uint.MaxValue;

        /// <summary>Id текстов названия, описания и примечания (магазин).</summary>
        public string name = string.Empty;
        public string textDescription = string.Empty;
        public string comment = string.Empty;

        /// <summary>Картинка, путь от textures/ с расширением ("items/scroll_fire.png").</summary>
        public string icon = string.Empty;

        public ItemDecl.ItemCategories category = ItemDecl.ItemCategories.Undefined;
        public ItemDecl.ItemTypes type = ItemDecl.ItemTypes.Undefined;
        public ItemDecl.ItemSubtypes subtype = ItemDecl.ItemSubtypes.Undefined;
        public ItemDecl.ItemQuality quality = ItemDecl.ItemQuality.None;

        /// <summary>Значение предмета; смысл - по типу (uid воздействия лицензии, руны, существа, количество денег...).</summary>
        public uint value;

        /// <summary>Способность, которую применяет свиток (uint.MaxValue - нет).</summary>
        public uint abilityToCast = uint.MaxValue;

        /// <summary>Складываются ли одинаковые предметы в одну ячейку инвентаря.</summary>
        public bool isCanBeStacked;

        /// <summary>Цена в магазине (в кристаллах).</summary>
        public uint itemPrice;

        /// <summary>Имя и категория предмета для статистики.</summary>
        public string statName = string.Empty;
        public string statCategory = string.Empty;

        public List<ItemContent> itemContents = new List<ItemContent>();
        public List<EquipmentParamDecs> equipmentParams = new List<EquipmentParamDecs>();

        public ItemDesc()
        {
        }

        /// <summary>Id текста названия предмета по умолчанию ("item_system_&lt;id&gt;_name").</summary>
        public static string getDefaultNameId(uint itemId)
        {
            return string.Format("item_system_{0}_name", itemId);
        }

        /// <summary>Id текста описания предмета по умолчанию ("item_system_&lt;id&gt;_description").</summary>
        public static string getDefaultDescriptionId(uint itemId)
        {
            return string.Format("item_system_{0}_description", itemId);
        }

        /// <summary>Ссылка на текст названия для разметки текстов ("[name]", TextManager.ParseAndFormat).</summary>
        public string getNameTag()
        {
            return "[" + name + "]";
        }

        /// <summary>Ссылка на текст описания для разметки текстов ("[desc]").</summary>
        public string getDescriptionTag()
        {
            return "[" + textDescription + "]";
        }

        /// <summary>
        /// uid существа, которое даёт предмет: value предмета-существа; при searchContents - ещё и единственное
        /// (первое) существо из содержимого набора. uint.MaxValue, если существа нет.
        /// </summary>
        public uint tryGetCreatureUid(bool searchContents)
        {
            if (category == ItemDecl.ItemCategories.Creature)
            {
                return value;
            }
            if (searchContents && itemContents != null)
            {
                ItemContent unit = itemContents.Find(content => content.type == ItemDecl.ContentType.Unit);
                if (unit != null)
                {
                    return unit.uid;
                }
            }
            return uint.MaxValue;
        }

        public bool deserialize(CStorageFolder folder)
        {
            uid = folder.GetItemAsUInt(STR_ID, uint.MaxValue);
            if (uid == uint.MaxValue)
            {
                _log.Error("ItemDesc.deserialize(): no '{0}' in '{1}'", STR_ID, folder.Name);
                return false;
            }
            baseItemId = folder.GetItemAsUInt(STR_BASE_ITEM_ID, uid);
            name = folder.GetItemAsString(STR_NAME, getDefaultNameId(uid));
            textDescription = folder.GetItemAsString(STR_DESC, getDefaultDescriptionId(uid));
            comment = folder.GetItemAsString(STR_COMMENT, string.Empty);
            icon = folder.GetItemAsString(STR_ICON, string.Empty);

            if (!tryParseEnum(folder.GetItemAsString(STR_CATEGORY, string.Empty), out category))
            {
                _log.Error("ItemDesc.deserialize(): item {0}: bad category '{1}'", uid, folder.GetItemAsString(STR_CATEGORY, string.Empty));
                return false;
            }
            if (!tryParseEnum(folder.GetItemAsString(STR_TYPE, string.Empty), out type))
            {
                _log.Error("ItemDesc.deserialize(): item {0}: bad type '{1}'", uid, folder.GetItemAsString(STR_TYPE, string.Empty));
                return false;
            }
            tryParseEnum(folder.GetItemAsString(STR_SUBTYPE, string.Empty), out subtype);
            tryParseEnum(folder.GetItemAsString(STR_QUALITY, string.Empty), out quality);

            value = folder.GetItemAsUInt(STR_VALUE, 0);
            abilityToCast = folder.GetItemAsUInt(STR_ABILITY_TO_CAST, uint.MaxValue);
            isCanBeStacked = folder.GetItemAsInt(STR_STACKABLE, 0) != 0;
            itemPrice = folder.GetItemAsUInt(STR_PRICE, 0);
            statName = folder.GetItemAsString(STR_STAT_NAME, string.Empty);
            statCategory = folder.GetItemAsString(STR_STAT_CATEGORY, string.Empty);

            itemContents = new List<ItemContent>();
            CStorageFolder contents = folder.GetFolder(STR_CONTENTS);
            if (contents != null)
            {
                foreach (CStorageItem item in contents.Items)
                {
                    CStorageFolder contentFolder = item as CStorageFolder;
                    ItemContent content = new ItemContent();
                    if (contentFolder == null || !content.deserialize(contentFolder))
                    {
                        _log.Error("ItemDesc.deserialize(): item {0}: bad content '{1}'", uid, item.Name);
                        return false;
                    }
                    itemContents.Add(content);
                }
            }
            return true;
        }

        /// <summary>Значение перечисления по имени (без учёта регистра) или по числу; пустая строка - нет значения.</summary>
        public static bool tryParseEnum<T>(string text, out T result) where T : struct
        {
            result = default(T);
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            T parsed;
            if (!Enum.TryParse(text.Trim(), true, out parsed))
            {
                return false;
            }
            result = parsed;
            return true;
        }

        public override string ToString()
        {
            return string.Format("ItemDesc(uid={0}, {1}/{2}, name={3})", uid, category, type, name);
        }
    }
}
