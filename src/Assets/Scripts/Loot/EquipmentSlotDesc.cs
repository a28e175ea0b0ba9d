using Storage;

namespace Loot
{
    /// <summary>
    /// Ячейка экипировки героя для предметов одного типа (шлем, оружие, ...): таблица equipment_desc, папка slots.
    /// </summary>
    public class EquipmentSlotDesc
    {
        public const string STR_TYPE = "type";
        public const string STR_NAME = "name";
        public const string STR_ICON = "icon";
        public const string STR_MIN_LEVEL = "minLevel";

        /// <summary>Тип предметов, которые надеваются в эту ячейку.</summary>
        public ItemDecl.ItemTypes type = ItemDecl.ItemTypes.Undefined;

        /// <summary>Id текста названия ячейки.</summary>
        public string name = string.Empty;

        /// <summary>Картинка пустой ячейки.</summary>
        public string icon = string.Empty;

        /// <summary>С какого уровня героя ячейка открыта.</summary>
        public uint minLevel;

        public EquipmentSlotDesc()
        {
        }

        public bool deserialize(CStorageFolder folder)
        {
            if (!ItemDesc.tryParseEnum(folder.GetItemAsString(STR_TYPE, string.Empty), out type))
            {
                return false;
            }
            name = folder.GetItemAsString(STR_NAME, string.Empty);
            icon = folder.GetItemAsString(STR_ICON, string.Empty);
            minLevel = folder.GetItemAsUInt(STR_MIN_LEVEL, 0);
            return true;
        }
    }
}
