/*
 * Holds the daily reward payload: the day level, a money amount and a list of item rewards, each
 * an item id with a signed count. serialize writes rewardLevel, then moneyReward, then the nested
 * RewardItems, which serializes its RewardItem list. This call order is the binary layout on both
 * sides.
 */
using System;
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>Event data: the daily (king's) reward for playing day after day; rewardLevel - the day in the row (1..).</summary>
    public class KingReward : IDataStruct
    {
        public class RewardItem : IDataStruct
        {
            public uint itemId = uint.MaxValue;
            public int count;

            public void serialize(ISaver saver)
            {
                saver.Add(ref itemId);
                saver.Add(ref count);
            }
        }

        public class RewardItems : IDataStruct
        {
            public List<RewardItem> items = new List<RewardItem>();

            public void serialize(ISaver saver)
            {
                saver.Add(ref items);
            }
        }

        public int rewardLevel;
        public uint moneyReward;
        public RewardItems rewardItems = new RewardItems();

        public void serialize(ISaver saver)
        {
            saver.Add(ref rewardLevel);
            saver.Add(ref moneyReward);
            saver.Add(ref rewardItems);
        }
    }
}
