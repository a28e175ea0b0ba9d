using MongoDB.Bson.Serialization.Attributes;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>Предметы одного вида у героя: id предмета (Loot.ItemDesc.uid), сколько их и надет ли один из них.</summary>
    [BsonIgnoreExtraElements]
    public class InventoryItemDescription : IDataStruct
    {
        [BsonElement("itemId", Order = 1)]
        public uint itemId = uint.MaxValue;

        [BsonElement("count", Order = 2)]
        public ulong count;

        /// <summary>Один из предметов надет на героя (экипировка).</summary>
        [BsonElement("wearing", Order = 3)]
        public bool wearing;

        public InventoryItemDescription()
        {
        }

        public InventoryItemDescription(uint itemId, ulong count)
        {
            this.itemId = itemId;
            this.count = count;
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref itemId);
            saver.Add(ref count);
            saver.Add(ref wearing);
        }

        public override string ToString()
        {
            return string.Format("InventoryItemDescription(itemId={0}, count={1}, wearing={2})", itemId, count, wearing);
        }
    }
}
