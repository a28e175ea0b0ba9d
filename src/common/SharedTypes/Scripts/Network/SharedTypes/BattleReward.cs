using System;
using Network.Core.BinSaver;
using Logic;

namespace SharedTypes
{
    // The rules of the rewards of a battle (the server pays them; the client shows them and forecasts them).
    public static class BattleReward
    {
        private static BaseCoefficients _coeffs
        {
            get { return BattleLogic1.BattleLogic.getBaseCoefficients(); }
        }

        public static class Gold
        {
            // The gold of a battle result, by its sources.
            public class Reward : IDataStruct
            {
                public int baseGold;                // for the killed creatures
                public int otherBonusGold;          // buffs, runes, licences
                public int onlyOneRaceBonusGold;    // an army of one race
                public int friendBonusGold;         // a friend's help
                public int legionBonusGold;         // the rating legion
                public int stolenGold;              // asynchronous pvp: taken from the defender (<0: lost by it)

                public int total
                {
                    get { return baseGold + otherBonusGold + onlyOneRaceBonusGold + friendBonusGold + legionBonusGold + stolenGold; }
                }

                public void reset()
                {
                    baseGold = 0;
                    otherBonusGold = 0;
                    onlyOneRaceBonusGold = 0;
                    friendBonusGold = 0;
                    legionBonusGold = 0;
                    stolenGold = 0;
                }

                public void serialize(ISaver saver)
                {
                    saver.Add(ref baseGold);
                    saver.Add(ref otherBonusGold);
                    saver.Add(ref onlyOneRaceBonusGold);
                    saver.Add(ref friendBonusGold);
                    saver.Add(ref legionBonusGold);
                    saver.Add(ref stolenGold);
                }
            }

            // Gold for the leadership of the killed creatures.
            public static int forKilled(double killedLeadership)
            {
                BaseCoefficients bc = _coeffs;
                if (bc == null)
                {
                    return 0;
                }
                double k = (bc.battleReward_Gold_CoeffForKilledCreature > 0.0f) ? bc.battleReward_Gold_CoeffForKilledCreature : 1.0;
                return (int)Math.Floor(killedLeadership * bc.leadershipToGold * k);
            }
        }

        public static class FactoryResource
        {
            public class Range
            {
                public uint minCount;
                public uint maxCount;

                public Range(uint minCount, uint maxCount)
                {
                    this.minCount = minCount;
                    this.maxCount = Math.Max(minCount, maxCount);
                }
            }

            // Resources of the castle factories won from an asynchronous pvp: more from stronger opponents
            // (a provisional rule: one more unit each five levels of the opponent, one more each five levels
            // over the hero's).
            public static Range getResources_tmp(uint heroLevel, uint enemyLevel)
            {
                uint min = 1 + enemyLevel / 5;
                uint over = (enemyLevel > heroLevel) ? (enemyLevel - heroLevel) / 5 : 0;
                return new Range(min, min + 1 + over);
            }
        }

        public static class Experience
        {
            // Experience of the winner for the beaten army (its leadership), corrected by the level difference;
            // none for an opponent too far below.
            public static uint forWinner(BattleHeroDescription winner, BattleHeroDescription loser, double enemyPower, bool isPvp, bool isSameRace)
            {
                BaseCoefficients bc = _coeffs;
                if (bc == null || winner == null)
                {
                    return 0;
                }

                int levelDelta = (loser == null) ? 0 : (int)loser.level - (int)winner.level;
                if (loser != null && bc.noExpForOpponentLevelBelow > 0 && -levelDelta >= bc.noExpForOpponentLevelBelow)
                {
                    return 0;
                }

                double exp = enemyPower * bc.leadershipToExp;
                if (isPvp && bc.pvpExpCoeff > 0.0f)
                {
                    exp *= bc.pvpExpCoeff;
                }
                exp *= Math.Max(0.0, 1.0 + bc.expLevelDeltaMultChange * levelDelta);
                if (isSameRace)
                {
                    exp *= 1.0 + bc.sameRaceExtraBattleReward * 0.01;
                }
                return (uint)Math.Max(0.0, Math.Floor(exp));
            }
        }
    }
}
