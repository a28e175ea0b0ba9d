/*
 * Holds the hero's inventory entries, stored in MongoDB under "items" and sent through serialize.
 * countItems adds up count over every entry with the given id and skips null entries. A null list
 * gives 0.
 */
using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>Инвентарь героя (HeroDescription.inventory): предметы по видам.</summary>
    [BsonIgnoreExtraElements]
    public class InventoryDescription : IDataStruct
    {
        [BsonElement("items", Order = 1)]
        public List<InventoryItemDescription> items = new List<InventoryItemDescription>();

        public InventoryDescription()
        {
        }

        /// <summary>Сколько у героя предметов с этим id (0, если нет).</summary>
        public ulong countItems(uint itemId)
        {
            // The total is a ulong. For example, entries (5, 3) and (5, 2) give 5 for id 5,
            // because duplicate entries for one id are summed.
            ulong count = 0;
            if (items != null)
            {
                foreach (InventoryItemDescription item in items)
                {
                    if (item != null && item.itemId == itemId)
                    {
                        count += item.count;
                    }
                }
            }
            return count;
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref items);
        }
    }
}
