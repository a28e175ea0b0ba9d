using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>Какие существа дал открытый бустер (событие MESSAGE_TYPE_LOTTERY_BOX_OPENED): три существа с количеством.</summary>
    public class BoosterOpenedResult : IDataStruct
    {
        public uint boosterItemId = uint.MaxValue;

        public uint creature1 = uint.MaxValue;
        public int count1;
        public uint creature2 = uint.MaxValue;
        public int count2;
        public uint creature3 = uint.MaxValue;
        public int count3;

        /// <summary>Бустер открыт из инвентаря (а не куплен и открыт сразу в магазине).</summary>
        public bool activatedFromInventary;

        public bool isSilent;

        /// <summary>Сколько бустеров осталось до полного бустера.</summary>
        public ulong fullBoosterRest;

        public BoosterOpenedResult()
        {
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref boosterItemId);
            saver.Add(ref creature1);
            saver.Add(ref count1);
            saver.Add(ref creature2);
            saver.Add(ref count2);
            saver.Add(ref creature3);
            saver.Add(ref count3);
            saver.Add(ref activatedFromInventary);
            saver.Add(ref isSilent);
            saver.Add(ref fullBoosterRest);
        }
    }
}
