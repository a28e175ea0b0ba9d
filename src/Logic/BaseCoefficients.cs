/*
 * Holds the game's balance and rule coefficients, read from a storage-folder tree and exposed
 * through properties and lookup methods. init loads that tree from a file, resolves its common and
 * quest subfolders into _common and _quests, runs _initCommonCoefficients, _initQuests and
 * _initStartupData, then drops the folder references; loadFromStorageFolder runs the same chain on
 * a tree it is given. The _init methods read _common and _quests, so _getAllFolders has to succeed
 * first. Text settings are parsed into level and legion coefficient lists, a class damage grid, a
 * patrol matrix and the LootChanceByLvl table. The static getters read a shared instance held
 * elsewhere, not the object they are called on.
 */
using System;
using System.Xml;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using ZENRAVIA.Server.Times;
using SharedTypes;
using DataStructs;
using DataStructs.UpgradeUnit;
using Common.Logger;

using Storage;

using Common;
using SteamDlc;

namespace Logic
{
    public class BaseCoefficients
    {
        /// <summary>
        /// Pairs a value with the inclusive level range [minLevel, maxLevel] it applies to. The
        /// bounds can be set only through setLevels, which keeps minLevel &lt;= maxLevel. Equal
        /// bounds describe a single level, so setLevels(4, 4) is accepted, while setLevels(5, 2)
        /// throws ArgumentException with both numbers in the message. Until setLevels runs, both
        /// bounds are 0.
        /// </summary>
        public class ValueOnLevels<T> where T : struct { 
            /// <summary>
            /// Public and freely writable; only the level bounds are guarded.
            /// </summary>
            public T value;

            public int minLevel {
                get;
                private set;
            }

            public int maxLevel {
                get;
                private set;
            }

            public void setLevels(int min, int max) {
                if (min > max) {
                    throw new System.ArgumentException("Level 'min' value must be less or equal to level 'max' value" + Environment.NewLine
                        + "min=" + min+ ", max=" + max);
                }
                minLevel = min;
                maxLevel = max;
            }
        }

        /// <summary>
        /// Dense lookup from integer level to value, built from a list of ValueOnLevels ranges.
        /// Slot i of _buffer holds the value for level minIndex + i, so a lookup is one subtraction
        /// and one array index. Levels inside the overall span that no range covers hold
        /// default(T).
        /// </summary>
        public class ValuesArray<T> where T : struct
        {
            /// <summary>
            /// Lowest and highest level covered by any input range. Both stay 0 when the
            /// constructor gets an empty list, because it returns before assigning them.
            /// </summary>
            public readonly int minIndex;
            public readonly int maxIndex;
            private T[] _buffer;

            /// <summary>
            /// Shared by every ValuesArray of the same T; reports overlapping input ranges and
            /// out-of-range indexes.
            /// </summary>
            private static readonly Logger _log = Logger.@get(typeof(ValuesArray<T>));

            /// <summary>
            /// Works in three passes: find the overall span, log every pair of overlapping ranges,
            /// then allocate the buffer and copy each range's value into its slots. Ranges are
            /// written in list order, so where two overlap the later one wins; overlap is reported
            /// but not rejected. Example: [1,3]=10 and [6,7]=20 give minIndex 1, maxIndex 7 and a
            /// 7-slot buffer, and levels 4 and 5 return default(T).
            /// </summary>
            public ValuesArray(List<ValueOnLevels<T>> listOfLevels)
            {
                // An empty list leaves the buffer unallocated and both bounds at 0.
                if(listOfLevels.Count == 0) {
                    return;
                }
                
                // Seeding the span with the last range lets the outer loop stop one short of the
                // end. The last range is never index i, but it is still compared as j against
                // every earlier range.
                int minLvl = listOfLevels[listOfLevels.Count-1].minLevel;
                int maxLvl = listOfLevels[listOfLevels.Count-1].maxLevel;
                
                for (int i = 0; i < listOfLevels.Count - 1; ++i) {
                    if (minLvl > listOfLevels[i].minLevel) {
                        minLvl = listOfLevels[i].minLevel;
                    }

                    if (maxLvl < listOfLevels[i].maxLevel) {
                        maxLvl = listOfLevels[i].maxLevel;
                    }

                    // Each unordered pair is checked once, so the cost grows with the square of
                    // the range count. Two ranges intersect in [larger min, smaller max], which is
                    // non-empty when s_min <= s_max. For [1,5] and [4,8] that is [4,5], which gets
                    // logged.
                    for (int j = i+1; j < listOfLevels.Count; ++j) {
                        int s_min = Math.Max(listOfLevels[i].minLevel, listOfLevels[j].minLevel);
                        int s_max = Math.Min(listOfLevels[i].maxLevel, listOfLevels[j].maxLevel);
                        if (s_min <= s_max) {
                            _log.ErrorA(ToString() + ": overlapping interval [{0}, {1}]", s_min, s_max);
                        }
                    }
                }

                minIndex = minLvl;
                maxIndex = maxLvl;
                // The span is inclusive at both ends, hence the +1: levels 1..7 need 7 slots, and
                // a single range [3,3] needs one.
                _buffer = new T[maxIndex-minIndex+1];

                foreach (var levels in listOfLevels) {
                    // Goes through setValue, so each level is mapped by _getArrayIndex; every
                    // level here lies inside the span just computed.
                    for (int i = levels.minLevel; i <= levels.maxLevel; ++i) {
                        setValue(i, levels.value);
                    }
                }
            }

            /// <summary>
            /// An index outside [minIndex, maxIndex] makes _getArrayIndex log an error and return
            /// int.MaxValue. That result is never below the buffer length, so the write is skipped
            /// instead of throwing.
            /// </summary>
            public void setValue(int index, T value) {
                int ai = _getArrayIndex(index);
                if (ai < _buffer.Length) {
                    _buffer[ai] = value;
                }
            }

            /// <summary>t val = getValue(index);</summary>
            public T getValue(int index) {
                // An out-of-range index is logged by _getArrayIndex and answered with default(T)
                // instead of an exception, so callers cannot tell it apart from a stored default
                // value.
                int ai = _getArrayIndex(index);
                if (ai >= _buffer.Length) {
                    return default(T);
                }

                return _buffer[ai];
            }

            /// <summary>if index less basic minIndex, return _buffer[0]. if index more basic maxIndex, return _buffer[_buffer.Length-1]</summary>
            public T getValueSafe(int index) {

                // No slots means there is nothing to clamp to. Out-of-range indexes are handled
                // before _getArrayIndex, so unlike getValue this path does not log them. Example
                // with minIndex 1 and maxIndex 7: index 0 gives the level-1 value, index 9 gives
                // the level-7 value and index 4 gives the level-4 value.
                if (_buffer.Length == 0) {
                    return default(T);
                }
                
                if (index < minIndex) {
                    return _buffer[0];
                }

                if (index > maxIndex) {
                    return _buffer[_buffer.Length - 1];
                }

                int ai = _getArrayIndex(index);
                return _buffer[ai];
            }

            /// <summary>
            /// Turns a level into a zero-based buffer offset; level 5 with minIndex 3 gives 2. For
            /// out-of-range input it returns int.MaxValue as a marker, which fails the ai &lt;
            /// _buffer.Length tests in setValue and getValue.
            /// </summary>
            private int _getArrayIndex(int index) {
                if (index < minIndex || index > maxIndex) {
                    _log.ErrorA(ToString() + ": index {0} is out of range [{1}, {2}]", index, minIndex, maxIndex);
                    return int.MaxValue;
                }

                return index - minIndex;
            }
        }

        #region private

        /// <summary>
        /// Keys and folder names looked up in the loaded storage tree. This file name is appended
        /// directly to the dataPath given to init, so that path must already end with a directory
        /// separator.
        /// </summary>
        const string STR_BASE_COEFF_XML_NAME = "rpg_params.xml";
        const string STR_WALK_SPEED = "walkSpeed";
        const string STR_LEADERSHIP_TO_EXP = "leadershipToExp";
        const string STR_OBSTACLE_CHANCE = "obstacleChance";
        const string STR_MISS_CHANCE = "missChance";
        const string STR_POSITIVE_IMPACT_OBSTACLE_CHANCE = "positiveImpactObstChance";
        const string STR_MAX_CRITICAL_CHANCE = "maxCritChance";
        const string STR_FAVOR_MOD = "favorMod";
        const string STR_SPELL_CRIT_CHANCE = "spellCritChance";
        const string STR_CRITICAL_MOD = "critMod";
        const string STR_HERO_MOD = "heroMod";
        const string STR_MINIMUM_ARMY_STACKS_FOR_RATED_PVP_BATTLE = "minimumArmyStacksForRatedPvPBattle";
        const string STR_SPEEDUP_COEFF = "speedupCoeff";
        const string STR_CRYSTAL_T1_RESURRECT_ITEM = "crystalT1ResurrectItem";
        const string STR_CRYSTAL_T2_RESURRECT_ITEM = "crystalT2ResurrectItem";
        const string STR_CRYSTAL_T3_RESURRECT_ITEM = "crystalT3ResurrectItem";
        const string STR_ATTENUATE_DMG_PER_CELL = "attenuateDamagePerCell";
        const string STR_MAX_PENALTY_DMG = "maxDamagePenalty";
        const string STR_MAX_BATTLE_MOD = "maxBattleMod";
        const string STR_MIN_BATTLE_MOD = "minBattleMod";
        const string STR_ADDINBATTLE_MOD_COEFF = "addinBattleModCoeff";
        const string STR_COEFF_FOR_CALC_DIMPLEFIELD_DMG = "coeffForCalcSimplifiedDamage";

        const string STR_PATROL_MODE_COOLDOWN = "patrolModeCooldown";
        const string STR_PATROL_MODE_BASE_BATTLE_COUNT = "patrolModeBaseBattleCount";
        const string STR_PATROL_MODE_BONUS_BATTLE_COUNT_COEFF = "patrolModeBonusBattleCountCoeff";
        const string STR_PATROL_MODE_HANCE_FIND_TREASURE = "patrolModeChanceFindTreasure";
        const string STR_PATROL_MODE_MAX_RND_COEFF = "patrolModeMaxRndCoeff";
        const string STR_PATROL_MODE_MIN_RND_COEFF = "patrolModeMinRndCoeff";
        const string STR_PATROL_MODE_BALLANCE_COEFF = "patrolBallanceCoeff";

        const string STR_PATROL_MODE_CALCULATOR_TIER2_COEFF = "patrolModeCalculatorTier2Coeff";
        const string STR_PATROL_MODE_CALCULATOR_TIER3_COEFF = "patrolModeCalculatorTier3Coeff";
        const string STR_PATROL_MODE_CALCULATOR_MINRND_COEFF = "patrolModeCalculatorMinRndCoeff";
        const string STR_PATROL_MODE_CALCULATOR_MAXRND_COEFF = "patrolModeCalculatorMaxRndCoeff";
        const string STR_PATROL_MODE_CALCULATOR_REWARD_COEFF = "patrolModeRewardCoeff";
        const string STR_PATROL_MODE_CALCULATOR_MONEY_REWARD = "patrolModeChanceMoneyReward";
        const string STR_PATROL_MODE_CALCULATOR_EXP_REWARD = "patrolModeChanceUnitsReward";

        const string STR_PATROL_MODE_REWARD_ADDMONEY_PER_LVL = "patrolModeRewardAddMoneyPerLvl";
        const string STR_PATROL_MODE_REWARD_ADDMONEY_MIN = "patrolModeRewardAddonMoneyMin";
        const string STR_PATROL_MODE_REWARD_ADDMONEY_MAX = "patrolModeRewardAddonMoneyMax";
        const string STR_PATROL_MODE_REWARD_ADDMONEY_CHANCE = "patrolModeRewardAddonMoneyChance";
        const string STR_PATROL_MODE_REWARD_ADDMONEY_MIN_RND = "patrolModeRewardAddonMoneyMinRnd";
        const string STR_PATROL_MODE_REWARD_ADDMONEY_MAX_RND = "patrolModeRewardAddonMoneyMaxRnd";
        const string STR_PATROL_MODE_REWARD_ADDMONEY_NODECOEFF = "patrolModeRewardAddonMoneyNodeCoeff";
        const string STR_PATROL_BATTLE_COUNT_1 = "patrolModeBtlCont1";
        const string STR_PATROL_BATTLE_COUNT_3 = "patrolModeBtlCont3";
        const string STR_PATROL_BATTLE_COUNT_6 = "patrolModeBtlCont6";
        const string STR_PATROL_BATTLE_COUNT_12 = "patrolModeBtlCont12";
        const string STR_PATROL_BATTLE_COUNT_24 = "patrolModeBtlCont24";
        const string STR_PATROL_MODE_GOLD_MIN_RND_COEFF = "patrolModeFoundGoldMinRndCoeff";
        const string STR_PATROL_MODE_GOLD_MAX_RND_COEFF = "patrolModeFoundGoldMaxRndCoeff";
        const string STR_PATROL_MODE_TREASURE_CANCE = "patrolModeFoundTreasureChance";
        const string STR_PATROL_MODE_TREASURE_CANCE_PER_BATTLE = "patrolModeFoundTreasureChancePerBtl";
        const string STR_PATROL_MODE_TREASURE_CANCE_MAX = "patrolModeFoundTreasureChanceMax";
        const string STR_HOTSPELL_TURNTIMEBONUS_COEFF = "usingSpellTurnTimeBonus";
        const string STR_TUTORIAL_ARMYTEMPLATE = "tutorialArmyTemplateId";
        const string STR_TUTORIAL_FRIEND_ARMYTEMPLATE = "tutorialFriendArmyTemplateId";
        const string STR_TUTORIAL_START_ARMY = "startTutorialArmy";
        const string STR_TUTORIAL_SECOND_ARMY = "secondTutorialArmy";
        const string STR_TUTORIAL_SECOND_MOB_ARMY = "secondTutorialMobArmy";
        const string STR_TUTORIAL_QUEST_PARAM = "tutorialQuestsParam";
        const string STR_TUTORIAL_LOOSER_COMPENSATION_UNIT = "tutorial1BattleLooserCompensationUnit";
        const string STR_RED_BRILLIANT_PARAM = "redBrilliant";
        const string STR_RED_BRILLIANT_MIN_PLAYER_LEVEL = "redBrilliantMinPlayerLevel";
        const string STR_GAME_MONEY_MINISHOP_PARAM = "gameMoneyMiniShop";
        const string STR_BASE_PVE_STEPTIME = "basePVEStepTime";
        const string STR_BASE_PVP_1ST_TURN_TIME = "basePVP1stTurnTime";
        const string STR_BASE_PVP_STEPTIME = "basePVPStepTime";
        const string STR_BASE_PVE_SAVEDTIME_COEFF = "basePVESavedTimeCoeff";
        const string STR_BASE_PVP_SAVEDTIME_COEFF = "basePVPSavedTimeCoeff";
        const string STR_NOT_ACTIVE_PLAYER_ROUND = "notActivePlayerRound";
        const string STR_WARNING_NOT_ACTIVE_PLAYER_ROUND = "warningNotActivePlayerRound";
        const string STR_FRIENDS_DUEL_REWARD_COOLDOWN_SECONDS = "friendsDuelRewardCooldownSeconds";
        const string STR_FRIENDS_DUEL_REWARD_ITEM_ID = "friendsDuelRewardItemId";

        /// <summary>
        /// Folder names: common and quest_params are resolved by _getAllFolders. startupData and
        /// the folders that follow it are children read by _initStartupData.
        /// </summary>
        const string STR_COMMON = "common";
        const string STR_STARTUP_DATA = "startupData";
        const string STR_START_ARMY = "startArmy";
        const string STR_STARTUP_MONEY = "startupMoney";
        const string STR_STARTUP_CRYSTAL = "startupCrystal";
        const string STR_CREATURE_STORE = "creatureStore";
        const string STR_QUEST_PARAMS = "quest_params";

        const string STR_STARTUP_ITEMS = "startupItems";
        const string STR_TUTORIAL_COMPLETE_GIFTS = "tutorial_complete_gifts";
        const string STR_TUTORIAL_COMPLETE_GIFTS_TEGRA_3 = "tutorial_complete_gifts_tegra3";
        const string STR_APVP_START_LEVEL = "apvp_start_level";
        const string STR_APVP_START_GIFTS = "apvp_start_gifts";
        const string STR_APVP_START_CREATURES = "apvp_start_creatures";

        const string STR_TUTORIAL_RESURECT_QUEST_ID = "tutorial_resurect_questId";
        const string STR_TUTORIAL_RESURECT_CREATURES = "tutorial_resurect_creatures";
        const string STR_MAX_REINFORCEMENT_PLAYER_LEVEL = "maxReinforcementPlayerLevel";
        const string STR_KING_REINFORCEMENT_DELAY_MIN = "kingReinforcementDelayMin";
        const string STR_MAX_BUYING_SCROLLS_COUNT = "maxBuyingScrolls";
        const string STR_MAX_BUYING_UNITS_LEADERSHIP_COEFF = "maxBuyingUnitsLeadershipCoeff";

        /// <summary>
        /// Keys of the five rows of the damage-by-class table; _loadDamageByClassTable maps each
        /// one to a fixed row index.
        /// </summary>
        const string STR_WARRIOR_ROW = "warrior_row";
        const string STR_DEFENDER_ROW = "defender_row";
        const string STR_GUNNER_ROW = "gunner_row";
        const string STR_MAGE_ROW = "mage_row";
        const string STR_SUPPORT_ROW = "support_row";

        const string STR_GLOBAL_START_SPELL_COOLDOWN_FOR_PVP = "globalStartSpellCooldownForPvp";
        const string STR_MAX_COUNT_SPELL_USING_PER_ROUND = "maxCountSellUsingPerRound";
        const string STR_GLOBAL_START_FRIEND_SPELL_COOLDOWN = "globalStartFriendSpellCooldown";
        const string STR_GLOBAL_SAME_RACE_EXTRA_BATTLE_REWARD = "sameRaceExtraBattleReward";
        const string STR_REWARD_EXP_BY_LEVEL = "exp_coeff";
        const string STR_PVP_EXP_COEFF = "pvpExpCoeff";
        const string STR_PVP_MONEY_COEFF = "pvpMoneyCoeff";

        const string STR_DIE_CHANCE_TIER1 = "dieChanceT1";
        const string STR_DIE_CHANCE_TIER2 = "dieChanceT2";
        const string STR_DIE_CHANCE_TIER3 = "dieChanceT3";
        const string STR_DIE_MAX_COUNT_COEFF = "dieMaxCountLeadershipPercent";
        const string STR_COST_RESURRECT_COEFF = "dieCostResurrectCoeff";

        const string STR_STOLEN_CREATURES_T1_COUNT_COEFF = "stolenCreatures_T1CountCoeff";
        const string STR_STOLEN_CREATURES_T2_COUNT_COEFF = "stolenCreatures_T2CountCoeff";
        const string STR_STOLEN_CREATURES_T3_COUNT_COEFF = "stolenCreatures_T3CountCoeff";
        const string STR_STOLEN_CREATURES_T1_WEIGHT = "stolenCreatures_T1Weight";
        const string STR_STOLEN_CREATURES_T2_WEIGHT = "stolenCreatures_T2Weight";
        const string STR_STOLEN_CREATURES_T3_WEIGHT = "stolenCreatures_T3Weight";
        const string STR_STOLEN_CREATURES_MIN_LEADER_COEFF = "stolenCreatures_minLeaderCoeff";

        const string INVITE_FRIEND_TIMEOUT = "inviteFriendMsg_deltaTime";
        const string INVITE_FRIEND_COUNT = "inviteFriendMsg_friendCount";

        const string STR_PVP_LEVEL_LIMIT = "PvpLevelLimit";
        const string STR_MIN_PVP_LEVEL = "MinPvPLevel";

        const string STR_PVP_COOL_DOWN_TIME = "PvPCoolDownTime";
        const string STR_PVP_IGNORE_COOL_DOWN_TIME = "PvPIgnoreCoolDownTime";

        const string STR_PVP_SHARE_REWARD = "PvpShareReward";
        const string STR_DANGEON_SHARE_REWARD = "DangeonShareReward";
        const string STR_TUTORIAL_BATTLE_SHARE_REWARD = "TutorialBattleShareReward";

        const string STR_VERY_LOW_PROBABILITY = "veryLowProbability";
        const string STR_LOW_PROBABILITY = "lowProbability";
        const string STR_MODERATE_PROBABILITY = "moderateProbability";
        const string STR_HIGH_PROBABILITY = "highProbability";
        const string STR_VERY_HIGH_PROBABILITY = "veryHighProbability";

        const string AJUST_LEADERSHIP_SUGGESTION_TIMEOUT = "ajustSuggestionTimeout";

        const string STR_FEW_UNITS_IN_STACK = "fewUnitsInStack";
        const string STR_LITTLE_UNITS_IN_STACK = "aLittleUnitsInStack";
        const string STR_GROUP_OF_UNITS_IN_STACK = "aGroupOfUnitsInStack";
        const string STR_MANY_UNITS_IN_STACK = "manyUnitsInStack";

        const string STR_SELL_EQUIPMENT_COEFF = "sellEquipmentCoeff";

        const string STR_ARMY_TIERS_BY_STACK = "armyTiersByStack";

        const string STR_UNAVAILABLE_COLLECTIONS_TO_SHOW = "unavailableCollectionsToShow";

        const string STR_TIMEOUT_DISCONNECT_PLAYER_IN_BATTLE = "timeoutDisconnectPlayerInBattle";

        const string STR_USE_PREDICTION_USER_INTUT_IN_BATTLE = "usePredictionUserInputInBattle";
        const string STR_EXTERNAL_LINK_VALID_TIME = "externalLinkValidTime";

        const string STR_LOOT_CHANCES_FLD = "loot_chances";
        const string STR_LOOT_LVL_LIMIT = "loot_level_limit";

        const string STR_ADVERT_FORM_SHOW_COOLDOWN = "advertFormShowCooldownMinutes";
        const string STR_ADVERT_FORM_SHOW_MIN_LEVEL = "advertFormShowMinLevel";
        const string STR_PAWN_CHANCE_GEN_PAWN_CELL = "pawn_chanceGenPawnCell";

        const string STR_NEED_INTERRUPT_CHAT_LOGIC_AFTER_QUEST_CHANGE_ACTION = "needInterruptChatLogicAfterQuestChangeAction";
        const string STR_IS_2ST_TUTORIAL_BATTLE_WITH_FRIEND = "is2stTutorialBattleWithFriend";
        const string STR_SUBNODE_ARRIVAL_TIME = "subnodeArrivalTime";
        const string UPGRADE_CREATURE_COST_FOLDER = "upgrade_creature_cost";

        const string STR_TACTIC_BOOK_ITEMID = "tactic_book_itemId";

        const string TEXT_EVENT_REQUEST_TIMEOUT = "textEventRequestTimeout";

        const string STR_FRIENDS_MAXFRIENDS = "friends_maxFriends";
        const string STR_FRIENDS_MAXFRIENDREQUESTS = "friends_maxFriendRequests";
        /// <summary>
        /// Indexed by tier cast to int: slots 0, 1 and 2 hold the T1, T2 and T3 item ids, or 0 when
        /// the key is absent.
        /// </summary>
        uint[] _crystalResurrectItems = new uint[3];
        /// <summary>
        /// Damage multiplier grid indexed [caster class, target class], both as ints in 0..4. It is
        /// filled by _loadDamageByClassTable and read by getDamageCoeff.
        /// </summary>
        float[,] _damageByClassTable = new float[5, 5];

        /// <summary>
        /// Dense lists built by _loadCoeffsHelper. The list position is the level or legion, and
        /// gaps hold the paired default constant. A list stays null if its source text is empty or
        /// fails to parse, and its getter then returns the default.
        /// </summary>
        List<float> _creatureCostByLvlCoeffs;
        const float _creatureCostByLvlDefaultCoeff = 1f;
        List<float> _stolenGoldByLegionCoeffs;
        const float _stolenGoldByLegionDefaultCoeff = 0f;
        List<float> _bonusGoldByLegionCoeffs;
        const float _bonusGoldByLegionDefaultCoeff = 0f;

        static readonly Logger _log = Logger.@get(typeof(BaseCoefficients));
        /// <summary>
        /// Separator for the patrol balance rows.
        /// </summary>
        static char[] _splitter = new[] { ';' };

        /// <summary>
        /// Maps a level to its experience-reward multiplier. Each level may appear once, and
        /// getExpRewardCoeffByLvl returns 1 for levels not listed.
        /// </summary>
        Dictionary<int, float> _expRewardCoeffByLvl = new Dictionary<int, float>();
        /// <summary>
        /// Death chance per tier in percent, indexed by tier cast to int and clamped to 0..100 when
        /// loaded.
        /// </summary>
        int[] _dieChance = new int[3];

        /// <summary>
        /// Filled by _initStartupData with Add. Nothing clears these lists, so each load appends to
        /// whatever is already present.
        /// </summary>
        public List<StartupArmyStackDescription> startupCreatureStore = new List<StartupArmyStackDescription>();
        public List<StartupArmyStackDescription> startupArmy = new List<StartupArmyStackDescription>();
        public List<StartupItemDescription> startupItems = new List<StartupItemDescription>();
        public List<StartupItemDescription> tutorialCompleteGifts = new List<StartupItemDescription>();
        public List<StartupItemDescription> tutorialCompleteGiftsTegra3 = new List<StartupItemDescription>();
        public List<StartupItemDescription> aPvPStartGifts = new List<StartupItemDescription>();
        public List<uint> aPvPStartCreatures = new List<uint>();

        public uint tutorialResurectQuestId;
        /// <summary>
        /// Null when any listed creature cannot be resolved; see _loadTutorialResurectCreatures.
        /// </summary>
        public List<ArmyStoreDescription> tutorialResurectCreatures;

        /// <summary>
        /// Maps an external link id to its validity in seconds (configured hours * 3600).
        /// </summary>
        public Dictionary<int, int> externalLinkValidTime = new Dictionary<int, int>();

        /// <summary>
        /// Tier value for each army stack position 0..4, stored as the integer value of
        /// Units.UnitTir.
        /// </summary>
        int[] _tiers_by_stack = new int[5];

        public readonly AsyncPvpArenaList asyncPvpArenaList = new AsyncPvpArenaList();
        /// <summary>
        /// These defaults apply until _initCommonCoefficients assigns the values through the
        /// validating setters below.
        /// </summary>
        int _asyncPvPDelayBeforJoin = 30;
        int _asyncPvPLostBattlesLifeTime = 15;
        public readonly SimpleCastleCoeff simpleCastleCoeff = new SimpleCastleCoeff();
        
        #endregion


        public BaseCoefficients()
        {
            isInit = false;
        }

        /// <summary>
        /// Full load from disk in a fixed order. It reads the file into _folderData, resolves the
        /// common and quest folders, runs the three _init steps, then releases the folder
        /// references whether the steps succeeded or failed. A second call after a successful one
        /// is refused and returns false without touching loaded data. An exception other than
        /// ArgumentException thrown inside a step is not caught here and escapes init.
        /// </summary>
        public bool init(string dataPath)
        {
            _log.Assert(!isInit, "Instance class 'BaseCoefficients' already inited.");
            if (isInit) {
                _log.Error("Instance class 'BaseCoefficients' already inited.");
                return false;
            }

            string baseCoeffXmlPath = dataPath + STR_BASE_COEFF_XML_NAME;

            _log.Info("Init BaseCoeff begin ...");

            // On failure _loadFromXml has already reset _folderData to null, so there is nothing
            // to clear.
            if (!_loadFromXml(baseCoeffXmlPath)) {
                return false;
            }
            
            
            _log.Info("Loading data from '{0}'", baseCoeffXmlPath);

            
            // A missing folder is logged by _getFolderSafe. The references are cleared so a
            // partially resolved tree is not kept.
            if (!_getAllFolders()) {
                _clearAllFolders();
                return false;
            }

            // &= is used instead of && so every step runs even after one fails, and each failure
            // gets its own log entry naming the step.
            bool res = true;
            res &= _checkError(_initCommonCoefficients, "_initCommonCoefficients");
            res &= _checkError(_initQuests, "_initQuests");
            res &= _checkError(_initStartupData, "_initStartupData");

            // The tree is not needed after parsing, because every value has been copied into
            // fields and properties. Later reads go through those members.
            _clearAllFolders();

            if (res) {
                _log.Info("Init BaseCoeff succesfully");
            }

            // isInit becomes true only when all three steps succeeded. After a failure it stays
            // false, so init may be called again.
            isInit = res;

            return isInit;
        }

        /// <summary>
        /// Runs one loading step and logs the given name when the step returns false. Exceptions
        /// from f are not caught here.
        /// </summary>
        bool _checkError(Func<bool> f, string name) {

            _log.Assert(null != f, "function can't be null");

            if (!f()) {
                _log.Error("Error loading data, function name - '{0}'", name);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Looks up a direct child folder of _folderData. On a miss fld is null, the name is logged
        /// and false is returned.
        /// </summary>
        bool _getFolderSafe(out CStorageFolder fld, string name) {
            _log.Assert(null != _folderData, "Folder data is null");

            fld = _folderData.GetFolder(name);
            if (null != fld) {
                return true;
            }
            _log.Error("Folder name '{0}' not found.", name);
            return false;

        }

        bool _getAllFolders() {
            
            // Uses &= so both lookups run and both missing names are reported in one pass.
            bool res = true;
            res &= _getFolderSafe(out _common, STR_COMMON);
            res &= _getFolderSafe(out _quests, STR_QUEST_PARAMS);

            return res;
        }

        /// <summary>
        /// Drops the storage tree and both subfolders. After this the _init methods cannot run
        /// again without reloading.
        /// </summary>
        void _clearAllFolders() {
            _common = null;
            _quests = null;
            _folderData = null;
        }

        CStorageFolder _common;
        CStorageFolder _quests;
        CStorageFolder _folderData;

        /// <summary>
        /// Set only by init; loadFromStorageFolder leaves it unchanged.
        /// </summary>
        public bool isInit { get; private set; }

        /// <summary>скорость передвижения юнитов по гексам, в гексах/сек</summary>
        public float walkSpeed { get; private set; }
        /// <summary>
        /// Clamped to at least 0 by _initCommonCoefficients.
        /// </summary>
        public float leadershipToExp { get; private set; }
        /// <summary>шанс попадания по юниту за препятствие</summary>
        public float obstacleChance { get; private set; }
        /// <summary>шанс промаха юнита</summary>
        public float missChance { get; private set; }
        public float positiveImpactObstChance { get; private set; }
        /// <summary>максимально возможный шанс критического попадания</summary>
        public float maxCritChance { get; private set; }
        public float favorMod { get; private set; }
        /// <summary>шанс критического попадания заклинания</summary>
        public float spellCritChance { get; private set; }
        /// <summary>модификатор критического попадания</summary>
        public float critMod { get; private set; }
        public float heroMod { get; private set; }
        /// <summary>minimum army stacks count for rated PvP battle</summary>
        public int minimumArmyStacksForRatedPvPBattle { get; private set; }
        public float speedupCoeff { get; private set; }
        /// <summary>gets crystal resurrect item by tier</summary>
        public uint getCrystalResurrectItem(Units.UnitTir tier) { return _crystalResurrectItems[(int)tier]; }
        /// <summary>
        /// Fractions in [float.Epsilon, 1]. The configured value is divided by 100 and clamped by
        /// _correctRange, so 25 becomes 0.25, 150 becomes 1 and 0 becomes float.Epsilon.
        /// </summary>
        public float attenuateDamagePerCellCoeff { get; private set; }
        public float maxDamagePenaltyCoeff { get; private set; }
        /// <summary>
        /// Defaults to 8 when startupData has no apvp_start_level entry.
        /// </summary>
        public uint aPvPStartLevel { get; private set; }
        /// <summary>
        /// Контент лицензии
        /// </summary>
        public ReadOnlyCollection<uint> premiumLicenseShopContent { get; private set; }
        /// <summary>
        /// Время спустя которое игроку предлагается купить полную версию
        /// </summary>
        public int premiumLicenseOfferFirstRemindTime { get; private set; }

        public int premiumLicenseOfferSecondRemindTime { get; private set; }

        public int premiumLicenseOfferThirdRemindTime { get; private set; }

        /// <summary>
        /// Предмеч полного бустера
        /// </summary>
        public uint fullBoosterItemId { get; private set; }
        /// <summary>
        /// Стартовое количество голда
        /// </summary>
        public float startupMoney { get; private set; }
        /// <summary>
        /// Стартовое количество кристалов
        /// </summary>
        public float startupCrystal { get; private set; }
        public float maxBattleMod { get; private set; }
        public float minBattleMod { get; private set; }
        public float addinBattleModCoeff { get; private set; }

        /// <summary>
        /// Какой по счету раунд пойдет совсем не активной игре
        /// forfeit the right to the battle
        /// </summary>
        public int notActivePlayerRound { get; private set; }
        /// <summary>
        /// На каком раунде будет предупреждение
        /// warning for passivness
        /// </summary>
        public int warnNotActivePlayerRound { get; private set; }
        /// <summary>
        /// Коэффициент опыта для прокачки юнитов tier1
        /// </summary>
        public float expTier1Mult { get; private set; }
        /// <summary>
        /// Коэффициент опыта для прокачки юнитов tier2
        /// </summary>
        public float expTier2Mult { get; private set; }
        /// <summary>
        /// Коэффициент опыта для прокачки юнитов tier3
        /// </summary>
        public float expTier3Mult { get; private set; }

        /// <summary>
        /// Maps T1, T2 and T3 to their multipliers. Any other tier is logged and gets the neutral
        /// factor 1.
        /// </summary>
        public float getExpTierMult(Units.UnitTir tier) {
            float k = 1f;
            switch (tier) {
                case Units.UnitTir.T1:
                    k = expTier1Mult;
                    break;
                case Units.UnitTir.T2:
                    k = expTier2Mult;
                    break;
                case Units.UnitTir.T3:
                    k = expTier3Mult;
                    break;
                default:
                    _log.Error("BaseCoefficients.getExpTierMult(): Unknown 'UnitTier' = {0}", tier);
                    break;
            }

            return k;
        }

        /// <summary>
        /// Read as a float and rounded with Math.Round, which rounds halves to the even neighbour:
        /// 2.5 gives 2 and 3.5 gives 4.
        /// </summary>
        public int noExpForOpponentLevelBelow { get; private set; }
        public float expLevelDeltaMultChange { get; private set; }
        public float expLevelCorrectorFirstLevel_Multipler { get; private set; }
        /// <summary>
        /// keypoint 1 level
        /// </summary>
        public uint expLevelCorrectorKeypoint_Level { get; private set; }
        /// <summary>
        /// keypoint 1 Multipler
        /// </summary>
        public float expLevelCorrectorKeypoint_Multipler { get; private set; }
        /// <summary>
        /// Коэффициент опыта который получат выжившие юниты
        /// </summary>
        public float expSurvivedArmyRatio { get; private set; }
        /// <summary>
        /// Read through the float helper and widened to double, so it carries only float precision.
        /// </summary>
        public double leadershipToGold { get; private set; }
        public int friendsDuelRewardCooldownSeconds { get; private set; }
        public uint friendsDuelRewardItemId { get; private set; }
        public float coeffForCalcSimplifiedDamage { get; private set; }

        /// <summary>
        /// In seconds: the configured minutes times 60, truncated toward zero. 2.5 gives 150 and
        /// 0.01 gives 0.
        /// </summary>
        public int patrolModeCooldown { get; private set; }
        public float patrolModeMinRndCoeff { get; private set; }
        public float patrolModeMaxRndCoeff { get; private set; }
        /// <summary>
        /// Column i holds the numbers from the key patrolBallanceCoeff_{i+1}; see
        /// _loadPatrolModeBallanceCoeff.
        /// </summary>
        public SharedTypes.Matrix5x5<float> patrolModeBallanceCoeff { get; private set; }

        public float patrolModeCalculatorTier2Coeff { get; private set; }
        public float patrolModeCalculatorTier3Coeff { get; private set; }
        public float patrolModeCalculatorMinRndCoeff { get; private set; }
        public float patrolModeCalculatorMaxRndCoeff { get; private set; }
        public float patrolModeRewardCoeff { get; private set; }
        public float patrolModeChanceMoneyReward { get; private set; }
        public float patrolModeChanceExpReward { get; private set; }
        /// <summary>
        /// Not read from configuration. It is the probability left after the money and exp reward
        /// chances, so 0.3 and 0.2 leave 0.5.
        /// </summary>
        public float patrolModeChanceUnitsReward { get; private set; }
        public uint patrolModeRewardAddMoneyPerLvl { get; private set; }
        public uint patrolModeRewardAddonMoneyMin { get; private set; }
        public uint patrolModeRewardAddonMoneyMax { get; private set; }        
        public float patrolModeRewardAddonMoneyNodeCoeff { get; private set; }
        /// <summary>
        /// Defaults when absent: 2, 4, 7, 14 and 25 for the 1, 3, 6, 12 and 24 keys.
        /// </summary>
        public uint patrolModeBtlCont1 { get; private set; }
        public uint patrolModeBtlCont3 { get; private set; }
        public uint patrolModeBtlCont6 { get; private set; }
        public uint patrolModeBtlCont12 { get; private set; }
        public uint patrolModeBtlCont24 { get; private set; }
        public float patrolModeFoundGoldMinRndCoeff { get; private set; }
        public float patrolModeFoundGoldMaxRndCoeff { get; private set; }
        public int patrolModeFoundTreasureChance { get; private set; }
        public int patrolModeFoundTreasureChancePerBtl { get; private set; }
        public int patrolModeFoundTreasureChanceMax { get; private set; }
        
        /// <summary>
        /// uint.MaxValue when the key is absent. The static getters also map a configured 0 to
        /// uint.MaxValue.
        /// </summary>
        public uint patrolCreaturesOneHoursLootTableId { get; private set; }
        public uint patrolCreaturesThreeHoursLootTableId { get; private set; }
        public uint patrolCreaturesSixHoursLootTableId { get; private set; }
        public uint patrolCreaturesTwelveHoursLootTableId { get; private set; }
        public uint patrolCreaturesDayLootTableId { get; private set; }

        public uint patrolItemsOneHoursLootTableId { get; private set; }
        public uint patrolItemsThreeHoursLootTableId { get; private set; }
        public uint patrolItemsSixHoursLootTableId { get; private set; }
        public uint patrolItemsTwelveHoursLootTableId { get; private set; }
        public uint patrolItemsDayLootTableId { get; private set; }

        public float usingSpellTurnTimeBonus { get; private set; }
        public uint tutorialArmyTemplateId { get; private set; }
        public uint tutorialFriendArmyTemplateId { get; private set; }
        public uint tutorial1BattleLooserCompensationUnit { get; private set; }
        /// <summary> Количество раундов за которые еще сохраняем армию при побеге противника </summary>
        public uint roundNumSaveArmyIfEnemyEscape { get; private set; }
        /// <summary>
        /// Default to 1, 0.35 and 0.65 when the keys are absent.
        /// </summary>
        public uint roundNumToUseEscapeEloMultiplier1 { get; private set; }
        public double escapeEloMultiplier1 { get; private set; }
        public double escapeEloMultiplier2 { get; private set; }
        /// <summary>
        /// Read with _getData, so each of these five keys is required, and a missing one aborts
        /// _initCommonCoefficients.
        /// </summary>
        public float basePVEStepTime { get; private set; }
        public float basePVP1stTurnTime { get; private set; }
        public float basePVPStepTime { get; private set; }
        public float basePVESavedTimeCoeff { get; private set; }
        public float basePVPSavedTimeCoeff { get; private set; }

        /// <summary>
        /// Default to 7 and 24.
        /// </summary>
        public int maxReinforcementPlayerLevel { get; private set; }
        public int kingReinforcementDelayMin { get; private set; }
        
        /// <summary>
        /// A configured value of 0 or less, or an absent key, becomes int.MaxValue, so a per-round
        /// count compared against it does not reach the limit.
        /// </summary>
        public int maxCountSellUsingPerRound { get; private set; }
        /// <summary>
        /// Raised to 0 when a negative value is configured; an absent key means 0.
        /// </summary>
        public int globalStartSpellCooldownForPvp { get; private set; }
        public int globalStartFriendSpellCooldown { get; private set; }
        public float pvpLoseGoodMatchmakingEnemyLosesRatio { get; private set; }
        public float pvpLoseAvrMatchmakingEnemyLosesRatio { get; private set; }
        public float pvpPredictRatingInc1 { get; private set; }
        public float pvpPredictRatingInc2 { get; private set; }
        // params for mini-shop
        public int maxBuyingScrolls { get; private set; }
        public int maxBuyingUnitsLeadershipCoeff { get; private set; }

        public float pvpExpCoeff { get; private set; }
        public float pvpMoneyCoeff { get; private set; }

        public QuestsParams questsParams { get; private set; }

        public float sameRaceExtraBattleReward { get; private set; }
        /// <summary>
        /// True for any non-zero integer under packArmyStacks. An absent key reads as 0, which
        /// gives false.
        /// </summary>
        public bool packArmyStacks { get; private set; }
        /// <summary>
        /// -1 when absent.
        /// </summary>
        public int armyResetCooldownItemId { get; private set; }
        public int dungeonRequestCooldownHours { get; private set; }
        /// <summary>
        /// Unlike its neighbours this setter is public, so code outside the loader can change the
        /// value after load. It defaults to 100.
        /// </summary>
        public int dungeonMaxFriendsCooldownCount { get; set; }

        public int maxReceivedGiftsCount { get; private set; }
        public int maxReceivedDungeonRequestsCount { get; private set; }

        public int maxReceivedExternalLinkClicks { get; private set; }
        
        /// <summary>
        /// Each defaults to 1 when its key is absent.
        /// </summary>
        public float veryLowProbability { get; private set; }
        public float lowProbability { get; private set; }
        public float moderateProbability { get; private set; }
        public float highProbability { get; private set; }
        public float veryHighProbability { get; private set; }

        /// <summary>
        /// Each defaults to 1 when its key is absent.
        /// </summary>
        public int fewUnitsInStack { get; private set; }
        public int aLittleUnitsInStack { get; private set; }
        public int aGroupOfUnitsInStack { get; private set; }
        public int manyUnitsInStack { get; private set; }

        /// <summary>
        /// With allTiers, T3 is returned whatever the position. Otherwise positions 0..4 read the
        /// configured tier table, and any other position, negatives included, gets
        /// Units.UnitTir.MAX_VAL as an out-of-range marker.
        /// </summary>
        public Units.UnitTir getTierByStack(int stackOrder, bool allTiers) {
            if (allTiers) {
                return Units.UnitTir.T3;
            }

            if (stackOrder >= 0 && stackOrder < _tiers_by_stack.Length) {
                return (Units.UnitTir)_tiers_by_stack[stackOrder];
            }

            return Units.UnitTir.MAX_VAL;
        }

        /// <summary>
        /// Uses the class enums' integer values as grid indexes. A value outside 0..4 on either
        /// side gives a neutral 1.0 instead of an index error.
        /// </summary>
        public float getDamageCoeff(Units.UnitClass caster, Units.UnitClass target) {
            if ((int)caster >= 0 && (int)caster < 5 && (int)target >= 0 && (int)target < 5) {
                return _damageByClassTable[(int)caster, (int)target];
            } else {
                return 1.0f;
            }
        }

        /// <summary>
        /// Null when the configured army has no known creature or fails validation; see the
        /// matching _load methods.
        /// </summary>
        public List<SharedTypes.StackDescription> firstTutorialArmyDescription { get; private set; }
        public List<SharedTypes.StackDescription> secondTutorialArmyDescription { get; private set; }
        public List<SharedTypes.StackDescription> secondTutorialMobArmy { get; private set; }

        /// <summary>
        /// Null when the configured folder is absent; see _loadUInt32List.
        /// </summary>
        public List<uint> redBrilliantCrystallList { get; private set; }
        public int redBrilliantMinPlayerLevel { get; private set; }

        public DateTime defaultLastPayTime { get; private set; }
        /// <summary>
        /// Конвертированное значение defaultLastPayTime в int32
        /// </summary>
        public int defaultLastPayUnixTime {
            // Recomputed from defaultLastPayTime on every read.
            get { return TimeManager.convertDateTimeToUnixTime(defaultLastPayTime); }
        }
        public List<uint> gameMoneyMiniShopList { get; private set; }

        public bool is2stTutorialBattleWithFriend { get; private set; }
        public float subnodeArrivalTime { get; private set; }

        /// armyGen
        public double armyGenUnitsInStackMultMin { get; private set; }
        public double armyGenUnitsInStackMultMax { get; private set; }

        /// <summary>
        /// Levels missing from the exp_coeff table get the neutral factor 1.
        /// </summary>
        public float getExpRewardCoeffByLvl(int level) {
            float coeff;
            if (_expRewardCoeffByLvl.TryGetValue(level, out coeff)) {
                return coeff;
            }

            return 1f;
        }

        /// <summary>
        /// Indexes the per-tier array by the tier's integer value. The stored values are already
        /// clamped to 0..100.
        /// </summary>
        public int getDieChance(Units.UnitTir tier) {
            return _dieChance[(int)tier];
        }
        /// <summary> сколько процентов погибнет от общего лидерства армии, от 1 до 100 по умолчанию 10 </summary>
        public int dieMaxCountLeadershipPercent { get; private set; }
        /// <summary> сколько процентов от цены надо платить для воскрешения одного юнита игроку по умолчанию 50 </summary>
        public int dieCostResurrectCoeff { get; private set; }

        /// <summary>
        /// The count coefficients are clamped to [float.Epsilon, 1], with 0 left as is. The weights
        /// and minLeaderCoeff are stored without checks. See _loadStolenCreaturesCoeff.
        /// </summary>
        public float stolenCreatures_T1CountCoeff { get; private set; }
        public float stolenCreatures_T2CountCoeff { get; private set; }
        public float stolenCreatures_T3CountCoeff { get; private set; }
        public float stolenCreatures_T1Weight { get; private set; }
        public float stolenCreatures_T2Weight { get; private set; }
        public float stolenCreatures_T3Weight { get; private set; }
        public float stolenCreatures_minLeaderCoeff { get; private set; }
        public uint inviteFriendMsg_friendCount { get; private set; }
        /// <summary>
        /// Default to 2 and 10 when absent.
        /// </summary>
        public double inviteFriendMsg_deltaTime { get; private set; }

        public int PvpLevelLimit { get; private set; }
        public int minPvPLevel { get; private set; }
        public int pvpCoolDownTime { get; private set; }
        public int pvpIgnoreCoolDownTime { get; private set; }
        public float ajustSuggestionTimeout { get; private set; }
        public int pvpShareReward { get; private set; }
        public int tutorialBattleShareReward { get; private set; }
        public float timeoutActivateRequestAskCollectionComponent { get; private set; }
        public uint limitCountOfRequestAskCollectionComponent { get; private set; }
        public uint limitCountOfAcceptedRequestCollectionComponent { get; private set; }
        public uint giveCollectionItem_RewardItemId { get; private set; }

        public int dangeonShareReward { get; private set; }

        public bool loot_giveLootIfLoose_Pvp { get; private set; }
        public bool loot_giveLootIfLoose_Pve { get; private set; }

        /// <summary>
        /// Required keys, read with _getData.
        /// </summary>
        public float loot_countLootMoneyCoeffMin { get; private set; }
        public float loot_countLootMoneyCoeffMax { get; private set; }

        /// <summary>
        /// When its text is empty or fails validation, every roll made through it succeeds.
        /// </summary>
        public LootChanceByLvl lootChanceByLvl { get; private set; }
        public uint lootLevelLimit { get; private set; }
        public float penaltyNextRaitedPvpOfEscape { get; private set; }
        public uint penaltyPvPMaxMinutes { get; private set; }
        public uint penaltyPvPAddMinutes { get; private set; }
        public uint penaltyPvPDecreaseMinutes { get; private set; }
        public uint penaltyPvPDecreasePeriodMinutes { get; private set; }
        public float penaltyNextAsyncPvpOfEscape { get; private set; }

        /// <summary>Limit count of collections to show unavailable</summary>
        public uint unavailableCollectionsToShow { get; private set; }
        /// <summary> выкинуть игрока из боя если он недоступен N=timeoutDisconnectPlayerInBattle сек.</summary>
        public float timeoutDisconnectPlayerInBattle { get; private set; }
        /// <summary> Выкл/Вкл обработку предиктивного ввода в бою при проигрывании/перемотке журнала боя</summary>
        public bool usePredictionUserInputInBattle { get; private set; }
        public float sellEquipmentCoeff { get; private set; }
        public uint advertFormShowCooldownMinutes { get; private set; }
        /// Минимальный для Лорда уровень
        public uint advertFormShowMinLevel { get; private set; }


        /// <summary>шанс появления пешки в пустой клетке</summary>
        public int pawn_chanceGenPawnCell { get; private set; }

        /// <summary>
        /// Флаг - необходимо ли прерывать работу логики чата после изменения квеста с помощью действия (эффекта) добавленного в чате
        /// </summary>
        public bool needInterruptChatLogicAfterQuestChangeAction { get; private set; }

        /// Предметы
        /// <summary> book itemId (used for convert books to spells) </summary>
        public uint tacticBookItemId { get; private set; }
        public uint upgradeCreatureItemId_Tier1 { get; private set; }
        public uint upgradeCreatureItemId_Tier2 { get; private set; }
        public uint upgradeCreatureItemId_Tier3 { get; private set; }

        /// Настройки морали армии
        /// <summary> Для Tier N Минимально допустимый показатель морали/мотивации юнитов, % </summary>
        public float minCreatureMoral_Tier1 { get; private set; }
        public float minCreatureMoral_Tier2 { get; private set; }
        public float minCreatureMoral_Tier3 { get; private set; }
        /// <summary> Для Tier N Максимально допустимый показатель морали/мотивации юнитов, % </summary>
        public float maxCreatureMoral_Tier1 { get; private set; }
        public float maxCreatureMoral_Tier2 { get; private set; }
        public float maxCreatureMoral_Tier3 { get; private set; }
        /// <summary> Для Tier N Период восстановления мотивации юниов, минуты </summary>
        public int restoreCreatureMoralPeriodMinutes_Tier1 { get; private set; }
        public int restoreCreatureMoralPeriodMinutes_Tier2 { get; private set; }
        public int restoreCreatureMoralPeriodMinutes_Tier3 { get; private set; }

        /// <summary> Для Tier N Размер затрат на увеличение обеспеченности качественной пищей юнитов </summary>
        public int feedCreatureMoralCost_Tier1 { get; private set; }
        public int feedCreatureMoralCost_Tier2 { get; private set; }
        public int feedCreatureMoralCost_Tier3 { get; private set; }
        /// <summary> Для Tier N Увеличение морали за одну единицу лидерства стека, % </summary>
        public float increaseCreatureStackLeadershipMoral_Tier1 { get; private set; }
        public float increaseCreatureStackLeadershipMoral_Tier2 { get; private set; }
        public float increaseCreatureStackLeadershipMoral_Tier3 { get; private set; }
        /// <summary> Периодичность обновления мораль/мотивации юнитов, минуты </summary>
        public int updateCreatureMoralPeriodMinutes { get; private set; }

        /// <summary> Retrieves patrol mode creature loot table id for used length</summary>
        public static uint getPatrolCreatureLootTableIdByLength(PatrolModeLength length) {
            // Reads the instance held by the current GameCore session, not the object it is called
            // on. Unknown or unmatched lengths give uint.MaxValue, and a configured 0 is treated
            // the same way, so callers only need to test for uint.MaxValue.
            uint result = uint.MaxValue;
            BaseCoefficients bc = GameCore.getSession().baseCoefficients;
            switch (length) {
                case PatrolModeLength.Unknown: result = uint.MaxValue;                                break;
                case PatrolModeLength.OneHour: result = bc.patrolCreaturesOneHoursLootTableId;        break;
                case PatrolModeLength.ThreeHours: result = bc.patrolCreaturesThreeHoursLootTableId;   break;
                case PatrolModeLength.SixHours: result = bc.patrolCreaturesSixHoursLootTableId;       break;
                case PatrolModeLength.TwelveHours: result = bc.patrolCreaturesTwelveHoursLootTableId; break;
                case PatrolModeLength.Day: result = bc.patrolCreaturesDayLootTableId;                 break;
            }

            if (0 == result) {
                result = uint.MaxValue;
            }
            return result;
        }

        /// <summary> Retrieves patrol mode items loot table id for used length</summary>
        public static uint getPatrolItemsLootTableIdByLength(PatrolModeLength length) {
            // Same mapping as the creature variant, applied to the item loot table ids, including
            // the rule that 0 becomes uint.MaxValue.
            uint result = uint.MaxValue;
            BaseCoefficients bc = GameCore.getSession().baseCoefficients;
            switch (length) {
                case PatrolModeLength.Unknown: result = uint.MaxValue; break;
                case PatrolModeLength.OneHour: result = bc.patrolItemsOneHoursLootTableId; break;
                case PatrolModeLength.ThreeHours: result = bc.patrolItemsThreeHoursLootTableId; break;
                case PatrolModeLength.SixHours: result = bc.patrolItemsSixHoursLootTableId; break;
                case PatrolModeLength.TwelveHours: result = bc.patrolItemsTwelveHoursLootTableId; break;
                case PatrolModeLength.Day: result = bc.patrolItemsDayLootTableId; break;
            }
            if (0 == result) {
                result = uint.MaxValue;
            }
            return result;
        }
        /// <summary> Retrieves upgrade creature itemId for used tier</summary>
        public static uint getUpgradeCreatureItemIdByTier(Units.UnitTir tier) {
            // Reads the instance returned by BattleLogic.getBaseCoefficients. Tiers other than T1,
            // T2 and T3 give uint.MaxValue, which is also the load default for unconfigured ids.
            uint result = uint.MaxValue;
            BaseCoefficients bc = BattleLogic1.BattleLogic.getBaseCoefficients();
            switch (tier) {
                case Units.UnitTir.T1: result = bc.upgradeCreatureItemId_Tier1; break;
                case Units.UnitTir.T2: result = bc.upgradeCreatureItemId_Tier2; break;
                case Units.UnitTir.T3: result = bc.upgradeCreatureItemId_Tier3; break;
            }
            return result;
        }

        /// Настройки морали армии
        /// <summary> Get min moral for used tier Минимально допустимый показатель морали/мотивации юнитов, % </summary>
        public static float getMinCreatureMoralByTier(Units.UnitTir tier) {
            // Reads the instance from BattleLogic.getBaseCoefficients. Tiers other than T1..T3
            // give 0.
            float result = 0f;
            BaseCoefficients bc = BattleLogic1.BattleLogic.getBaseCoefficients();
            switch (tier) {
                case Units.UnitTir.T1: result = bc.minCreatureMoral_Tier1; break;
                case Units.UnitTir.T2: result = bc.minCreatureMoral_Tier2; break;
                case Units.UnitTir.T3: result = bc.minCreatureMoral_Tier3; break;
            }
            return result;
        }
        /// <summary> Get max moral for used tier Максимально допустимый показатель морали/мотивации юнитов, % </summary>
        public static float getMaxCreatureMoralByTier(Units.UnitTir tier, float maxModifier) {
            // The modifier is added after the switch, so an unmatched tier returns the modifier
            // alone. Base 80 with maxModifier 10 gives 90.
            float result = 0f;
            BaseCoefficients bc = BattleLogic1.BattleLogic.getBaseCoefficients();
            switch (tier) {
                case Units.UnitTir.T1: result = bc.maxCreatureMoral_Tier1; break;
                case Units.UnitTir.T2: result = bc.maxCreatureMoral_Tier2; break;
                case Units.UnitTir.T3: result = bc.maxCreatureMoral_Tier3; break;
            }
            return result + maxModifier;
        }
        /// <summary> Get restore moral period for used tier Период восстановления мотивации юниов, минуты </summary>
        public static int getRestoreCreatureMoralPeriodByTier(Units.UnitTir tier, float timeModifier) {
            
            // Scales the base period by (1 + timeModifier) and truncates. 60 minutes with 0.25
            // gives 75, and with -0.5 gives 30. A base of 7 with 0.1 gives 7.7, which is cut to 7.
            // Unmatched tiers give 0.
            int result = 0;
            BaseCoefficients bc = BattleLogic1.BattleLogic.getBaseCoefficients();
            switch (tier) {
                case Units.UnitTir.T1: result = bc.restoreCreatureMoralPeriodMinutes_Tier1; break;
                case Units.UnitTir.T2: result = bc.restoreCreatureMoralPeriodMinutes_Tier2; break;
                case Units.UnitTir.T3: result = bc.restoreCreatureMoralPeriodMinutes_Tier3; break;
            }
            return (int)(result * (1d + timeModifier));
        }
        /// <summary> Get feed creature moral cost for used tier Размер затрат на увеличение обеспеченности качественной пищей юнитов </summary>
        public static int getFeedCreatureMoralCostByTier(Units.UnitTir tier) {
            // Tiers other than T1..T3 give 0. The loaded costs default to 1.
            int result = 0;
            BaseCoefficients bc = BattleLogic1.BattleLogic.getBaseCoefficients();
            switch (tier) {
                case Units.UnitTir.T1: result = bc.feedCreatureMoralCost_Tier1; break;
                case Units.UnitTir.T2: result = bc.feedCreatureMoralCost_Tier2; break;
                case Units.UnitTir.T3: result = bc.feedCreatureMoralCost_Tier3; break;
            }
            return result;
        }
        /// <summary> Get feed increase creature stack leadership moral for used tier Увеличение морали за одну единицу лидерства стека, % </summary>
        public static float getIncreaseCreatureStackLeadershipMoralByTier(Units.UnitTir tier) {
            // Tiers other than T1..T3 give 0.
            float result = 0f;
            BaseCoefficients bc = BattleLogic1.BattleLogic.getBaseCoefficients();
            switch (tier) {
                case Units.UnitTir.T1: result = bc.increaseCreatureStackLeadershipMoral_Tier1; break;
                case Units.UnitTir.T2: result = bc.increaseCreatureStackLeadershipMoral_Tier2; break;
                case Units.UnitTir.T3: result = bc.increaseCreatureStackLeadershipMoral_Tier3; break;
            }
            return result;
        }
        public int textEventTimeout { get; private set; }

        /// <summary>
        /// In seconds: the configured minutes times 60, so the default 15 becomes 900.
        /// </summary>
        public int asyncPvPCacheLifeTime { get; private set; }

        /// <summary>
        /// A negative value throws ArgumentException. During loading, _initCommonCoefficients
        /// catches it and reports a failed load.
        /// </summary>
        public int asyncPvPDelayBeforJoin {
            get { 
                return _asyncPvPDelayBeforJoin; 
            }
            private set {
                if (value < 0) {
                    throw new ArgumentException("Async PvP Сache Life Time must be non-negative", "asyncPvPDelayBeforJoin");
                }
                _asyncPvPDelayBeforJoin = value;
            }
        }
        /// <summary>
        /// Same guard as asyncPvPDelayBeforJoin: a negative value throws ArgumentException, which
        /// turns into a failed load.
        /// </summary>
        public int asyncPvPLostBattlesLifeTime {
            get {
                return _asyncPvPLostBattlesLifeTime; 
            }
            private set {
                if (value < 0) {
                    throw new ArgumentException("Async PvP Lost Battles Life Time must be non-negative", "asyncPvPLostBattlesLifeTime");
                }
                _asyncPvPLostBattlesLifeTime = value;
            }
        }

        public double aPvpKillWallMinCoeff { get; private set; }
        public double aPvpKillWallMaxCoeff { get; private set; }
        public double aPvpKillWallLvlCoeff { get; private set; }
        public double aPvpKillTowerMinCoeff { get; private set; }
        public double aPvpKillTowerMaxCoeff { get; private set; }
        public double aPvpKillTowerLvlCoeff { get; private set; }
        public double aPvpKillOtherMinCoeff { get; private set; }
        public double aPvpKillOtherMaxCoeff { get; private set; }
        public double aPvpKillOtherDeltaLvlCoeff { get; private set; }
        public double aPvpWinBattleMinCoeff { get; private set; }
        public double aPvpWinBattleMaxCoeff { get; private set; }
        public double aPvpWinBattleDeltaLvlCoeff { get; private set; }
        public int aPvpDeltaLevelBound { get; private set; }
        public uint lootWarpointItemId { get; private set; }

        /// <summary>
        /// Both default to 24 when absent.
        /// </summary>
        public double rubyLifeTime { get; private set; }
        public double rubyCooldownTime { get; private set; }

        /// <summary> Gold reward coefficients </summary>
        public float battleReward_Gold_CoeffForKilledCreature { get; private set; }
        public float battleReward_Gold_EloDiffCoeff { get; private set; }
        public float battleReward_Gold_EloDiffMin { get; private set; }
        public float battleReward_Gold_AsyncPvpCoeff { get; private set; }
        public uint battleReward_Gold_StolenGoldLimitDefenderAPvp { get; private set; }

        /// <summary>
        /// The list index is the level itself. Level 0 and levels at or past the list length get
        /// the default 1. Example: the text '1:1.2 3:1.5' builds [1, 1.2, 1, 1.5], so level 2 gets
        /// the gap default 1, level 3 gets 1.5 and level 4 gets 1.
        /// </summary>
        public float getCreatureCostByLvlCoeff(uint level) {
            float result = _creatureCostByLvlDefaultCoeff;
            if (null != _creatureCostByLvlCoeffs && _creatureCostByLvlCoeffs.Count > 0 && level > 0 && level < _creatureCostByLvlCoeffs.Count) {
                result = _creatureCostByLvlCoeffs[(int)level];
            }
            return result;
        }

        /// <summary>
        /// A parse failure is logged as fatal but does not fail the load. The list stays null and
        /// the getter falls back to its default.
        /// </summary>
        void _loadCreatureCostByLvlCoeffs(string table, string tableName) {
            _creatureCostByLvlCoeffs = _loadCoeffsHelper(table, _creatureCostByLvlDefaultCoeff);
            if (null == _creatureCostByLvlCoeffs) {
                _log.FatalA("_loadCreatureCostByLvlCoeffs(): Error while parse table name = '{0}'", tableName);
            }
        }

        /// <summary>
        /// The legion is used directly as the list index, and unlike the level lookup, index 0 is
        /// allowed. Outside 0..Count-1, or with no list, the default 0 is returned.
        /// </summary>
        public float getStolenGoldByLegionCoeff(int legion) {
            float result = _stolenGoldByLegionDefaultCoeff;
            if (null != _stolenGoldByLegionCoeffs && _stolenGoldByLegionCoeffs.Count > 0 && legion < _stolenGoldByLegionCoeffs.Count && legion >= 0) {
                result = _stolenGoldByLegionCoeffs[legion];
            }
            return result;
        }

        void _loadStolenGoldByLegionCoeffs(string table, string tableName) {
            _stolenGoldByLegionCoeffs = _loadCoeffsHelper(table, _stolenGoldByLegionDefaultCoeff);
            if (null == _stolenGoldByLegionCoeffs) {
                _log.FatalA("_loadStolenGoldByLegionCoeffs(): Error while parse table name = '{0}'", tableName);
            }
        }

        /// <summary>
        /// Same lookup rules as getStolenGoldByLegionCoeff, applied to the legion bonus list.
        /// </summary>
        public float getLegionBonusGoldCoeff(int legion) {
            float result = _bonusGoldByLegionDefaultCoeff;
            if (null != _bonusGoldByLegionCoeffs && _bonusGoldByLegionCoeffs.Count > 0 && legion < _bonusGoldByLegionCoeffs.Count && legion >= 0) {
                result = _bonusGoldByLegionCoeffs[legion];
            }
            return result;
        }

        void _loadBonusGoldByLegionCoeffs(string table, string tableName) {
            _bonusGoldByLegionCoeffs = _loadCoeffsHelper(table, _bonusGoldByLegionDefaultCoeff);
            if (null == _bonusGoldByLegionCoeffs) {
                _log.FatalA("_loadBonusGoldByLegionCoeffs(): Error while parse table name = '{0}'", tableName);
            }
        }

        /// <summary>
        /// Parses space-separated 'key:value' pairs into a list indexed by key. Items without
        /// exactly one colon, or with a non-numeric key, are skipped silently. A repeated key is
        /// logged and the first value kept. A value that does not parse makes the whole call return
        /// null. Keys with no entry become defaultCoeff, so the list runs from 0 to the highest
        /// key. Empty text, or text with no usable pair, also returns null.
        /// </summary>
        List<float> _loadCoeffsHelper(string table, float defaultCoeff) {
            List<float> result = null;
            if (!string.IsNullOrEmpty(table)) {
                string[] arr_item_sp = table.Split(' ');
                if (null != arr_item_sp && arr_item_sp.Length > 0) {
                    Dictionary<uint, float> values = new Dictionary<uint, float>(arr_item_sp.Length);
                    foreach (var item in arr_item_sp) {
                        // A run of spaces produces empty items here, which fail the two-part check
                        // and are skipped.
                        string[] k_v = item.Trim().Split(':');
                        if (null != k_v && k_v.Length == 2) {
                            uint lvl = 0;
                            if (uint.TryParse(k_v[0].Trim(), out lvl)) {
                                if (values.ContainsKey(lvl)) {
                                    _log.FatalA("BaseCoefficients._loadCoeffsHelper(): table='{0}' already contains data for value={1}", table, lvl);
                                } else {
                                    float coeff = 1f;
                                    try {
                                        // XmlConvert parses with a culture-independent format, so
                                        // '.' is the decimal separator whatever the server locale.
                                        coeff = System.Xml.XmlConvert.ToSingle(k_v[1].Trim());
                                    } catch (Exception exc) {
                                        _log.FatalA("BaseCoefficients._loadCoeffsHelper(): Can't parse string2Single, table='{0}', item='{1}', exception message= {2}",
                                            table, item, exc.Message);
                                        return null;
                                    }
                                    values.Add(lvl, coeff);
                                }
                            }
                        }
                    }
                    if (values.Count == 0) {
                        result = null;
                    } else {
                        result = new List<float>();
                        uint i = 0;
                        // Walks keys upward from 0, removing entries as they are found, and stops
                        // once all are used. With keys 1 and 3 this gives four slots, and slots 0
                        // and 2 get defaultCoeff.
                        while (values.Count > 0) {
                            float coeff;
                            if (values.TryGetValue(i, out coeff)) {
                                values.Remove(i);
                            } else {
                                coeff = defaultCoeff;
                            }
                            result.Add(coeff);
                            ++i;
                        }
                    }
                }
            }
            return result;
        }

        public uint rePickApvpOpponentItemId { get; private set; }

        #region Clan parameters
        /// <summary>
        /// Clan settings. Each has a default in _initCommonCoefficients, and the item ids default
        /// to uint.MaxValue.
        /// </summary>
        public uint clan_createItemId { get; private set; }
        public uint clan_renameItemId { get; private set; }
        public uint clan_minPlayerLevel { get; private set; }
        public int clan_maxMembersCount { get; private set; }
        public int clan_fullNameSymbolsMaxCount { get; private set; }
        public int clan_fullNameSymbolsMinCount { get; private set; }
        public int clan_shortNameSymbolsMaxCount { get; private set; }
        public int clan_shortNameSymbolsMinCount { get; private set; }
        public double clan_defaultRating { get; private set; }
        public int clan_maxLengthMsgOfTheDay { get; private set; }
        public int clan_topSize { get; private set; }
        public int clan_topUpdateTimeout { get; private set; }
        /// <summary> Количество разрешенных клику на кнопку (пригласить в клан) приглашений за один таймаут на стороне клиента </summary>
        public int clan_inviteCountPerTimeout { get; private set; }
        /// <summary> Время жизни запроса игрока приходящего из клиента на сервер (секунды) </summary>
        public int clan_inviteRequestTimeout { get; private set; }
        /// <summary> Время жизни ответа о результате запроса игрока приходящего с сервера на клиент (секунды) </summary>
        public int clan_inviteAnswerTimeout { get; private set; }
        public string clan_shortNamePrefix { get; private set; }
        public string clan_shortNameSuffix { get; private set; }
        public int clan_infoUpdateTimeout { get; private set; }
        public int clan_serverWeekTimeout { get; private set; }
        public int clan_startTimeForWeekTimeout { get; private set; }
        public uint clan_itemIdBuyPoints { get; private set; }
        public uint clan_maxDonateItemsCount { get; private set; }
        public uint clan_pointsLimitPerItemForDonate { get; private set; }
        public float clan_coeff1CalcPointsPerItemForDonate { get; private set; }
        public float clan_coeff2CalcPointsPerItemForDonate { get; private set; }
        public ClanLevelTable clanLevelTable { get; private set; }

        #endregion Clan parameters

        public float leadershipGarrison { get; private set; }
        public uint inactiveTurnCountAutoBattle { get; private set; }
        public uint escapeFromRaitedPvpKillStackCount { get; private set; }
        public uint actorRowLimit { get; private set; }

        public uint powerRune_itemId { get; private set; }
        public uint powerRune_minUserLevel { get; private set; }
        public uint powerRune_freqOffer { get; private set; }
        public uint powerRune_minArmyPower { get; private set; }

        public const int powerRune_buyItemsCount = 1;

        public int buyCrystal_startLotForNovice { get; private set; }
        public int buyCrystal_lotCountForNovice { get; private set; }
        public int buyCrystal_startLotForRegular { get; private set; }
        public int buyCrystal_lotCountForRegular { get; private set; }
        public int buyCrystal_lotPackForRegular { get; private set; }

        public float questHintTimeout { get; private set; }

        public int friends_maxFriends { get; private set; }
        public int friends_maxFriendRequests { get; private set; }

        public DlcContainer steamDlcContainer { get; private set; }

        /// <summary>
        /// Loads from an already-built tree instead of a file. &amp;&amp; stops at the first
        /// failing step, so later steps are skipped and their values keep what they had. Unlike
        /// init, it leaves isInit unchanged and keeps the folder references afterwards. A null
        /// folder is only logged here before the steps run.
        /// </summary>
        public bool loadFromStorageFolder(CStorageFolder _baseCoeff) {
            _folderData = _baseCoeff;
            
            if (null == _folderData) {
                _log.Error("Invalid _folderData in load base coefficients");
            }

            return _getAllFolders() && _initCommonCoefficients() && _initQuests() && _initStartupData();
        }

        /// <summary>
        /// Replaces questsParams with a fresh object on each call. A false result from Deserialize
        /// is logged and returned.
        /// </summary>
        bool _initQuests() {
            questsParams = new QuestsParams();
            bool res = questsParams.Deserialize(_quests);

            if (!res) {
                _log.Error("Quests params not loaded");
            }

            return res;
        }

        /// <summary>
        /// Reads the startupData folder under common. Each child of the army, store and gift
        /// folders is expected to be a folder with an id and, where used, tag and count entries.
        /// Any exception is caught, logged and turned into false, and entries appended before the
        /// failure stay in the lists.
        /// </summary>
        bool _initStartupData() {
            try {
                CStorageFolder startup = _common.GetFolder(STR_STARTUP_DATA);
                // Read first, so they stay set even if a later folder fails.
                startupMoney = startup.GetItemAsFloat(STR_STARTUP_MONEY);
                startupCrystal = startup.GetItemAsFloat(STR_STARTUP_CRYSTAL);

                CStorageFolder armyRoot = startup.GetFolder(STR_START_ARMY);
                foreach (CStorageItem item in armyRoot.Items) {
                    CStorageFolder fld = item as CStorageFolder;
                    string tag = fld.GetItemAsString("tag");
                    uint id = fld.GetItemAsUInt("id");

                    StartupArmyStackDescription armyStackDesc = new StartupArmyStackDescription { stackId = id, tag = tag };
                    startupArmy.Add(armyStackDesc);
                }

                CStorageFolder creatureStore = startup.GetFolder(STR_CREATURE_STORE);
                foreach (CStorageItem item in creatureStore.Items) {
                    CStorageFolder fld = item as CStorageFolder;
                    string tag = fld.GetItemAsString("tag");
                    uint id = fld.GetItemAsUInt("id");
                    uint count = fld.GetItemAsUInt("count");

                    StartupArmyStackDescription armyStackDesc = new StartupArmyStackDescription { stackId = id, tag = tag, count = count };
                    startupCreatureStore.Add(armyStackDesc);
                }

                CStorageFolder storeFld = startup.GetFolder(STR_STARTUP_ITEMS);
                foreach (CStorageItem item in storeFld.Items) {
                    CStorageFolder fld = item as CStorageFolder;
                    uint id = fld.GetItemAsUInt("id");
                    uint count = fld.GetItemAsUInt("count");

                    StartupItemDescription itemDesc = new StartupItemDescription { itemId = id, count = count };
                    startupItems.Add(itemDesc);
                }

                CStorageFolder tutorialGiftsFld = startup.GetFolder(STR_TUTORIAL_COMPLETE_GIFTS);
                foreach (CStorageItem item in tutorialGiftsFld.Items) {
                    CStorageFolder fld = item as CStorageFolder;
                    uint id = fld.GetItemAsUInt("id");
                    uint count = fld.GetItemAsUInt("count");

                    StartupItemDescription itemDesc = new StartupItemDescription { itemId = id, count = count };
                    tutorialCompleteGifts.Add(itemDesc);
                }

                CStorageFolder tutorialGiftsFldTegra3 = startup.GetFolder(STR_TUTORIAL_COMPLETE_GIFTS_TEGRA_3);
                foreach (CStorageItem item in tutorialGiftsFldTegra3.Items) {
                    CStorageFolder fld = item as CStorageFolder;
                    uint id = fld.GetItemAsUInt("id");
                    uint count = fld.GetItemAsUInt("count");

                    StartupItemDescription itemDesc = new StartupItemDescription {itemId = id, count = count};
                    tutorialCompleteGiftsTegra3.Add(itemDesc);
                }

                aPvPStartLevel = startup.GetItemAsUInt(STR_APVP_START_LEVEL, 8U);
                CStorageFolder aPvPStartGiftsFld = startup.GetFolder(STR_APVP_START_GIFTS);
                foreach (CStorageItem item in aPvPStartGiftsFld.Items) {
                    CStorageFolder fld = item as CStorageFolder;
                    uint id = fld.GetItemAsUInt("id");
                    uint count = fld.GetItemAsUInt("count");

                    StartupItemDescription itemDesc = new StartupItemDescription { itemId = id, count = count };
                    aPvPStartGifts.Add(itemDesc);
                }
                CStorageFolder aPvPStartCreaturesFld = startup.GetFolder(STR_APVP_START_CREATURES);
                // Here each child is a plain value, not a folder. Its string is a creature
                // shortcut, resolved to the creature uid.
                foreach (CStorageItem item in aPvPStartCreaturesFld.Items) {
                    string tag = item.asString();
                    uint id = ArmyUnit.getDescByShortcut(tag).uid;
                    aPvPStartCreatures.Add(id);
                }
            } catch (System.Exception e) {
                _log.ErrorA("_initStartupData init failed " + e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads every scalar setting and table under common. Only ArgumentException is caught
        /// here. It covers required keys missing through _getData and the negative-value checks in
        /// the async PvP setters. The NotImplementedException thrown for bad tables or failed
        /// sub-loaders, and parse exceptions from XmlConvert or int.Parse, reach the caller. A
        /// false return also comes from the explicit checks on the cache lifetime and the simple
        /// castle data.
        /// </summary>
        bool _initCommonCoefficients() {
            try {
                // Upgrade cost data is handed to UpgradeUnitManager first, before any coefficient
                // of this class is read.
                UpgradeUnitManager.loadUpgradeCreatureData(_common.GetFolder(UPGRADE_CREATURE_COST_FOLDER));
                // Lower bounds are enforced at load: walkSpeed is at least 1 and leadershipToExp
                // at least 0, so a configured walk speed of 0.5 becomes 1.
                walkSpeed = Math.Max(1f, _getData(_common, STR_WALK_SPEED));
                leadershipToExp = Math.Max(0f, _getData(_common, STR_LEADERSHIP_TO_EXP));

                obstacleChance = _getData(_common, STR_OBSTACLE_CHANCE);
                missChance = _getData(_common, STR_MISS_CHANCE);
                positiveImpactObstChance = _getData(_common, STR_POSITIVE_IMPACT_OBSTACLE_CHANCE);
                maxCritChance = _getData(_common, STR_MAX_CRITICAL_CHANCE);

                favorMod = _getData(_common, STR_FAVOR_MOD);
                spellCritChance = _getData(_common, STR_SPELL_CRIT_CHANCE);
                critMod = _getData(_common, STR_CRITICAL_MOD);
                heroMod = _getData(_common, STR_HERO_MOD);
                // GetItemAsInt with a default falls back when the key is absent, whereas _getData
                // throws for a missing key.
                minimumArmyStacksForRatedPvPBattle = _common.GetItemAsInt(
                    STR_MINIMUM_ARMY_STACKS_FOR_RATED_PVP_BATTLE, 3);

                speedupCoeff = _getData(_common, STR_SPEEDUP_COEFF);

                // The slot order must match the tier integer values used by
                // getCrystalResurrectItem.
                _crystalResurrectItems[0] = _common.GetItemAsUInt(STR_CRYSTAL_T1_RESURRECT_ITEM, 0);
                _crystalResurrectItems[1] = _common.GetItemAsUInt(STR_CRYSTAL_T2_RESURRECT_ITEM, 0);
                _crystalResurrectItems[2] = _common.GetItemAsUInt(STR_CRYSTAL_T3_RESURRECT_ITEM, 0);

                // Configured in percent, then divided by 100 and kept within [float.Epsilon, 1].
                attenuateDamagePerCellCoeff = _correctRange(_getData(_common, STR_ATTENUATE_DMG_PER_CELL) / 100);
                maxDamagePenaltyCoeff = _correctRange(_getData(_common, STR_MAX_PENALTY_DMG) / 100);

                maxBattleMod = _getData(_common, STR_MAX_BATTLE_MOD);
                minBattleMod = _getData(_common, STR_MIN_BATTLE_MOD);
                addinBattleModCoeff = _getData(_common, STR_ADDINBATTLE_MOD_COEFF);

                // Default to 3 and 2.
                notActivePlayerRound = _common.GetItemAsInt(STR_NOT_ACTIVE_PLAYER_ROUND, 3);
                warnNotActivePlayerRound = _common.GetItemAsInt(STR_WARNING_NOT_ACTIVE_PLAYER_ROUND, 2);
                coeffForCalcSimplifiedDamage = _getData(_common, STR_COEFF_FOR_CALC_DIMPLEFIELD_DMG);

                float coonldownMinutes = _getData(_common, STR_PATROL_MODE_COOLDOWN);
                patrolModeCooldown = (int)(coonldownMinutes * 60f);
                patrolModeMaxRndCoeff = _getData(_common, STR_PATROL_MODE_MAX_RND_COEFF);
                patrolModeMinRndCoeff = _getData(_common, STR_PATROL_MODE_MIN_RND_COEFF);

                _loadPatrolModeBallanceCoeff();

                patrolModeCalculatorTier2Coeff = _getData(_common, STR_PATROL_MODE_CALCULATOR_TIER2_COEFF);
                patrolModeCalculatorTier3Coeff = _getData(_common, STR_PATROL_MODE_CALCULATOR_TIER3_COEFF);
                patrolModeCalculatorMinRndCoeff = _getData(_common, STR_PATROL_MODE_CALCULATOR_MINRND_COEFF);
                patrolModeCalculatorMaxRndCoeff = _getData(_common, STR_PATROL_MODE_CALCULATOR_MAXRND_COEFF);

                patrolModeRewardCoeff = _getData(_common, STR_PATROL_MODE_CALCULATOR_REWARD_COEFF);
                patrolModeChanceMoneyReward = _getData(_common, STR_PATROL_MODE_CALCULATOR_MONEY_REWARD);
                patrolModeChanceExpReward = _getData(_common, STR_PATROL_MODE_CALCULATOR_EXP_REWARD);
                patrolModeChanceUnitsReward = 1f - patrolModeChanceMoneyReward - patrolModeChanceExpReward;

                patrolModeRewardAddMoneyPerLvl = _common.GetItemAsUInt(STR_PATROL_MODE_REWARD_ADDMONEY_PER_LVL, 10);
                patrolModeRewardAddonMoneyMin = _common.GetItemAsUInt(STR_PATROL_MODE_REWARD_ADDMONEY_MIN, 30);
                patrolModeRewardAddonMoneyMax = _common.GetItemAsUInt(STR_PATROL_MODE_REWARD_ADDMONEY_MAX, 100);
                patrolModeRewardAddonMoneyNodeCoeff = _getData(_common, STR_PATROL_MODE_REWARD_ADDMONEY_NODECOEFF);
                patrolModeBtlCont1 = _common.GetItemAsUInt(STR_PATROL_BATTLE_COUNT_1, 2);
                patrolModeBtlCont3 = _common.GetItemAsUInt(STR_PATROL_BATTLE_COUNT_3, 4);
                patrolModeBtlCont6 = _common.GetItemAsUInt(STR_PATROL_BATTLE_COUNT_6, 7);
                patrolModeBtlCont12 = _common.GetItemAsUInt(STR_PATROL_BATTLE_COUNT_12, 14);
                patrolModeBtlCont24 = _common.GetItemAsUInt(STR_PATROL_BATTLE_COUNT_24, 25);

                // Default to 0.3 and 0.6.
                patrolModeFoundGoldMinRndCoeff = _common.GetItemAsFloat(STR_PATROL_MODE_GOLD_MIN_RND_COEFF, .3f);
                patrolModeFoundGoldMaxRndCoeff = _common.GetItemAsFloat(STR_PATROL_MODE_GOLD_MAX_RND_COEFF, .6f);

                // Default to 15, 1 and 50.
                patrolModeFoundTreasureChance = _common.GetItemAsInt(STR_PATROL_MODE_TREASURE_CANCE, 15);
                patrolModeFoundTreasureChancePerBtl = _common.GetItemAsInt(STR_PATROL_MODE_TREASURE_CANCE_PER_BATTLE, 1);
                patrolModeFoundTreasureChanceMax = _common.GetItemAsInt(STR_PATROL_MODE_TREASURE_CANCE_MAX, 50);

                // Absent keys default to uint.MaxValue.
                patrolCreaturesDayLootTableId = _common.GetItemAsUInt("patrolCreaturesDayLootTableId", uint.MaxValue);
                patrolCreaturesOneHoursLootTableId = _common.GetItemAsUInt("patrolCreaturesOneHoursLootTableId", uint.MaxValue);
                patrolCreaturesSixHoursLootTableId = _common.GetItemAsUInt("patrolCreaturesSixHoursLootTableId", uint.MaxValue);
                patrolCreaturesThreeHoursLootTableId = _common.GetItemAsUInt("patrolCreaturesThreeHoursLootTableId", uint.MaxValue);
                patrolCreaturesTwelveHoursLootTableId = _common.GetItemAsUInt("patrolCreaturesTwelveHoursLootTableId", uint.MaxValue);

                patrolItemsDayLootTableId = _common.GetItemAsUInt("patrolItemsDayLootTableId", uint.MaxValue);
                patrolItemsOneHoursLootTableId = _common.GetItemAsUInt("patrolItemsOneHoursLootTableId", uint.MaxValue);
                patrolItemsSixHoursLootTableId = _common.GetItemAsUInt("patrolItemsSixHoursLootTableId", uint.MaxValue);
                patrolItemsThreeHoursLootTableId = _common.GetItemAsUInt("patrolItemsThreeHoursLootTableId", uint.MaxValue);
                patrolItemsTwelveHoursLootTableId = _common.GetItemAsUInt("patrolItemsTwelveHoursLootTableId", uint.MaxValue);
                usingSpellTurnTimeBonus = _getData(_common, STR_HOTSPELL_TURNTIMEBONUS_COEFF);
                tutorialArmyTemplateId = _common.GetItemAsUInt(STR_TUTORIAL_ARMYTEMPLATE, 0);
                tutorialFriendArmyTemplateId = _common.GetItemAsUInt(STR_TUTORIAL_FRIEND_ARMYTEMPLATE, 0);
                tutorial1BattleLooserCompensationUnit = _common.GetItemAsUInt(STR_TUTORIAL_LOOSER_COMPENSATION_UNIT, 1711575639U);

                roundNumSaveArmyIfEnemyEscape = _common.GetItemAsUInt("roundNumSaveArmyIfEnemyEscape", 1U);
                roundNumToUseEscapeEloMultiplier1 = _common.GetItemAsUInt("roundNumToUseEscapeEloMultiplier1", 1U);
                escapeEloMultiplier1 = _common.GetItemAsDouble("escapeEloMultiplier1", 0.35);
                escapeEloMultiplier2 = _common.GetItemAsDouble("escapeEloMultiplier2", 0.65);

                basePVEStepTime = _getData(_common, STR_BASE_PVE_STEPTIME);
                basePVP1stTurnTime = _getData(_common, STR_BASE_PVP_1ST_TURN_TIME);
                basePVPStepTime = _getData(_common, STR_BASE_PVP_STEPTIME);
                basePVESavedTimeCoeff = _getData(_common, STR_BASE_PVE_SAVEDTIME_COEFF);
                basePVPSavedTimeCoeff = _getData(_common, STR_BASE_PVP_SAVEDTIME_COEFF);

                expTier1Mult = _getData(_common, "expTier1Mult");
                expTier2Mult = _getData(_common, "expTier2Mult");
                expTier3Mult = _getData(_common, "expTier3Mult");

                // Math.Round rounds halves to the even neighbour before the cast.
                noExpForOpponentLevelBelow = (int)Math.Round(_getData(_common, "noExpForOpponentLevelBelow"));
                expLevelDeltaMultChange = _getData(_common, "expLevelDeltaMultChange");
                expLevelCorrectorFirstLevel_Multipler = _getData(_common, "expLevelCorrectorFirstLevel_Multipler");
                expLevelCorrectorKeypoint_Level = (uint)Math.Round(_getData(_common, "expLevelCorrectorKeypoint_Level"));
                expLevelCorrectorKeypoint_Multipler = _getData(_common, "expLevelCorrectorKeypoint_Multipler");

                expSurvivedArmyRatio = _getData(_common, "expSurvivedArmyRatio");
                leadershipToGold = _getData(_common, "leadershipToGold");
                friendsDuelRewardCooldownSeconds = (int)Math.Round(_getData(_common, STR_FRIENDS_DUEL_REWARD_COOLDOWN_SECONDS));
                friendsDuelRewardItemId = _common.GetItemAsUInt(STR_FRIENDS_DUEL_REWARD_ITEM_ID, 550038208U);

                maxReinforcementPlayerLevel = _common.GetItemAsInt(STR_MAX_REINFORCEMENT_PLAYER_LEVEL, 7);
                kingReinforcementDelayMin = _common.GetItemAsInt(STR_KING_REINFORCEMENT_DELAY_MIN, 24);
               
                pvpLoseGoodMatchmakingEnemyLosesRatio = _common.GetItemAsFloat("pvpLoseGoodMatchmakingEnemyLosesRatio", .7f);
                pvpLoseAvrMatchmakingEnemyLosesRatio = _common.GetItemAsFloat("pvpLoseAvrMatchmakingEnemyLosesRatio", .5f);

                pvpPredictRatingInc1 = _common.GetItemAsFloat("pvpPredictRatingInc1");
                pvpPredictRatingInc2 = _common.GetItemAsFloat("pvpPredictRatingInc2");

                pvpExpCoeff = _common.GetItemAsFloat(STR_PVP_EXP_COEFF, 1f);
                pvpMoneyCoeff = _common.GetItemAsFloat(STR_PVP_MONEY_COEFF, 1f);

                veryHighProbability = _common.GetItemAsFloat(STR_VERY_HIGH_PROBABILITY, 1f);
                highProbability = _common.GetItemAsFloat(STR_HIGH_PROBABILITY, 1f);
                moderateProbability = _common.GetItemAsFloat(STR_MODERATE_PROBABILITY, 1f);
                lowProbability = _common.GetItemAsFloat(STR_LOW_PROBABILITY, 1f);
                veryLowProbability = _common.GetItemAsFloat(STR_VERY_LOW_PROBABILITY, 1f);
                
                ajustSuggestionTimeout = _common.GetItemAsFloat(AJUST_LEADERSHIP_SUGGESTION_TIMEOUT, 60f);

                sellEquipmentCoeff = _common.GetItemAsFloat(STR_SELL_EQUIPMENT_COEFF, 1f);

                fewUnitsInStack = _common.GetItemAsInt(STR_FEW_UNITS_IN_STACK, 1);
                aLittleUnitsInStack = _common.GetItemAsInt(STR_LITTLE_UNITS_IN_STACK, 1);
                aGroupOfUnitsInStack = _common.GetItemAsInt(STR_GROUP_OF_UNITS_IN_STACK, 1);
                manyUnitsInStack = _common.GetItemAsInt(STR_MANY_UNITS_IN_STACK, 1);

                advertFormShowCooldownMinutes = _common.GetItemAsUInt(STR_ADVERT_FORM_SHOW_COOLDOWN, 0U);
                advertFormShowMinLevel = _common.GetItemAsUInt(STR_ADVERT_FORM_SHOW_MIN_LEVEL, 3U);

                maxBuyingScrolls = _common.GetItemAsInt(STR_MAX_BUYING_SCROLLS_COUNT, 25);
                maxBuyingUnitsLeadershipCoeff = _common.GetItemAsInt(STR_MAX_BUYING_UNITS_LEADERSHIP_COEFF, 3);

                // Zero or negative means no limit, represented as int.MaxValue.
                maxCountSellUsingPerRound = _common.GetItemAsInt(STR_MAX_COUNT_SPELL_USING_PER_ROUND, 0);
                if (maxCountSellUsingPerRound <= 0) {
                    maxCountSellUsingPerRound = int.MaxValue;
                }
                // A negative cooldown is raised to 0.
                globalStartSpellCooldownForPvp = _common.GetItemAsInt(STR_GLOBAL_START_SPELL_COOLDOWN_FOR_PVP, 0);
                if (globalStartSpellCooldownForPvp < 0) {
                    globalStartSpellCooldownForPvp = 0;
                }
                globalStartFriendSpellCooldown = _common.GetItemAsInt(STR_GLOBAL_START_FRIEND_SPELL_COOLDOWN, 0);
                if (globalStartFriendSpellCooldown < 0) {
                    globalStartFriendSpellCooldown = 0;
                }

                // Both tables throw NotImplementedException on malformed text, and this method's
                // catch does not handle that type.
                _loadArmyTiersByStack();
                _loadDamageByClassTable();

                // Read as an int and stored in a float property.
                sameRaceExtraBattleReward = _common.GetItemAsInt(STR_GLOBAL_SAME_RACE_EXTRA_BATTLE_REWARD, 0);
                packArmyStacks = _common.GetItemAsInt("packArmyStacks", 0) != 0;

                armyResetCooldownItemId = _common.GetItemAsInt("armyResetCooldownItemId", -1);
                dungeonMaxFriendsCooldownCount = _common.GetItemAsInt("dungeonMaxFriendsCooldownCount", 100);
                dungeonRequestCooldownHours = _common.GetItemAsInt("dungeonRequestCooldownHours", 24);

                maxReceivedGiftsCount = _common.GetItemAsInt("maxReceivedGiftsCount", 20);
                maxReceivedDungeonRequestsCount = _common.GetItemAsInt("maxReceivedDungeonRequestsCount", 50);
                maxReceivedExternalLinkClicks = _common.GetItemAsInt("maxReceivedExternalLinkClicks", 3);

                // Each child folder gives an id and a number of hours, stored in seconds, so 48
                // hours becomes 172800. A repeated id overwrites the earlier entry.
                CStorageFolder ep = _common.GetFolder(STR_EXTERNAL_LINK_VALID_TIME);
                foreach (CStorageItem i in ep.Items) {
                    CStorageFolder cFld = i as CStorageFolder;
                    int id = cFld.GetItemAsInt("id");
                    externalLinkValidTime[id] = cFld.GetItemAsInt("hours") * 3600;
                }

                // Read as floats into double properties. A minimum above the maximum is only
                // logged, and both values are kept.
                armyGenUnitsInStackMultMin = _common.GetItemAsFloat("armyGenUnitsInStackMultMin", 1f);
                armyGenUnitsInStackMultMax = _common.GetItemAsFloat("armyGenUnitsInStackMultMax", 1f);
                if (armyGenUnitsInStackMultMin > armyGenUnitsInStackMultMax) {
                    _log.ErrorA("armyGenUnitsInStackMultMin can not be greater than armyGenUnitsInStackMultMax");
                }

                // These loaders read tables or clamped values. The exp table loader throws on bad
                // text.
                _loadExpRewardCoeffByLvlTable();
                _loadResurrectCreaturesCoeff();
                _loadStolenCreaturesCoeff();

                inviteFriendMsg_deltaTime = _common.GetItemAsDouble(INVITE_FRIEND_TIMEOUT, 2d);
                inviteFriendMsg_friendCount = _common.GetItemAsUInt(INVITE_FRIEND_COUNT, 10U);

                PvpLevelLimit = _common.GetItemAsInt(STR_PVP_LEVEL_LIMIT, 15);

                minPvPLevel = _common.GetItemAsInt(STR_MIN_PVP_LEVEL, 8);
                pvpCoolDownTime = _common.GetItemAsInt(STR_PVP_COOL_DOWN_TIME, 60);
                pvpIgnoreCoolDownTime = _common.GetItemAsInt(STR_PVP_IGNORE_COOL_DOWN_TIME, 15);
                pvpShareReward = _common.GetItemAsInt(STR_PVP_SHARE_REWARD, 1);
                tutorialBattleShareReward = _common.GetItemAsInt(STR_TUTORIAL_BATTLE_SHARE_REWARD, 1);

                dangeonShareReward = _common.GetItemAsInt(STR_DANGEON_SHARE_REWARD, 1);
                timeoutActivateRequestAskCollectionComponent = _getData(_common, "timeoutActivateRequestAskCollectionComponent");
                limitCountOfRequestAskCollectionComponent = _common.GetItemAsUInt("limitCountOfRequestAskCollectionComponent", 5);
                limitCountOfAcceptedRequestCollectionComponent = _common.GetItemAsUInt("limitCountOfAcceptedRequestCollectionComponent", 5);
                giveCollectionItem_RewardItemId = _common.GetItemAsUInt("giveCollectionItem_RewardItemId");

                // Boolean loot settings plus two loot money coefficients, which are required
                // through _getData.
                loot_giveLootIfLoose_Pvp = _common.GetItemAsBool("loot_giveLootIfLoose_Pvp");
                loot_giveLootIfLoose_Pve = _common.GetItemAsBool("loot_giveLootIfLoose_Pve");
                loot_countLootMoneyCoeffMin = _getData(_common, "loot_countLootMoneyCoeffMin");
                loot_countLootMoneyCoeffMax = _getData(_common, "loot_countLootMoneyCoeffMax");

                // The two escape penalty ratios are required. The four minute values are read
                // without explicit defaults.
                penaltyNextRaitedPvpOfEscape = _getData(_common, "penaltyNextRaitedPvpOfEscape");
                penaltyPvPMaxMinutes = _common.GetItemAsUInt("penaltyPvPMaxMinutes");
                penaltyPvPAddMinutes = _common.GetItemAsUInt("penaltyPvPAddMinutes");
                penaltyPvPDecreaseMinutes = _common.GetItemAsUInt("penaltyPvPDecreaseMinutes");
                penaltyPvPDecreasePeriodMinutes = _common.GetItemAsUInt("penaltyPvPDecreasePeriodMinutes");
                penaltyNextAsyncPvpOfEscape = _getData(_common, "penaltyNextAsyncPvpOfEscape");

                unavailableCollectionsToShow = _common.GetItemAsUInt(STR_UNAVAILABLE_COLLECTIONS_TO_SHOW, 1U);

                // The configured number is multiplied by 60, so 2 becomes 120. The key is
                // required.
                timeoutDisconnectPlayerInBattle = _getData(_common, STR_TIMEOUT_DISCONNECT_PLAYER_IN_BATTLE) * 60f;

                usePredictionUserInputInBattle = _common.GetItemAsBool(STR_USE_PREDICTION_USER_INTUT_IN_BATTLE);

                // Each of these may be null, so callers must check.
                firstTutorialArmyDescription = _loadFirstTutorialArmyDescription();
                secondTutorialArmyDescription = _loadSecondTutorialArmyDescription();
                secondTutorialMobArmy = _loadSecondTutorialMobArmy();
                redBrilliantMinPlayerLevel = _common.GetItemAsInt(STR_RED_BRILLIANT_MIN_PLAYER_LEVEL, 5);
                redBrilliantCrystallList = _loadUInt32List(_common.GetFolder(STR_RED_BRILLIANT_PARAM));
                // The string is parsed as day.month.year. An absent, malformed or impossible date
                // falls back to the fixed default passed with it.
                defaultLastPayTime = _parseDate(_common.GetItemAsString("defaultLastPayTime", "1.1.2005"), new DateTime(2005, 1, 1));

                gameMoneyMiniShopList = _loadUInt32List(_common.GetFolder(STR_GAME_MONEY_MINISHOP_PARAM));
                tutorialResurectQuestId = _common.GetItemAsUInt(STR_TUTORIAL_RESURECT_QUEST_ID);
                tutorialResurectCreatures = _loadTutorialResurectCreatures();

                // An empty or invalid chance table leaves LootChanceByLvl without data, which
                // makes every roll succeed.
                lootChanceByLvl = new LootChanceByLvl(_common.GetItemAsString(STR_LOOT_CHANCES_FLD, string.Empty));
                lootLevelLimit = _common.GetItemAsUInt(STR_LOOT_LVL_LIMIT, 1U);

                pawn_chanceGenPawnCell = _common.GetItemAsInt(STR_PAWN_CHANCE_GEN_PAWN_CELL, 70);

                needInterruptChatLogicAfterQuestChangeAction = _common.GetItemAsBool(STR_NEED_INTERRUPT_CHAT_LOGIC_AFTER_QUEST_CHANGE_ACTION);

                is2stTutorialBattleWithFriend = _common.GetItemAsBool(STR_IS_2ST_TUTORIAL_BATTLE_WITH_FRIEND);
                subnodeArrivalTime = _common.GetItemAsFloat(STR_SUBNODE_ARRIVAL_TIME);
                // book itemId (used for convert books to spells)
                tacticBookItemId = _common.GetItemAsUInt(STR_TACTIC_BOOK_ITEMID, uint.MaxValue);

                // Absent ids default to uint.MaxValue, which getUpgradeCreatureItemIdByTier also
                // returns for unknown tiers.
                upgradeCreatureItemId_Tier1 = _common.GetItemAsUInt("upgradeCreatureItemId_Tier1", uint.MaxValue);
                upgradeCreatureItemId_Tier2 = _common.GetItemAsUInt("upgradeCreatureItemId_Tier2", uint.MaxValue);
                upgradeCreatureItemId_Tier3 = _common.GetItemAsUInt("upgradeCreatureItemId_Tier3", uint.MaxValue);

                // morale params
                minCreatureMoral_Tier1 = _common.GetItemAsFloat("minCreatureMoral_Tier1");
                minCreatureMoral_Tier2 = _common.GetItemAsFloat("minCreatureMoral_Tier2");
                minCreatureMoral_Tier3 = _common.GetItemAsFloat("minCreatureMoral_Tier3");
                maxCreatureMoral_Tier1 = _common.GetItemAsFloat("maxCreatureMoral_Tier1");
                maxCreatureMoral_Tier2 = _common.GetItemAsFloat("maxCreatureMoral_Tier2");
                maxCreatureMoral_Tier3 = _common.GetItemAsFloat("maxCreatureMoral_Tier3");

                increaseCreatureStackLeadershipMoral_Tier1 = _common.GetItemAsFloat("increaseCreatureStackLeadershipMoral_Tier1");
                increaseCreatureStackLeadershipMoral_Tier2 = _common.GetItemAsFloat("increaseCreatureStackLeadershipMoral_Tier2");
                increaseCreatureStackLeadershipMoral_Tier3 = _common.GetItemAsFloat("increaseCreatureStackLeadershipMoral_Tier3");

                // Periods and feed costs default to 1 when absent.
                // getRestoreCreatureMoralPeriodByTier scales the period at lookup time.
                restoreCreatureMoralPeriodMinutes_Tier1 = _common.GetItemAsInt("restoreCreatureMoralPeriodMinutes_Tier1", 1);
                restoreCreatureMoralPeriodMinutes_Tier2 = _common.GetItemAsInt("restoreCreatureMoralPeriodMinutes_Tier2", 1);
                restoreCreatureMoralPeriodMinutes_Tier3 = _common.GetItemAsInt("restoreCreatureMoralPeriodMinutes_Tier3", 1);

                feedCreatureMoralCost_Tier1 = _common.GetItemAsInt("feedCreatureMoralCost_Tier1", 1);
                feedCreatureMoralCost_Tier2 = _common.GetItemAsInt("feedCreatureMoralCost_Tier2", 1);
                feedCreatureMoralCost_Tier3 = _common.GetItemAsInt("feedCreatureMoralCost_Tier3", 1);

                // Defaults to 5 minutes.
                updateCreatureMoralPeriodMinutes = _common.GetItemAsInt("updateCreatureMoralPeriodMinutes", 5);
                // PremiumLicense
                premiumLicenseOfferFirstRemindTime = _common.GetItemAsInt("premium_license_offer_first_remind_time");
                premiumLicenseOfferSecondRemindTime = _common.GetItemAsInt("premium_license_offer_second_remind_time");
                premiumLicenseOfferThirdRemindTime = _common.GetItemAsInt("premium_license_offer_third_remind_time");
                fullBoosterItemId = _common.GetItemAsUInt("full_booster_item");
                // The three ids are read in the fixed order bronze, silver, gold and exposed
                // read-only, so positions 0, 1 and 2 identify the tier.
                CStorageFolder shopContentFolder = _common.GetFolder("premium_license_shop_content");
                List<uint> shopContent = new List<uint>();
                shopContent.Add(shopContentFolder.GetItemAsUInt("bronze"));
                shopContent.Add(shopContentFolder.GetItemAsUInt("silver"));
                shopContent.Add(shopContentFolder.GetItemAsUInt("gold"));
                premiumLicenseShopContent = new ReadOnlyCollection<uint>(shopContent);

                textEventTimeout = _common.GetItemAsInt(TEXT_EVENT_REQUEST_TIMEOUT, 24);
                asyncPvpArenaList.loadData(_common.GetFolder("asynch_pvp_battle"));

                // Negative minutes fail the load with a fatal log instead of an exception.
                // Otherwise the minutes are converted to seconds.
                int asyncPvPCacheLifeTimeMinutes = _common.GetItemAsInt("asyncPvPCacheLifeTime", 15);
                if (asyncPvPCacheLifeTimeMinutes < 0) {
                    _log.FatalA("Async PvP Сache Life Time must be non-negative");
                    return false;
                }
                asyncPvPCacheLifeTime = asyncPvPCacheLifeTimeMinutes * 60;
                // These go through the validating setters. A negative value throws
                // ArgumentException, which is caught at the end of this method.
                asyncPvPDelayBeforJoin = _common.GetItemAsInt("asyncPvPDelayBeforJoin", 30);
                asyncPvPLostBattlesLifeTime = _common.GetItemAsInt("asyncPvPLostBattlesLifeTime", 720);

                // Async PvP reward ranges, each with a default and stored as a double.
                aPvpKillWallMinCoeff = _common.GetItemAsDouble("apvp_kill_wall_min_coeff", 5f);
                aPvpKillWallMaxCoeff = _common.GetItemAsDouble("apvp_kill_wall_max_coeff", 10f);
                aPvpKillWallLvlCoeff = _common.GetItemAsDouble("apvp_kill_wall_lvl_coeff", 0.1);
                aPvpKillTowerMinCoeff = _common.GetItemAsDouble("apvp_kill_tower_min_coeff", 10f);
                aPvpKillTowerMaxCoeff = _common.GetItemAsDouble("apvp_kill_tower_max_coeff", 15f);
                aPvpKillTowerLvlCoeff = _common.GetItemAsDouble("apvp_kill_tower_lvl_coeff", 0.1);
                aPvpKillOtherMinCoeff = _common.GetItemAsDouble("apvp_kill_other_min_coeff", 8f);
                aPvpKillOtherMaxCoeff = _common.GetItemAsDouble("apvp_kill_other_max_coeff", 12f);
                aPvpKillOtherDeltaLvlCoeff = _common.GetItemAsDouble("apvp_kill_other_delta_lvl_coeff", 0.05);
                aPvpWinBattleMinCoeff = _common.GetItemAsDouble("apvp_win_battle_min_coeff", 30f);
                aPvpWinBattleMaxCoeff = _common.GetItemAsDouble("apvp_win_battle_max_coeff", 50f);
                aPvpWinBattleDeltaLvlCoeff = _common.GetItemAsDouble("apvp_win_battle_delta_lvl_coeff", 0.02);
                aPvpDeltaLevelBound = _common.GetItemAsInt("apvp_delta_level_bound", 10);
                lootWarpointItemId = _common.GetItemAsUInt("loot_warpoint_itemid", 444919433);

                rubyLifeTime = _common.GetItemAsDouble("ruby_life_time", 24);
                rubyCooldownTime = _common.GetItemAsDouble("ruby_cooldown_time", 24);

                // reward
                battleReward_Gold_CoeffForKilledCreature = _common.GetItemAsFloat("battleReward_Gold_CoeffForKilledCreature", 1f);
                // Default to 0.002, 0.4 and 0.5.
                battleReward_Gold_EloDiffCoeff = _common.GetItemAsFloat("battleReward_Gold_EloDiffCoeff", 0.002f);
                battleReward_Gold_EloDiffMin = _common.GetItemAsFloat("battleReward_Gold_EloDiffMin", 0.4f);
                battleReward_Gold_AsyncPvpCoeff = _common.GetItemAsFloat("battleReward_Gold_AsyncPvpCoeff", 0.5f);
                battleReward_Gold_StolenGoldLimitDefenderAPvp = _common.GetItemAsUInt("battleReward_Gold_StolenGoldLimitDefenderAPvp", 3U);
               
                // A false result from SimpleCastleCoeff.loadData fails the whole load.
                if (!simpleCastleCoeff.loadData(_common.GetFolder("simple_castle"))) {
                    _log.FatalA("BaseCoefficients._initCommonCoefficients(): error while loading 'SimpleCastleCoeff'");
                    return false;
                }

                // s is both the key that is read and the name used in any parse-error log. A
                // missing key gives an empty string, which leaves the list null and keeps the
                // getter on its default.
                string s = "battleReward_Gold_CreatureCostByLvlCoeffs";
                _loadCreatureCostByLvlCoeffs(_common.GetItemAsString(s, string.Empty), s);

                s = "battleReward_Gold_StolenGoldByLegionCoeffs";
                _loadStolenGoldByLegionCoeffs(_common.GetItemAsString(s, string.Empty), s);

                s = "battleReward_Gold_LegionBonus";
                _loadBonusGoldByLegionCoeffs(_common.GetItemAsString(s, string.Empty), s);

                rePickApvpOpponentItemId = _common.GetItemAsUInt("rePickApvpOpponentItemId", uint.MaxValue);

                // Clan
                clan_createItemId = _common.GetItemAsUInt("clan_createItemId", uint.MaxValue);
                clan_renameItemId = _common.GetItemAsUInt("clan_renameItemId", uint.MaxValue);
                // Defaults: level 8, 9 members, full names of 3 to 18 characters and short names
                // of 2 to 5.
                clan_minPlayerLevel = _common.GetItemAsUInt("clan_minPlayerLevel", 8U);
                clan_maxMembersCount = _common.GetItemAsInt("clan_maxMembersCount", 9);
                clan_fullNameSymbolsMaxCount = _common.GetItemAsInt("clan_fullNameSymbolsMaxCount", 18);
                clan_fullNameSymbolsMinCount = _common.GetItemAsInt("clan_fullNameSymbolsMinCount", 3);
                clan_shortNameSymbolsMaxCount = _common.GetItemAsInt("clan_shortNameSymbolsMaxCount", 5);
                clan_shortNameSymbolsMinCount = _common.GetItemAsInt("clan_shortNameSymbolsMinCount", 2);
                clan_defaultRating = _common.GetItemAsDouble("clan_defaultRating", 1200);
                clan_maxLengthMsgOfTheDay = _common.GetItemAsInt("clan_maxLengthMsgOfTheDay", 600);

                clan_topSize = _common.GetItemAsInt("clan_topSize", 50);
                clan_topUpdateTimeout = _common.GetItemAsInt("clan_topUpdateTimeout", 15);
                clan_inviteCountPerTimeout = _common.GetItemAsInt("clan_inviteCountPerTimeout", 3);
                clan_inviteRequestTimeout = _common.GetItemAsInt("clan_inviteRequestTimeout", 180);
                clan_inviteAnswerTimeout = _common.GetItemAsInt("clan_inviteAnswerTimeout", 60);
                clan_shortNamePrefix = _common.GetItemAsString("clan_shortNamePrefix", "[");
                clan_shortNameSuffix = _common.GetItemAsString("clan_shortNameSuffix", "]");
                clan_infoUpdateTimeout = _common.GetItemAsInt("clan_infoUpdateTimeout", 15);
                clan_serverWeekTimeout = _common.GetItemAsInt("clan_serverWeekTimeout", 604800); //60 seconds * 60 minutes * 24 hours * 7 days
                clan_startTimeForWeekTimeout = _common.GetItemAsInt("clan_startTimeForWeekTimeout", 0);
                clan_itemIdBuyPoints = _common.GetItemAsUInt("clan_itemIdBuyPoints", uint.MaxValue);
                clan_maxDonateItemsCount = _common.GetItemAsUInt("clan_maxDonateItemsCount", 5);
                clan_pointsLimitPerItemForDonate = _common.GetItemAsUInt("clan_pointsLimitPerItemForDonate", 100000);
                clan_coeff1CalcPointsPerItemForDonate = _common.GetItemAsFloat("clan_coeff1CalcPointsPerItemForDonate", 0.002f);
                clan_coeff2CalcPointsPerItemForDonate = _common.GetItemAsFloat("clan_coeff2CalcPointsPerItemForDonate", 0.0002f);
                // A level table that is not initialised throws NotImplementedException, which
                // escapes this method.
                clanLevelTable = new ClanLevelTable(_common.GetFolder("clan_points"));
                if (!clanLevelTable.isInit) {
                    throw new System.NotImplementedException("'clanLevelTable' not inited.");
                }
                leadershipGarrison = _common.GetItemAsFloat("leadershipGarrison", 1.0f);
                inactiveTurnCountAutoBattle = _common.GetItemAsUInt("inactiveTurnCountAutoBattle", 1U);
                escapeFromRaitedPvpKillStackCount = _common.GetItemAsUInt("escapeFromRaitedPvpKillStackCount", 2U);
                actorRowLimit = _common.GetItemAsUInt("actorRowLimit", 4U);

                // PowerRune
                CStorageFolder fldPowerRune = _common.GetFolder("power_rune");
                // A missing power_rune folder throws. The four values inside it have defaults.
                if (null == fldPowerRune) {
                    throw new System.NotImplementedException("'power_rune' folder not found.");
                }
                powerRune_itemId = fldPowerRune.GetItemAsUInt("powerRune_itemId", 0U);
                powerRune_minUserLevel = fldPowerRune.GetItemAsUInt("powerRune_minUserLevel", 3U);
                powerRune_freqOffer = fldPowerRune.GetItemAsUInt("powerRune_freqOffer", 3U);
                powerRune_minArmyPower = fldPowerRune.GetItemAsUInt("powerRune_minArmyPower", 6U);

                // min-shop
                buyCrystal_startLotForNovice = _common.GetItemAsInt("buyCrystal_startLotForNovice", 0);
                // Start indexes must be non-negative, and the counts and pack size must be at
                // least 1. Any violation throws NotImplementedException carrying the offending
                // value.
                if (buyCrystal_startLotForNovice < 0) {
                    throw new System.NotImplementedException("invalid index for 'buyCrystal_startLotForNovice'=" + buyCrystal_startLotForNovice);
                }
                buyCrystal_lotCountForNovice = _common.GetItemAsInt("buyCrystal_lotCountForNovice", 5);
                if (buyCrystal_lotCountForNovice < 1) {
                    throw new System.NotImplementedException("incorrect count for 'buyCrystal_lotCountForNovice'=" + buyCrystal_lotCountForNovice);
                }
                buyCrystal_startLotForRegular = _common.GetItemAsInt("buyCrystal_startLotForRegular", 2);
                if (buyCrystal_startLotForRegular < 0) {
                    throw new System.NotImplementedException("invalid index for 'buyCrystal_startLotForRegular'=" + buyCrystal_startLotForRegular);
                }
                buyCrystal_lotCountForRegular = _common.GetItemAsInt("buyCrystal_lotCountForRegular", 5);
                if (buyCrystal_lotCountForRegular < 1) {
                    throw new System.NotImplementedException("incorrect count for 'buyCrystal_lotCountForRegular'=" + buyCrystal_lotCountForRegular);
                }
                buyCrystal_lotPackForRegular = _common.GetItemAsInt("buyCrystal_lotPackForRegular", 200);
                if (buyCrystal_lotPackForRegular < 1) {
                    throw new System.NotImplementedException("incorrect count for 'buyCrystal_lotPackForRegular'=" + buyCrystal_lotPackForRegular);
                }

                questHintTimeout = _common.GetItemAsFloat("questHintTimeout", 60);

                friends_maxFriends = _common.GetItemAsInt(STR_FRIENDS_MAXFRIENDS, 10);
                friends_maxFriendRequests = _common.GetItemAsInt(STR_FRIENDS_MAXFRIENDREQUESTS, 10);

                // A null container from DlcContainer.create aborts the load with an exception.
                CStorageFolder dlcRoot = _common.GetFolder("steam_dlc");
                steamDlcContainer = DlcContainer.create(dlcRoot);

                if (null == steamDlcContainer) {
                    string errMsg = string.Format("Error create SteamDlcContainer from folder - '{0}'", "steam_dlc");
                    throw new System.NotImplementedException(errMsg);
                }   
            } catch (System.ArgumentException e) {
                _log.FatalA("Base coeff init failed " + e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Expects exactly three dot-separated numbers: day, month, year. Empty parts are dropped
        /// by RemoveEmptyEntries, so a doubled dot does not count as a part. The flag ok becomes
        /// true when a part fails to parse, and the DateTime is built only while it is still false.
        /// An impossible day or month makes the DateTime constructor throw, which is caught and
        /// replaced by def.
        /// </summary>
        private DateTime _parseDate(string s, DateTime def) {
            DateTime res = def;
            if (null != s){
                string[] splited = s.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                if (3 == splited.Length ) {
                    bool ok = false;
                    int[] ints = new int[3];
                    for (int i = 0; i < 3; ++i ) {
                        if (!int.TryParse(splited[i], out ints[i])) {
                            ok = true;
                            break;
                        }
                    }

                    if (!ok) {
                        try {
                            res = new DateTime(ints[2], ints[1], ints[0]);
                        } catch {
                            res = def;
                        }
                    }
                }                
            }
            return res;
        }

        /// <summary>
        /// Builds a fixed five-slot army in which each entry gives a slot id, a creature tag and a
        /// count. Unknown tags are skipped silently, but a deleted creature, a slot id of 5 or
        /// more, or a slot filled twice returns null. A slot counts as free while its creature_id
        /// equals uint.MaxValue, the value it takes from a default StackDescription. If no entry
        /// names a known creature, the result is null. Unfilled slots keep the default
        /// StackDescription.
        /// </summary>
        private List<StackDescription> _loadFirstTutorialArmyDescription()
        {
            List<StackDescription> result = null;
            CStorageFolder fld = _common.GetFolder(STR_TUTORIAL_START_ARMY);
            foreach (CStorageItem item in fld.Items)
            {
                CStorageFolder unit_fld = item as CStorageFolder;
                ArmyUnit armyUnit = ArmyUnit.getDescByShortcut(unit_fld.GetItemAsString("tag"));
                if (null != armyUnit)
                {
                    if (armyUnit.deleted)
                    {
                        _log.Error("One of the creatures for the first tutorial battle not found.");
                        return null;
                    }
                    if (null == result)
                    {
                        result = new List<StackDescription>(5);
                        for (int i = 0; i < 5; ++i)
                        {
                            result.Add(new StackDescription());
                        }
                    }
                    uint id = unit_fld.GetItemAsUInt("id");
                    if (id >= 5)
                    {
                        _log.ErrorA("Incorrect 'slotId={0}' for the army first tutorial battle.", id);
                        return null;
                    }
                    if (result[(int)id].creature_id != uint.MaxValue)
                    {
                        _log.ErrorA("Dublicate slot number={0} for the army first tutorial battle.", id);
                        return null;
                    }
                    uint count = unit_fld.GetItemAsUInt("count");
                    result[(int)id] = new StackDescription(armyUnit.uid, count);
                }
            }
            return result;
        }

        /// <summary>
        /// Same slot rules as the first tutorial army, applied to the second tutorial army folder.
        /// </summary>
        private List<StackDescription> _loadSecondTutorialArmyDescription()
        {
            List<StackDescription> result = null;
            CStorageFolder fld = _common.GetFolder(STR_TUTORIAL_SECOND_ARMY);
            foreach (CStorageItem item in fld.Items)
            {
                CStorageFolder unit_fld = item as CStorageFolder;
                ArmyUnit armyUnit = ArmyUnit.getDescByShortcut(unit_fld.GetItemAsString("tag"));
                if (null != armyUnit)
                {
                    if (armyUnit.deleted)
                    {
                        _log.Error("One of the creatures for the second tutorial battle not found.");
                        return null;
                    }
                    if (null == result)
                    {
                        result = new List<StackDescription>(5);
                        for (int i = 0; i < 5; ++i)
                        {
                            result.Add(new StackDescription());
                        }
                    }
                    uint id = unit_fld.GetItemAsUInt("id");
                    if (id >= 5)
                    {
                        _log.ErrorA("Incorrect 'slotId={0}' for the army second tutorial battle.", id);
                        return null;
                    }
                    if (result[(int)id].creature_id != uint.MaxValue)
                    {
                        _log.ErrorA("Dublicate slot number={0} for the army second tutorial battle.", id);
                        return null;
                    }
                    uint count = unit_fld.GetItemAsUInt("count");
                    result[(int)id] = new StackDescription(armyUnit.uid, count);
                }
            }
            return result;
        }

        /// <summary>
        /// Unlike the tutorial armies, this list has no slot ids and no size limit: stacks are
        /// appended in folder order. Unknown tags are skipped, a deleted creature returns null, and
        /// a folder with no known creature gives null.
        /// </summary>
        private List<StackDescription> _loadSecondTutorialMobArmy() {
            List<StackDescription> result = null;
            CStorageFolder fld = _common.GetFolder(STR_TUTORIAL_SECOND_MOB_ARMY);
            foreach (var item in fld.Items) {
                var unit_fld = (CStorageFolder)item;
                var tagShortcat = unit_fld.GetItemAsString("tag");
                var armyUnit = ArmyUnit.getDescByShortcut(tagShortcat);
                if (null != armyUnit) {
                    if (armyUnit.deleted) {
                        _log.Error("One of the creatures mob for the second tutorial battle not found, shortcut='{0}'", tagShortcat);
                        return null;
                    }
                    if (null == result) {
                        result = new List<StackDescription>();
                    }

                    uint count = unit_fld.GetItemAsUInt("count");
                    result.Add(new StackDescription(armyUnit.uid, count));
                }
            }
            return result;
        }

        /// <summary>
        /// Entries without a uid read as uint.MaxValue and are dropped. A null folder, or a folder
        /// with no children, returns null. A folder whose children all lack a uid returns an empty
        /// list.
        /// </summary>
        private List<uint> _loadUInt32List(CStorageFolder folder) {
            List<uint> res = null;
            if (null == folder) {
                return res;
            }
            foreach (var item in folder.Items) {
                CStorageFolder itemFld = (CStorageFolder) item;
                uint uid = itemFld.GetItemAsUInt("uid", uint.MaxValue);
                if (null == res) {
                    res = new List<uint>();
                }
                if (uint.MaxValue != uid) {
                    res.Add(uid);
                }
            }
            return res;
        }

        /// <summary>
        /// Stricter than the army loaders: an unknown or deleted creature makes the whole result
        /// null. An empty folder gives an empty list.
        /// </summary>
        private List<ArmyStoreDescription> _loadTutorialResurectCreatures()
        {
            List<ArmyStoreDescription> result = new List<ArmyStoreDescription>();
            CStorageFolder fld = _common.GetFolder(STR_TUTORIAL_RESURECT_CREATURES);
            foreach (CStorageItem item in fld.Items)
            {
                CStorageFolder unit_fld = item as CStorageFolder;
                string tag = unit_fld.GetItemAsString("tag");
                ArmyUnit armyUnit = ArmyUnit.getDescByShortcut(tag);
                if (null == armyUnit || armyUnit.deleted)
                {
                    _log.Error("One of the creatures for the resuraction tutorial quest not found.");
                    return null;
                }
                uint count = unit_fld.GetItemAsUInt("count");
                ArmyStoreDescription desc = new ArmyStoreDescription() { count = count, creature_id = armyUnit.uid };
                result.Add(desc);
            }
            return result;
        }

        /// <summary>
        /// Needs exactly five ';'-separated integers, one per stack position. Empty text or a
        /// different count is logged and throws NotImplementedException, and a non-integer part
        /// makes XmlConvert throw. For example, '1;1;2;2;3' stores those five numbers at positions
        /// 0..4.
        /// </summary>
        void _loadArmyTiersByStack() {
            string tableDesc = _common.GetItemAsString(STR_ARMY_TIERS_BY_STACK, string.Empty);
            if (string.IsNullOrEmpty(tableDesc)) {
                _log.Error("Bad data in tier by stack table");
                throw new NotImplementedException();
            }
            string[] arrStr = tableDesc.Split(';');
            if (null == arrStr || arrStr.Length != 5) {
                _log.Error("Bad row data in tier by stack table, '{0}'", tableDesc);
                throw new NotImplementedException();
            }
            for (int i = 0; i < 5; ++i) {
                _tiers_by_stack[i] = System.Xml.XmlConvert.ToInt32(arrStr[i]);
            }
        }

        /// <summary>
        /// The count coefficients go through the range check. The three weights default to 6, 3 and
        /// 1 and minLeaderCoeff to 0.41, and all four are stored as read.
        /// </summary>
        void _loadStolenCreaturesCoeff() {
            stolenCreatures_T1CountCoeff = _loadStolenCreaturesCoeff_checkRange(STR_STOLEN_CREATURES_T1_COUNT_COEFF);
            stolenCreatures_T2CountCoeff = _loadStolenCreaturesCoeff_checkRange(STR_STOLEN_CREATURES_T2_COUNT_COEFF);
            stolenCreatures_T3CountCoeff = _loadStolenCreaturesCoeff_checkRange(STR_STOLEN_CREATURES_T3_COUNT_COEFF);

            stolenCreatures_T1Weight = _common.GetItemAsFloat(STR_STOLEN_CREATURES_T1_WEIGHT, 6f);
            stolenCreatures_T2Weight = _common.GetItemAsFloat(STR_STOLEN_CREATURES_T2_WEIGHT, 3f);
            stolenCreatures_T3Weight = _common.GetItemAsFloat(STR_STOLEN_CREATURES_T3_WEIGHT, 1f);
            stolenCreatures_minLeaderCoeff = _common.GetItemAsFloat(STR_STOLEN_CREATURES_MIN_LEADER_COEFF, .41f);
        }

        /// <summary>
        /// An absent key gives float.Epsilon. A negative value becomes float.Epsilon and a value
        /// above 1 becomes 1, both with a log entry, while 0 itself passes unchanged. So -0.2 gives
        /// float.Epsilon, 1.5 gives 1 and 0.4 stays 0.4.
        /// </summary>
        float _loadStolenCreaturesCoeff_checkRange(string name) {
            float res = _common.GetItemAsFloat(name, float.Epsilon);
            if (res < 0) {
                _log.ErrorA("_loadStolenCreaturesCoeff_checkRange(): var name='{0}'val={1} less 0", name, res);
                res = float.Epsilon;
            } else if (res > 1) {
                _log.ErrorA("_loadStolenCreaturesCoeff_checkRange(): var name='{0}'val={1} more 1", name, res);
                res = 1;
            }
            return res;
        }

        /// <summary>
        /// Each tier's death chance is clamped to 0..100 with a log entry, and the defaults are 5,
        /// 5 and 0 for T1, T2 and T3. The leadership percent and the resurrect cost percent are
        /// raised to at least 1 and have no upper bound; they default to 10 and 50.
        /// </summary>
        void _loadResurrectCreaturesCoeff() {
            _dieChance[0] = _common.GetItemAsInt(STR_DIE_CHANCE_TIER1, 5);
            if (_dieChance[0] < 0) {
                _log.ErrorA("rpg_params.xml - bad value for 'dieChanceT1'={0}", _dieChance[0]);
                _dieChance[0] = 0;
            } else if (_dieChance[0] > 100) {
                _log.ErrorA("rpg_params.xml - bad value for 'dieChanceT1'={0}", _dieChance[0]);
                _dieChance[0] = 100;
            }

            _dieChance[1] = _common.GetItemAsInt(STR_DIE_CHANCE_TIER2, 5);
            if (_dieChance[1] < 0) {
                _log.ErrorA("rpg_params.xml - bad value for 'dieChanceT2'={0}", _dieChance[1]);
                _dieChance[1] = 0;
            } else if (_dieChance[1] > 100) {
                _log.ErrorA("rpg_params.xml - bad value for 'dieChanceT2'={0}", _dieChance[1]);
                _dieChance[1] = 100;
            }

            _dieChance[2] = _common.GetItemAsInt(STR_DIE_CHANCE_TIER3, 0);
            if (_dieChance[2] < 0) {
                _log.ErrorA("rpg_params.xml - bad value for 'dieChanceT3'={0}", _dieChance[2]);
                _dieChance[2] = 0;
            } else if (_dieChance[2] > 100) {
                _log.ErrorA("rpg_params.xml - bad value for 'dieChanceT3'={0}", _dieChance[2]);
                _dieChance[2] = 100;
            }

            dieMaxCountLeadershipPercent = _common.GetItemAsInt(STR_DIE_MAX_COUNT_COEFF, 10);
            if (dieMaxCountLeadershipPercent < 1) {
                _log.ErrorA("rpg_params.xml - bad value for 'dieMaxCountCoeff'={0}", dieMaxCountLeadershipPercent);
                dieMaxCountLeadershipPercent = 1;
            }

            dieCostResurrectCoeff = _common.GetItemAsInt(STR_COST_RESURRECT_COEFF, 50);
            if (dieCostResurrectCoeff < 1) {
                _log.ErrorA("rpg_params.xml - bad value for 'dieCostResurrectCoeff'={0}", dieCostResurrectCoeff);
                dieCostResurrectCoeff = 1;
            }
        }

        /// <summary> Exp reward coefficient by Level table </summary>
        void _loadExpRewardCoeffByLvlTable() {
            // Reads the table stored under the exp_coeff key.
            _loadRewardCoeffByLvlTable(STR_REWARD_EXP_BY_LEVEL);
        }

        /// <summary>
        /// The setting is a ';'-separated list of entries, and an empty setting throws
        /// NotImplementedException. Each entry adds one level, or a range of levels, to
        /// _expRewardCoeffByLvl.
        /// </summary>
        void _loadRewardCoeffByLvlTable(string floderName) {
            string tableName = _common.GetItemAsString(floderName, string.Empty);
            if (string.IsNullOrEmpty(tableName)) {
                _log.Error("Bad data in table reward exp coefficient by level");
                throw new NotImplementedException();
            }
            string[] tableArray = tableName.Split(';');
            if (null == tableArray || tableArray.Length == 0) {
                _log.Error("Bad data in table reward exp coefficient by level, '{0}'", tableName);
                throw new NotImplementedException();
            }
            foreach (var entryName in tableArray) {
                _parseEntryRewardCoeffByLvl(entryName);
            }
        }

        /// <summary>
        /// An entry has the form level*coeff or (min-max)*coeff, and the parentheses around the
        /// level part are trimmed. '(1-5)*1.5' sets levels 1 to 5 to 1.5, and '7*0.8' sets level 7
        /// to 0.8. Empty entries, such as the one after a trailing ';', are ignored. A range with
        /// min above max adds nothing. Malformed numbers throw from int.Parse or XmlConvert.
        /// </summary>
        void _parseEntryRewardCoeffByLvl(string str) {
            if (string.IsNullOrEmpty(str)) {
                return;
            }
            string[] tmp = str.Split('*');
            if (null == tmp || tmp.Length == 0) {
                _log.Error("Bad entry in table reward exp coefficient by level, '{0}'", str);
                throw new NotImplementedException();
            }
            float coeff = System.Xml.XmlConvert.ToSingle(tmp[1]);
            string nameLvl = tmp[0].Trim(new[] {'(', ')'});
            tmp = nameLvl.Split('-');
            if (null == tmp || tmp.Length == 0) {
                _log.Error("Bad entry in table reward exp coefficient by level, '{0}'", str);
                throw new NotImplementedException();
            }
            if (tmp.Length == 1) {
                int lvl = int.Parse(tmp[0]);
                _addExpRewardCoeffByLvl(lvl, coeff);
            } else if (tmp.Length == 2) {
                int min = int.Parse(tmp[0]);
                int max = int.Parse(tmp[1]);
                for (int lvl = min; lvl <= max; ++lvl) {
                    _addExpRewardCoeffByLvl(lvl, coeff);
                }
            } else {
                _log.Error("Bad entry in table reward exp coefficient by level, '{0}'", str);
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// A level already present is logged and keeps its first coefficient, so earlier entries
        /// win over later overlapping ranges.
        /// </summary>
        private void _addExpRewardCoeffByLvl(int lvl, float coeff) {
            if (_expRewardCoeffByLvl.ContainsKey(lvl)) {
                _log.ErrorA("BaseCoefficients._addExpRewardCoeffByLvl(): Coeff for {0} level already present.", lvl);
            } else {
                _expRewardCoeffByLvl.Add(lvl, coeff);
            }
        }

        /// <summary>
        /// Row keys are read in a fixed order but stored at fixed indexes: gunner 0, warrior 1,
        /// defender 2, mage 3, support 4. getDamageCoeff indexes by casting the class enums to int,
        /// so these indexes have to match those enum values.
        /// </summary>
        void _loadDamageByClassTable() {
            string tableString = _common.GetItemAsString(STR_WARRIOR_ROW, string.Empty);
            _loadDamageByClassTableHelper(tableString, 1);
            tableString = _common.GetItemAsString(STR_DEFENDER_ROW, string.Empty);
            _loadDamageByClassTableHelper(tableString, 2);
            tableString = _common.GetItemAsString(STR_GUNNER_ROW, string.Empty);
            _loadDamageByClassTableHelper(tableString, 0);
            tableString = _common.GetItemAsString(STR_MAGE_ROW, string.Empty);
            _loadDamageByClassTableHelper(tableString, 3);
            tableString = _common.GetItemAsString(STR_SUPPORT_ROW, string.Empty);
            _loadDamageByClassTableHelper(tableString, 4);
        }

        /// <summary>
        /// Each row needs exactly five ';'-separated numbers, written in the order warrior,
        /// defender, gunner, mage, support. They go into columns 1, 2, 0, 3 and 4, so the columns
        /// use the same indexes as the rows. For example, '1;0.8;1.2;1;1' as the warrior row sets
        /// [1,1]=1, [1,2]=0.8, [1,0]=1.2, [1,3]=1 and [1,4]=1.
        /// </summary>
        void _loadDamageByClassTableHelper(string str, int index) {
            if (string.IsNullOrEmpty(str)) {
                _log.Error("Bad data in damage by class table");
                throw new NotImplementedException();
            }
            string[] arrStr = str.Split(';');
            if (null == arrStr || arrStr.Length != 5) {
                _log.Error("Bad row data in damage by class table, '{0}'", str);
                throw new NotImplementedException();
            }
            _damageByClassTable[index, 1] = System.Xml.XmlConvert.ToSingle(arrStr[0]);
            _damageByClassTable[index, 2] = System.Xml.XmlConvert.ToSingle(arrStr[1]);
            _damageByClassTable[index, 0] = System.Xml.XmlConvert.ToSingle(arrStr[2]);
            _damageByClassTable[index, 3] = System.Xml.XmlConvert.ToSingle(arrStr[3]);
            _damageByClassTable[index, 4] = System.Xml.XmlConvert.ToSingle(arrStr[4]);
        }

        /// <summary>
        /// Reads the five keys patrolBallanceCoeff_1 to patrolBallanceCoeff_5. The string for key
        /// i+1 fills column i, with its k-th part going into row k. Parts past the fifth are
        /// ignored, and fewer than five make the indexing throw.
        /// </summary>
        void _loadPatrolModeBallanceCoeff() {
            patrolModeBallanceCoeff = new SharedTypes.Matrix5x5<float>();
            for (int i = 0; i < 5; ++i) {
                string str = _common.GetItemAsString(string.Format("{0}_{1}", STR_PATROL_MODE_BALLANCE_COEFF, i + 1));

                string[] spl = str.Split(_splitter);

                patrolModeBallanceCoeff.matrix[0, i] = System.Xml.XmlConvert.ToSingle(spl[0]);
                patrolModeBallanceCoeff.matrix[1, i] = System.Xml.XmlConvert.ToSingle(spl[1]);
                patrolModeBallanceCoeff.matrix[2, i] = System.Xml.XmlConvert.ToSingle(spl[2]);
                patrolModeBallanceCoeff.matrix[3, i] = System.Xml.XmlConvert.ToSingle(spl[3]);
                patrolModeBallanceCoeff.matrix[4, i] = System.Xml.XmlConvert.ToSingle(spl[4]);
            }
        }

        /// <summary>
        /// Load data from xml file
        /// </summary>
        /// <param name="fileName">full path to file</param>
        bool _loadFromXml(string fileName)
        {
            // A fresh tree is created on each call. On failure the field is reset to null, so no
            // half-loaded tree stays referenced.
            _folderData = new CStorageFolder();

            if (!CStorageSerializer.loadFromFile(fileName, _folderData, false, false))
            {
                _log.Error("Error loading file - '{0}'", fileName);
                _folderData = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads a required float from a named subfolder. NaN marks a missing value, so a stored
        /// NaN is reported as missing too. A missing subfolder and a missing item both throw
        /// ArgumentException, which _initCommonCoefficients turns into a failed load.
        /// </summary>
        float _getData(string sectionName, CStorageFolder fld, string valueName)
        {
            CStorageFolder sectionFld = fld.GetFolder(sectionName);
            if (null != sectionFld)
            {
                float result = sectionFld.GetItemAsFloat(valueName, float.NaN);

                if (float.IsNaN(result))
                {
                    string errMsg = string.Format("Item '{0}' in folder '{1}' not found.", valueName, fld.Name+"/"+sectionFld.Name);
                    throw new ArgumentException(errMsg);
                }
                return result;
            }
            string errMsg1 = string.Format("Folder '{0}' not found in '{1}'.", sectionName, fld.Name);
            throw new ArgumentException(errMsg1);
        }

        /// <summary>
        /// Required-float reader used for most coefficients. It has the same NaN marker and
        /// ArgumentException as the section overload, without the subfolder step.
        /// </summary>
        float _getData(CStorageFolder fld, string valueName)
        {
            float result = fld.GetItemAsFloat(valueName, float.NaN);

            if (float.IsNaN(result))
            {
                string errMsg = string.Format("Item '{0}' in folder '{1}' not found.", valueName, fld.Name);
                throw new ArgumentException(errMsg);
            }
            return result;
        }

        /// <summary>
        /// Optional string read that returns defaultValue when the item is absent.
        /// </summary>
        string _getData(CStorageFolder fld, string valueName, string defaultValue)
        {
            string result = fld.GetItemAsString(valueName, defaultValue);
            return result;
        }

        /// <summary>
        /// Builds a ValueOnLevels from a folder with minLevel, maxLevel and value items. A min
        /// above max throws ArgumentException from setLevels.
        /// </summary>
        ValueOnLevels<T> _getValueOnLevels<T>(CStorageFolder fld) where T : struct
        {
            ValueOnLevels<T> voLevels = new ValueOnLevels<T>();

            int min = fld.GetItemAsInt("minLevel");
            int max = fld.GetItemAsInt("maxLevel");
            voLevels = new ValueOnLevels<T>();
            voLevels.setLevels(min, max);
            voLevels.value = (T) fld.GetItemAsT<T>("value");

            return voLevels;
        }

        /// <summary>
        /// Clamps to [float.Epsilon, 1], so 0 or any negative becomes the smallest positive float
        /// and the result is not zero. 1.3 becomes 1, and 0.3 is kept.
        /// </summary>
        float _correctRange(float val) {
            if (val < float.Epsilon) {
                val = float.Epsilon;
            } else if (val > 1) {
                val = 1; // 100%
            }
            return val;
        }

        #region loot chances data
        /// <summary>
        /// данные о шансах на получение добычи
        /// </summary>
        public class LootChanceByLvl {
            /// <summary>
            /// One table row: the level difference it applies to and the success chance for that
            /// difference.
            /// </summary>
            class Data {
                public int delta;
                public float chance;

                public Data(int delta, float chance) {
                    this.delta = delta;
                    this.chance = chance;
                }
            }

            /// <summary>
            /// Null until a parse succeeds. _minDelta and _maxDelta start as placeholders and are
            /// replaced by the lowest and highest rows in _checkList.
            /// </summary>
            List<Data> _list;
            Data _minDelta = new Data(0, 1.0f);
            Data _maxDelta = new Data(0, 1.0f);

            /// <summary>
            /// Empty text leaves the table unset, and a table that fails validation is discarded.
            /// Either way, isSuccessfully then returns true on every call. A malformed number in
            /// the text throws out of the constructor.
            /// </summary>
            public LootChanceByLvl(string initStr) {
                if (string.IsNullOrEmpty(initStr)) {
                    return;
                }
                
                if (!_parse(initStr.Trim())) {
                    _list = null;
                }
            }

            /// <summary>
            /// A delta at or below the lowest row uses that row's chance, and a delta at or above
            /// the highest row uses its chance. A delta in between needs an exact row, which
            /// _checkList ensures by requiring consecutive deltas. The chance is multiplied by
            /// stackChanceModifier before the roll. With rows -1/0.2, 0/0.5 and 1/0.8, delta -4
            /// uses 0.2, delta 3 uses 0.8, and delta 0 with modifier 1.2 uses 0.6.
            /// </summary>
            public bool isSuccessfully(int deltaLvl, float stackChanceModifier) {
                if (null == _list || _list.Count == 0) {
                    return true;
                }

                if (deltaLvl <= _minDelta.delta) {
                    return _check(_minDelta.chance * stackChanceModifier);
                }

                if (deltaLvl >= _maxDelta.delta) {
                    return _check(_maxDelta.chance * stackChanceModifier);
                }

                Data d = _list.Find(delegate (Data data) {
                    return data.delta == deltaLvl;
                });

                // Reachable only if the table has gaps, which _checkList rejects; counted as a
                // failed roll.
                if (null == d) {
                    _log.ErrorA("BaseCoefficients.LootChanceByLvl.isSuccessfully(): Not set chance value for delta level = {0}", deltaLvl);
                    return false;
                }

                return _check(d.chance * stackChanceModifier);
            }

            /// <summary>
            /// Succeeds when the random draw is below chance, so larger chances succeed more often.
            /// </summary>
            private bool _check(float chance) {
                return RandomStatic.NextDouble() < chance;
            }

            /// <summary>
            /// Items are ';'-separated 'delta/chance' pairs such as '-1/0.2;0/0.5;1/0.8'. Empty
            /// items, such as the one after a trailing ';', are logged and skipped, and repeated
            /// deltas keep the first row. The result is whatever _checkList decides for the
            /// collected rows.
            /// </summary>
            private bool _parse(string str) {
                if (string.IsNullOrEmpty(str)) {
                    return false;
                }

                string[] arrStr = str.Split(';');

                foreach (var item in arrStr) {
                    Data data = _parseItem(item.Trim());
                    _addToList(data);
                }

                return _checkList();
            }

            /// <summary>
            /// Splits on '/' and parses the delta with int.Parse and the chance with XmlConvert. A
            /// missing '/' or a bad number throws instead of returning null.
            /// </summary>
            private Data _parseItem(string item) {
                if (string.IsNullOrEmpty(item)) {
                    _log.FatalA("BaseCoefficients.LootChanceByLvl._parseItem(): Empty item description.");
                    return null;
                }

                string[] arrItem = item.Split('/');
                int delta = int.Parse(arrItem[0].Trim());
                float chance = System.Xml.XmlConvert.ToSingle(arrItem[1].Trim());

                return new Data(delta, chance);
            }

            /// <summary>
            /// Creates the list on first use. A delta already present is logged, and the new row is
            /// dropped.
            /// </summary>
            private void _addToList(Data d) {
                if (null == d) {
                    return;
                }

                if (null == _list) {
                    _list = new List<Data>();
                }

                Data curr = _list.Find(delegate (Data i) {
                    return i.delta == d.delta;
                    });

                if (null == curr) {
                    _list.Add(d);
                } else {
                    _log.FatalA("BaseCoefficients.LootChanceByLvl._addToList(): item delta={0} already contains in list.", d.delta);
                }
            }

            /// <summary>
            /// Records the rows with the smallest and largest delta, sorts the rows by ascending
            /// delta, then requires every delta in between to be present. Deltas -1, 0 and 2 fail
            /// because 1 is missing, and the caller then discards the table.
            /// </summary>
            private bool _checkList() {
                if (null == _list || _list.Count == 0) {
                    _log.FatalA("BaseCoefficients.LootChanceByLvl._checkList(): Not found list data.");
                    return false;
                }

                int min = _list[0].delta;
                int max = min;
                for (int i = 0; i < _list.Count; ++i) {
                    Data d = _list[i];
                    if (d.delta > max) {
                        max = d.delta;
                    }
                    if (d.delta < min) {
                        min = d.delta;
                    }
                }

                _minDelta = _list.Find(delegate (Data x) {
                    return x.delta == min;
                });

                _maxDelta = _list.Find(delegate (Data x) {
                    return x.delta == max;
                });

                // Sorts by ascending delta; the contiguity check below relies on this order.
                _list.Sort(delegate (Data x, Data y) {
                    if (x.delta == y.delta) {
                        return 0;
                    }
                    else if (x.delta > y.delta) {
                        return 1;
                    }
                    return -1;
                });

                int curr = _list[0].delta;
                for (int i = 1; i < _list.Count; ++i) {
                    int next = _list[i].delta;
                    if (next != curr + 1) {
                        _log.FatalA("BaseCoefficients.LootChanceByLvl._checkList(): Not found delta vcalue={0}", curr + 1);
                        return false;
                    }
                    curr = next;
                }

                return true;
            }
        }
        #endregion loot chances data
    }
}
