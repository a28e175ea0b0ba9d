using System;
using System.Collections.Generic;
using Common.Logger;
using RPG;
using Storage;
using Units;

namespace DataStructs
{
    /// <summary>
    /// Static description of a creature type (loaded by init from ResourceLoader.getArmyUnitData()).
    /// Templates are kept by uid and by shortcut; UpgradeUnitManager makes instances with an upgrade level.
    /// </summary>
    public class ArmyUnit
    {
        private static readonly Logger _Log = Logger.get(typeof(ArmyUnit));

        private static Dictionary<uint, ArmyUnit> _byUid = new Dictionary<uint, ArmyUnit>();
        private static Dictionary<string, ArmyUnit> _byShortcut = new Dictionary<string, ArmyUnit>();

        public uint uid;
        /// <summary>Short tag of the creature type ("tag" in the data; cheats and startup armies use it).</summary>
        public string shortcut = string.Empty;
        public string icon = string.Empty;
        public UnitTir tier;
        public UnitClass unitClass;
        public UnitRace race;
        public uint leaderShipCost = 1;
        public uint resurrectCost;
        public uint upgradeLevel;
        /// <summary>Creature type withdrawn from the game: still known, never given.</summary>
        public bool deleted;
        public bool cameraAnimOfDeathEnabled = true;
        /// <summary>Id of the AI tactic of a pawn creature ("tactic" in the data); 0 for a creature without one.</summary>
        public uint tacticId;
        /// <summary>Combat values of one creature by RpgParams (the data's params, with the instance's upgrades).</summary>
        public int[] rpgParams = new int[(int)RpgParams.MAX_VAL];
        public uint damageMin;
        public uint damageMax;
        /// <summary>Ability ids of the creature, the default attack first.</summary>
        public List<uint> abilities = new List<uint>();
        /// <summary>Upgrade level of each ability for this instance (from the creature upgrades).</summary>
        private Dictionary<uint, uint> _abilityUpgradeLevels = new Dictionary<uint, uint>();

        /// <summary>Text id of the creature name.</summary>
        public string name
        {
            get { return "army_unit_" + uid + "_name"; }
        }

        public string description
        {
            get { return "army_unit_" + uid + "_desc"; }
        }

        public static void init(CStorageFolder root)
        {
            _byUid = new Dictionary<uint, ArmyUnit>();
            _byShortcut = new Dictionary<string, ArmyUnit>();
            if (root == null)
            {
                return;
            }
            foreach (CStorageItem item in root.Items)
            {
                CStorageFolder fld = item as CStorageFolder;
                if (fld == null)
                {
                    continue;
                }
                ArmyUnit unit = new ArmyUnit();
                unit.Deserialize(fld);
                if (_byUid.ContainsKey(unit.uid))
                {
                    _Log.Error("ArmyUnit.init(): duplicate creature uid={0}", unit.uid);
                    continue;
                }
                _byUid.Add(unit.uid, unit);
                if (!string.IsNullOrEmpty(unit.shortcut))
                {
                    _byShortcut[unit.shortcut] = unit;
                }
            }
            _Log.Info("Loaded {0} creature types", _byUid.Count);
        }

        public void Deserialize(CStorageFolder from)
        {
            uid = from.GetItemAsUInt("uid", uint.MaxValue);
            shortcut = from.GetItemAsString("tag", string.Empty);
            icon = from.GetItemAsString("icon", string.Empty);
            tier = (UnitTir)from.GetItemAsInt("tier", 0);
            unitClass = (UnitClass)from.GetItemAsInt("class", 0);
            race = (UnitRace)from.GetItemAsInt("race", 0);
            leaderShipCost = Math.Max(1u, from.GetItemAsUInt("leadership", 1));
            resurrectCost = from.GetItemAsUInt("resurrect_cost", 0);
            deleted = from.GetItemAsBool("deleted", false);
            tacticId = from.GetItemAsUInt("tactic", 0);
            upgradeLevel = 0;
            rpgParams = new int[(int)RpgParams.MAX_VAL];
            CStorageFolder prms = from.GetFolder("params");
            if (prms != null)
            {
                foreach (CStorageItem p in prms.Items)
                {
                    RpgParams prm;
                    if (!p.IsFolder && Enum.TryParse(p.Name, true, out prm) && prm != RpgParams.MAX_VAL)
                    {
                        rpgParams[(int)prm] = p.asInt();
                    }
                }
            }
            damageMin = from.GetItemAsUInt("damage_min", 0);
            damageMax = Math.Max(damageMin, from.GetItemAsUInt("damage_max", 0));
            abilities = new List<uint>();
            CStorageFolder abils = from.GetFolder("abilities");
            if (abils != null)
            {
                foreach (CStorageItem a in abils.Items)
                {
                    if (!a.IsFolder)
                    {
                        abilities.Add(a.asUInt());
                    }
                }
            }
        }

        public static ArmyUnit getDescByCreatureId(uint creatureId)
        {
            ArmyUnit res = null;
            _byUid.TryGetValue(creatureId, out res);
            return res;
        }

        public static ArmyUnit getDescByShortcut(string shortcut)
        {
            ArmyUnit res = null;
            if (shortcut != null)
            {
                _byShortcut.TryGetValue(shortcut, out res);
            }
            return res;
        }

        public static IEnumerable<ArmyUnit> allUnits
        {
            get { return _byUid.Values; }
        }

        /// <summary>A copy at the given upgrade level; its ability levels are set by the caller.</summary>
        public ArmyUnit getInstance(uint level)
        {
            ArmyUnit res = (ArmyUnit)MemberwiseClone();
            res.upgradeLevel = level;
            res.abilities = new List<uint>(abilities);
            res.rpgParams = (int[])rpgParams.Clone();
            res._abilityUpgradeLevels = new Dictionary<uint, uint>(_abilityUpgradeLevels);
            return res;
        }

        public void setAbilityUpgradeLevel(uint abilityId, uint level)
        {
            _abilityUpgradeLevels[abilityId] = level;
        }

        public uint getAbilityUpgradeLevel(uint abilityId)
        {
            uint res;
            return _abilityUpgradeLevels.TryGetValue(abilityId, out res) ? res : 0;
        }

        /// <summary>The index-th ability of the creature with this instance's upgrades, or null.</summary>
        public AbilityBase getInstanceAbilityByIndex(int index)
        {
            if (abilities == null || index < 0 || index >= abilities.Count)
            {
                return null;
            }
            return UpgradeAbilityManager.getInstanceAbilityFromTemplate(abilities[index], this);
        }

        /// <summary>
        /// Finds the creature ability abilityId: parent receives the template, abil the instance with
        /// this creature's upgrades. Returns false when the creature has no such ability.
        /// </summary>
        public bool getInstanceAbilityByIdEx(uint abilityId, out AbilityBase parent, out AbilityBase abil)
        {
            parent = null;
            abil = null;
            if (abilities == null || !abilities.Contains(abilityId))
            {
                return false;
            }
            parent = AbilityBase.getAbilityById(abilityId);
            abil = UpgradeAbilityManager.getInstanceAbilityFromTemplate(abilityId, this);
            return parent != null;
        }
    }
}
