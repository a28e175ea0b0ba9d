/*
 * Result codes for castle operations, grouped by castle name, castle upgrade, structure build,
 * upgrade and lock state, production, payment and log entries.
 */
namespace SharedTypes
{
    public enum CastleActionState
    {
        UnknownError = -1,
        /// <summary>
        /// Ok is zero, so default(CastleActionState) reads as success rather than UnknownError at
        /// -1.
        /// </summary>
        Ok = 0,

        /// <summary>
        /// Failures count up from 1 implicitly to PlayerLevelTooSmallForBattle at 30; reordering
        /// them changes every later code.
        /// </summary>
        CastleNameIsTooLong,
        CastleNameIsTooShort,

        CastleIsNotUpgradingNow,
        CastleIsUpgradingNow,
        PreviuosStructureNotBuild,
        CastleLevelTooSmall,
        MaxUpgradeLevelAchieved,

        StructureIsNotBuild,
        StructureIsAlreadyBuild,
        StructureIsBuildingNow,
        StructureIsNotBuildingNow,
        StructureIsUpgradingNow,
        StructureIsNotUpgradingNow,
        StructureIsNotLockable,
        StructureIsNotLocked,
        StructureIsAlreadyLocked,
        StructureIsUnlockingNow,
        StructureIsNotUnlockingNow,

        ProductionIsActiveNow,
        ProductionIsNotActiveNow,
        ResourcesNotCollected,
        ResourcesAlreadyCollected,
        CannotProduceResources,

        IncorrectProductionSlot,

        NotEnoughWarPoints,
        NotEnoughMoney,

        LogIdNotFound,
        LogRewardNotAvailable,
        LogCounterattackNotAvailable,

        PlayerLevelTooSmallForBattle,
    }
}
