/*
 * Sums the effects of the hero's buffs and licenses into plain modifier fields. calcImpacts zeroes
 * every field, then passes global_buffs and then licenses to _addImpacts. _addImpacts looks up
 * each uid in GlobalImpactsCollection.the, skips expired time-limited impacts and adds the rest's
 * modifiers. getBuffedLeadership applies the leadership sums afterwards. The fields keep their
 * values until calcImpacts runs again, and they stay zero when there is no hero or no collection.
 */
using System;
using System.Collections.Generic;
using Shared.GlobalImpacts;
using ZENRAVIA.Server.Times;

namespace SharedTypes
{
    /// <summary>
    /// Суммарное действие баффов и лицензий героя (HeroDescription.impacts), пересчитывается
    /// calcImpacts при получении описания героя. Учитываются воздействия, не истёкшие к моменту пересчёта.
    /// </summary>
    public class HeroGlobalImpactParams
    {
        /// <summary>Относительная прибавка лидерства (0.1 - +10%).</summary>
        public double leadershipRelModifier;

        /// <summary>Абсолютная прибавка лидерства.</summary>
        public double leadershipAbsModifier;

        /// <summary>Прибавка к максимальной морали существ.</summary>
        public double maxMoralAbsModifier;

        /// <summary>Изменение времени восстановления морали существ (-0.2 - на 20% быстрее).</summary>
        public double restoreMoralTimeModifier;

        /// <summary>Относительная и абсолютная прибавка опыта за бой.</summary>
        public double expBattleBonusRelModifer;
        /// <summary>
        /// Unlike the other modifiers, the absolute exp bonus is an integer and is summed as int.
        /// </summary>
        public int expBattleBonusAbsModifer;

        /// <summary>Относительная прибавка денег за бой.</summary>
        public double moneyBattleBonusRelModifer;

        public HeroGlobalImpactParams()
        {
        }

        public void calcImpacts(HeroDescription hero)
        {
            // The reset comes first so repeated calls recompute from scratch instead of adding
            // onto earlier sums.
            leadershipRelModifier = 0.0;
            leadershipAbsModifier = 0.0;
            maxMoralAbsModifier = 0.0;
            restoreMoralTimeModifier = 0.0;
            expBattleBonusRelModifer = 0.0;
            expBattleBonusAbsModifer = 0;
            moneyBattleBonusRelModifer = 0.0;

            GlobalImpactsCollection collection = GlobalImpactsCollection.the;
            if (hero == null || collection == null)
            {
                return;
            }
            // now is read once, so buffs and licenses are judged against the same moment.
            int now = TimeManager.getUnixTime();
            _addImpacts(collection, hero.global_buffs, now);
            _addImpacts(collection, hero.licenses, now);
        }

        /// <summary>
        /// Лидерство с учётом воздействий; для гарнизона (forActiveArmy == false) - ещё с коэффициентом leadershipGarrison.
        /// </summary>
        public uint getBuffedLeadership(uint leadership, bool forActiveArmy)
        {
            // Example: leadership 1000, rel 0.1, abs 50 gives 1000 * 1.1 + 50 = 1150. For a
            // garrison this is then multiplied by leadershipGarrison.
            double value = leadership * (1.0 + leadershipRelModifier) + leadershipAbsModifier;
            if (!forActiveArmy)
            {
                value *= BattleLogic1.BattleLogic.getBaseCoefficients().leadershipGarrison;
            }
            // A zero or negative result maps to 0. Otherwise Convert.ToUInt32 rounds to the
            // nearest integer with ties to even, so 1150.5 becomes 1150.
            return value <= 0.0 ? 0u : Convert.ToUInt32(value);
        }

        private void _addImpacts(GlobalImpactsCollection collection, List<GlobalImpacts.GlobalImpactDescription> impacts, int now)
        {
            if (impacts == null)
            {
                return;
            }
            foreach (GlobalImpacts.GlobalImpactDescription desc in impacts)
            {
                if (desc == null)
                {
                    continue;
                }
                GlobalImpactBase impact = collection.getGlobalImpact(desc.impactId);
                // An impact whose expDateTime equals now already counts as expired. Impacts that
                // are not time-limited count whatever their expDateTime.
                if (impact == null || (impact.isTimeLimited && desc.expDateTime <= now))
                {
                    continue;
                }
                leadershipRelModifier += impact.getLeadershipRelModifer(desc.impactId);
                leadershipAbsModifier += impact.getLeadershipAbsModifer(desc.impactId);
                // Every known impact adds leadership. Only GlobalBuffBase impacts add the moral,
                // exp and money modifiers, so licenses that are not buffs affect leadership alone.
                GlobalBuffBase buff = impact as GlobalBuffBase;
                if (buff != null)
                {
                    maxMoralAbsModifier += buff.getMaxMoralAbsModifier(desc.impactId);
                    restoreMoralTimeModifier += buff.getRestoreMoralTimeModifier(desc.impactId);
                    expBattleBonusRelModifer += buff.getExpBattleBonusRelModifer(desc.impactId);
                    expBattleBonusAbsModifer += buff.getExpBattleBonusAbsModifer(desc.impactId);
                    moneyBattleBonusRelModifer += buff.getMoneyBattleBonusRelModifer(desc.impactId);
                }
            }
        }
    }
}
