/*
 * Reports the outcome of a gift operation, with item, gift limit, player list and timestamp fields
 * passed to the saver.
 */
using System.Collections.Generic;
using Common.Logger;
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class GiftOperationResult : IDataStruct
    {
        public int operationResult;
        public int giftToPlayer;
        public uint dateTime;
        public uint itemId;
        public uint maxGiftsCount;
        public List<int> giftAllPlayers;
        public void serialize(ISaver saver)
        {
            saver.Add(ref operationResult);
            saver.Add(ref giftToPlayer);
            saver.Add(ref itemId);
            saver.Add(ref maxGiftsCount);
            saver.Add(ref giftAllPlayers);
            // The order of calls here, not the order of the field declarations, sets the
            // serialized layout, so dateTime is written last.
            saver.Add(ref dateTime);
        }
    }
}
