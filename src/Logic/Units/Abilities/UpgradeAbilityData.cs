/*
 * Holds the ordered upgrade levels read for one creature ability, each level being a list of
 * parameter changes.
 */
using System;
using System.Collections.Generic;
using Storage;

namespace RPG
{
    /// <summary>
    /// Static table of the upgrade levels of one creature ability (applied when the creature is upgraded).
    /// Level n is list[n - 1].
    /// </summary>
    public class UpgradeAbilityData
    {
        public class OneLevel
        {
            public List<UpgradeParam> listParams = new List<UpgradeParam>();

            public void Deserialize(CStorageFolder from)
            {
                listParams = UpgradeParam.loadList(from.GetFolder("params"));
            }
        }

        public uint abilityId;
        public List<OneLevel> list = new List<OneLevel>();

        public OneLevel getUpgradeDataByLevel(uint level)
        {
            // Levels count from 1: level 0 means no upgrade, and levels past the table give null;
            // with 3 levels, 3 reads list[2] and 4 returns null.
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
            // Each sub-folder becomes a level in storage order; plain items such as ability_id are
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
