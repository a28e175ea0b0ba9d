/*
 * Holds the ordered upgrade levels read for one spell, each with a price, a minimum hero level and
 * a list of parameter changes.
 */
using System;
using System.Collections.Generic;
using Storage;

namespace RPG
{
    /// <summary>
    /// Static table of the upgrade levels of one spell (the hero buys them in UpgradeSpellForm).
    /// Level n is list[n - 1].
    /// </summary>
    public class UpgradeSpellData
    {
        public class OneLevel
        {
            public uint cost;
            /// <summary>Hero level needed to buy this upgrade.</summary>
            public uint minLevel;
            public List<UpgradeParam> listParams = new List<UpgradeParam>();

            public void Deserialize(CStorageFolder from)
            {
                // cost and min_level fall back to 0 when missing.
                cost = from.GetItemAsUInt("cost", 0);
                minLevel = from.GetItemAsUInt("min_level", 0);
                listParams = UpgradeParam.loadList(from.GetFolder("params"));
            }
        }

        public uint abilityId;
        public List<OneLevel> list = new List<OneLevel>();

        public OneLevel getUpgradeDataByLevel(uint level)
        {
            // Level 0 and levels past the table give null; with 2 levels, 2 reads list[1] and 3
            // returns null.
            if (list == null || level == 0 || level > list.Count)
            {
                return null;
            }
            return list[(int)level - 1];
        }

        public void Deserialize(CStorageFolder from)
        {
            abilityId = from.GetItemAsUInt("ability_id", uint.MaxValue);
            list = new List<OneLevel>();
            // Each sub-folder is one level in storage order; plain items such as ability_id are
            // skipped.
            foreach (CStorageItem item in from.Items)
            {
                CStorageFolder lvl = item as CStorageFolder;
                if (lvl == null)
                {
                    continue;
                }
                OneLevel one = new OneLevel();
                one.Deserialize(lvl);
                list.Add(one);
            }
        }
    }
}
