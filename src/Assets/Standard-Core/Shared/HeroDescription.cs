/*
 * Holds one player hero's saved state and the rules that act on it directly. Members are persisted
 * to MongoDB under fixed element names and orders. The same state is also written to and read back
 * from a binary stream by `serialize`, in one fixed field order that both directions share. When
 * that stream is read, the buffs in `impacts` are rebuilt. The remaining methods work on the
 * hero's own fields: they split crystals into paid and free pools, keep hot-spell slots holding
 * distinct scrolls, look up the first premium license, and report patrol and challenge state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using BattleLogic1;
using ZENRAVIA.Server.Times;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using Network.Core.BinSaver;
using ParsePush;
using Shared;
using Shared.GlobalImpacts;
using Shared.GlobalImpacts.GlobalBuffs;

namespace SharedTypes
{
	/// <summary>
	/// When a stored document carries elements that no member maps to, the MongoDB driver skips
	/// them on load instead of throwing.
	/// </summary>
	[BsonIgnoreExtraElements]
	public class HeroDescription : ChangeDataManagement, IDataStruct
	{
		/// <summary>
		/// No value here is set explicitly, so each one takes its position in the list, from 0 up
		/// to 17. Reordering or inserting entries changes the numbers of every value after the
		/// change.
		/// </summary>
		public enum AtomicAttributes
		{
			ATTR_LEVEL,
			ATTR_EXP,
			ATTR_LEADERSHIP,
			ATTR_MONEY,
			ATTR_FRIENDS_COUNT,
			ATTR_START_TIME,
			ATTR_END_TIME,
			ATTR_CURR_NODE_ID,
			ATTR_DEST_NODE_ID,
			ATTR_LOC_ID,
			ATTR_ONLINE_STATUS,
			ATTR_BATTLE_ID,
			ATTR_LOGOFF_TIME,
			ATTR_AVATAR,
			ATTR_CHARISMA,
			ATTR_CRYSTAL,
			ATTR_FREE_CRYSTAL,
			ATTR_WARPOINTS
		}

		/// <summary>
		/// `checkGmLevel` compares against these values with `&gt;=`. A gmLevel of 1000 or more
		/// therefore counts as both Admin and Prentice, and a level from 10 to 999 counts only as
		/// Prentice.
		/// </summary>
		public enum GmLevels
		{
			Prentice = 10,
			Admin = 1000
		}

		/// <summary>
		/// The values are pinned explicitly because the state is kept as a plain int in
		/// `_otoState`. That int is what gets stored and streamed.
		/// </summary>
		public enum OTOState
		{
			Disable = 0,
			NeedToShow = 1,
			ForceShow = 2
		}

		private uint _level;
		private uint _Exp;
		private long _totalExp;

		private uint _leadership;

		private byte _sex;
		private string _avatar;
		private string _name;
		private string _title;

		private List<FractionInfo> _fractionInfo;

		private long _money;
		private long _crystal;
		private long _freeCrystal;


		// Здесь секция структурированных данных, отвечающих за компановку стороны игрока.
		// Резервная группа
		private ArmySetDescription _unitsStore;

		/// <summary>
		/// The same element type is used for the license list below. `_findActivePremiumLicense`
		/// scans only the license list.
		/// </summary>
		private List<GlobalImpacts.GlobalImpactDescription> _global_buffs;
        // Лицензии -- которые работают как баффы.
        private List<GlobalImpacts.GlobalImpactDescription> _licenses;
        [BsonElement("ban", Order = 38)]
		public Restrict ban;
		[BsonElement("gag", Order = 39)]
		public Restrict gag;
		[BsonElement("gm", Order = 40)]
		public int gmLevel;

		private ulong _heroId;
		private int _locationId;

		/// <summary>
		/// Starts at UInt32.MaxValue instead of 0, so an unset node id cannot be confused with node
		/// 0. `_destNodeId` and `_battleId` start the same way.
		/// </summary>
		private uint _currentNodeId = UInt32.MaxValue;
		private uint _destNodeId = UInt32.MaxValue;
		private double _startTime;
		private double _endTime;
		private uint _battleId = UInt32.MaxValue;

		private int _clientId;

		private bool _isOnline;
		/// <summary>
		/// Kept as an int count of seconds-style time values, unlike the DateTime fields below,
		/// which are stored as `ToBinary` longs.
		/// </summary>
		private int _logoffTime;

		private ArmySetDescription _unitsSklep;
		private InventoryDescription _inventory;
		private long _gold;
		/// <summary>
		/// The rows count defaults to 1. The slot count below defaults to 0.
		/// </summary>
		private int _hotSpellsRows = 1;
		private HotSpells _hotSpells;
		private SpellbookDescription _spellbook = new SpellbookDescription();
		/// <summary>
		/// `setHotSpell` and `isHotSpellAvailableAndEmpty` compare slot numbers against this value.
		/// While it is 0, every slot is rejected.
		/// </summary>
		private int _hotSpellsSlots;
		private PatrolModeData _patrolModeData;
		private List<ClientFlag> _clientFlags = new List<ClientFlag>();
		private GlobalImpacts.AchievementList _achievements;

		private uint _friendsCount;
		[BsonElement("creaturesUpgrade", Order = 42)]
		public UpgradeUnitDataList listUpgradeCreatures = new UpgradeUnitDataList();

		[BsonElement("kingRewLvl", Order = 43)]
		public uint kingRewardLevel;

		[BsonElement("kingRewTime", Order = 44)]
		public uint kingRewardLastGivenTime;

		/// <summary>
		/// It is ignored by MongoDB and does not appear in `serialize`, so the value lives only in
		/// memory.
		/// </summary>
		[BsonIgnore]
		public int checkKingRewardParam;

		public ArmyDescription activeArmyDescription = new ArmyDescription();
		public ArmyDescription garrisonArmyDescription = new ArmyDescription();

		[BsonElement("pvpHeroInfo", Order = 47)]
		public PvpHeroInfo pvpHeroInfo = new PvpHeroInfo();

		[BsonElement("spellsUpgrade", Order = 48)]
		public UpgradeSpellDataList listUpgradeSpells = new UpgradeSpellDataList();

		[BsonElement("freeGifts", Order = 49)]
		public uint freeGiftsLeft;

		[BsonElement("lastGiftsTime", Order = 50)]
		public uint lastGiftsTime;

		[BsonElement("giftedFriends", Order = 51)]
		public List<int> giftedFriends = new List<int>();

		private List<PlayerGiftInfo> _gifts = new List<PlayerGiftInfo>();

		[BsonElement("subscriptionCompleted", Order = 53)]
		public bool subscriptionCompleted;

		[BsonElement("recentPvFBattleRewardTime", Order = 55)]
		public int recentPvFBattleRewardTime;

		[BsonElement("doubledRewardCount", Order = 56)]
		public int doubledRewardCount;

		private int _refererClientId;
		private long _charisma;
		/// <summary>
		/// A default DateTime has zero ticks and an unspecified kind, so `ToBinary` gives 0. That
		/// is the same value `DateTime.MinValue.ToBinary()` gives for the fields below.
		/// </summary>
		private long _timeLastShowFriendInvite = new DateTime().ToBinary();

		private string _installReferrer;

		private TutorialFriendData _tutorialFriendData = new TutorialFriendData();

		[BsonElement("lng", Order = 66)]
		public string defaultLanguage;
		/// <summary>
		/// This is not stored in MongoDB. The constructor sets it to a fresh instance, and
		/// `serialize` recomputes it from the hero's data when reading.
		/// </summary>
		[BsonIgnore]
		public HeroGlobalImpactParams impacts;
		[BsonIgnore]
		public bool cheat_allTiers;

		private ListAskCollectionItems _listAskCollectionItems = new ListAskCollectionItems();

		private HeroEquipment _equipment = new HeroEquipment();

		/// <summary>
		/// Each DateTime-like field here is held as its `ToBinary` long. MinValue is the starting
		/// value, earlier than any real moment.
		/// </summary>
		private long _timeAccessNextMMPvp = DateTime.MinValue.ToBinary();
		private long _pvpPenaltyTime;
		private long _pvpNextRemovePenaltyTime = DateTime.MinValue.ToBinary();

		private List<DungeonRequestInfo> _dungeonRequests = new List<DungeonRequestInfo>();

		private int _lastDevice;
		/// <summary>
		/// Starts at -1, while the device type field above starts at 0.
		/// </summary>
		private int _lastDeviceSubType = -1;
		[BsonElement("fname", Order = 77)]
		public string firstname;
		[BsonElement("lname", Order = 78)]
		public string lastname;
		[BsonElement("ad", Order = 79)]
		public int advertShowTime;
		private int _socNetworkNameId;

		[BsonElement("kingReinforcementLastGivenTime", Order = 80)]
		public uint kingReinforcementLastGivenTime;

		[BsonElement("tutorialVersionNumber", Order = 81)]
		public uint tutorialVersionNumber = 3;

		private long _warPoints;

		private RunesData _runesData = new RunesData();

		private RubyInfo _rubyInfo = new RubyInfo();
		private int _otoState;

		[BsonElement("inviteClanCounter", Order = 87), BsonIgnoreIfNull]
		public List<int> inviteClanCounter;

		[BsonElement("clanChevron", Order = 88), BsonIgnoreIfNull]
		public string clanChevron = string.Empty;

		/// <summary>
		/// MinValue marks "never set". The `payLastTime` getter replaces that marker with a
		/// configured default.
		/// </summary>
		private long _payLastTime = DateTime.MinValue.ToBinary();

		[BsonElement("aPvpOpponentInfo", Order = 90), BsonIgnoreIfNull]
		public ApvpOpponentInfo aPvpOpponentInfo;

		private long _timeAccessNextAsyncPvp = DateTime.MinValue.ToBinary();

		[BsonElement("lastDevicesIdentifier", Order = 92), BsonIgnoreIfNull]
		public List<PushDeviceDescription> lastDevicesIdentifier;

		[BsonElement("soc_network_id", Order = 93), BsonIgnoreIfNull]
		public string socNetworkId = string.Empty;

		private List<FriendshipRequestInfo> _friendshipRequests = new List<FriendshipRequestInfo>();

		private bool _autoRejectFrienshipRequests;

		[BsonElement("creaturesMoral", Order = 96)]
		public MoralUnitDataList listMoralCreatures = new MoralUnitDataList();

		/// <summary>
		/// MongoDB ignores this field, but it is still carried by the binary stream in `serialize`.
		/// </summary>
		[BsonIgnore]
		public int installTime;

		[BsonElement("craftedItems", Order = 97)]
		public List<uint> craftedItems = new List<uint>();
		[BsonElement("pveChallenges", Order = 98)]
		public PveChallengeStatList listPveChallengesStat = new PveChallengeStatList();

		/// <summary>
		/// Repeats the defaults the field initializers already set and creates the objects that
		/// have no initializer. `heroId` receives UInt32.MaxValue widened to ulong, which is
		/// 4294967295, not ulong.MaxValue. `_patrolModeData`, `aPvpOpponentInfo`,
		/// `inviteClanCounter` and `lastDevicesIdentifier` stay null; the patrol methods below test
		/// for null. The last three are marked `BsonIgnoreIfNull`, so they are left out of the
		/// MongoDB document while null.
		/// </summary>
		public HeroDescription()
		{
			_fractionInfo = new List<FractionInfo>();

			_unitsStore = new ArmySetDescription();
			_unitsSklep = new ArmySetDescription();

			_global_buffs = new List<GlobalImpacts.GlobalImpactDescription>();
            _licenses = new List<GlobalImpacts.GlobalImpactDescription>();

			battleId = UInt32.MaxValue;

			heroId = UInt32.MaxValue;

			_currentNodeId = UInt32.MaxValue;
			_destNodeId = UInt32.MaxValue;

			_inventory = new InventoryDescription();
			_hotSpellsRows = 1;
			_hotSpells = new HotSpells();

			_spellbook = new SpellbookDescription();

			_clientFlags = new List<ClientFlag>();

			_achievements = new GlobalImpacts.AchievementList();

			listUpgradeCreatures = new UpgradeUnitDataList();

			activeArmyDescription = new ArmyDescription();
			garrisonArmyDescription = new ArmyDescription();

			pvpHeroInfo = new PvpHeroInfo();

			listUpgradeSpells = new UpgradeSpellDataList();

			giftedFriends = new List<int>();

			_gifts = new List<PlayerGiftInfo>();

			_timeLastShowFriendInvite = new DateTime().ToBinary();

			_tutorialFriendData = new TutorialFriendData();

			impacts = new HeroGlobalImpactParams();

			_listAskCollectionItems = new ListAskCollectionItems();

			_equipment = new HeroEquipment();

			_timeAccessNextMMPvp = DateTime.MinValue.ToBinary();
			_pvpNextRemovePenaltyTime = DateTime.MinValue.ToBinary();

			_dungeonRequests = new List<DungeonRequestInfo>();

			_lastDeviceSubType = -1;
			tutorialVersionNumber = 3;

			_runesData = new RunesData();
			_rubyInfo = new RubyInfo();

			clanChevron = string.Empty;
			_payLastTime = DateTime.MinValue.ToBinary();

			_timeAccessNextAsyncPvp = DateTime.MinValue.ToBinary();

			socNetworkId = string.Empty;

			_friendshipRequests = new List<FriendshipRequestInfo>();

			listMoralCreatures = new MoralUnitDataList();

			craftedItems = new List<uint>();
			
			listPveChallengesStat = new PveChallengeStatList();
		}

		[BsonId]
		public ObjectId _id { get; set; }

		[BsonElement("level", Order = 1)]
		public uint level
		{
			get { return _level; }
			set { _level = value; }
		}

		[BsonElement("Exp", Order = 2)]
		public uint Exp
		{
			get { return _Exp; }
			set { _Exp = value; }
		}

		[BsonElement("totalExp", Order = 3)]
		public long totalExp
		{
			get { return _totalExp; }
			set
			{
				_totalExp = value;
			}
		}

		[BsonElement("leadership", Order = 4)]
		public uint leadership
		{
			get { return _leadership; }
			set { _leadership = value; }
		}

		/// <summary>
		/// Computes the leadership limit that applies to the active army or to the garrison. When
		/// `impacts` exists, the result comes from it. Otherwise the active army gets raw
		/// leadership, and the garrison gets leadership times the global garrison coefficient.
		/// `Convert.ToUInt32` rounds to the nearest integer, with halves going to the even one:
		/// with a coefficient of 1.5, a leadership of 101 gives 151.5, which becomes 152. A product
		/// beyond the uint range throws OverflowException.
		/// </summary>
		public uint buffedLeadership(bool forActiveArmy)
		{
			var baseLeadership = leadership;

			if (impacts != null)
				baseLeadership = impacts.getBuffedLeadership(leadership, forActiveArmy);
			else if (!forActiveArmy)
				baseLeadership = Convert.ToUInt32(leadership*BattleLogic1.BattleLogic.getBaseCoefficients().leadershipGarrison);

			return baseLeadership;
		}

		[BsonElement("sex", Order = 5)]
		public byte sex
		{
			get { return _sex; }
			set { _sex = value; }
		}

		[BsonElement("avatar", Order = 6)]
		public string avatar
		{
			get { return _avatar; }
			set { _avatar = value; }
		}

		[BsonElement("name", Order = 7)]
		public string name
		{
			get { return _name; }
			set { _name = value; }
		}

		[BsonElement("title", Order = 8)]
		public string title
		{
			get { return _title; }
			set { _title = value; }
		}

		[BsonElement("fractionInfo", Order = 9)]
		public List<FractionInfo> fractionInfo
		{
			get { return _fractionInfo; }
			set { _fractionInfo = value; }
		}

		[BsonElement("money", Order = 11)]
		public long money
		{
			get { return _money; }
			set { _money = value; }
		}

		[BsonElement("crystal", Order = 11)]
		public long crystal
		{
			get { return _crystal; }
			set { _crystal = value; }
		}

		[BsonElement("freecrystal", Order = 12)]
		public long freeCrystal
		{
			get { return _freeCrystal; }
			set { _freeCrystal = value; }
		}

		/// <summary>
		/// For Crystal, returns the sum of the paid and free pools. For example, 100 paid plus 30
		/// free gives 130. Any other money type yields 0.
		/// </summary>
		public long GetMoney(MoneyType moneyType)
		{
			switch (moneyType)
			{
				case MoneyType.Money:
					return money;
				case MoneyType.Crystal:
					return crystal + freeCrystal;
				default:
					return 0;
			}
		}

		public long GetFreeCrystall()
		{
			return freeCrystal;
		}

		public long GetCrystall()
		{
			return crystal;
		}

		/// <summary>
		/// Adds a signed amount and returns the new balance as `GetMoney` reports it. For crystals,
		/// a negative amount is drawn from free crystals first, and any shortfall is taken from
		/// paid crystals. For example, with 30 free, 100 paid and a value of -50, free drops to
		/// -20, so paid becomes 80 and free is reset to 0; the call returns 80. A positive amount
		/// goes to the paid pool only when `realCrystal` is set, and to the free pool otherwise.
		/// `realCrystal` has no effect on Money or on negative amounts.
		/// </summary>
		public long AddMoney(MoneyType moneyType, long value, bool realCrystal)
		{
			switch (moneyType)
			{
				case MoneyType.Money:
					money += value;
					return GetMoney(moneyType);
				case MoneyType.Crystal:
					if (value < 0)
					{
						freeCrystal += value;
						if (freeCrystal < 0)
						{
							crystal += freeCrystal;
							freeCrystal = 0;
						}
					}
					else if (realCrystal)
					{
						crystal += value;
					}
					else
					{
						freeCrystal += value;
					}
					return GetMoney(moneyType);
				default:
					return 0;
			}
		}

		/// <summary>
		/// For Crystal, only the paid pool is cleared, so free crystals survive a reset. Any other
		/// money type leaves the balances untouched.
		/// </summary>
		public void ResetMoney(MoneyType moneyType)
		{
			switch (moneyType)
			{
				case MoneyType.Money:
					money = 0;
					break;
				case MoneyType.Crystal:
					crystal = 0;
					break;
			}
		}

		[BsonElement("reserv", Order = 13)]
		public ArmySetDescription unitsStore
		{
			get { return _unitsStore; }
			set { _unitsStore = value; }
		}

		[BsonElement("global_buffs", Order = 14)]
		public List<GlobalImpacts.GlobalImpactDescription> global_buffs
		{
			get { return _global_buffs; }
			set
			{
				_global_buffs = value;
			}
		}

        [BsonElement("licenses", Order = 15)]
        public List<GlobalImpacts.GlobalImpactDescription> licenses
        {
            get { return _licenses; }
            set
            {
                _licenses = value;
            }
        }
        

        [BsonElement("heroId", Order = 16)]
		public ulong heroId
		{
			get { return _heroId; }
			set { _heroId = value; }
		}

		[BsonElement("locId", Order = 17)]
		public int locationId
		{
			get { return _locationId; }
			set { _locationId = value; }
		}

		[BsonElement("nodeId", Order = 18)]
		public uint currentNodeId
		{
			get { return _currentNodeId; }
			set { _currentNodeId = value; }
		}

		[BsonElement("dstNodeId", Order = 19)]
		public uint destNodeId
		{
			get { return _destNodeId; }
			set { _destNodeId = value; }
		}

		[BsonElement("startTime", Order = 20)]
		public double startTime
		{
			get { return _startTime; }
			set { _startTime = value; }
		}

		[BsonElement("endTime", Order = 21)]
		public double endTime
		{
			get { return _endTime; }
			set { _endTime = value; }
		}

		[BsonElement("btlId", Order = 22)]
		public uint battleId
		{
			get { return _battleId; }
			set { _battleId = value; }
		}

		[BsonElement("clientId", Order = 24)]
		public int clientId
		{
			get { return _clientId; }
			set { _clientId = value; }
		}

		[BsonElement("online", Order = 25)]
		public bool isOnline
		{
			get { return _isOnline; }
			set { _isOnline = value; }
		}

		[BsonElement("lgTime", Order = 26)]
		public int logoffTime
		{
			get { return _logoffTime; }
			set { _logoffTime = value; }
		}

		[BsonElement("sklep", Order = 27)]
		public ArmySetDescription unitsSklep
		{
			get { return _unitsSklep; }
			set { _unitsSklep = value; }
		}

		[BsonElement("inv", Order = 28)]
		public InventoryDescription inventory
		{
			get { return _inventory; }
			set { _inventory = value; }
		}

		[BsonElement("gold", Order = 29)]
		public long gold
		{
			get { return _gold; }
			set { _gold = value; }
		}

		[BsonElement("hotspellsrows", Order = 30)]
		public int hotSpellsRows
		{
			get { return _hotSpellsRows; }
			set { _hotSpellsRows = value; }
		}

		[BsonElement("hotspells", Order = 31)]
		public HotSpells hotSpells
		{
			get { return _hotSpells; }
			set
			{
				_hotSpells = value;
			}
		}

		[BsonElement("spellbook", Order = 32)]
		public SpellbookDescription spellbook
		{
			get { return _spellbook; }
			set { _spellbook = value; }
		}

		[BsonElement("hotspellsslots", Order = 33)]
		public int hotSpellsSlots
		{
			get { return _hotSpellsSlots; }
			set { _hotSpellsSlots = value; }
		}

		[BsonElement("patrolModeDataNew", Order = 35)]
		public PatrolModeData patrolModeData
		{
			get { return _patrolModeData; }
			set { _patrolModeData = value; }
		}

		[BsonElement("flags", Order = 36)]
		public List<ClientFlag> clientFlags
		{
			get { return _clientFlags; }
			set { _clientFlags = value; }
		}

		[BsonElement("achievements", Order = 37)]
		public GlobalImpacts.AchievementList achievements
		{
			get { return _achievements; }
			set { _achievements = value; }
		}

		[BsonElement("friendsCount", Order = 41)]
		public uint friendsCount
		{
			get { return _friendsCount; }
			set { _friendsCount = value; }
		}

		[BsonElement("gifts", Order = 52)]
		public List<PlayerGiftInfo> gifts
		{
			get { return _gifts; }
			set { _gifts = value; }
		}

		[BsonElement("refererСlientId", Order = 57)]
		public int refererClientId
		{
			get { return _refererClientId; }
			set { _refererClientId = value; }
		}

		[BsonElement("charisma", Order = 58)]
		public long charisma
		{
			get { return _charisma; }
			set { _charisma = value; }
		}

		/// <summary>
		/// This property is backed by the inherited `_lastChangeTime`. It is stored in MongoDB but
		/// is not part of the `serialize` stream.
		/// </summary>
		[BsonElement("chgTm", Order = 60)]
		public int changeTime
		{
			get { return _lastChangeTime; }
			set { _lastChangeTime = value; }
		}

		[BsonElement("timeLastShowFriendInvite", Order = 62)]
		public long timeLastShowFriendInvite
		{
			get { return _timeLastShowFriendInvite; }
			set { _timeLastShowFriendInvite = value; }
		}

		[BsonElement("installReferer", Order = 63)]
		public string installReferrer
		{
			get { return _installReferrer; }
			set { _installReferrer = value; }
		}

		/// <summary>
		/// Admins also pass this check, because `checkGmLevel` uses `&gt;=`.
		/// </summary>
		public bool isPrentice
		{
			get { return checkGmLevel(GmLevels.Prentice); }
		}

		public bool isAdmin
		{
			get { return checkGmLevel(GmLevels.Admin); }
		}

		[BsonElement("tutorialFriendData", Order = 65)]
		public TutorialFriendData tutorialFriendData
		{
			get { return _tutorialFriendData; }
			set { _tutorialFriendData = value; }
		}

		[BsonElement("listAskCollectionItems", Order = 71)]
		public ListAskCollectionItems listAskCollectionItems
		{
			get { return _listAskCollectionItems; }
			set { _listAskCollectionItems = value; }
		}

		[BsonElement("equipment", Order = 72)]
		public HeroEquipment equipment
		{
			get { return _equipment; }
			set { _equipment = value; }
		}

		[BsonElement("timeAccessNextMMPvp", Order = 73)]
		public long timeAccessNextMMPvp
		{
			get { return _timeAccessNextMMPvp; }
			set { _timeAccessNextMMPvp = value; }
		}

		[BsonElement("pvpPenaltyTime", Order = 73)]
		public long pvpPenaltyTime
		{
			get { return _pvpPenaltyTime; }
			set { _pvpPenaltyTime = value; }
		}

		[BsonElement("pvpNextRemovePenaltyTime", Order = 73)]
		public long pvpNextRemovePenaltyTime
		{
			get { return _pvpNextRemovePenaltyTime; }
			set { _pvpNextRemovePenaltyTime = value; }
		}

		[BsonElement("dungRequests", Order = 74)]
		public List<DungeonRequestInfo> dungeonRequests
		{
			get { return _dungeonRequests; }
			set { _dungeonRequests = value; }
		}

		/// <summary>
		/// The value is held as an int and converted on each access, so numbers without a named
		/// enum value still round-trip unchanged.
		/// </summary>
		[BsonElement("lastDevice", Order = 75)]
		public DEVICE_TYPE lastDeviceType
		{
			get { return (DEVICE_TYPE)_lastDevice; }
			set { _lastDevice = (int)value; }
		}

		[BsonElement("lastDeviceSubType", Order = 76)]
		public int lastDeviceSubType
		{
			get { return _lastDeviceSubType; }
			set { _lastDeviceSubType = value; }
		}

		[BsonElement("socNetNameId", Order = 79)]
		public eSocialNetworkNameId socNetworkNameId
		{
			get { return (eSocialNetworkNameId)_socNetworkNameId; }
			set { _socNetworkNameId = (int)value; }
		}

		[BsonElement("warPoints", Order = 82)]
		public long warPoints
		{
			get { return _warPoints; }
			set { _warPoints = value; }
		}

		[BsonElement("runesData", Order = 83)]
		public RunesData runesData
		{
			get { return _runesData; }
			set { _runesData = value; }
		}

		[BsonElement("rubyInfo", Order = 84)]
		public RubyInfo rubyInfo
		{
			get { return _rubyInfo; }
			set { _rubyInfo = value; }
		}

		[BsonElement("otoState", Order = 85)]
		public OTOState otoState
		{
			get { return (OTOState)_otoState; }
			set { _otoState = (int)value; }
		}

		/// <summary>
		/// While the stored value is still the MinValue marker, the getter returns the configured
		/// default last-pay time instead. Assigning MinValue therefore makes the getter fall back
		/// to that default again.
		/// </summary>
		[BsonElement("payLastTime", Order = 89)]
		public long payLastTime
		{
			get { return _payLastTime == DateTime.MinValue.ToBinary() ? BattleLogic1.BattleLogic.getBaseCoefficients().defaultLastPayTime.ToBinary() : _payLastTime; }
			set { _payLastTime = value; }
		}

		/// <summary>
		/// This property is computed on each read and not stored. It converts the effective
		/// `payLastTime`, including the default fallback, into Unix time.
		/// </summary>
		[BsonIgnore]
		public int payLastUnixTime
		{
			get { return TimeManager.convertDateTimeToUnixTime(DateTime.FromBinary(payLastTime)); }
		}

		[BsonElement("timeAccessNextAsyncPvp", Order = 91)]
		public long timeAccessNextAsyncPvp
		{
			get { return _timeAccessNextAsyncPvp; }
			set { _timeAccessNextAsyncPvp = value; }
		}

		[BsonElement("friendshipRequests", Order = 94)]
		public List<FriendshipRequestInfo> friendshipRequests
		{
			get { return _friendshipRequests; }
			set { _friendshipRequests = value; }
		}

		[BsonElement("autoRejectFrienshipRequests", Order = 95)]
		public bool autoRejectFrienshipRequests
		{
			get { return _autoRejectFrienshipRequests; }
			set { _autoRejectFrienshipRequests = value; }
		}

		/// <summary>
		/// One method serves both writing and reading. Each `Add` call takes its field by
		/// reference, and the call sequence is the wire format. Inserting, removing or reordering a
		/// call shifts every later field on the other side. Several members are not in this stream
		/// at all, among them `_isOnline`, `_gold`, `freeGiftsLeft`, `lastGiftsTime`,
		/// `giftedFriends` and `_id`.
		/// </summary>
		public void serialize(ISaver saver)
		{
			saver.Add(ref _level);
			saver.Add(ref _Exp);
			saver.Add(ref _totalExp);

			saver.Add(ref _leadership);

			saver.Add(ref _sex);
			saver.Add(ref _avatar);
			saver.Add(ref _name);
			saver.Add(ref _title);

			saver.Add(ref _fractionInfo);

			saver.Add(ref _money);
			saver.Add(ref _crystal);
			saver.Add(ref _freeCrystal);

			saver.Add(ref _unitsStore);


			saver.Add(ref _global_buffs);
            saver.Add(ref _licenses);
            saver.Add(ref _heroId);
			saver.Add(ref _locationId);
			saver.Add(ref _currentNodeId);
			saver.Add(ref _destNodeId);

			saver.Add(ref _startTime); //dt
			saver.Add(ref _endTime); //dt
			saver.Add(ref _battleId);

			saver.Add(ref _clientId);


			saver.Add(ref _logoffTime);

			saver.Add(ref _unitsSklep);

			saver.Add(ref activeArmyDescription);
			saver.Add(ref garrisonArmyDescription);

			saver.Add(ref _inventory);
			saver.Add(ref _hotSpellsRows);
			saver.Add(ref _hotSpells);
			saver.Add(ref _spellbook);
			saver.Add(ref _hotSpellsSlots);
			saver.Add(ref _patrolModeData);

			saver.Add(ref _clientFlags);

			saver.Add(ref _achievements);

			saver.Add(ref ban);
			saver.Add(ref gag);
			saver.Add(ref gmLevel);

			saver.Add(ref pvpHeroInfo);

			saver.Add(ref kingRewardLevel);

			saver.Add(ref _friendsCount);

			saver.Add(ref listUpgradeCreatures);

			saver.Add(ref listUpgradeSpells);

			saver.Add(ref kingRewardLastGivenTime);

			saver.Add(ref _gifts);
			saver.Add(ref recentPvFBattleRewardTime);

			saver.Add(ref subscriptionCompleted);

			saver.Add(ref doubledRewardCount);

			saver.Add(ref _refererClientId);
			saver.Add(ref _charisma);

			saver.Add(ref _timeLastShowFriendInvite);

			saver.Add(ref _installReferrer);

			saver.Add(ref _tutorialFriendData);

			saver.Add(ref defaultLanguage);

			saver.Add(ref _listAskCollectionItems);

			saver.Add(ref _equipment);

			saver.Add(ref _timeAccessNextMMPvp);
			saver.Add(ref _pvpPenaltyTime);
			saver.Add(ref _pvpNextRemovePenaltyTime);
			
			saver.Add(ref _timeAccessNextAsyncPvp);

			saver.Add(ref _dungeonRequests);
			saver.Add(ref _friendshipRequests);
			saver.Add(ref _autoRejectFrienshipRequests);

			saver.Add(ref _lastDevice);
			saver.Add(ref _lastDeviceSubType);

			saver.Add(ref firstname);
			saver.Add(ref lastname);
			saver.Add(ref advertShowTime);

			saver.Add(ref _socNetworkNameId);

			saver.Add(ref kingReinforcementLastGivenTime);

			saver.Add(ref tutorialVersionNumber);

			saver.Add(ref _warPoints);

			saver.Add(ref _rubyInfo);

			saver.Add(ref _runesData);

			saver.Add(ref _otoState);

			// On read, `impacts` is rebuilt at this exact point. `calcImpacts` sees every field
			// read so far, such as the buffs, licenses and level. The fields read after it still
			// hold their previous values when it runs.
			if (saver.isReader())
			{
				impacts = new HeroGlobalImpactParams();
				impacts.calcImpacts(this);
			}
			saver.Add(ref inviteClanCounter);
			saver.Add(ref clanChevron);
			saver.Add(ref _payLastTime);

			saver.Add(ref aPvpOpponentInfo);

			saver.Add(ref lastDevicesIdentifier);

			saver.Add(ref socNetworkId);

			saver.Add(ref installTime);
			saver.Add(ref listMoralCreatures);

			saver.Add(ref craftedItems);

			saver.Add(ref listPveChallengesStat);
		}

		/// <summary>
		/// `gmLevel` is an int, and the enum is cast to int for the comparison. A gmLevel of 0 or
		/// any negative value fails every level.
		/// </summary>
		public bool checkGmLevel(GmLevels requestedAccessLevel)
		{
			return gmLevel >= (int) requestedAccessLevel;
		}

		/// <summary>
		/// Places a scroll id in a slot and returns false only when the slot number is not below
		/// `hotSpellsSlots`. A real id (not UInt32.MaxValue) is first cleared from every other
		/// slot, so a scroll occupies at most one slot. The list is then padded with empty markers
		/// up to the slot, and the id is written. For example, with 4 slots and scrolls [7],
		/// calling (9, 3) gives [7, Max, Max, 9]. Calling (9, 0) afterwards gives [9, Max, Max,
		/// Max]. Passing UInt32.MaxValue simply empties the slot.
		/// </summary>
		public bool setHotSpell(uint scrollItemId, uint slotNumber)
		{
			var res = false;

			if (slotNumber < hotSpellsSlots)
			{
				if (scrollItemId != UInt32.MaxValue)
				{
					for (int ii = 0; ii < hotSpells.scrolls.Count; ++ii)
					{
						if (hotSpells.scrolls[ii] == scrollItemId)
						{
							hotSpells.scrolls[ii] = UInt32.MaxValue;
						}
					}
				}

				// Pads the list so the indexed write below stays in range, because the list can be
				// shorter than the slot count.
				while (slotNumber >= hotSpells.scrolls.Count)
				{
					hotSpells.scrolls.Add(UInt32.MaxValue);
				}

				hotSpells.scrolls[(int) slotNumber] = scrollItemId;

				res = true;
			}

			return res;
		}

		/// <summary>
		/// A slot counts as empty either when it lies past the stored list or when it holds
		/// UInt32.MaxValue. It must also be below `hotSpellsSlots`; a slot at or past that limit
		/// returns false.
		/// </summary>
		public bool isHotSpellAvailableAndEmpty(uint slotNumber)
		{
			var result = false;

			if (slotNumber < hotSpellsSlots)
			{
				if ((slotNumber >= hotSpells.scrolls.Count) || (hotSpells.scrolls[(int) slotNumber] == UInt32.MaxValue))
				{
					result = true;
				}
			}
			return result;
		}

		/// <summary>
		/// A missing army or one with no stacks weighs 0. Otherwise the weight is the summed
		/// leadership cost computed by `ArmyDescription`.
		/// </summary>
		public ulong getActiveArmyWeight()
		{
			if (this.activeArmyDescription == null || this.activeArmyDescription.stacks.Count == 0)
				return 0;

			return ArmyDescription.getArmyMonsterLeadership(this.activeArmyDescription.stacks);
		}

		#region Global Buffs
		/// <summary>
		/// Without an active premium license, the results stay at one loot generation and no
		/// rare-loot bonus. With a license, both values come from it, keyed by the license's impact
		/// id.
		/// </summary>
		public void getBattleCreaturesLootParams(out uint countOfCteaturesLootGeneration, out double rareCreaturesLootChanceRelModifier)
		{
			countOfCteaturesLootGeneration = 1;
			rareCreaturesLootChanceRelModifier = 0.0;
			uint subLicenseId = UInt32.MaxValue;
			LicensePremiumAccount premiumAcc = this._findActivePremiumLicense(out subLicenseId);

			if (premiumAcc != null)
			{
				countOfCteaturesLootGeneration = premiumAcc.getCountOfCreaturesLootGeneration(subLicenseId);
				rareCreaturesLootChanceRelModifier += premiumAcc.getRareCreaturesLootCnahceRelModifier(subLicenseId);
			}
		}

		/// <summary>
		/// Returns the first license entry whose impact type is the premium account, as resolved
		/// from the global collection. The loop stops at that first match even when the lookup
		/// returns null. In that case, and when the collection is missing, the method returns null.
		/// The out id is the entry's impact id, and it stays UInt32.MaxValue when nothing is found.
		/// </summary>
		private LicensePremiumAccount _findActivePremiumLicense(out uint licSubId)
		{
			licSubId = UInt32.MaxValue;
			LicensePremiumAccount premiumLicList = null;
			var globalimpactsCol = GlobalImpactsCollection.the;

			if (globalimpactsCol != null)
			{
				foreach (var licDecr in this.licenses)
				{
					// у нас программируется жесткий инвариант -- одновремнно может быть только одна лицензия
					// по этом условию равно всегда только что-то одно -- берём первое -- всё
					if (GlobalImpacts.GlobalImpactDescription.getImpactType(licDecr.impactId) == GlobalImpactsIds.GlobalLicensePremiumAccount)
					{
						Shared.GlobalImpacts.GlobalImpactBase licBase = globalimpactsCol.getGlobalImpact(licDecr.impactId);
						if (licBase != null)
						{
							licSubId = licDecr.impactId;
							premiumLicList = licBase as LicensePremiumAccount;
						}

						break;
					}
				}
			}

			return premiumLicList;
		}
		#endregion

		public BattleHeroDescription getBattleHeroDescription()
		{
			return new BattleHeroDescription(this);
		}

		/// <summary>
		/// Looks up the experience total for the next level in the session's experience table,
		/// using the current level.
		/// </summary>
		public uint getNextLvlExp()
		{
			return GameCore.getSession().experienceTable.getNextExpByLvl((int)this.level);
		}

		#region Patrol

		/// <summary>
		/// Missing patrol data counts as not in process. The finish and cooldown checks below treat
		/// it the same way.
		/// </summary>
		public bool patrolIsProcess(int currTime)
		{
			return this._patrolModeData != null && this._patrolModeData.isProcess(currTime);
		}

		public bool patrolIsFinish(int currTime)
		{
			return this._patrolModeData != null && this._patrolModeData.isFinish(currTime);
		}

		public bool patrolIsCooldown(int currTime)
		{
			return this._patrolModeData != null && this._patrolModeData.isCooldown(currTime);
		}

		/// <summary>
		/// The opposite default from the checks above: with no patrol data, a patrol can start.
		/// </summary>
		public bool patrolCanStart(int currTime)
		{
			return this._patrolModeData == null || this._patrolModeData.canStart(currTime);
		}

		/// <summary>
		/// Uses the player level recorded when this challenge's army was first started, if a record
		/// exists, and the current level otherwise. The level must lie inclusively between the
		/// challenge's minimum and maximum. For example, a recorded level of 12 keeps a 10–15
		/// challenge actual even after the hero reaches level 20.
		/// </summary>
		public bool IsPveChallengeActual(PveChallenge challenge)
		{
			var stat = listPveChallengesStat.findData(challenge.armyId);
			var lvl = stat != null ? stat.startPlayerLevel : level;
			return challenge.minPlayerLevel <= lvl && lvl <= challenge.maxPlayerLevel;
		}

		#endregion
	}
}
