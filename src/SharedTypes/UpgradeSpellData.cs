using System;
using System.Linq;
using System.Collections.Generic;
using Network.Core.BinSaver;
using RPG;

namespace SharedTypes
{
    /// <summary>
    /// Holds info about upgrades for each ability.
    /// Stored ininstance of HeroDescription.
    /// </summary>
    public class UpgradeSpellDataList : IDataStruct
    {
        /// <summary>
        /// Holds list of updrages already applied for each ability.
        /// </summary>
        public List<UpgradeSpellData> listUpgrade = new List<UpgradeSpellData>();

        public void serialize(ISaver saver)
        {
            saver.Add(ref listUpgrade);
        }

        /// <summary>
        /// Create copy of this instance.
        /// </summary>
        /// <returns>New instance of UpgradeSpellDataList with same content.</returns>
        public UpgradeSpellDataList getCopy()
        {
            // A null listUpgrade stays null in the copy. Elements are copied one by one and must
            // not be null.
            UpgradeSpellDataList res = new UpgradeSpellDataList();
            if (listUpgrade == null)
            {
                res.listUpgrade = null;
            }
            else
            {
                int count = listUpgrade.Count;
                res.listUpgrade = new List<UpgradeSpellData>(count);
                for (int i = 0; i < count; i++)
                {
                    res.listUpgrade.Add(listUpgrade[i].getCopy());
                }
            }
            return res;
        }

        /// <summary>
        /// Return current upgrade level for specific ability.
        /// </summary>
        /// <param name="abilityId">Ability Id.</param>
        /// <returns>Return current upgrade level for specific spell.</returns>
        public uint getCurrUpgradeLevel(uint abilityId)
        {
            // 0 when the list is null or the ability has no entry. List elements must not be null,
            // since the predicate reads d.abilityId.
            uint currLevel = 0;
            if (listUpgrade != null)
            {
                var data = listUpgrade.Find((d) => abilityId == d.abilityId);
                if (data != null) currLevel = data.level;
            }
            return currLevel;
        }

        /// <summary>
        /// For check availability of next level upgrade before buy.
        /// </summary>
        /// <param name="heroDescription"> For what hero we check.</param>
        /// <param name="spellAbilityId">Spell AbilityId.</param>
        /// <param name="checkMoney">Do we need check money? 
        /// Sometimes we need just sure, we have enougth money.</param>
        /// <param name="updateAvailable">Here we put data for next available update, 
        /// if it is available. Available level we put too.</param>
        /// <returns>Return true, if next level upgrade 1) exist 2)enouth money and level.</returns>
        public static bool isCanNextUpgrade(
            HeroDescription heroDescription,
            uint spellAbilityId,
            bool checkMoney,
            Data updateAvailable)
        {
            // UInt32.MaxValue is treated as no ability.
            if (heroDescription == null || spellAbilityId == UInt32.MaxValue)
                return false; //false - not founded

            RPG.UpgradeSpellData upgradeSpellData = RPG.UpgradeSpellManager.getDataForAbility(spellAbilityId);
            if (upgradeSpellData == null || upgradeSpellData.list == null)
                return false;

            // Level 1 is the first purchase when the hero has no entry for this ability.
            uint needLevel = 1u; //Need to find next available level for this ability.

            if (heroDescription.listUpgradeSpells != null &&
                heroDescription.listUpgradeSpells.listUpgrade != null)
            {
                UpgradeSpellData currUpgrade = UpgradeSpellData.findUpgradeByAbilityId(
                    heroDescription.listUpgradeSpells.listUpgrade, spellAbilityId);
                if (currUpgrade != null)
                {
                    // Levels run from 1 to list.Count. With 3 levels defined, a current level of 3
                    // returns false, and a current level of 2 asks for level 3.
                    if (currUpgrade.level >= upgradeSpellData.list.Count)
                        return false; //false - max level alredy
                    needLevel = currUpgrade.level + 1;
                }
                //else we have first upgrade for this ability
            }
            RPG.UpgradeSpellData.OneLevel nextUpgradeData = upgradeSpellData.getUpgradeDataByLevel(needLevel);
            if (nextUpgradeData == null)
                return false; //false - not founded

            // Money is checked only when checkMoney is true, but the hero level requirement below
            // is always checked.
            if (checkMoney && (long)nextUpgradeData.cost > heroDescription.GetMoney(MoneyType.Money))
                return false;

            if (nextUpgradeData.minLevel > heroDescription.level)
                return false;

            // The output object is filled only on success; on any false return it is left
            // untouched.
            if (updateAvailable != null)
            {
                updateAvailable.updateAvailable = nextUpgradeData;
                updateAvailable.updateAvailableLevel = needLevel;
            }
            return true;
        }

        /// <summary>
        /// Class for additional output parameters for isCanNextUpgrade()
        /// </summary>
        public class Data
        {
            public RPG.UpgradeSpellData.OneLevel updateAvailable;
            public uint updateAvailableLevel;
        }
    }

    public class UpgradeSpellData : IDataStruct
    {
        public uint abilityId;
        public uint level;
        public void serialize(ISaver saver)
        {
            saver.Add(ref abilityId);
            saver.Add(ref level);
        }

        /// <summary>
        /// Create copy of this instance.
        /// </summary>
        /// <returns>New instance of UpgradeSpellData with same content.</returns>
        public UpgradeSpellData getCopy()
        {
            UpgradeSpellData res = new UpgradeSpellData();
            res.abilityId = abilityId;
            res.level = level;
            return res;
        }

        /// <summary>
        /// Find upgrade by abilityId.
        /// </summary>
        /// <param name="abilityId">abilityId for non-main ability!</param>
        static public UpgradeSpellData findUpgradeByAbilityId(List<UpgradeSpellData> list, uint abilityId)
        {
            if (list == null || list.Count == 0)
                return null;
            // Null entries are skipped rather than dereferenced. The first match wins.
            return list.Find((u) => u != null ? abilityId == u.abilityId : false);
        }

        /// <summary>
        /// Return level Upgrade for abilitId.
        /// </summary>
        /// <param name="list">List of upgrades.</param>
        /// <param name="abilityId">abilityId for non-main ability!</param>
        /// <returns>level of upgrade for this abilityId, 
        /// 0 - non-main ability has level 0 (zero).</returns>
        static public uint getUpgradeLevel(List<UpgradeSpellData> list, uint abilityId)
        {
            // Returns 0 also when the list is null or empty, or has no entry for abilityId.
            if (list != null && list.Count != 0)
            {
                UpgradeSpellData item = findUpgradeByAbilityId(list, abilityId);
                if (item != null) return item.level;
            }
            return 0;
        }
    }
}
