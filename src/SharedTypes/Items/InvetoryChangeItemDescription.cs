/*
 * Carries one inventory change: an item id and a signed count delta, serialized in that order. The
 * empty constructor leaves itemId at uint.MaxValue and count at 0.
 */
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>Изменение инвентаря (событие MESSAGE_TYPE_INVENTORY_CHANGED): предмет и на сколько (+/-) изменилось их число.</summary>
    public class InvetoryChangeItemDescription : IDataStruct
    {
        public uint itemId = uint.MaxValue;
        public int count;

        public InvetoryChangeItemDescription()
        {
        }

        public InvetoryChangeItemDescription(uint itemId, int count)
        {
            this.itemId = itemId;
            this.count = count;
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref itemId);
            saver.Add(ref count);
        }
    }
}
