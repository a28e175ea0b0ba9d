/*
 * createPreCalcInfo checks its arguments and, from the ability's class and the number of targets,
 * picks one builder, returning the tooltip object through info. Damage and damage over time go to
 * point or area damage, which call DamageCalc.compute; healing and heal over time go to the heal
 * or resurrect builders, which call DamageCalc.heal. Any other ability class yields no info and
 * false.
 */
using System.Collections.Generic;
using BattleLogic1;
using RPG;
using Units;

namespace Battle1
{
    // Builds the forecast of an ability on its targets for the tooltip of the target cell.
    public static class PreCalcHelper
    {
        // The target changes the caster's ability (a polymorph): it can't be hit by it, the tooltip says so.
        public static PreCalcBase createSpecialInfo(UnitStackBase target)
        {
            if (target == null)
            {
                return null;
            }
            return new LockedPreCalc(target.unitBase.name);
        }

        /// <summary>
        /// Returns true only when info was set. A null argument, an empty target list or an ability
        /// class other than the four handled leaves info null.
        /// </summary>
        public static bool createPreCalcInfo(AbilityBase abil, UnitStackBase source, LinkedList<TargetData> targets, BattleLogic bl, out PreCalcBase info)
        {
            info = null;
            if (abil == null || source == null || targets == null || targets.Count == 0)
            {
                return false;
            }

            // More than one target counts as an area, even when the extra targets are dead or
            // empty; a single target always gets the point form.
            bool isArea = targets.Count > 1;
            switch (abil.classAbility)
            {
                case ClassAbility.Damage:
                case ClassAbility.Dot:
                    info = isArea ? _damageAoe(abil, source, targets, bl) : _damagePoint(abil, source, targets.First.Value, bl);
                    break;

                case ClassAbility.Healing:
                case ClassAbility.Hot:
                    // && binds tighter than ||, so this resurrects when the first target is
                    // already dead, or for an instant Healing that _raises accepts. Heal over time
                    // on a living first target is always a plain heal.
                    bool raise = targets.First.Value.stack.isDead || abil.classAbility == ClassAbility.Healing && _raises(abil);
                    info = raise ? _ressurect(abil, source, targets, isArea) : _heal(abil, source, targets, isArea);
                    break;
            }
            return info != null;
        }

        private static bool _raises(AbilityBase abil)
        {
            // ToLower makes the match case-insensitive, so a tag such as "MassResurrect"
            // qualifies; a null tag means no resurrection.
            return abil.availableAffectedTarget == AvailableTarget.Ally && abil.tag != null && abil.tag.ToLower().Contains("resurrect");
        }

        private static PreCalcBase _damagePoint(AbilityBase abil, UnitStackBase source, TargetData td, BattleLogic bl)
        {
            // A ranged ability used by a source with an enemy near it, aimed at a stack that is
            // not its neighbour, shows as locked only when maxDamagePenaltyCoeff is at least 1.
            // Below that, or when a cell or the coefficients are missing, the damage is computed
            // normally.
            if (DamageCalc.isRanged(abil) && DamageCalc.hasEnemyNear(source, bl.stackContainer) && abil.maxRange > 1 && td.stack.cell != null
                && source.cell != null && !source.cell.isNeighbor(td.stack.cell.id) && BattleLogic.getBaseCoefficients() != null
                && BattleLogic.getBaseCoefficients().maxDamagePenaltyCoeff >= 1.0f)
            {
                return new LockedPreCalc(td.stack.unitBase.name);
            }
            DamageCalc.Result r = DamageCalc.compute(abil, source, td.stack, td.powerCoeff, bl);
            return new DamagePointPreCalc(r, source.unitBase.unitClass, td.stack.unitBase.unitClass);
        }

        private static PreCalcBase _damageAoe(AbilityBase abil, UnitStackBase source, LinkedList<TargetData> targets, BattleLogic bl)
        {
            DamageAOEPreCalc res = new DamageAOEPreCalc();
            foreach (TargetData td in targets)
            {
                // Dead or empty targets are skipped, so the list can have fewer rows than targets,
                // or none at all.
                if (td.stack == null || td.stack.isDead)
                {
                    continue;
                }
                DamageCalc.Result r = DamageCalc.compute(abil, source, td.stack, td.powerCoeff, bl);
                res.list.Add(new DamageAOEPreCalc.AoeDmgData
                {
                    creatureName = td.stack.unitBase.name,
                    dmgVal = PreCalcBase.range(r.damageMin, r.damageMax),
                    lossesVal = PreCalcBase.range(r.lossesMin, r.lossesMax),
                    isEenemy = td.stack.realSide != source.realSide,
                    isEfficiency = r.classCoeff > 1.0f
                });
            }
            return res;
        }

        private static PreCalcBase _heal(AbilityBase abil, UnitStackBase source, LinkedList<TargetData> targets, bool isArea)
        {
            if (!isArea)
            {
                TargetData td = targets.First.Value;
                // Passes false where _raised passes true; min and max get the same value, so the
                // tooltip shows one number.
                ulong v = DamageCalc.heal(abil, source, td.stack, td.powerCoeff, false);
                return new HealPointPreCalc(td.stack.unitBase.name, v, v);
            }
            HealAOEPreCalc res = new HealAOEPreCalc();
            foreach (TargetData td in targets)
            {
                // Unlike the damage area, dead targets are not skipped here.
                ulong v = DamageCalc.heal(abil, source, td.stack, td.powerCoeff, false);
                res.list.Add(new HealAOEPreCalc.AoeHealData { creatureName = td.stack.unitBase.name, healVal = v.ToString() });
            }
            return res;
        }

        private static PreCalcBase _ressurect(AbilityBase abil, UnitStackBase source, LinkedList<TargetData> targets, bool isArea)
        {
            if (!isArea)
            {
                TargetData td = targets.First.Value;
                ulong n = _raised(abil, source, td);
                return new RessurectPointPreCalc(td.stack.unitBase.name, n, n);
            }
            RessurectAOEPreCalc res = new RessurectAOEPreCalc();
            foreach (TargetData td in targets)
            {
                res.list.Add(new RessurectAOEPreCalc.AoeRessurectData { creatureName = td.stack.unitBase.name, ressurectVal = _raised(abil, source, td).ToString() });
            }
            return res;
        }

        // Creatures brought back by the healing (the wound of the top one is healed first).
        private static ulong _raised(AbilityBase abil, UnitStackBase source, TargetData td)
        {
            UnitStackBase t = td.stack;
            ulong heal = DamageCalc.heal(abil, source, t, td.powerCoeff, true);
            ulong maxHp = t.unitBase.maxHealth;
            ulong total = t.totalHealth + heal;
            // Ceiling division counts the creatures the healed total would fill: with maxHealth
            // 10, totalHealth 25 and heal 12, total 37 gives (37 + 9) / 10 = 4, so a stack of 3
            // gains 1. A count at or below currCount yields 0.
            ulong count = (total + maxHp - 1) / maxHp;
            return (count > t.currCount) ? count - t.currCount : 0;
        }
    }
}
