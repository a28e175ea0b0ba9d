/*
 * Turns patrol result records into typed row descriptions for the patrol list.
 * PatrolModeDataParser.getDataByIndex takes the record at an index, switches on its result type,
 * and a matching private builder fills a ListViewInitData subclass. The filled fields can include
 * an elapsed-time string, army details, and reward description keys, icons and parameters.
 * getFinishItem builds the closing row from an absolute time and a money total. Each subclass
 * constructor sets its own itemType, and builders return null for result or reward types they do
 * not handle.
 */
using System;
using DataStructs;
using Logic;
using Gui;
using SharedTypes;

namespace PatrolMode
{
    /// <summary>
    /// Base row data. timeStr holds "HH:MM"; itemType starts as Defeat and rewardModifier as 1
    /// until a builder overwrites them.
    /// </summary>
    public class ListViewInitData
    {
        public string timeStr = null;
        public Gui.PatrolModeListVeiwItem.ItemType itemType = PatrolModeListVeiwItem.ItemType.Defeat;
        public uint rewardModifier = 1;
    }

    /// <summary>
    /// Derives from DefeatListViewInitData, so a start row also carries the army fields. Its
    /// constructor runs after the Defeat one, which leaves itemType as Start.
    /// </summary>
    public class StartListViewInitData : DefeatListViewInitData
    {
        public StartListViewInitData()
        {
            itemType = PatrolModeListVeiwItem.ItemType.Start;
        }
    }

    /// <summary>
    /// Victory rows reuse the army fields of a defeat row and add reward fields. _parseForVictory
    /// sets exactly one of isCreatures, isGold and isExp to match the reward type.
    /// </summary>
    public class VictoryListViewInitData : DefeatListViewInitData
    {
        public String   rewardIcon = null;
        public String   rewardDescr = null;
        public uint     rewardDescrParam = 0;
        public bool     isCreatures = false;
        public bool     isGold = false;
        public bool     isExp = false;
        public String   creatureName = String.Empty;

        /// <summary>
        /// Base constructors run first: the field initializer gives Defeat, the Defeat constructor
        /// sets Defeat again, and this constructor finally sets Victory.
        /// </summary>
        public VictoryListViewInitData()
        {
            itemType = PatrolModeListVeiwItem.ItemType.Victory;
        }
    }

    /// <summary>
    /// Icon and name stay null until _fillArmyData runs, which always replaces them, possibly with
    /// empty strings.
    /// </summary>
    public class DefeatListViewInitData : ListViewInitData
    {
        public String   armyIcon = null;
        public String   armyName = null;
        public uint     armyLevel = 0;

        public DefeatListViewInitData()
        {
            itemType = PatrolModeListVeiwItem.ItemType.Defeat;
        }
    }

    public class FindTreasureListViewInitData : ListViewInitData
    {
        public FindTreasureListViewInitData()
        {
            itemType = PatrolModeListVeiwItem.ItemType.FoundTreasure;
        }
    }

    /// <summary>
    /// rewardDescrParam carries the result item's param.
    /// </summary>
    public class FindMoneyListViewInitData : ListViewInitData
    {
        public uint rewardDescrParam = 0;

        public FindMoneyListViewInitData()
        {
            itemType = PatrolModeListVeiwItem.ItemType.FoundMoney;
        }
    }

    /// <summary>
    /// Carries both param and addParam of the result item.
    /// </summary>
    public class FindCreatureListViewInitData : ListViewInitData
    {
        public uint rewardDescrParam = 0;
        public uint rewardDescrAddParam = 0;

        public FindCreatureListViewInitData()
        {
            itemType = PatrolModeListVeiwItem.ItemType.FoundCreature;
        }
    }

    public class FindItemListViewInitData : ListViewInitData
    {
        public uint rewardDescrParam = 0;
        public uint rewardDescrAddParam = 0;

        public FindItemListViewInitData()
        {
            itemType = PatrolModeListVeiwItem.ItemType.FoundItem;
        }
    }

    /// <summary>
    /// Closing row; money is the total passed to getFinishItem.
    /// </summary>
    public class FinishListViewInitData : ListViewInitData
    {
        public uint money = 0;

        public FinishListViewInitData()
        {
            itemType = PatrolModeListVeiwItem.ItemType.Finish;
        }
    }

    /// <summary>
    /// Static helpers only. Each call builds a new row object, and no state is shared apart from
    /// the logger.
    /// </summary>
    public class PatrolModeDataParser
    {
        #region Constants
        /// <summary>
        /// Both icon folders hold the same path. Army and unit icon paths are built from
        /// pathToUnitsIcons by plain concatenation.
        /// </summary>
        public const String pathToUnitsIcons = "textures/units_avatars/";
        public const String pathToArmyIcons = "textures/units_avatars/";
        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(PatrolModeDataParser));
        #endregion

        /// <summary>
        /// Returns null when data or its reward list is null or empty, when index is at or past the
        /// end, or when the result type has no case here. Only the upper bound of index is checked,
        /// so it must not be negative. No case produces a start row. Each builder receives the
        /// patrol start time, so its row shows time elapsed since the start.
        /// </summary>
        public static ListViewInitData getDataByIndex(SharedTypes.PatrolModeData data, int index)
        {
            ListViewInitData _result = null;

            if (data != null && data.listRewards != null && data.listRewards.Count > 0 && index < data.listRewards.Count)
            {
                SharedTypes.PatrolResult d = data.listRewards[index];
                switch (d.patrolResultType)
                {
                    case PatrolResultType.Defeat:
                        _result = _parseForDefeat(data.startTime, d, data.rewardModifier);
                        break;
                    case PatrolResultType.FoundTreasure:
                        _result = _parseForFoundTreasure(data.startTime, d, data.rewardModifier);
                        break;
                    case PatrolResultType.FoundMoney:
                        _result = _parseForFoundMoney(data.startTime, d, data.rewardModifier);
                        break;
                    case PatrolResultType.FoundCreature:
                        _result = _parseForFoundCreature(data.startTime, d, data.rewardModifier);
                        break;
                    case PatrolResultType.FoundItem:
                        _result = _parseForFoundItem(data.startTime, d, data.rewardModifier);
                        break;
                    case PatrolResultType.Victory:
                        _result = _parseForVictory(data.startTime, d, data.rewardModifier);
                        break;
                }
            }

            return _result;
        }

        /// <summary>
        /// Unlike the other rows, finishTime is formatted as given rather than as an offset from a
        /// start time.
        /// </summary>
        public static ListViewInitData getFinishItem(int finishTime, uint modifier, uint money)
        {
            return _createFinishItem(finishTime, modifier, money);
        }

        #region Private methods: Generate 'data'
        /// <summary>
        /// Fills only the time and army details; rewardModifier keeps its default of 1.
        /// </summary>
        private static DefeatListViewInitData _parseForDefeat(int timeStart, PatrolResult data, uint modifier)
        {
            DefeatListViewInitData _data = new DefeatListViewInitData();
            _addTime(timeStart, data.eventTime, _data);
            _fillArmyData(data, out _data.armyIcon, out _data.armyLevel, out _data.armyName);
            return _data;
        }
        
        /// <summary>
        /// A treasure row carries only the elapsed time.
        /// </summary>
        private static FindTreasureListViewInitData _parseForFoundTreasure(int timeStart, PatrolResult data, uint modifier)
        {
            FindTreasureListViewInitData _data = new FindTreasureListViewInitData();
            _addTime(timeStart, data.eventTime, _data);
            return _data;
        }

        /// <summary>
        /// Copies the item's param and the patrol modifier. data.item is read directly, so it must
        /// be present.
        /// </summary>
        private static FindMoneyListViewInitData _parseForFoundMoney(int timeStart, PatrolResult data, uint modifier)
        {
            FindMoneyListViewInitData _data = new FindMoneyListViewInitData();
            _addTime(timeStart, data.eventTime, _data);
            _data.rewardDescrParam = data.item.param;
            _data.rewardModifier = modifier;
            return _data;
        }

        /// <summary>
        /// Copies both item params and the modifier. data.item is read directly, so it must be
        /// present.
        /// </summary>
        private static FindCreatureListViewInitData _parseForFoundCreature(int timeStart, PatrolResult data, uint modifier)
        {
            FindCreatureListViewInitData _data = new FindCreatureListViewInitData();
            _addTime(timeStart, data.eventTime, _data);
            _data.rewardDescrParam = data.item.param;
            _data.rewardModifier = modifier;
            _data.rewardDescrAddParam = data.item.addParam;
            return _data;
        }

        private static FindItemListViewInitData _parseForFoundItem(int timeStart, PatrolResult data, uint modifier)
        {
            FindItemListViewInitData _data = new FindItemListViewInitData();
            _addTime(timeStart, data.eventTime, _data);
            _data.rewardDescrParam = data.item.param;
            _data.rewardModifier = modifier;
            _data.rewardDescrAddParam = data.item.addParam;
            return _data;
        }

        /// <summary>
        /// Fills time, modifier and army first, then fills the reward by item type and sets the
        /// matching flag. Treasure is logged as an invalid victory reward and any unlisted type as
        /// unknown. Both cases return null and discard the partly filled row.
        /// </summary>
        private static VictoryListViewInitData _parseForVictory(int timeStart, PatrolResult data, uint modifier)
        {
            VictoryListViewInitData _data = new VictoryListViewInitData();
            _addTime(timeStart, data.eventTime, _data);
            _data.rewardModifier = modifier;
            _fillArmyData(data, out _data.armyIcon, out _data.armyLevel, out _data.armyName);
            switch(data.item.type)
            {
                case PatrolResultItemType.Creatures:
                    _data.isCreatures = true;
                    _addRewardCreatures(data, out _data.rewardDescr, out _data.rewardDescrParam, out _data.rewardIcon, ref _data.creatureName);
                    break;
                case PatrolResultItemType.Experience:
                    _data.isExp = true;
                    _addRewardExperience(data, out _data.rewardDescr, out _data.rewardDescrParam, out _data.rewardIcon);
                    break;
                case PatrolResultItemType.Money:
                    _data.isGold = true;
                    _addRewardMoney(data, out _data.rewardDescr, out _data.rewardDescrParam, out _data.rewardIcon);
                    break;
                case PatrolResultItemType.Treasure:
                    _log.Error("Bad reward type ({0}) for Victory in battle", data.item.type);
                    return null;
                default:
                    _log.Error("Unknown reward = '{0}'", data.item.type);
                    return null;
            }

            return _data;
        }

        /// <summary>
        /// For example, finishTime 5400 gives a TimeSpan of 1:30:00 and timeStr "01:30".
        /// </summary>
        private static ListViewInitData _createFinishItem(int finishTime, uint modifier, uint money)
        {
            FinishListViewInitData _data = new FinishListViewInitData();

            var t = TimeSpan.FromSeconds(finishTime);
            _data.timeStr = string.Format("{0:00}:{1:00}", t.Hours, t.Minutes);
            _data.rewardModifier = modifier;
            _data.money = money;

            return _data;
        }
        #endregion

        #region Private methods: addParams
        /// <summary>
        /// Formats the difference between event and start seconds as hours and minutes, e.g. start
        /// 1000 and event 4660 give 3660 seconds and "01:01". Seconds are dropped, and
        /// TimeSpan.Hours only covers 0 to 23, so whole days do not appear.
        /// </summary>
        private static void _addTime(int timeStart, int timeEvent, ListViewInitData item)
        {
            var t = TimeSpan.FromSeconds(timeEvent - timeStart);
            item.timeStr = string.Format("{0:00}:{1:00}", t.Hours, t.Minutes);
        }
        /// <summary>
        /// The level is always copied. Icon and name default to empty strings and are filled only
        /// when a session, its army container and a template for armyId all exist. The icon path is
        /// the units folder plus the template icon.
        /// </summary>
        private static void _fillArmyData(SharedTypes.PatrolResult data, out String icon, out uint lvl, out String name)
        {
            lvl = data.armyLevel;

            icon = String.Empty;
            name = String.Empty;
            LogicSession _session = GameCore.getSession();
            if(_session != null && _session.armiesContainer != null)
            {
                ArmyTemplate _templ = _session.armiesContainer.getArmy(data.armyId);
                if(_templ != null)
                {
                    icon = String.Concat(pathToUnitsIcons, _templ.icon);
                    name = _templ.name;
                }
            }
        }
        /// <summary>
        /// param is looked up as a creature id, and addParam becomes the description parameter. If
        /// no unit is found, the icon is empty and the creature name keeps the value the caller
        /// passed in, which for a new victory row is String.Empty.
        /// </summary>
        private static void _addRewardCreatures(SharedTypes.PatrolResult data, out String rewardDescr, out uint rewardDescrParam, out String rewardIcon, ref String creatyreName)
        {
            rewardDescr = "PMP_ListItem_Reward_Units";
            rewardDescrParam = data.item.addParam;
            ArmyUnit rewardUnit = ArmyUnit.getDescByCreatureId(data.item.param);
            if (rewardUnit == null)
            {
                rewardIcon = String.Empty;
            }
            else
            {
                rewardIcon = String.Concat(pathToUnitsIcons, rewardUnit.icon);
                creatyreName = rewardUnit.name;
            }
        }
        /// <summary>
        /// Experience and money rewards use fixed icons and pass the item's param to their
        /// description key.
        /// </summary>
        private static void _addRewardExperience(SharedTypes.PatrolResult data, out String rewardDescr, out uint rewardDescrParam, out String rewardIcon)
        {
            rewardDescr = "PMP_ListItem_Reward_Exp";
            rewardDescrParam = data.item.param;
            rewardIcon = "textures/interface/PatrolMode/ic_experience_30x30";
        }
        private static void _addRewardMoney(SharedTypes.PatrolResult data, out String rewardDescr, out uint rewardDescrParam, out String rewardIcon)
        {
            rewardDescr = "PMP_ListItem_Reward_Money";
            rewardDescrParam = data.item.param;
            rewardIcon = "textures/interface/PatrolMode/ic_money_30x30";
        }
        #endregion
    }
}
