/*
 * Links a paid feature type to the shop item that buys it. deserialize fills both fields from a
 * storage folder and returns false when the type is unknown or cannot be parsed, or the item id is
 * missing.
 */
using Storage;

namespace Logic
{
    /// <summary>Предмет магазина, которым покупается платная возможность (FeatureBuyType): таблица feature_shop_items.</summary>
    public class FeatureItem
    {
        public const string STR_TYPE = "type";
        public const string STR_ITEM_ID = "itemId";

        public FeatureBuyType type = FeatureBuyType.Feature_Unknown;
        public uint itemId = uint.MaxValue;

        public FeatureItem()
        {
        }

        public bool deserialize(CStorageFolder folder)
        {
            // On failure type may already hold the parsed value, while itemId keeps uint.MaxValue.
            if (!Loot.ItemDesc.tryParseEnum(folder.GetItemAsString(STR_TYPE, string.Empty), out type)
                || type == FeatureBuyType.Feature_Unknown)
            {
                return false;
            }
            itemId = folder.GetItemAsUInt(STR_ITEM_ID, uint.MaxValue);
            // uint.MaxValue marks a missing id, so a stored uint.MaxValue is also rejected.
            return itemId != uint.MaxValue;
        }
    }
}
