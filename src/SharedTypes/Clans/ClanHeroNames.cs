/*
 * Pairs hero ids with display names in a flat list, which the saver writes as one field. Each Name
 * writes its id before its name, and both ends must read them back in that same order.
 */
using System;
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>Names of the heroes of the player's clan, by hero id.</summary>
    public class ClanHeroNames : IDataStruct
    {
        public class Name : IDataStruct
        {
            public ulong heroId;
            public string heroName = string.Empty;

            public void serialize(ISaver saver)
            {
                saver.Add(ref heroId);
                saver.Add(ref heroName);
            }
        }

        public List<Name> list = new List<Name>();

        public void serialize(ISaver saver)
        {
            saver.Add(ref list);
        }
    }
}
