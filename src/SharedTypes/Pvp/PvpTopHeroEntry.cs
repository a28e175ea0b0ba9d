/*
 * One row of the PvP rating table. It is filled either field by field or through the four-argument
 * constructor, and serialize sends it in the order id, name, chevron, rating.
 */
using System;
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>A hero in the PvP rating table.</summary>
    public class PvpTopHeroEntry : IDataStruct
    {
        public ulong heroId;
        public string name = string.Empty;
        /// <summary>Clan chevron (short clan name), empty without a clan.</summary>
        public string chevron = string.Empty;
        public double rating;

        public PvpTopHeroEntry()
        {
        }

        public PvpTopHeroEntry(ulong heroId, string name, string chevron, double rating)
        {
            this.heroId = heroId;
            // The constructor stores values as given, so passing null for name or chevron replaces
            // the empty-string default with null.
            this.name = name;
            this.chevron = chevron;
            this.rating = rating;
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref heroId);
            saver.Add(ref name);
            saver.Add(ref chevron);
            saver.Add(ref rating);
        }
    }
}
