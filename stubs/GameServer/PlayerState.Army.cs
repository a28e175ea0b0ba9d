// Stand-in for the game's servers: the hero's creatures (active army and garrison by stack, reserve, graveyard),
// their upgrades and morale, and the rules that a new army must meet (data/rpg_params.xml, data/army_units.xml).
using System;
using System.Collections.Generic;
using DataStructs;
using DataStructs.UpgradeUnit;
using Logic;
using SharedTypes;
using Units;

namespace GameServer
{
    public sealed partial class PlayerState
    {
        /// <summary>Stacks of an army: the client shows and sends them by position.</summary>
        public const int ARMY_STACKS = 5;
        /// <summary>The food that feeds creatures (Protocol.Consts.FOOD_ITEM_ID, internal to the program).</summary>
        public const uint FOOD_ITEM_ID = 1000115;

        public List<StackDescription> garrison = slots(null);
        /// <summary>The hero's creatures outside both armies; an entry (count 0 too) marks a creature type he has had.</summary>
        public ArmySetDescription reserve = new ArmySetDescription();
        /// <summary>Creatures lost in battles, waiting for resurrection.</summary>
        public ArmySetDescription graveyard = new ArmySetDescription();
        public UpgradeUnitDataList creatureUpgrades = new UpgradeUnitDataList();
        public MoralUnitDataList morale = new MoralUnitDataList();
        /// <summary>The scroll in each quick slot (uint.MaxValue: none) and the spell upgrades bought.</summary>
        public List<uint> hotSpells = new List<uint>();
        public UpgradeSpellDataList spellUpgrades = new UpgradeSpellDataList();
        /// <summary>The runes in the slots (their book is the bag's runes less these), the power rune for the next battle.</summary>
        public RunesData.Panels runePanels = new RunesData.Panels();
        public uint powerRune = uint.MaxValue;
        public bool powerRuneGiven;

        /// <summary>The stacks by position (ARMY_STACKS of them, empty ones with creature uint.MaxValue), copied.</summary>
        public static List<StackDescription> slots(List<StackDescription> stacks)
        {
            List<StackDescription> res = new List<StackDescription>();
            for (int i = 0; i < ARMY_STACKS; ++i)
            {
                StackDescription s = stacks != null && i < stacks.Count ? stacks[i] : null;
                bool empty = s == null || s.creature_id == uint.MaxValue || s.count == 0;
                res.Add(empty ? new StackDescription() : new StackDescription(s.creature_id, s.count));
            }
            return res;
        }

        /// <summary>The start of rpg_params (startupData): the creatures of creatureStore, in the stacks that startArmy names; startupItems in the bag.</summary>
        partial void _seedArmy(World world)
        {
            BaseCoefficients c = world.coefficients;
            army = slots(null);
            foreach (StartupArmyStackDescription s in c.startupCreatureStore)
            {
                if (s.unit != null)
                {
                    reserve.change(s.unit.uid, s.count);
                }
            }
            uint leadership = world.leadershipOfLevel(level);
            foreach (StartupArmyStackDescription s in c.startupArmy)
            {
                if (s.unit == null || s.stackId >= ARMY_STACKS)
                {
                    continue;
                }
                uint count = Math.Min(reserve.getCreatureCountByCreatureId(s.unit.uid), stackLimit(world, s.unit.uid, leadership));
                army[(int)s.stackId] = new StackDescription(s.unit.uid, count);
                reserve.change(s.unit.uid, -(long)count);
            }
            foreach (StartupItemDescription i in c.startupItems)
            {
                giveItem(i.itemId, i.count);
            }
        }

        partial void _describeArmy(HeroDescription d, World world)
        {
            d.activeArmyDescription.stacks = slots(army);
            d.garrisonArmyDescription = new ArmyDescription();
            d.garrisonArmyDescription.armyId = 1;
            d.garrisonArmyDescription.stacks = slots(garrison);
            d.unitsStore = _copy(reserve);
            d.unitsSklep = _copy(graveyard);
            foreach (UpgradeUnitData u in creatureUpgrades.listUpgrade)
            {
                d.listUpgradeCreatures.setCreatureUpgradeLevel(u.creatureId, u.upgradeLevel);
            }
            // the spellbook: the scrolls in the hero's bag
            foreach (InventoryItemDescription i in inventory.items)
            {
                if (world.scrollItems.Contains(i.itemId) && !i.wearing)
                {
                    d.spellbook.scrolls.Add(new SpellbookDescription.ScrollInfo { itemId = i.itemId, count = (uint)i.count });
                }
            }
            d.hotSpellsSlots = world.hotSpellsSlots;
            d.hotSpellsRows = world.hotSpellsRows;
            d.hotSpells.scrolls = new List<uint>(hotSpells);
            d.listUpgradeSpells = spellUpgrades.getCopy();
            d.runesData.activePanels = (RunesData.Panels)runePanels.getCopy();
            foreach (InventoryItemDescription i in inventory.items)
            {
                RunesData.Item active = runePanels.findRune(i.itemId);
                if (world.runeItems.Contains(i.itemId) && !i.wearing)
                {
                    d.runesData.store.Add(new RunesData.Item(i.itemId, (int)i.count - (active != null ? active.count : 0)));
                }
            }
            d.runesData.powerRuneItemId = powerRune != uint.MaxValue ? new UInt32DataStruct(powerRune) : null;
            foreach (MoralUnitData m in morale.listMoral)
            {
                d.listMoralCreatures.listMoral.Add(new MoralUnitData { creatureId = m.creatureId, moral = m.moral, restoreTime = m.restoreTime });
            }
        }

        private static ArmySetDescription _copy(ArmySetDescription set)
        {
            ArmySetDescription res = new ArmySetDescription();
            foreach (ArmyStoreDescription s in set.reserve)
            {
                res.reserve.Add(new ArmyStoreDescription(s));
            }
            return res;
        }

        /// <summary>
        /// How many creatures of the type one stack holds: the leadership over the creature's leadership (at its upgrade
        /// level), more with positive morale (increaseCreatureStackLeadershipMoral of its tier), none at minimal morale
        /// (as the army form and ResurrectHelper count it).
        /// </summary>
        public uint stackLimit(World world, uint creatureId, uint leadership)
        {
            ArmyUnit unit = UpgradeUnitManager.getInstanceDescription(creatureId, creatureUpgrades, null);
            if (unit == null)
            {
                return 0;
            }
            float ratio = morale.getCreatureMoral(creatureId, 0) > 0 ? BaseCoefficients.getIncreaseCreatureStackLeadershipMoralByTier(unit.tier) : 0f;
            if (morale.isCreatureMoralMin(creatureId))
            {
                ratio = -1f;
            }
            return (uint)(leadership * (1f + ratio)) / Math.Max(1u, unit.leaderShipCost);
        }

        /// <summary>The creature type's morale after a loss: one point less (not below its tier's minimum), restoring from now.</summary>
        private void _lowerMorale(uint creatureId)
        {
            ArmyUnit unit = ArmyUnit.getDescByCreatureId(creatureId);
            MoralUnitData m = morale.findData(creatureId);
            if (m == null)
            {
                m = new MoralUnitData { creatureId = creatureId };
                morale.listMoral.Add(m);
            }
            m.moral = Math.Max(BaseCoefficients.getMinCreatureMoralByTier(unit.tier), m.moral - 1f);
            m.restoreTime = GameConnection.unixTime();
        }

        /// <summary>
        /// Feeds a creature type whose morale is below its tier's maximum: its food (feedCreatureMoralCost of the tier,
        /// in food items) leaves the bag and its morale is full. A type without an entry has neutral morale (0, as the
        /// client's MoralUnitDataList and the army info form's feeding price count it). Null, or why not.
        /// </summary>
        public string feed(uint creatureId)
        {
            ArmyUnit unit = ArmyUnit.getDescByCreatureId(creatureId);
            MoralUnitData m = morale.findData(creatureId);
            float max = unit != null ? BaseCoefficients.getMaxCreatureMoralByTier(unit.tier, 0f) : 0f;
            if (unit == null || m != null && m.moral >= max)
            {
                return "creature " + creatureId + " is not hungry";
            }
            uint food = (uint)BaseCoefficients.getFeedCreatureMoralCostByTier(unit.tier);
            if (!takeItem(FOOD_ITEM_ID, food))
            {
                return "the bag has not " + food + " food";
            }
            if (m == null)
            {
                m = new MoralUnitData { creatureId = creatureId };
                morale.listMoral.Add(m);
            }
            m.moral = max;
            return null;
        }

        /// <summary>
        /// Resurrects creatures of the graveyard into the reserve at their resurrect_cost in gold (the army form's price):
        /// all or none. Null, or why not.
        /// </summary>
        public string resurrect(List<ArmyStoreDescription> creatures)
        {
            long cost = 0;
            foreach (ArmyStoreDescription c in creatures)
            {
                ArmyUnit unit = ArmyUnit.getDescByCreatureId(c.creature_id);
                if (unit == null || c.count == 0 || graveyard.getCreatureCountByCreatureId(c.creature_id) < c.count)
                {
                    return "the graveyard has not " + c.count + " of creature " + c.creature_id;
                }
                cost += (long)unit.resurrectCost * c.count;
            }
            if (cost > gold)
            {
                return "it costs " + cost + " gold, the hero has " + gold;
            }
            gold -= cost;
            foreach (ArmyStoreDescription c in creatures)
            {
                graveyard.change(c.creature_id, -(long)c.count);
                reserve.change(c.creature_id, c.count);
            }
            graveyard.reserve.RemoveAll(c => c.count == 0);
            return null;
        }


        /// <summary>The hero has (or had) creatures of the type: in an army or an entry in the reserve.</summary>
        public bool hasCreatureType(uint creatureId)
        {
            return reserve.find(creatureId) != null || army.Exists(s => s.creature_id == creatureId) || garrison.Exists(s => s.creature_id == creatureId);
        }

        /// <summary>
        /// Creatures that join the hero (bought, given): onto the army's stack of their type, else into the reserve. The
        /// army keeps its ARMY_STACKS positions (an empty stack has creature uint.MaxValue).
        /// </summary>
        public void giveCreatures(uint creatureId, uint count)
        {
            StackDescription stack = army.Find(s => s.creature_id == creatureId);
            if (stack != null)
            {
                stack.count += count;
            }
            else
            {
                reserve.change(creatureId, count);
            }
        }

        /// <summary>
        /// Up to count creatures of the type fall (from the army's stack, else the reserve) into the graveyard, and
        /// the type's morale drops; how many fell.
        /// </summary>
        public uint kill(uint creatureId, uint count)
        {
            StackDescription stack = army.Find(s => s.creature_id == creatureId);
            uint fallen = Math.Min(count, stack != null ? stack.count : reserve.getCreatureCountByCreatureId(creatureId));
            if (stack != null)
            {
                stack.count -= fallen;
                if (stack.count == 0)
                {
                    stack.creature_id = uint.MaxValue;
                }
                reserve.change(creatureId, 0);
            }
            else
            {
                reserve.change(creatureId, -(long)fallen);
            }
            graveyard.change(creatureId, fallen);
            _lowerMorale(creatureId);
            return fallen;
        }

        /// <summary>
        /// New rune slots: valid panels (RunesData.Panels.isValid: their sizes, one slot a rune) holding no more of a
        /// rune than the bag has. Null, or why not.
        /// </summary>
        public string setRunes(World world, RunesData.Panels panels)
        {
            if (!RunesData.Panels.isValid(panels))
            {
                return "the panels are not valid";
            }
            List<RunesData.Item> all = new List<RunesData.Item>(panels.attackPanel);
            all.AddRange(panels.castlePanel);
            foreach (RunesData.Item r in all)
            {
                if (r.id != uint.MaxValue && r.count > 0 && (!world.runeItems.Contains(r.id) || inventory.countItems(r.id) < (ulong)r.count))
                {
                    return "the hero has not " + r.count + " runes " + r.id;
                }
            }
            runePanels = (RunesData.Panels)panels.getCopy();
            return null;
        }

        /// <summary>
        /// Takes the stacks the client sent for the active army (or the garrison) if they are the hero's creatures and
        /// meet the rules of the army form: a creature type in one stack of one army, a tier the stack allows, no more
        /// than the leadership allows, the garrison not emptied. The creatures that leave go to the reserve.
        /// Returns null, or why the army is refused.
        /// </summary>
        public string setArmy(World world, List<StackDescription> sent, bool isActiveArmy, uint leadership)
        {
            if (sent.Count != ARMY_STACKS)
            {
                return sent.Count + " stacks, not " + ARMY_STACKS;
            }
            List<StackDescription> stacks = slots(sent);
            List<StackDescription> old = isActiveArmy ? army : garrison;
            List<StackDescription> other = isActiveArmy ? garrison : army;
            Dictionary<uint, long> free = new Dictionary<uint, long>();
            foreach (ArmyStoreDescription s in reserve.reserve)
            {
                free[s.creature_id] = s.count;
            }
            foreach (StackDescription s in old)
            {
                if (s.creature_id != uint.MaxValue)
                {
                    long n;
                    free.TryGetValue(s.creature_id, out n);
                    free[s.creature_id] = n + s.count;
                }
            }
            for (int i = 0; i < ARMY_STACKS; ++i)
            {
                StackDescription s = stacks[i];
                if (s.creature_id == uint.MaxValue)
                {
                    continue;
                }
                ArmyUnit unit = ArmyUnit.getDescByCreatureId(s.creature_id);
                long n;
                if (unit == null || !free.TryGetValue(s.creature_id, out n) || n < s.count)
                {
                    return "the hero has not " + s.count + " of creature " + s.creature_id + " outside the other army";
                }
                free[s.creature_id] = n - s.count;
                if (stacks.FindIndex(o => o.creature_id == s.creature_id) != i || other.Exists(o => o.creature_id == s.creature_id))
                {
                    return "creature " + s.creature_id + " is in another stack";
                }
                UnitTir tier = world.coefficients.getTierByStack(i, false);
                if (unit.tier > tier)
                {
                    return "stack " + i + " takes tier " + tier + " at most, creature " + s.creature_id + " is " + unit.tier;
                }
                uint limit = stackLimit(world, s.creature_id, leadership);
                if (s.count > limit)
                {
                    return "stack " + i + " of " + s.count + " creatures " + s.creature_id + " needs more leadership than "
                        + leadership + " (" + limit + " at most)";
                }
            }
            if (!isActiveArmy && !old.TrueForAll(s => s.count == 0) && stacks.TrueForAll(s => s.count == 0))
            {
                return "the garrison can't be emptied";
            }
            foreach (KeyValuePair<uint, long> f in free)
            {
                reserve.change(f.Key, f.Value - reserve.getCreatureCountByCreatureId(f.Key));
            }
            if (isActiveArmy)
            {
                army = stacks;
            }
            else
            {
                garrison = stacks;
            }
            return null;
        }
    }
}
