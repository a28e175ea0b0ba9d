using System;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>Event data: the hero bought clan points for his clan.</summary>
    public class BuyClanPointsData : IDataStruct
    {
        public ulong clanId;
        public uint itemsCount;
        /// <summary>Clan points the clan got.</summary>
        public long points;

        public void serialize(ISaver saver)
        {
            saver.Add(ref clanId);
            saver.Add(ref itemsCount);
            saver.Add(ref points);
        }
    }
}
