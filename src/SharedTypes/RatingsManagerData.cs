/*
 * Maps a win count to a title index and an Elo rating to a legion index, using two threshold lists
 * that are serialized with the object. Each lookup scans its list in order and assumes the
 * thresholds ascend.
 */
using System;
using System.Collections.Generic;
using Common.Logger;
using Network.Core.BinSaver;
using Storage;

namespace SharedTypes
{
    public class RatingsManagerData : IDataStruct
    {
        public List<double> legionRatingNeed;
        public List<uint> titleWinCounts;

        public int getTitle(uint winsCount)
        {
            return getTitleInternal(winsCount, titleWinCounts);
        }

        public int getLegion(double eloRating)
        {
            return getLegionInternal(eloRating, legionRatingNeed);
        }

        /// <summary>
        /// Returns the index of the last threshold that winsCount reaches, stopping at the first
        /// larger one. For example, with {0,10,50} and 20 wins, index becomes 0, then 1, then the
        /// loop breaks at 50, giving 1. A null or empty list, or a count below the first threshold,
        /// gives 0.
        /// </summary>
        public static int getTitleInternal(uint winsCount, List<uint> list)
        {
            int index = 0;
            if (list != null && list.Count > 0)
            {
                for (int i = 0, iEnd = list.Count; i < iEnd; ++i)
                {
                    if (winsCount < list[i])
                        break;
                    index = i;
                }
            }
            return index;
        }

        public static int getLegionInternal(double eloRating, List<double> list)
        {
            int index = 0;
            if (list != null && list.Count > 0)
            {
                for (int i = 0, iEnd = list.Count; i < iEnd; ++i)
                {
                    if (eloRating < list[i])
                        break;
                    index = i;
                }
            }
            return index;
        }

        /// <summary>
        /// Returns the first threshold above currElo. For example, with {1000,1500} and 1200 it
        /// returns 1500. Double.Epsilon is returned when no threshold is higher or the list is null
        /// or empty.
        /// </summary>
        public double getEloForNextLegion(double currElo)
        {
            double ret = Double.Epsilon;
            if (legionRatingNeed != null && legionRatingNeed.Count > 0)
            {
                for (int i = 0; i < legionRatingNeed.Count; ++i)
                {
                    double legionRating = legionRatingNeed[i];
                    if (currElo < legionRating)
                    {
                        ret = legionRating;
                        break;
                    }
                }
            }
            return ret;
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref legionRatingNeed);
            saver.Add(ref titleWinCounts);
        }
    }
}
