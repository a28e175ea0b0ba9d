using System;
using System.Collections.Generic;
using Common.Logger;
using Logic;
using SharedTypes;
using Storage;
using Units;

namespace DataStructs.UpgradeUnit
{
    /// <summary>
    /// Creature upgrades: the upgrade tables (folder "upgrade_creature_cost" of rpg_params, read by
    /// BaseCoefficients), creature instances at the hero's upgrade level, and the resources an upgrade takes.
    /// </summary>
    public static class UpgradeUnitManager
    {
        private static readonly Logger _Log = Logger.get(typeof(UpgradeUnitManager));

        private const string CREATURES_FOLDER = "creatures";
        private const string BOOKS_FOLDER = "books";

        private static Dictionary<uint, UpgradeUnitDescription> _upgrades = new Dictionary<uint, UpgradeUnitDescription>();
        /// <summary>Books of tactics needed for level n (index n - 1), by tier.</summary>
        private static Dictionary<UnitTir, List<uint>> _booksByTier = new Dictionary<UnitTir, List<uint>>();

        public static void loadUpgradeCreatureData(CStorageFolder from)
        {
            _upgrades = new Dictionary<uint, UpgradeUnitDescription>();
            _booksByTier = new Dictionary<UnitTir, List<uint>>();
            if (from == null)
            {
                _Log.Error("loadUpgradeCreatureData(): no data");
                return;
            }
            CStorageFolder books = from.GetFolder(BOOKS_FOLDER);
            if (books != null)
            {
                foreach (CStorageItem item in books.Items)
                {
                    CStorageFolder tierFld = item as CStorageFolder;
                    UnitTir tier;
                    if (tierFld == null || !Enum.TryParse(tierFld.Name, true, out tier))
                    {
                        continue;
                    }
                    var list = new List<uint>();
                    foreach (CStorageItem lvl in tierFld.Items)
                    {
                        list.Add(lvl.asUInt());
                    }
                    _booksByTier[tier] = list;
                }
            }
            CStorageFolder creatures = from.GetFolder(CREATURES_FOLDER);
            if (creatures != null)
            {
                foreach (CStorageItem item in creatures.Items)
                {
                    CStorageFolder fld = item as CStorageFolder;
                    if (fld == null)
                    {
                        continue;
                    }
                    ArmyUnit unit = ArmyUnit.getDescByShortcut(fld.Name);
                    uint creatureId = unit != null ? unit.uid : fld.GetItemAsUInt("creature_id", uint.MaxValue);
                    if (creatureId == uint.MaxValue)
                    {
                        _Log.Error("loadUpgradeCreatureData(): unknown creature '{0}'", fld.Name);
                        continue;
                    }
                    UpgradeUnitDescription desc = new UpgradeUnitDescription { creatureId = creatureId };
                    desc.Deserialize(fld);
                    _upgrades[creatureId] = desc;
                }
            }
        }

        public static UpgradeUnitDescription getUpgrDescByCreatureId(uint creatureId)
        {
            UpgradeUnitDescription res = null;
            _upgrades.TryGetValue(creatureId, out res);
            return res;
        }

        /// <summary>True when the creature has an upgrade above currentLevel.</summary>
        public static bool isFoundNextUpgrade(int currentLevel, uint creatureId)
        {
            UpgradeUnitDescription desc = getUpgrDescByCreatureId(creatureId);
            return desc != null && desc.getUpgradeDescByLevel(currentLevel + 1) != null;
        }

        /// <summary>Books of tactics needed to reach upgrade level (level starts at 1).</summary>
        public static uint getUpgradeCost(int level, UnitTir tier)
        {
            List<uint> list;
            if (!_booksByTier.TryGetValue(tier, out list) || level < 1 || level > list.Count)
            {
                return 0;
            }
            return list[level - 1];
        }

        /// <summary>
        /// The creature as the hero has it: its upgrade level from upgrades, with the parameters and ability levels
        /// of all the upgrade levels up to it.
        /// </summary>
        public static ArmyUnit getInstanceDescription(uint creatureId, UpgradeUnitDataList upgrades, HeroEquipment equipment)
        {
            ArmyUnit template = ArmyUnit.getDescByCreatureId(creatureId);
            if (template == null)
            {
                return null;
            }
            uint level = upgrades != null ? upgrades.getCreatureUpgradeLevel(creatureId) : 0;
            ArmyUnit res = template.getInstance(level);
            UpgradeUnitDescription desc = getUpgrDescByCreatureId(creatureId);
            if (desc != null)
            {
                for (int l = 1; l <= (int)level; ++l)
                {
                    UpgradeDescOneLevel one = desc.getUpgradeDescByLevel(l);
                    if (one == null || one.listAbilityUpgrades == null)
                    {
                        continue;
                    }
                    foreach (UpgradeDescOneLevel.Pair p in one.listParams)
                    {
                        res.rpgParams[(int)p.prm] += p.val;
                    }
                    foreach (UpgradeDescOneLevel.UpgrAbil a in one.listAbilityUpgrades)
                    {
                        res.setAbilityUpgradeLevel(a.abilityId, (uint)Math.Max(0, a.upgradeLevel));
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Resources of the upgrade from currentLevel to currentLevel + 1: books of tactics the hero has and
        /// needs, the chance of success in percent (100 with all books), gold he has and needs.
        /// Returns true when the upgrade can be tried (it exists, gold is enough and he has a book).
        /// </summary>
        public static bool verifyEnoughUpgRes(uint creatureId, int currentLevel, UnitTir tier, HeroDescription hero,
            out ulong haveBooks, out ulong needBooks, out int chance, out ulong haveMoney, out ulong needMoney)
        {
            haveBooks = 0;
            needBooks = getUpgradeCost(currentLevel + 1, tier);
            chance = 0;
            haveMoney = 0;
            needMoney = 0;

            UpgradeUnitDescription desc = getUpgrDescByCreatureId(creatureId);
            UpgradeDescOneLevel next = desc != null ? desc.getUpgradeDescByLevel(currentLevel + 1) : null;
            if (next == null || hero == null)
            {
                return false;
            }
            needMoney = next.cost;
            haveMoney = (ulong)Math.Max(0L, hero.GetMoney(MoneyType.Money));
            BaseCoefficients coefficients = BattleLogic1.BattleLogic.getBaseCoefficients();
            uint bookItemId = coefficients != null ? coefficients.tacticBookItemId : uint.MaxValue;
            if (hero.inventory != null && bookItemId != uint.MaxValue)
            {
                haveBooks = hero.inventory.countItems(bookItemId);
            }
            chance = needBooks == 0 ? 100 : (int)Math.Min(100UL, haveBooks * 100UL / needBooks);
            return haveMoney >= needMoney && (needBooks == 0 || haveBooks > 0);
        }
    }
}
