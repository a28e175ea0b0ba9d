/*
 * Records which player a gift item came from, writing the 64-bit sender id before the item id.
 */
using System;
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class GiftFromPlayer : IDataStruct
    {
        public UInt64 giftFrom;
        public uint itemId;
        public void serialize(ISaver saver)
        {
            saver.Add(ref giftFrom);
            saver.Add(ref itemId);
        }
    }
}
