using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>Что выпало из открытой лотерейной коробки (событие MESSAGE_TYPE_LOTTERY_BOX_OPENED): три предмета с количеством.</summary>
    public class LotteryBoxOpenedResult : IDataStruct
    {
        public uint usedItemId = uint.MaxValue;

        public uint item1 = uint.MaxValue;
        public int count1;
        public uint item2 = uint.MaxValue;
        public int count2;
        public uint item3 = uint.MaxValue;
        public int count3;

        /// <summary>Коробка была подарком.</summary>
        public bool isGift;

        /// <summary>Открыта без показа формы (покупка из списка тихих покупок).</summary>
        public bool isSilent;

        public LotteryBoxOpenedResult()
        {
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref usedItemId);
            saver.Add(ref item1);
            saver.Add(ref count1);
            saver.Add(ref item2);
            saver.Add(ref count2);
            saver.Add(ref item3);
            saver.Add(ref count3);
            saver.Add(ref isGift);
            saver.Add(ref isSilent);
        }
    }
}
