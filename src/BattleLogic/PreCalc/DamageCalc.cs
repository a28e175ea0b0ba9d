/*
 * Forecasts what an ability will do to a stack: compute multiplies the attacker's per-creature
 * damage range by count, ability power, the target's share, the attack/defence modifier,
 * DamageSize, the class coefficient and the ranged penalty, then floors it. losses turns a damage
 * value into killed creatures. heal gives the health a heal would restore. Nothing here changes
 * the stacks; they are only read.
 */
using System;
using BattleLogic1;
using Logic;
using RPG;
using Units;

namespace Battle1
{
    // The damage rules, as the forecasts need them (the server applies the same ones):
    // damage = count * creature damage * ability power * share of the target
    //          * attack/defence modifier * (100 + DamageSize)% * class coefficient * (1 - distance/lock penalty).
    public static class DamageCalc
    {
        public const float AttackDefenceStep = 0.05f;   // +5% damage for each point of attack over defence
        public const float MaxAttackMod = 3.0f;
        public const float MinAttackMod = 0.3f;

        /// <summary>
        /// Filled by compute; classCoeff stays 1 when no base coefficients are available, and
        /// lockPercent stays 0 for melee attacks.
        /// </summary>
        public class Result
        {
            public ulong    damageMin;
            public ulong    damageMax;
            public ulong    lossesMin;
            public ulong    lossesMax;
            public float    classCoeff = 1.0f;
            public bool     isLockDamage;
            public bool     isLockRange;
            public uint     lockPercent;
        }

        public static bool isRanged(AbilityBase ab)
        {
            return ab != null && !ab.movedAttack && ab.maxRange > 1;
        }

        /// <summary>
        /// Example: attack 10 and defence 4 give 1 + 0.05*6 = 1.3; attack 4 and defence 10 give
        /// 1/1.3 ≈ 0.77. The result is clamped to [0.3, 3.0], so a gap of 40 or more points in the
        /// attacker's favour gives 3.0.
        /// </summary>
        public static float attackDefenceMod(int attack, int defence)
        {
            int k = attack - defence;
            float mod = (k >= 0) ? 1.0f + AttackDefenceStep * k : 1.0f / (1.0f + AttackDefenceStep * -k);
            return Math.Max(MinAttackMod, Math.Min(MaxAttackMod, mod));
        }

        // A shooter with a living enemy beside it shoots badly.
        public static bool hasEnemyNear(UnitStackBase us, StackContainer stacks)
        {
            if (us == null || us.cell == null || stacks == null)
            {
                return false;
            }
            foreach (CellBase n in us.cell.neighbors)
            {
                if (n == null || !n.isBusy)
                {
                    continue;
                }
                UnitStackBase other = stacks.getStackById(n.stackId);
                if (other != null && !other.isDead && !other.isPawn && other.realSide != us.realSide)
                {
                    return true;
                }
            }
            return false;
        }

        public static Result compute(AbilityBase ab, UnitStackBase src, UnitStackBase tgt, float powerCoeff, BattleLogic bl)
        {
            Result r = new Result();
            BaseCoefficients bc = BattleLogic.getBaseCoefficients();

            uint perMin = src.unitBase.damageMin;
            uint perMax = src.unitBase.damageMax;
            // A creature without a damage range uses DamageSize itself as its per-creature damage
            // (at least 1), so the DamageSize percent below is skipped for it.
            if (perMax == 0)
            {
                perMin = perMax = (uint)Math.Max(1, src.getParam(RpgParams.DamageSize));
            }

            // An ability power of zero or less counts as 1.
            float k = src.currCount * ((ab.power > 0.0f) ? ab.power : 1.0f) * powerCoeff;
            k *= attackDefenceMod(src.getParam(RpgParams.Attack), tgt.getParam(RpgParams.Defence));
            if (src.unitBase.damageMax > 0)
            {
                k *= (100 + src.getParam(RpgParams.DamageSize)) / 100.0f;
            }

            if (bc != null)
            {
                r.classCoeff = bc.getDamageCoeff(src.unitBase.unitClass, tgt.unitBase.unitClass);
                k *= r.classCoeff;
            }

            // Only ranged abilities are penalised. The larger of the lock penalty and the distance
            // penalty is used, not their sum.
            float penalty = 0.0f;
            if (isRanged(ab) && bc != null)
            {
                if (hasEnemyNear(src, bl == null ? null : bl.stackContainer))
                {
                    r.isLockDamage = true;
                    penalty = Math.Max(penalty, bc.maxDamagePenaltyCoeff);
                }
                if (bl != null && src.cell != null && tgt.cell != null)
                {
                    uint dist = bl.arenaBoardBase.getDistance(src.cell, tgt.cell);
                    // Adjacent or unreachable targets get no distance penalty. Example: with a
                    // per-cell coefficient of 0.1, a target 4 cells away loses (4-1)*0.1 = 30%,
                    // capped at maxDamagePenaltyCoeff.
                    float distPenalty = (dist > 1 && dist != uint.MaxValue) ? (dist - 1) * bc.attenuateDamagePerCellCoeff : 0.0f;
                    if (distPenalty > 0.0f)
                    {
                        r.isLockRange = true;
                        penalty = Math.Max(penalty, Math.Min(bc.maxDamagePenaltyCoeff, distPenalty));
                    }
                }
                penalty = Math.Max(0.0f, Math.Min(1.0f, penalty));
                k *= 1.0f - penalty;
            }
            r.lockPercent = (uint)Math.Round(penalty * 100.0f);

            // A hit always does at least 1 damage, and the maximum is never below the minimum.
            r.damageMin = (ulong)Math.Max(1.0, Math.Floor(perMin * k));
            r.damageMax = (ulong)Math.Max(r.damageMin, Math.Floor(perMax * k));
            r.lossesMin = losses(tgt, r.damageMin);
            r.lossesMax = losses(tgt, r.damageMax);
            return r;
        }

        // How many creatures of a stack die from the damage (the top creature first).
        public static ulong losses(UnitStackBase tgt, ulong damage)
        {
            if (tgt == null || tgt.isDead)
            {
                return 0;
            }
            ulong total = tgt.totalHealth;
            if (damage >= total)
            {
                return tgt.currCount;
            }
            ulong left = total - damage;
            ulong maxHp = tgt.unitBase.maxHealth;
            // Ceiling division counts the creatures still alive. Example: 5 creatures of 10 health
            // with 4 on the top one give 44 in total; 15 damage leaves 29, so 3 survive and 2 die.
            ulong countLeft = (left + maxHp - 1) / maxHp;
            return tgt.currCount - countLeft;
        }

        // Healing: the ability's power times the count, raised by HealSize%, never over the top creature's wound.
        public static ulong heal(AbilityBase ab, UnitStackBase src, UnitStackBase tgt, float powerCoeff, bool canRaise)
        {
            // With canRaise the value is capped by the health missing up to the start count, so
            // dead creatures may come back. Otherwise it is capped by the top creature's wound,
            // and a dead target gets 0.
            float k = ((ab.power > 0.0f) ? ab.power : 1.0f) * powerCoeff * (100 + src.getParam(RpgParams.HealSize)) / 100.0f;
            ulong value = (ulong)Math.Max(0.0, Math.Floor(k * Math.Max(1u, src.currCount)));
            if (canRaise)
            {
                // The subtraction is done in long and floored at 0, so a stack healthier than its
                // start total never wraps around.
                ulong missing = (ulong)Math.Max(0L, (long)tgt.startCount * tgt.unitBase.maxHealth - (long)tgt.totalHealth);
                return Math.Min(value, missing);
            }
            return Math.Min(value, tgt.isDead ? 0 : tgt.unitBase.maxHealth - tgt.currHealth);
        }
    }
}
