/*
 * Reads one upgrade level of a creature from a storage folder: its level number, its gold cost,
 * parameter changes named by item and ability upgrades given as subfolders. Each Deserialize call
 * rebuilds both lists, so reading again never appends to earlier data.
 */
using System;
using System.Collections.Generic;
using RPG;
using Storage;

namespace DataStructs.UpgradeUnit
{
    /// <summary>One upgrade level of a creature type: its gold cost, changed parameters and upgraded abilities.</summary>
    public class UpgradeDescOneLevel
    {
        /// <summary>A changed creature parameter.</summary>
        public class Pair
        {
            public RpgParams prm;
            public int val;
        }

        /// <summary>An ability that this level brings to the given upgrade level.</summary>
        public class UpgrAbil
        {
            public uint abilityId;
            public int upgradeLevel;
        }

        public int level;
        public uint cost;
        public List<Pair> listParams = new List<Pair>();
        public List<UpgrAbil> listAbilityUpgrades = new List<UpgrAbil>();

        public void Deserialize(CStorageFolder from, int defaultLevel)
        {
            // UpgradeUnitDescription passes the folder's position in file order, so the third
            // subfolder with no "level" item gets 3.
            level = from.GetItemAsInt("level", defaultLevel);
            cost = from.GetItemAsUInt("cost", 0);
            listParams = new List<Pair>();
            CStorageFolder prms = from.GetFolder("params");
            if (prms != null)
            {
                foreach (CStorageItem item in prms.Items)
                {
                    RpgParams prm;
                    // Matching ignores case; subfolders and names that do not parse are skipped,
                    // while numeric names parse because Enum.TryParse accepts them.
                    if (!item.IsFolder && Enum.TryParse(item.Name, true, out prm))
                    {
                        listParams.Add(new Pair { prm = prm, val = item.asInt() });
                    }
                }
            }
            listAbilityUpgrades = new List<UpgrAbil>();
            CStorageFolder abils = from.GetFolder("abilities");
            if (abils != null)
            {
                foreach (CStorageItem item in abils.Items)
                {
                    CStorageFolder a = item as CStorageFolder;
                    if (a != null)
                    {
                        // An ability folder without "ability_id" is still added, with
                        // uint.MaxValue as its id; a missing "level" counts as 1.
                        listAbilityUpgrades.Add(new UpgrAbil
                        {
                            abilityId = a.GetItemAsUInt("ability_id", uint.MaxValue),
                            upgradeLevel = a.GetItemAsInt("level", 1)
                        });
                    }
                }
            }
        }
    }
}
