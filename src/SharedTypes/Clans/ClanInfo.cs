/*
 * Carries a clan's id, both names, points, member count and rating as one flat record. serialize
 * sends the six fields in declaration order, which both ends of the link must share.
 */
using System;
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>Short public data of a clan (AILocation.getClanInfo).</summary>
    public class ClanInfo : IDataStruct
    {
        public ulong clanId;
        public string fullName = string.Empty;
        public string shortName = string.Empty;
        public uint points;
        public uint membersCount;
        public double rating;

        public void serialize(ISaver saver)
        {
            saver.Add(ref clanId);
            saver.Add(ref fullName);
            saver.Add(ref shortName);
            saver.Add(ref points);
            saver.Add(ref membersCount);
            saver.Add(ref rating);
        }
    }
}
