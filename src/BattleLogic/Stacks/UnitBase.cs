/*
 * Builds a fighting creature from its description, keeping the description's ability instances
 * that resolve, and holds its rpg parameters as three arrays indexed by RpgParams: base values set
 * from outside, and absolute and percent modifiers that incParam accumulates and resetMods clears.
 * getParam combines them on every read, and getAbilityById resolves replacements through the
 * AbilityChanger before searching the stack's own abilities.
 */
using System;
using System.Collections.Generic;
using Common.Logger;
using DataStructs;
using RPG;

namespace Units
{
    // A creature type as it fights in a battle: its description, its ability instances and its rpg parameters.
    // The base values come from the server with the stack (the static data holds no combat values).
    public class UnitBase
    {
        private static readonly Logger _log = Logger.get(typeof(UnitBase));

        /// <summary>
        /// One slot per RpgParams value below MAX_VAL; casting a parameter to int indexes them
        /// directly.
        /// </summary>
        private readonly int[] _baseParams = new int[(int)RpgParams.MAX_VAL];
        private readonly int[] _absMods = new int[(int)RpgParams.MAX_VAL];
        private readonly int[] _relMods = new int[(int)RpgParams.MAX_VAL];     // percents

        public uint                 creatureId      { get; private set; }
        public ArmyUnit             unitDescription { get; private set; }
        public List<AbilityBase>    abilities       { get; private set; }
        public AbilityChanger       abilityChanger  { get; private set; }
        public uint                 damageMin       { get; set; }
        public uint                 damageMax       { get; set; }

        public UnitBase(ArmyUnit unitDescription)
        {
            this.unitDescription = unitDescription;
            creatureId = unitDescription.uid;
            abilityChanger = new AbilityChanger();
            abilities = new List<AbilityBase>();

            for (int i = 0; i < unitDescription.abilities.Count; ++i)
            {
                AbilityBase ab = unitDescription.getInstanceAbilityByIndex(i);
                // An ability that fails to instantiate is logged and left out, so abilities can
                // hold fewer entries than the description.
                if (ab == null)
                {
                    _log.Error("UnitBase(): can't get ability index={0} of creatureId={1}", i, creatureId);
                    continue;
                }
                abilities.Add(ab);
            }
        }

        public static UnitBase create(uint creatureId, uint upgradeLevel)
        {
            ArmyUnit desc = ArmyUnit.getDescByCreatureId(creatureId);
            if (desc == null)
            {
                _log.Error("UnitBase.create(): unknown creatureId={0}", creatureId);
                return null;
            }
            return new UnitBase(desc.getInstance(upgradeLevel));
        }

        public string name
        {
            get { return unitDescription.name; }
        }

        public UnitClass unitClass
        {
            get { return unitDescription.unitClass; }
        }

        public UnitTir tier
        {
            get { return unitDescription.tier; }
        }

        public uint maxHealth
        {
            // Floored at 1, so a parameter that reads 0 still reports one point of health.
            get { return (uint)Math.Max(1, getParam(RpgParams.MaxHealth)); }
        }

        public AbilityBase getAbilityById(uint abilityId)
        {
            uint actualId = abilityChanger.getActual(abilityId);
            AbilityBase res = abilities.Find(a => a.id == actualId);
            // A replacement ability the stack does not own is fetched by id from AbilityBase; an
            // unreplaced id missing from the list returns null.
            if (res == null && actualId != abilityId)
            {
                res = AbilityBase.getAbilityById(actualId);
            }
            return res;
        }

        public int getBaseParam(RpgParams prm)
        {
            return _baseParams[(int)prm];
        }

        public void setBaseParam(RpgParams prm, int value)
        {
            _baseParams[(int)prm] = value;
        }

        // The value with the modifiers of buffs, runes and items: (base + abs) * (100 + rel) / 100.
        public int getParam(RpgParams prm)
        {
            int i = (int)prm;
            // The multiplication is done in long: base 100, abs 20, rel 50 gives 120 * 150 / 100 =
            // 180, and the division truncates toward zero.
            long val = (long)(_baseParams[i] + _absMods[i]) * (100 + _relMods[i]) / 100;
            // Clamped to 0..int.MaxValue, so a negative sum or a rel below -100 reads as 0.
            return (int)Math.Max(0, Math.Min(int.MaxValue, val));
        }

        public int incParam(RpgParams prm, int absVal, int relVal)
        {
            // Modifiers accumulate across calls; negated values undo an earlier call, and
            // resetMods clears all of them but keeps base values.
            _absMods[(int)prm] += absVal;
            _relMods[(int)prm] += relVal;
            return getParam(prm);
        }

        public void resetMods()
        {
            Array.Clear(_absMods, 0, _absMods.Length);
            Array.Clear(_relMods, 0, _relMods.Length);
        }
    }
}
