/*
 * Reports what an opened custom box gave: the box uid and a list of item id and count pairs.
 * serialize writes boxUid and then the list, and each Item writes its id and then its count. Ids
 * not set through a constructor or the serializer stay uint.MaxValue.
 */
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>Что выпало из открытой особой коробки (CustomLotteryBox; событие MESSAGE_TYPE_CUSTOM_LOTTERY_BOX_OPENED).</summary>
    public class CustomLotteryBoxOpenedResult : IDataStruct
    {
        public class Item : IDataStruct
        {
            public uint itemId = uint.MaxValue;
            public int count;

            public Item()
            {
            }

            /// <summary>
            /// Item stores the given id and count as they are; the count is signed.
            /// </summary>
            public Item(uint itemId, int count)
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

        public uint boxUid = uint.MaxValue;
        public List<Item> items = new List<Item>();

        public CustomLotteryBoxOpenedResult()
        {
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref boxUid);
            saver.Add(ref items);
        }
    }
}
