
/*
 * Decides whether a hero may enter one stage of a clan PvP challenge, and whether a clan's win
 * counts per stage differ between two snapshots. The entry check tests rating, player-level and
 * clan-level bounds in a fixed order. It then checks the active army's stacks against the stage's
 * allowed-unit list, and after that against its required-unit list. The first failure becomes a
 * join-pool error code, together with the creature id involved and, where it applies, a required
 * unit count. Both unit-list checks use the same upgrade-level test, and every method is static
 * with no shared mutable state.
 */
using SharedTypes;
using System;
using System.Collections.Generic;

using Common.Logger;

namespace SharedTypes
{
	public class ClanChallengeHelper
	{
	    private static readonly Logger _log = Logger.get(typeof(ClanChallengeHelper));

		/// <summary>
		/// Reason a unit check failed. The unit helpers leave this at None when a unit is missing
		/// from the army or not on the allowed list, and the caller turns None into an error
		/// specific to that list.
		/// </summary>
		public enum ChallengeUnitFailType : int
		{
			None                      = 0,
			insufficientLevel         = 1,
			insufficientStack         = 2,
			insufficientLeadershipPercent  = 3
		}

        //Проверка изменения количества побед клана в этапах Клановой дуэли.
        public static bool isChangedWinsCount(ClanDescription oldData, ClanDescription newData)
        {
            // Returns false when both snapshots are null. If only one is null, its counts are read
            // as zero, so a non-null clan with any stage wins reports a change.
            bool res = false;
            if (oldData == null && newData == null)
                return res;

            // Stages are compared bronze, silver, gold, and the chain stops at the first
            // difference, because any one difference already makes the result true.
            if (!_isEqualSubchallengeWinsCount(oldData, newData, ClanPvPChallenge.Subchallenge.IndexNumber.Bronze))
            {
                res = true;
            }
            else if (!_isEqualSubchallengeWinsCount(oldData, newData, ClanPvPChallenge.Subchallenge.IndexNumber.Silver))
            {
                res = true;
            }
            else if (!_isEqualSubchallengeWinsCount(oldData, newData, ClanPvPChallenge.Subchallenge.IndexNumber.Gold))
            {
                res = true;
            }

            return res;
        }

	    public static bool checkProgress(uint reqChallengeId, byte reqChallengeIndex,
	        ClanDescription.ChallengeProgress currProgress, 
	        out ClanDescription.ChallengeProgress.Subchallenge subchallenge)
	    {
            // Assigned first so the out parameter is set even when the short-circuit below skips
            // isAvailableSubchallenge.
            subchallenge = null;

            // True only when progress exists, its id matches the requested challenge, and the
            // progress reports the stage at the given index as available; that call also fills the
            // stage. The byte index is cast to the enum unchecked.
            return (currProgress != null && reqChallengeId == currProgress.id) && currProgress.isAvailableSubchallenge((ClanPvPChallenge.Subchallenge.IndexNumber)reqChallengeIndex, out subchallenge);
        }


        /// <summary>
        ///  Проверка игрока на соответствие всем параметрам Клановой дуэли. 
        /// </summary>
	    public static bool checkConditionStartSubchallenge(
            ClanPvPChallenge currClanChallenge,
            ClanPvPChallenge.Subchallenge.IndexNumber currSubchallengeIndex,
            HeroDescription hd,
	        uint clanLevel,
            out TryJoinPvPPoolResult.JoinPoolResult error)
	    {
	        uint errCode, neccesaryCount;
	        // Convenience overload that drops the creature id and the required count.
	        return checkConditionStartSubchallenge(currClanChallenge, currSubchallengeIndex, hd, clanLevel, out error, out errCode, out neccesaryCount);
	    }

        public static bool checkConditionStartSubchallenge(
            ClanPvPChallenge currClanChallenge, 
            ClanPvPChallenge.Subchallenge.IndexNumber currSubchallengeIndex,
            HeroDescription hd,
	        uint clanLevel,
	        out TryJoinPvPPoolResult.JoinPoolResult error, 
	        out uint errorDesc,
	        out uint neccesaryCount
	        )
        {
            bool result = false;

            // These defaults are also what the caller gets when the index names no stage on the
            // challenge, since that branch never changes them.
            error = TryJoinPvPPoolResult.JoinPoolResult.Error_Unknown;
            errorDesc = 0;
            neccesaryCount = 0;

            if (currClanChallenge == null || hd == null || hd.activeArmyDescription == null || hd.activeArmyDescription.stacks == null)
                return result;

            ClanPvPChallenge.Subchallenge currSubchallenge;
            if (currClanChallenge.getChallengeByIndex(currSubchallengeIndex, out currSubchallenge))
            {
                // Bounds are tested in this order and the first failing one decides the error. A
                // zero maximum or minimum switches that bound off, except the minimum rating,
                // which is always compared. Example: rating 1500 against a stage minimum of 1600
                // gives RatingLessAllowable, whatever the levels are.
                if (hd.pvpHeroInfo.eloRating < currSubchallenge.eloRating)
                {
                    error = TryJoinPvPPoolResult.JoinPoolResult.RatingLessAllowable;
                }
                else if (currSubchallenge.maxEloRating > 0 && hd.pvpHeroInfo.eloRating > currSubchallenge.maxEloRating)
                {
                    error = TryJoinPvPPoolResult.JoinPoolResult.RatingAboveAllowable;
                }
                else if (currSubchallenge.minPlayerLevel > 0 && hd.level < currSubchallenge.minPlayerLevel)
                {
                    error = TryJoinPvPPoolResult.JoinPoolResult.PlayerLevelLessAllowable;
                }
                else if (currSubchallenge.maxPlayerLevel > 0 && hd.level > currSubchallenge.maxPlayerLevel)
                {
                    error = TryJoinPvPPoolResult.JoinPoolResult.PlayerLevelAboveAllowable;
                }
                else if (currSubchallenge.minClanLevel > 0 && clanLevel < currSubchallenge.minClanLevel)
                {
                    error = TryJoinPvPPoolResult.JoinPoolResult.ClanLevelLessAllowable;
                }
                else if (currSubchallenge.maxClanLevel > 0 && clanLevel > currSubchallenge.maxClanLevel)
                {
                    error = TryJoinPvPPoolResult.JoinPoolResult.ClanLevelAboveAllowable;
                }
                else
                {
                    // Buffed leadership is the base for the percentage thresholds in both unit
                    // checks.
                    var leadership = hd.impacts.getBuffedLeadership(hd.leadership, true);

                    ChallengeUnitFailType failType;
                    uint creatureId;
                    // The allowed-list check runs first, so a stack that is not allowed is
                    // reported even when required units are also missing. Its default case covers
                    // a None fail type, meaning a stack whose creature is not on the list.
                    if (!_checkAvailableUnits(currSubchallenge, hd.activeArmyDescription.stacks, hd.listUpgradeCreatures, leadership, out failType, out creatureId, out neccesaryCount))
                    {
                        switch (failType)
                        {
                            case ChallengeUnitFailType.insufficientLevel:
                                error = TryJoinPvPPoolResult.JoinPoolResult.InsufficientUnitLevel;
                                break;
                            case ChallengeUnitFailType.insufficientStack:
                                error = TryJoinPvPPoolResult.JoinPoolResult.InsufficientStack;
                                break;
                            case ChallengeUnitFailType.insufficientLeadershipPercent:
                                error = TryJoinPvPPoolResult.JoinPoolResult.InsufficientLeadershipPercent;
                                break;
                            default:
                            {
                                error = TryJoinPvPPoolResult.JoinPoolResult.FoundNotAvailableUnits;
                            }
                                break;

                        }
                        // On failure the creature id travels in errorDesc, and the helper has
                        // already set neccesaryCount for stack and leadership failures.
                        errorDesc = creatureId;
                    }
                    else if (!_checkNecessaryUnits(currSubchallenge, hd.activeArmyDescription.stacks, hd.listUpgradeCreatures, leadership, out failType, out creatureId, out neccesaryCount))
                    {
                        switch (failType)
                        {
                            case ChallengeUnitFailType.insufficientLevel:
                                error = TryJoinPvPPoolResult.JoinPoolResult.InsufficientUnitLevel;
                                break;
                            case ChallengeUnitFailType.insufficientStack:
                                error = TryJoinPvPPoolResult.JoinPoolResult.InsufficientStack;
                                break;
                            case ChallengeUnitFailType.insufficientLeadershipPercent:
                                error = TryJoinPvPPoolResult.JoinPoolResult.InsufficientLeadershipPercent;
                                break;
                            default:
                            {
                                error = TryJoinPvPPoolResult.JoinPoolResult.NotFoundNecessaryUnits;
                            }
                            break;
                        }
                        errorDesc = creatureId;
                    }
                    else
                    {
                        // Ok is returned only when all bounds and both unit lists pass.
                        error = TryJoinPvPPoolResult.JoinPoolResult.Ok;
                        result = true;
                    }
                }
            }
            return result;
        }


        /// <summary>
        /// Проверка перечня обязательных юнитов. По умолчанию отсутствует.
        /// Если у игрока отсутствует хотя бы один юнит из перечня жесткого соответствия или он не удовлетворяет требованиям,
        /// такой игрок не может участвовать в Клановом поединке.
        /// </summary>
        private static bool _checkNecessaryUnits(ClanPvPChallenge.Subchallenge ch, 
            List<StackDescription> stacks, UpgradeUnitDataList upgrades,
            uint leadership,
            out ChallengeUnitFailType unitFailType,
            out uint creatureID,
            out uint neccesaryCount)
        {
            // For each required entry, finds a live stack of that creature and tests presence,
            // minimum stack size, leadership share and upgrade level in that order, stopping at
            // the first failure. A null or empty list passes. On success creatureID stays
            // uint.MaxValue.
            bool result = true;
            unitFailType = ChallengeUnitFailType.None;
            creatureID = uint.MaxValue;
            neccesaryCount = 0;

            if (ch.necessaryUnits != null && ch.necessaryUnits.Count > 0)
            {
                foreach (var u in ch.necessaryUnits)
                {
                    // Find returns only the first live stack of the creature, so two stacks of one
                    // creature are not added together when the thresholds are checked.
                    StackDescription st = stacks.Find(s =>
                    {
                        bool res = false;
                        if (s != null && s.creature_id != uint.MaxValue && s.count > 0)
                        {
                            res = s.creature_id == u.unitId;
                        }
                        return res;
                    });

                    //Если нет этого юнита, игрок не проходит проверку
                    if (st == null)
                    {
                        // A missing unit leaves unitFailType at None, which the caller maps to
                        // NotFoundNecessaryUnits.
                        result = false;
                        creatureID = u.unitId;
                        break;
                    }

                    //===> userCreature.count < needData.count
                    if (u.minStack > 0 && st.count < u.minStack)
                    {
                        // The required count reported is the entry's minimum stack size, not how
                        // many more units are needed.
                        result = false;
                        unitFailType = ChallengeUnitFailType.insufficientStack;
                        creatureID = u.unitId;
                        neccesaryCount = (uint)u.minStack;
                        break;
                    }

                    //===> userCreature.getStackLeadership < leadership * (needData.leadershipPercentPercent.Value / 100f)
                    var minLeadership = leadership * (u.minLeadershipPercent / 100.0);
                    if (u.minLeadershipPercent > 0 && st.getStackLeadership() < minLeadership)
                    {
                        result = false;
                        unitFailType = ChallengeUnitFailType.insufficientLeadershipPercent;
                        creatureID = u.unitId;

                        // Total units needed to reach the threshold, rounded up. Example: 250 / 30
                        // per unit = 8.33, so 9 is reported.
                        var deision = (minLeadership/st.getUnitLeadership());
                        neccesaryCount = (uint) Math.Ceiling(deision);
                        break;
                    }

                    //===> userCreature.level < needData.upgradeLevel
                    if (!_checkUnitUpgradeLevel(u.minUpgradeLevel, st.creature_id, upgrades))
                    {
                        result = false;
                        unitFailType = ChallengeUnitFailType.insufficientLevel;
                        creatureID = u.unitId;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        ///  Проверка перечня доступных юнитов. По умолчанию отсутствуют.
        ///  Если задано несколько юнитов, каждый должен удовлетворять требованиям.
        ///  Если все юниты удовлетворяют требованиям, игрок может участвовать в Клановом поединке.
        ///  Если у игрока есть юнит, отсутствующий в перечне мягкого соответствия,
        ///  такой игрок не может участвовать в Клановом поединке.
        /// </summary>
        private static bool _checkAvailableUnits(ClanPvPChallenge.Subchallenge ch,
            List<StackDescription> stacks, UpgradeUnitDataList upgrades,
            uint leadership,
            out ChallengeUnitFailType unitFailType, 
            out uint creatureID,
            out uint neccesaryCount)
        {
            // Walks the army stacks rather than the list, so each live stack must appear on the
            // list and meet that entry's thresholds. A null or empty list means no restriction,
            // and an army with no live stacks also passes.
            bool result = true;
            unitFailType = ChallengeUnitFailType.None;
            creatureID = uint.MaxValue;
            neccesaryCount = 0;
            if (ch.availableUnits != null && ch.availableUnits.Count > 0)
            {
                foreach (var st in stacks)
                {
                    if (st != null && st.creature_id != uint.MaxValue && st.count > 0)
                    {
                        // Find returns the first entry for the creature, so any later duplicate
                        // entry for it is never consulted.
                        var availUnit = ch.availableUnits.Find(u => st.creature_id == u.unitId);

                        //===> unit == null
                        if (availUnit == null)
                        {
                            // A stack whose creature is not on the list leaves unitFailType at
                            // None, and the stack's creature id is reported.
                            result = false;
                            creatureID = st.creature_id;
                            break;
                        }

                        //===> userCreature.count < needData.count
                        if (availUnit.minStack > 0 && st.count < availUnit.minStack)
                        {
                            result = false;
                            unitFailType = ChallengeUnitFailType.insufficientStack;
                            creatureID = availUnit.unitId;
                            neccesaryCount = (uint)availUnit.minStack;
                            break;
                        }

                        //===> userCreature.getStackLeadership < leadership * (needData.leadershipPercentPercent.Value / 100f)
                        var minLeadership = leadership * (availUnit.minLeadershipPercent / 100.0);
                        if (availUnit.minLeadershipPercent > 0 && st.getStackLeadership() < minLeadership)
                        {
                            result = false;
                            unitFailType = ChallengeUnitFailType.insufficientLeadershipPercent;
                            creatureID = availUnit.unitId;
                            var deision = (minLeadership/st.getUnitLeadership());
                            // Example: a threshold of 120 with 50 leadership per unit gives 2.4,
                            // rounded up to 3.
                            neccesaryCount = (uint) Math.Ceiling(deision);
                            break;
                        }

                        //===> userCreature.level < needData.upgradeLevel
                        if (!_checkUnitUpgradeLevel(availUnit.minUpgradeLevel, st.creature_id, upgrades))
                        {
                            // Fails when the creature's upgrade level is below the entry's
                            // minimum, reported as insufficientLevel with the stack's creature id.
                            result = false;
                            unitFailType = ChallengeUnitFailType.insufficientLevel;
                            creatureID = st.creature_id;
                            break;
                        }
                    }
                }
            }
            return result;
        }


        private static bool _checkUnitUpgradeLevel(byte minUpgradeLevel, uint creatureId, UpgradeUnitDataList upgrades)
        {
            // A minimum of zero always passes. Any nonzero minimum fails when there is no upgrade
            // list, so an army without upgrade data cannot meet any level requirement.
            bool result = false;
            if (minUpgradeLevel == 0)
            {
                result = true;
            }
            else if (upgrades != null)
            {
                UInt32 upgradeLevel = upgrades.getCreatureUpgradeLevel(creatureId);
                // Example: a minimum of 2 with a recorded level of 1 gives false, and a level of 2
                // or higher gives true.
                result = upgradeLevel >= minUpgradeLevel;
            }
            return result;
        }

        private static bool _isEqualSubchallengeWinsCount(ClanDescription oldData, ClanDescription newData, ClanPvPChallenge.Subchallenge.IndexNumber indexNumber)
        {
            // A null snapshot counts as zero wins for the stage. Example: old null and new with 0
            // wins compare equal, while new with 3 wins does not.
            int oldWinsCount = 0;
            int newWinsCount = 0;

            if (oldData != null)
            {
                oldWinsCount = oldData.getWinsCountForSubchallenge(indexNumber);
            }

            if (newData != null)
            {
                newWinsCount = newData.getWinsCountForSubchallenge(indexNumber);
            }

            return oldWinsCount == newWinsCount;
        }

	}
}
