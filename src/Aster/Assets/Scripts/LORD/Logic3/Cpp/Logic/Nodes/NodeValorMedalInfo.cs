/*
 * Reads a node's valor-medal reward from storage: Deserialize replaces the gold amount and
 * rebuilds the creature table. getRemoteUnitsReward turns that table into the server's RewardUnit
 * list.
 */
using System;
using System.Collections.Generic;
using SharedTypes;
using Storage;

namespace Logic
{
    /// <summary>Reward of a node's valor medal: gold and creatures (folder "units": creature uid -> count).</summary>
    public class NodeValorMedalInfo
    {
        public uint moneyRewardForValorMedal;
        public Dictionary<uint, uint> unitsReward = new Dictionary<uint, uint>();

        public void Deserialize(CStorageFolder from)
        {
            moneyRewardForValorMedal = from.GetItemAsUInt("money", 0);
            // A new dictionary each time, so no entries from an earlier read survive. A missing
            // "units" folder leaves it empty.
            unitsReward = new Dictionary<uint, uint>();
            CStorageFolder units = from.GetFolder("units");
            if (units == null)
            {
                return;
            }
            foreach (CStorageItem item in units.Items)
            {
                CStorageFolder u = item as CStorageFolder;
                if (u != null)
                {
                    // Each subfolder gives one entry. A repeated uid keeps its last count, and a
                    // missing uid becomes the key uint.MaxValue.
                    unitsReward[u.GetItemAsUInt("uid", uint.MaxValue)] = u.GetItemAsUInt("count", 0);
                }
            }
        }

        /// <summary>The creature reward in the form the server sends it (ValorMedalReward.units).</summary>
        public List<ValorMedalReward.RewardUnit> getRemoteUnitsReward()
        {
            // The list follows the dictionary's enumeration order.
            var res = new List<ValorMedalReward.RewardUnit>();
            foreach (var p in unitsReward)
            {
                res.Add(new ValorMedalReward.RewardUnit { uid = p.Key, count = p.Value });
            }
            return res;
        }
    }
}
