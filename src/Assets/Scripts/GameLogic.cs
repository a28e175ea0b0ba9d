/*
 * Holds game-wide enums for scene mode and state, per-user flags including tutorial steps, quest
 * and quest stage states, player, event and PvP parameter indexes, and unit upgrade states, plus a
 * minimal shop action interface. Enums without explicit values are numbered by position, so
 * inserting a member renumbers every later one.
 */
using static Loot.ItemDecl;
using Protocol;
using SharedTypes;

namespace Logic
{
    /// <summary>
    /// Feature_Unknown is 0 and so the default for an unset value; ResetArmyCooldown here is 3,
    /// unrelated to the same-named ItemTypes member, which is 39.
    /// </summary>
    public enum FeatureBuyType
    {
        Feature_Unknown,
        BuyDungeonFriend,
        BuyNodeEntrance,
        ResetArmyCooldown,
        CastleCooldownBooster,
    }

    /// <summary>
    /// run takes no arguments and returns nothing, so an implementation must carry any data it
    /// needs.
    /// </summary>
    public interface IMinishopAction
    {
        void run();
    }

    /// <summary>
    /// Undefined is pinned at 0 in both this enum and SceneState, so a default value reads as
    /// Undefined.
    /// </summary>
    public enum SceneMode
    {
        Undefined = 0,
        Lobby,
        Adventure,
        Battle,
    }

    public enum SceneState
    {
        Undefined = 0,
        Failed,
        Loading,
        Locked,
        Normal,
    }

    /// <summary>
    /// Flags count up from AutoReinforceDisabled at 0, which puts Tutorial_Begin, the first
    /// tutorial flag, at 5.
    /// </summary>
    public enum CustomFlag
    {
        AutoReinforceDisabled, //< deprecated
        AdjustLeadershipInBattles,
        InitiateFacebookAchievmentPosting,
        Stat_OpenArmyManagement, // statistic. send once time for each user
        Stat_CloseArmyManagement,

        // START TUTORIAL
        Tutorial_Begin,
        /// <summary>
        /// Tutorial_Enabled and TutorialArmyDisabled both equal Tutorial_Begin (5), so all three
        /// name the same flag, and Tutorial_Start follows at 6.
        /// </summary>
        Tutorial_Enabled = Tutorial_Begin,
        TutorialArmyDisabled = Tutorial_Begin,
        Tutorial_Start,

        Tutorial_Battle_Select,
        Tutorial_Battle,

        Tutorial_Resourses,
        Tutorial_Quest,

        Tutorial_Quest_Army_Close,
        Tutorial_Quest_Army,
        Tutorial_Quest_Pass,

        Tutorial_Level,
        Tutorial_ItemShop,
        Tutorial_Win,
        Tutorial_FinalPart,

        Tutorial_Close_Equip,

        Tutorial_Quest_2,
        Tutorial_Node,

        Tutorial_Resurrection,

        Tutorial_SpellBook,
        
        Tutorial_Shop,
        Tutorial_Patrol, 

        Tutorial_Close_Kraft,
        Tutorial_Kraft,

        Tutorial_Reinforce,
        Tutorial_Reinforce_Shown,

        Tutorial_PVP,

        Tutorial_Post,

        // Invite Friend
        Tutorial_Invite,
        Tutorial_Invite1,
        Tutorial_Invite2,
        Tutorial_Invite3,

        Tutorial_Equip,

        Tutorial_Map_Node,

        Tutorial_Not_Use,

        Tutorial_Quest_3,

        Tutorial_Shop_2,

        Tutorial_End,

        /// <summary>
        /// Counting on from Tutorial_Start at 6, Tutorial_End comes to 40, and so does
        /// CustomFlag_Count.
        /// </summary>
        CustomFlag_Count = Tutorial_End // not valid
    }

    /// <summary>
    /// QSS_MAX_STATES follows QSS_COMPLETED and equals 4, the number of real stage states.
    /// </summary>
    public enum eQuestStageState
    {
        QSS_INVISIBLE = 0,
        QSS_ENABLED,
        QSS_FAILED,
        QSS_COMPLETED,
        /// maxmimum quest stage status
        QSS_MAX_STATES
    };

    public enum eQuestState
    {
        QUEST_RUNNING = 0,
        QUEST_FAILED,
        QUEST_SUCCEED,
        QUEST_REJECTED,
        ///maximum possible quest status
        QUEST_MAX_STATES,
        /// <summary>
        /// QUEST_ACTIVE aliases QUEST_RUNNING (0); because it is declared after QUEST_MAX_STATES,
        /// it leaves that count at 4.
        /// </summary>
        QUEST_ACTIVE = QUEST_RUNNING
    };

    // characters param
    public enum ePlayerParamType
    {
        GameMoney = 0,
        Experience,
        Level,
        Reputation,
        Gold,
        /// <summary>
        /// Not_use_5 keeps index 5 occupied, so Leadership stays at 6 and MAX_VALUE stays at 15.
        /// </summary>
        Not_use_5,
        Leadership,
        Currency,
        FriendsCount,
        PvP,
        Charisma,
        Crystal,
        SocNetwork,
        Events,
        WarPoints,

        MAX_VALUE
    }

    public enum eEventsParam 
    {
        /// <summary>
        /// Tutorial is the only event parameter, so MAX_VALUE here is 1.
        /// </summary>
        Tutorial,

        MAX_VALUE
    }

    public enum eEventsTutorialParam
    {
        Kraft = 0,
        Equip,
        CreatureBuy,
        Resurect,
        SpellBuy,
        CreatureUpgrade,
        SpellUpgrade,
        Gift,
        Patrol,

        /// <summary>
        /// MAX_VALUE here is 9, one past Patrol at 8.
        /// </summary>
        MAX_VALUE
    }

    public enum ePvPParamType
    {
        Wins = 0,
        Loses,
        TotalBattles,
        Title,

        /// <summary>
        /// With four PvP parameters, MAX_VALUE is 4.
        /// </summary>
        MAX_VALUE
    }

    public enum eSocNetworkParam
    {
        CanInviteFriends = 0,

        MAX_VALUE
    }

    public enum UpgradeUnitState
    {
        AlreadyUpgrade,     // Already upgraded
        Available,          // Available for upgrade
        Unavailable,        // No resurce available [Upgrade]
        Active,             // Hero have another upgrade in progress
        AllUpgradesComplete,// this is max level, no more upgrade available
        Forbidden,          // Upgrade disabled
    }
}
