/*
 * Keeps spell upgrade tables by ability id and builds spell copies with a player's bought upgrade
 * levels applied. AbilityBase loading fills the table through loadData.
 * getInstanceAbilityByCurrentPlayerData reads the current session's upgrade list and hands it to
 * getInstanceAbilityByUpgradeData. That method clamps the level, copies the template and applies
 * each level's parameters through UpgradeAbilityManager.applyParams.
 */
using System;
using System.Collections.Generic;
using Common.Logger;
using SharedTypes;
using Storage;

namespace RPG
{
    /// <summary>Spell upgrade tables, and spell instances with the hero's bought upgrades applied.</summary>
    public static class UpgradeSpellManager
    {
        private static readonly Logger _Log = Logger.get(typeof(UpgradeSpellManager));

        private static Dictionary<uint, UpgradeSpellData> _data = new Dictionary<uint, UpgradeSpellData>();

        public static void loadData(CStorageFolder from)
        {
            // Replaced on each load; missing or repeated ability ids are logged and skipped, and
            // the first table for an id is kept.
            _data = new Dictionary<uint, UpgradeSpellData>();
            foreach (CStorageItem item in from.Items)
            {
                CStorageFolder fld = item as CStorageFolder;
                if (fld == null)
                {
                    continue;
                }
                UpgradeSpellData data = new UpgradeSpellData();
                data.Deserialize(fld);
                if (data.abilityId == uint.MaxValue || _data.ContainsKey(data.abilityId))
                {
                    _Log.Error("UpgradeSpellManager.loadData(): wrong or duplicate ability_id in '{0}'", fld.Name);
                    continue;
                }
                _data.Add(data.abilityId, data);
            }
        }

        public static UpgradeSpellData getDataForAbility(uint abilityId)
        {
            UpgradeSpellData res = null;
            _data.TryGetValue(abilityId, out res);
            return res;
        }

        /// <summary>The spell as the current player has it (his bought upgrades applied), or null if unknown.</summary>
        public static AbilityBase getInstanceAbilityByCurrentPlayerData(uint abilityId)
        {
            var session = GameCore.getSession();
            // A null session, player data or description leaves upgrades null, which gives level 0
            // and an unupgraded copy; passing uint.MaxValue as the cap sets no level limit.
            UpgradeSpellDataList upgrades = (session != null && session.playerData != null && session.playerData.description != null)
                ? session.playerData.description.listUpgradeSpells
                : null;
            uint level, maxLevel;
            return getInstanceAbilityByUpgradeData(abilityId, upgrades, out level, out maxLevel, uint.MaxValue);
        }

        /// <summary>
        /// The spell with the upgrades of upgradeData applied, not above maxSpellLevel (a PvP battle limits it).
        /// level receives the applied level, maxLevel the number of levels the spell has.
        /// </summary>
        public static AbilityBase getInstanceAbilityByUpgradeData(uint abilityId, UpgradeSpellDataList upgradeData, out uint level, out uint maxLevel, uint maxSpellLevel)
        {
            level = 0;
            maxLevel = 0;
            AbilityBase template = AbilityBase.getAbilityById(abilityId);
            if (template == null)
            {
                return null;
            }
            UpgradeSpellData data = getDataForAbility(abilityId);
            if (data != null && data.list != null)
            {
                maxLevel = (uint)data.list.Count;
            }
            if (upgradeData != null)
            {
                level = upgradeData.getCurrUpgradeLevel(abilityId);
            }
            // The applied level is the smallest of the bought level, the table size and the cap:
            // bought 4, table 3 and cap 2 give 2. With no table, maxLevel stays 0, so level is 0
            // and the loop below never reads data.
            level = Math.Min(Math.Min(level, maxLevel), maxSpellLevel);

            AbilityBase res = template.getInstance();
            for (uint l = 1; l <= level; ++l)
            {
                UpgradeSpellData.OneLevel one = data.getUpgradeDataByLevel(l);
                if (one != null)
                {
                    UpgradeAbilityManager.applyParams(res, one.listParams);
                }
            }
            // Set once after the loop to the clamped level, whereas UpgradeAbilityManager updates
            // it level by level.
            res.currentUpgradeLevel = level;
            return res;
        }
    }
}
