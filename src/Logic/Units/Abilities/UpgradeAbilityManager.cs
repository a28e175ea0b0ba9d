/*
 * Keeps the creature ability upgrade tables by ability id and builds ability copies at a
 * creature's upgrade level. AbilityBase loading calls loadData with the ability upgrades folder.
 * getInstanceAbilityFromTemplate takes the creature's level for the ability, copies the template
 * and applies levels 1 to that level in turn through applyParams, which UpgradeSpellManager also
 * uses for spells. getUpgradeParamDescr turns the same parameter lists into display lines.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Common;
using Common.Logger;
using DataStructs;
using Storage;

namespace RPG
{
    /// <summary>Creature ability upgrade tables; texts of upgraded parameters; ability instances of a creature.</summary>
    public static class UpgradeAbilityManager
    {
        private static readonly Logger _Log = Logger.get(typeof(UpgradeAbilityManager));

        /// <summary>Formats one changed parameter: sign ("+"/"-"), absolute value, parameter name.</summary>
        public delegate string FormatMethod(string sign, string value, string name);

        private static Dictionary<uint, UpgradeAbilityData> _data = new Dictionary<uint, UpgradeAbilityData>();

        public static void loadData(CStorageFolder from)
        {
            // The table is replaced on each load; a level table with no ability_id or a repeated
            // one is logged and skipped, so the first table for an id is kept.
            _data = new Dictionary<uint, UpgradeAbilityData>();
            foreach (CStorageItem item in from.Items)
            {
                CStorageFolder fld = item as CStorageFolder;
                if (fld == null)
                {
                    continue;
                }
                UpgradeAbilityData data = new UpgradeAbilityData();
                data.Deserialize(fld);
                if (data.abilityId == uint.MaxValue || _data.ContainsKey(data.abilityId))
                {
                    _Log.Error("UpgradeAbilityManager.loadData(): wrong or duplicate ability_id in '{0}'", fld.Name);
                    continue;
                }
                _data.Add(data.abilityId, data);
            }
        }

        public static UpgradeAbilityData getDataForAbility(uint abilityId)
        {
            UpgradeAbilityData res = null;
            _data.TryGetValue(abilityId, out res);
            return res;
        }

        /// <summary>One line per changed parameter, made by formatMethod.</summary>
        public static List<string> getUpgradeParamDescr(List<UpgradeParam> listParams, FormatMethod formatMethod)
        {
            var res = new List<string>();
            if (listParams == null || formatMethod == null)
            {
                return res;
            }
            foreach (UpgradeParam p in listParams)
            {
                // Zero counts as positive. The value is printed without its sign in invariant
                // culture, so -1.5 gives "-" and "1.5" in any locale, and the name text is looked
                // up as UpgradedParam_ plus the enum name.
                string sign = p.val < 0 ? "-" : "+";
                string value = Math.Abs(p.val).ToString(CultureInfo.InvariantCulture);
                string name = TextManager.Singleton.GetText("UpgradedParam_" + p.prm);
                res.Add(formatMethod(sign, value, name));
            }
            return res;
        }

        /// <summary>The ability as the given creature has it: the creature's upgrade level for it applied.</summary>
        public static AbilityBase getInstanceAbilityFromTemplate(uint abilityId, ArmyUnit creature)
        {
            AbilityBase template = AbilityBase.getAbilityById(abilityId);
            if (template == null)
            {
                return null;
            }
            // A null creature gives level 0, so the result is a plain copy of the template.
            uint level = creature != null ? creature.getAbilityUpgradeLevel(abilityId) : 0;
            return getInstanceAbility(template, level);
        }

        public static AbilityBase getInstanceAbility(AbilityBase template, uint level)
        {
            // getInstance is called without a null check, so template must be non-null.
            AbilityBase res = template.getInstance();
            UpgradeAbilityData data = getDataForAbility(template.id);
            if (data != null)
            {
                // Levels apply cumulatively from 1, and the loop stops at the first missing level,
                // so currentUpgradeLevel ends at the last level applied: with a 2-level table and
                // level 5, levels 1 and 2 apply and it ends at 2.
                for (uint l = 1; l <= level; ++l)
                {
                    UpgradeAbilityData.OneLevel one = data.getUpgradeDataByLevel(l);
                    if (one == null)
                    {
                        break;
                    }
                    applyParams(res, one.listParams);
                    res.currentUpgradeLevel = l;
                }
            }
            return res;
        }

        /// <summary>Applies the parameter changes that the client shows on an ability instance.</summary>
        internal static void applyParams(AbilityBase ability, List<UpgradeParam> listParams)
        {
            // A null list changes nothing; each change goes through AbilityBase.applyUpgrade in
            // list order.
            if (listParams == null)
            {
                return;
            }
            foreach (UpgradeParam p in listParams)
            {
                ability.applyUpgrade(p.prm, p.val);
            }
        }
    }
}
