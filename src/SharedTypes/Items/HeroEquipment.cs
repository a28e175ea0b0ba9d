using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>
    /// Надетая на героя экипировка (HeroDescription.equipment): по предмету на ячейку
    /// (Loot.EquipmentSlotDesc), itemId == uint.MaxValue - ячейка пуста.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class HeroEquipment : IDataStruct
    {
        [BsonElement("items", Order = 1)]
        public List<InventoryItemDescription> items = new List<InventoryItemDescription>();

        public HeroEquipment()
        {
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref items);
        }
    }
}
