/*
 * Loads ability and spell descriptions from a storage tree into static tables, and makes copies
 * that upgrades can change. loadData reads the data once and passes it to loadFromStorageFolder.
 * That method sends the dynamic range, spell upgrade and ability upgrade folders to their readers
 * and reads every other folder as one ability. The abilities and cone tables are swapped in after
 * the whole pass, while dynamicRanges is replaced at its start and filled during it. The upgrade
 * managers look templates up by id, take getInstance copies and call applyUpgrade on them.
 */
using System;
using System.Collections.Generic;
using Common.Logger;
using Storage;

namespace RPG
{
    /// <summary>
    /// Static description of a creature ability or a spell, loaded from the "abilities" data.
    /// Templates are kept by id; an instance with upgrades applied is a copy made by
    /// UpgradeSpellManager / UpgradeAbilityManager.
    /// </summary>
    public class AbilityBase
    {
        private static readonly Logger _Log = Logger.get(typeof(AbilityBase));

        public const string ABILITIES_FILE_NAME = "abilities";
        private const string ABILITY_FOLDER = "ability";
        private const string DYNAMIC_RANGES_FOLDER = "dynamic_ranges";
        private const string SPELL_UPGRADES_FOLDER = "spell_upgrades";
        private const string ABILITY_UPGRADES_FOLDER = "ability_upgrades";

        /// <summary>
        /// Stays null until a load finishes; isLoaded and the early return in loadData test exactly
        /// that.
        /// </summary>
        private static Dictionary<uint, AbilityBase> _abilities;

        /// <summary>Radiuses by area template name, for abilities with DistribTargetType.DynamicRadius.</summary>
        public static Dictionary<string, List<float>> dynamicRanges = new Dictionary<string, List<float>>();

        /// <summary>Cone shapes by area template name, for the loaded abilities whose area template is a cone.</summary>
        public static Dictionary<string, ConeTemplate> coneTemplates = new Dictionary<string, ConeTemplate>();

        public uint id { get; private set; }
        public string tag { get; private set; }
        public string iconPath { get; private set; }
        public bool isActive { get; private set; }
        public bool isPositive { get; private set; }
        public ClassAbility classAbility { get; private set; }
        public AvailableTarget availableAffectedTarget { get; private set; }
        public DistribTargetType areaType { get; private set; }
        public string areaTemplate { get; private set; }
        public uint radiusAreaAbility { get; private set; }
        public bool movedAttack { get; private set; }
        public uint maxRange { get; private set; }
        public uint startCooldown { get; private set; }
        public uint cooldown { get; private set; }
        /// <summary>Shots per battle; 0 means unlimited.</summary>
        public uint shotCount { get; private set; }
        public float power { get; internal set; }
        /// <summary>Accumulated changes of the other upgradable parameters of this instance.</summary>
        public Dictionary<UpgradedParams, float> upgradedParams { get; private set; }
        /// <summary>Upgrade level applied to this instance (0 for a template).</summary>
        public uint currentUpgradeLevel { get; internal set; }

        /// <summary>
        /// applyUpgrade uses this to leave an unlimited ability unlimited whatever ShotCount change
        /// arrives.
        /// </summary>
        public bool isUnlimitedShotCount
        {
            get { return shotCount == 0; }
        }

        public AbilityBase()
        {
            // uint.MaxValue marks an object with no uid; loadFromStorageFolder drops any ability
            // still carrying it after reading.
            id = uint.MaxValue;
            tag = string.Empty;
            iconPath = string.Empty;
            areaTemplate = string.Empty;
            // Only ever assigned a new dictionary, so applyUpgrade and getInstance use it without
            // a null check.
            upgradedParams = new Dictionary<UpgradedParams, float>();
        }

        /// <summary>Text id of the ability name.</summary>
        public string getNameTag()
        {
            return "ability_" + tag + "_name";
        }

        public string getDescriptionTag()
        {
            return "ability_" + tag + "_desc";
        }

        /// <summary>A copy that upgrades may change without touching the template.</summary>
        public AbilityBase getInstance()
        {
            // MemberwiseClone keeps the runtime type, so a CounterattackAbility template gives a
            // CounterattackAbility copy. It copies shallowly, so the dictionary is replaced next
            // to keep the copy's upgrades out of the template.
            AbilityBase res = (AbilityBase)MemberwiseClone();
            res.upgradedParams = new Dictionary<UpgradedParams, float>(upgradedParams);
            return res;
        }

        /// <summary>Changes one upgradable parameter of this instance by value.</summary>
        internal void applyUpgrade(UpgradedParams prm, float value)
        {
            // The four parameters held as fields are changed in place and clamped by _add; any
            // other parameter is only summed into upgradedParams for other code to read.
            switch (prm)
            {
                case UpgradedParams.Cooldown:
                    cooldown = _add(cooldown, value);
                    break;
                case UpgradedParams.MaxRange:
                    maxRange = _add(maxRange, value);
                    break;
                case UpgradedParams.RadiusArea:
                    radiusAreaAbility = _add(radiusAreaAbility, value);
                    break;
                case UpgradedParams.ShotCount:
                    // shotCount 0 with +2 stays 0 (unlimited), while 3 with +2 becomes 5.
                    if (!isUnlimitedShotCount)
                    {
                        shotCount = _add(shotCount, value);
                    }
                    break;
                default:
                    // TryGetValue leaves old at 0 for a parameter not seen yet, so changes add up:
                    // +5 then -2 stores 3.
                    float old;
                    upgradedParams.TryGetValue(prm, out old);
                    upgradedParams[prm] = old + value;
                    break;
            }
        }

        /// <summary>
        /// Adds in float, floors results below zero at 0 and truncates fractions by the cast:
        /// cooldown 2 with -3 gives -1, so 0; 3 with 1.5 gives 4.5, so 4.
        /// </summary>
        private static uint _add(uint v, float delta)
        {
            return (uint)Math.Max(0f, v + delta);
        }

        public void Deserialize(CStorageFolder from)
        {
            // Each field falls back to a default when its item is missing; integer flags count any
            // non-zero value as true.
            id = from.GetItemAsUInt("uid", uint.MaxValue);
            tag = from.GetItemAsString("tag", string.Empty);
            iconPath = from.GetItemAsString("icon", string.Empty);
            isActive = from.GetItemAsInt("active", 0) != 0;
            isPositive = from.GetItemAsInt("positive", 0) != 0;
            // Enum names match case-insensitively; an empty or unknown name takes the given
            // fallback instead of failing.
            classAbility = _parseEnum(from.GetItemAsString("class", string.Empty), ClassAbility.Damage);
            availableAffectedTarget = _parseEnum(from.GetItemAsString("target", string.Empty), AvailableTarget.Enemy);
            areaType = _parseEnum(from.GetItemAsString("area_type", string.Empty), default(DistribTargetType));
            areaTemplate = from.GetItemAsString("area_template", string.Empty);
            radiusAreaAbility = from.GetItemAsUInt("area_radius", 0);
            movedAttack = from.GetItemAsInt("moved_attack", 0) != 0;
            maxRange = from.GetItemAsUInt("max_range", 0);
            startCooldown = from.GetItemAsUInt("start_cooldown", 0);
            cooldown = from.GetItemAsUInt("cooldown", 0);
            shotCount = from.GetItemAsUInt("shot_count", 0);
            power = from.GetItemAsFloat("power", 0f);
            currentUpgradeLevel = 0;
        }

        private static T _parseEnum<T>(string value, T def) where T : struct
        {
            T res;
            if (string.IsNullOrEmpty(value) || !Enum.TryParse(value, true, out res))
            {
                return def;
            }
            return res;
        }

        /// <summary>
        /// Gives null both before any load and for an unknown id.
        /// </summary>
        public static AbilityBase getAbilityById(uint abilityId)
        {
            AbilityBase res = null;
            if (_abilities != null)
            {
                _abilities.TryGetValue(abilityId, out res);
            }
            return res;
        }

        public static bool isLoaded
        {
            get { return _abilities != null; }
        }

        /// <summary>
        /// Loads all ability descriptions (and the spell/ability upgrade tables kept in the same data).
        /// Called by LogicSession and by Arena; loads once.
        /// </summary>
        public static bool loadData()
        {
            // After a successful load, later calls return true without reading again; a failed
            // read leaves _abilities null, so the next call tries again.
            if (_abilities != null)
            {
                return true;
            }
            CStorageFolder root = ResourceLoader.loadData(ABILITIES_FILE_NAME);
            if (root == null)
            {
                _Log.Error("AbilityBase.loadData(): no '{0}' data", ABILITIES_FILE_NAME);
                return false;
            }
            return loadFromStorageFolder(root);
        }

        public static bool loadFromStorageFolder(CStorageFolder root)
        {
            // Abilities and cones are built in locals and published together at the end, so
            // lookups keep the old tables until the pass ends; dynamicRanges is replaced at once
            // because _loadDynamicRanges writes into the static field.
            var abilities = new Dictionary<uint, AbilityBase>();
            dynamicRanges = new Dictionary<string, List<float>>();
            var cones = new Dictionary<string, ConeTemplate>();
            // Only sub-folders are read, and any folder not named as one of the three special ones
            // is taken as an ability.
            foreach (CStorageItem item in root.Items)
            {
                CStorageFolder fld = item as CStorageFolder;
                if (fld == null)
                {
                    continue;
                }
                if (fld.Name == DYNAMIC_RANGES_FOLDER)
                {
                    _loadDynamicRanges(fld);
                }
                else if (fld.Name == SPELL_UPGRADES_FOLDER)
                {
                    // Each upgrade manager replaces its own table when its folder appears; without
                    // that folder it keeps its previous table.
                    UpgradeSpellManager.loadData(fld);
                }
                else if (fld.Name == ABILITY_UPGRADES_FOLDER)
                {
                    UpgradeAbilityManager.loadData(fld);
                }
                else
                {
                    AbilityBase ability;
                    // The class is read before deserializing so that the counterattack subclass
                    // can be built; every other class uses the base type.
                    if (_parseEnum(fld.GetItemAsString("class", string.Empty), ClassAbility.Damage) == ClassAbility.CounterAttack)
                    {
                        CounterattackAbility counterattack = new CounterattackAbility();
                        counterattack.deserializeCounterattack(fld);
                        ability = counterattack;
                    }
                    else
                    {
                        ability = new AbilityBase();
                        ability.Deserialize(fld);
                    }
                    // Entries with no uid, and later entries with a uid already taken, are logged
                    // and dropped, so the first folder with a given uid wins.
                    if (ability.id == uint.MaxValue)
                    {
                        _Log.Error("AbilityBase.loadData(): ability '{0}' without uid", fld.Name);
                        continue;
                    }
                    if (abilities.ContainsKey(ability.id))
                    {
                        _Log.Error("AbilityBase.loadData(): duplicate ability uid={0}", ability.id);
                        continue;
                    }
                    abilities.Add(ability.id, ability);
                    // When the area template parses as a cone, the cone is stored under the
                    // template name; abilities sharing a template write the same entry.
                    ConeTemplate cone = ConeTemplate.parse(ability.areaTemplate);
                    if (cone != null)
                    {
                        cones[ability.areaTemplate] = cone;
                    }
                }
            }
            _abilities = abilities;
            coneTemplates = cones;
            _Log.Info("Loaded {0} abilities", _abilities.Count);
            return true;
        }

        private static void _loadDynamicRanges(CStorageFolder from)
        {
            // Each sub-folder is one template, and its items are read as floats in storage order,
            // so a radius's list index follows its order in the data; a later template with the
            // same name replaces an earlier one.
            foreach (CStorageItem item in from.Items)
            {
                CStorageFolder tmpl = item as CStorageFolder;
                if (tmpl == null)
                {
                    continue;
                }
                var radiuses = new List<float>();
                foreach (CStorageItem r in tmpl.Items)
                {
                    radiuses.Add(tmpl.GetItemAsFloat(r.Name, 0f));
                }
                dynamicRanges[tmpl.Name] = radiuses;
            }
        }
    }
}
