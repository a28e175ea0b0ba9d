/*
 * Records how many units of one equipment item were sold. The parameterless constructor leaves
 * itemId at uint.MaxValue and count at 0, and serialize sends the id, then the count.
 */
using Network.Core.BinSaver;
using Protocol;

namespace SharedTypes
{
    public class EquipmentItemSoldData : IDataStruct
    {
        public uint itemId = uint.MaxValue;
        public uint count = 0;

        public EquipmentItemSoldData()
        {
            itemId = uint.MaxValue;
            count = 0;
        }

        public EquipmentItemSoldData(uint _id, uint _count)
        {
            itemId = _id;
            count = _count;
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref itemId);
            saver.Add(ref count);
        }
    }
}
