namespace SharedTypes
{
	// Важно: удаленные значения следует заменить на "unused" значения, а не просто рвать последовательность
	public enum EVENT_MESSAGE_TYPES
	{
		MESSAGE_TYPE_UNTYPED = -1,
		/// <summary>
		/// Members from here on take consecutive values. Inserting or deleting one renumbers
		/// everything after it. UNTYPED sits outside that run at -1.
		/// </summary>
		MESSAGE_TYPE_PURCHASE_FOR_REAL_MONEY = 0,
		MESSAGE_TYPE_PURCHASE_FOR_VIRTUAL_MONEY,
		MESSAGE_TYPE_RESURRECT_CREATURES,

		MESSAGE_TYPE_INVENTORY_CHANGED,
		MESSAGE_TYPE_EXP_CHANGED,
		MESSAGE_TYPE_LEADERSHIP_CHANGED,
		/// <summary>
		/// Placeholder holding value 6, so MONEY_CHANGED and every later member keep their numbers;
		/// the suffix is its own value.
		/// </summary>
		MESSAGE_TYPE_NOT_USE_6,
		MESSAGE_TYPE_MONEY_CHANGED,
		MESSAGE_TYPE_REPUTATION_CHANGED,
		MESSAGE_TYPE_CURRENCY_CHANGED,

		MESSAGE_TYPE_ARMY_CHANGED_BY_CHANGING_LEADERSHIP,
		MESSAGE_TYPE_ITEM_USED,
		MESSAGE_TYPE_BOOSTER_OPENED,

		MESSAGE_TYPE_FINISH_BATTLE_IN_OFFLINE,

		MESSAGE_TYPE_IMPACT_START,
		MESSAGE_TYPE_IMPACT_END,
		MESSAGE_TYPE_IMPACT_PROLONGATE,

		MESSAGE_TYPE_PATROL_STARTED,
		MESSAGE_TYPE_PATROL_FINISHED,

		MESSAGE_TYPE_CREATURE_ADDED,
		MESSAGE_TYPE_ACHIEVEMENT,
		MESSAGE_TYPE_STARTUP_NOTIFICATION,

		MESSAGE_TYPE_HERO_LEVELUP,
		MESSAGE_TYPE_BAN_SET,
		MESSAGE_TYPE_BAN_UNSET,
		MESSAGE_TYPE_GAG_SET,
		MESSAGE_TYPE_GAG_UNSET,

		/// <summary>
		/// Keeps value 27, so any 27 still in flight is read as this member.
		/// </summary>
		MESSAGE_TYPE_REINFORCEMENT, // ранее - MESSAGE_TYPE_MULTI_PURCHASE_FOR_VIRTUAL_MONEY
		MESSAGE_TYPE_MOVE_TO_NODE,

		MESSAGE_TYPE_QUEST_END,
		MESSAGE_TYPE_CREATURE_UPGRADED,

		MESSAGE_TYPE_KING_REWARD,
		MESSAGE_TYPE_ABILITY_UPGRADED,
		MESSAGE_TYPE_PVP_TITLE_CHANGED,

		MESSAGE_TYPE_PVP_LEGION_CHANGED,
		MESSAGE_TYPE_GIFT_RECEIVED,
		MESSAGE_TYPE_SUBSCRIPTION_COMPLETED,
		MESSAGE_TYPE_LOTTERY_BOX_OPENED,
		MESSAGE_TYPE_GMTOOL_MPHONE_MESSAGE,
		MESSAGE_TYPE_PROMO_CODE_ACTIVATED,

		MESSAGE_TYPE_INVITE_TO_GAME,
		MESSAGE_TYPE_CHARISMA_CHANGED,
		MESSAGE_TYPE_GM_SET,
		MESSAGE_TYPE_EXTERNAL_LINK_ACCEPT,
		MESSAGE_TYPE_DUNGEON_ACCEPT,
		MESSAGE_TYPE_DUNGEON_COMPLETE,
		MESSAGE_TYPE_DUNGEON_INVITE_COOLDOWN,
		MESSAGE_TYPE_EXTERNAL_LINK_GIFT,

		MESSAGE_TYPE_CREATURE_RESURRECT,
		MESSAGE_TYPE_UNLOCK_NODE_ACCEPT,
		/// <summary>
		/// Placeholders for values 50 and 51, keeping DUNGEON_GIFT at 52.
		/// </summary>
		MESSAGE_TYPE_NOT_USE_50,
		MESSAGE_TYPE_NOT_USE_51,
		MESSAGE_TYPE_DUNGEON_GIFT,
		MESSAGE_TYPE_BROADCAST_PUSH_MESSAGE,
		MESSAGE_TYPE_CRYSTAL_CHANGED,
		MESSAGE_TYPE_COLLECTION_COMPONENT_REWARD_FOR_HELP,
		MESSAGE_TYPE_COLLECTION_COMPONENT_GIVE_ITEM,
		MESSAGE_TYPE_COLLECTION_COMPONENT_GIVE_ITEM_INTERNAL_SRV,
		MESSAGE_TYPE_SET_PENALTY_NEXT_MM_PVP,
		MESSAGE_TYPE_DUNGEON_REQUEST,
		MESSAGE_TYPE_EQUIPMENT_ITEM_SOLD,
		MESSAGE_TYPE_NEW_UNIT,
		MESSAGE_TYPE_SHOW_ADVERTISEMENT_PURCHASE_DIALOG,			// Use ADS_PURCHASE context with this message
		MESSAGE_TYPE_REFLECTED_COMMON_COUNTER_CHANGE,				// Wrapper: changing common counter should not generate any message by itself
		MESSAGE_TYPE_ARMY_COOLDOWN_RESET,							// Army cooldown resetted to zero
		MESSAGE_TYPE_FREE_CRYSTAL_CHANGED, 
		MESSAGE_TYPE_WARPOINTS_CHANGED,

		MESSAGE_TYPE_CASTLE_UPDATE_DATA,
		MESSAGE_TYPE_CASTLE_STRUCTURE_BUILD_COMPLETE,
		MESSAGE_TYPE_CASTLE_UPGRADE_COMPLETE,
		MESSAGE_TYPE_CASTLE_STRUCTURE_UPGRADE_COMPLETE,
		MESSAGE_TYPE_CASTLE_STRUCTURE_UNLOCK_COMPLETE,
		MESSAGE_TYPE_CASTLE_STRUCTURE_PRODUCTION_COMPLETE,

		MESSAGE_TYPE_GARRISON_CHANGED_BY_CHANGING_LEADERSHIP,
		// Attack event - single message would contain all attack reports
		MESSAGE_TYPE_CASTLE_ATTACK_RESULT_EVENT,
		// one time offer
		MESSAGE_TYPE_SHOW_ONE_TIME_OFFER,

		// Attack log updates
		MESSAGE_TYPE_CASTLE_ATTACK_LOG_UPDATE_DATA,

		MESSAGE_TYPE_INVENTORY_MULTIPLE_CHANGES,					// New Inventory reporting behavior. Is suitable for UI testing!!!

		MESSAGE_TYPE_CASTLE_ATTACK_LOG_NEW_MESSAGE,

		MESSAGE_TYPE_GMTOOL_MPHONE_RESET_MEGAPHONE_SERVER,
		MESSAGE_TYPE_GMTOOL_MPHONE_DELETE_MESSAGE,					// Delete message from megaphone cache on all game servers. For use with IDE only.

		MESSAGE_TYPE_TEXT_EVENT_RELOAD,

		MESSAGE_TYPE_RESET_APVP_OPPONENT,

		MESSAGE_TYPE_MEGAPHONE_CHAT_EVENT /* notify other players in megaphone chat about some special events */,

		MESSAGE_TYPE_ELO_RATING_CHANGED,
		MESSAGE_TYPE_INVITE_CLAN,
		MESSAGE_TYPE_CLAN_DISSOLVE,

		MESSAGE_TYPE_CLAN_MEMBER_KICK,
		MESSAGE_TYPE_CLAN_INCREASE_TO_A_LEADER,
		MESSAGE_TYPE_CLAN_INCREASE_TO_A_OFFICER,
		MESSAGE_TYPE_CLAN_DECREASE_TO_A_SOLDER,

		MESSAGE_TYPE_CLAN_CREATED,
		MESSAGE_TYPE_CLAN_ENTERED,
		MESSAGE_TYPE_CLAN_RENAMED,
		MESSAGE_TYPE_CLAN_LEAVE,

		MESSAGE_TYPE_HERO_REMOVE,
		MESSAGE_TYPE_HERO_REMOVE_ONLY_FROM_REDIS,

		MESSAGE_TYPE_BUY_CLAN_POINTS,
		MESSAGE_TYPE_ACTIVATE_CLAN_AURA,

		MESSAGE_TYPE_PROMOCODE_WITH_START_REQ,

		//! Передача эвента крафта (крафт Миоллинира) на все сервера при создании дропа из эвента
		MESSAGE_TYPE_UPDATE_CRAFT_EVENT_COLLECTIONS,

		MESSAGE_TYPE_CLAN_LEVELUP,
		MESSAGE_TYPE_RELOAD_CLAN_CHALLENGE,
		MESSAGE_TYPE_CLAN_CHALLENGE_AWARD,

		MESSAGE_TYPE_CLAN_SUBCHALLENGE_BTL_RESULT,

		/*** response message totally depends on external_id, it packed into message, client specific, server ignores it's content ***/
		MESSAGE_TYPE_CUSTOM_LOTTERY_BOX_OPENED,
		MESSAGE_TYPE_ACTIVATE_STEAM_DLC,
		MESSAGE_TYPE_PROCESS_WP8_PURCHASE,

		MESSAGE_TYPE_FRIENDSHIP_REQUEST, //! friendship request relative to another player
		MESSAGE_TYPE_FRIENDSHIP_ACCEPT, //! accept the friendship request
		MESSAGE_TYPE_FRIENDSHIP_ACCEPTED, //! sent to the player to inform him that her friendship request was accepted
		MESSAGE_TYPE_FRIENDSHIP_REMOVE, //! remove another player from ingame friends
		MESSAGE_TYPE_FRIENDSHIP_REMOVED, //! asynchronous confirmation of successful removal of another player from ingame friends (used when one player has another in his own friend list but the latter doesn't have the first one)
		MESSAGE_TYPE_FRIENDSHIP_REJECT, //! reject the friendship request
		MESSAGE_TYPE_FRIENDSHIP_REJECTED, //! sent to the player to inform him that her friendship request was rejected

		MESSAGE_TYPE_FEED_CREATURES,

		MESSAGE_TYPE_RELOAD_PVE_CHALLENGE,
		MESSAGE_TYPE_PVE_CHALLENGE_AWARD,
	}

	public enum MoneyType
	{
		Unknown   = -1,
		Money     =  0,
		Crystal      ,
	}

	public enum PAYMENT_CONDITION_TYPE
	{
		PLAYER_NOT_PAYER = 0x00000001,
		PLAYER_PAYER     = 0x00000010,
		/// <summary>
		/// Bitwise OR of the other two (0x01 | 0x10), so a mask test with either flag matches it.
		/// </summary>
		PLAYER_PAYER_ANY = 0x00000011,
	}

	public enum IPAD_DEVICE_SUBTYPE
	{
		UNKNOWN = -1,
		/// <summary>
		/// Follows UNKNOWN = -1, so IPAD_1 is 0.
		/// </summary>
		IPAD_1 ,
		IPAD_2,
		IPAD_3,
	}

	public enum PUSH_MESSAGES_TYPES
	{
		PUSH_MESSAGE_TYPE_GIFT_RECEIVED,
		PUSH_MESSAGE_TYPE_PVP_BATTLE_REQUEST,
		PUSH_MESSAGE_TYPE_NOT_ENTERED_TOGAME,
		PUSH_MESSAGE_TYPE_NEW_VERSION_AVALIABLE,
		PUSH_MESSAGE_TYPE_GM_MESSAGE,
		PUSH_MESSAGE_TYPE_HELP_IN_DUNGEONS,
		PUSH_MESSAGE_TYPE_RAID,
		PUSH_MESSAGE_TYPE_CHALLENGE_AWARD,
		PUSH_MESSAGE_TYPE_PVE_CHALLENGE_AWARD,
	}

	public enum eSocialNetworkNameId
	{
		Unknown         = 0,
		Facebook,
		Vkontakte,
		Odnoklassniki,
		Kongregate,
		MoiMir,
		ArmorGames,
		Guest,
		Avocado,
		GameCenter,
		Steam,
		Dalvetra,
	}

	public enum SocialNetworkOrPlatformIDs
	{
		unknown = -1,
		/// <summary>
		/// Numbering differs from eSocialNetworkNameId: facebook is 0 here and Facebook is 1 there,
		/// vkontakte is 5 against 2. Casting between the two enums mismaps.
		/// </summary>
		facebook,
		odnoklassniki,
		apple,
		android,
		kongregate,
		vkontakte,
		moimir,
		armorgames,
		macos,
		avocado,
		steam,
		windowsphone8,
		windowsmetro,
		dalvetra,
	}

	public enum LootCountScaleBy
	{
		None,
		PlayerLevel,
		NodeLeadership,
	}

	public enum eImportantQuestState
	{
		Normal,
		QuestBegin,
		QuestChangeOrEnd,
		QuestCurrentPassive,
	}

	public enum eSpecificLogicState
	{
		Normal = 0,
		MobQuestOffering,
		MobQuestOfferingHard,
		MobQuestOfferingEasy,
		MobQuestCurrent,
		MobQuestCurrentPassive,
		MobDailyCooldown,
		MobInactive,
		ErrorState,
	}

	public enum ExtraLinkEvent
	{
		Gift,
		InviteFriend,
		DungeonRequest,
		AscCollectionComponent,
	}

	public enum TradeContextType
	{
		/// <summary>
		/// Numbers are explicit, so a new context needs the next unused number, here 14.
		/// </summary>
		Unknown               = 0,
		DungeonMercenary      = 1,
		UnlockNodeKey         = 2,
		ResetArmyCooldown     = 3,
		ResurrectUnit         = 4,
		CastleCooldownBooster = 5,
		SimpleItemmallShopping= 6,
		OneTimeOfferItemmallShopping = 7,
		UpgradeUnit           = 8,
		RePickApvpOpponent    = 9,
		CreateClan            =10,
		RenameClan            =11,
		BuyClanPoints         =12,
		BuyPowerRune          =13,
	}

	// If new value will be added - add it at the end of the list!
	// All this enum is shared between server & client!!! so any updates to this enum have to be processed in 2 places
	public enum ShopItemContextType
	{
		DungeonRequest,
	}

	// If new value will be added - add it at the end of the list!
	// All this enum is shared between server & client!!! so any updates to this enum have to be processed in 2 places
	public enum IMContextRequestType
	{
		Unknown = -1,
		/// <summary>
		/// Starts at 0, while TradeContextType gives the same names 6 and 7; convert by mapping,
		/// not by cast.
		/// </summary>
		SimpleItemmallShopping,
		OneTimeOfferItemmallShopping,
	}

	public enum TextEventType
	{
		/// <summary>
		/// Implicit run from Sale at 0 to PVEChallenge at 10; the order fixes every value.
		/// </summary>
		Sale = 0, Tournament,
		Christmas, Halloween, ValentinesDay,
		Advertisement, TreasureHunt, RoyalFair,
		MastersDrafts, ClanChallenge, PVEChallenge,
	}


	public enum TextEventButtonType
	{
		Ok = 0,
		RoyalShop,
		SpecialOffer,
		OpenUrl /* - open (BankOnline only !!!)*/,
		Workshop,
		ClanChallenge,
		PVEChallenge,
	}

	public enum ExternalLinkEventType
	{
		FirstClick,
		OwnLink,
		SecondClick,
		NotValid,
	}


	public enum HeroFriendshipRequestResult
	{
		/// <summary>
		/// Values 0 to 2 mean the same in all four friendship result enums. From 3 on, a name can
		/// carry different numbers: FriendshipRequestNotFound is 5 in accept and 3 in reject. A
		/// default value reads as UnknownError.
		/// </summary>
		UnknownError = 0,
		Ok,
		PlayerNotFound,
		PlayerFriendshipRequestLimitReached,
		FriendshipRequestDailyLimitReаched,
	}

	public enum HeroFriendshipAcceptResult
	{
		UnknownError = 0,
		Ok,
		PlayerNotFound,
		PlayerFriendshipRequestLimitReached,
		FriendshipRequestDailyLimitReаched,
		FriendshipRequestNotFound,
		ErrorOnAddIngameFriend,
	}

	public enum HeroFriendshipRemoveResult
	{
		UnknownError = 0,
		Ok,
		PlayerNotFound,
	}

	public enum HeroFriendshipRejectResult
	{
		UnknownError = 0,
		Ok,
		PlayerNotFound,
		FriendshipRequestNotFound,
	}

	/// <summary>
	/// Only ITEM_LABEL_NONE is negative; ITEM_LABEL_NEW starts the run at 0, making
	/// ITEM_LABEL_EVENT 4.
	/// </summary>
	public enum ItemLabel { ITEM_LABEL_NONE = -1, ITEM_LABEL_NEW = 0, ITEM_LABEL_HOT, ITEM_LABEL_SALE, ITEM_LABEL_BEST, ITEM_LABEL_EVENT }

	public enum EventType
	{
		None = -1,
		/// <summary>
		/// Halloween is 0 and Christmas 1 here, while TextEventType has Christmas 2 and Halloween
		/// 3.
		/// </summary>
		Halloween, Christmas,
	}

	public enum PatrolResultType
	{
		/// <summary>
		/// This is default(PatrolResultType), so an unset result reads as invalid.
		/// </summary>
		InvalidValue = 0,	// Also often used as none.
		Defeat,
		Victory,
		FoundTreasure,
		FoundMoney,
		FoundCreature,
		FoundItem,
	}

	public enum PatrolResultItemType : byte
	{
		/// <summary>
		/// 0 is what a fresh value holds; the byte backing caps members at 255.
		/// </summary>
		IncorrectValue = 0,
		Money = 0x1,
		Experience = 0x2,
		Creatures = 0x3,
		Treasure = 0x4,
		Item = 0x5,
	}

	public	enum PatrolModeErrorCode : byte
	{
		Unknown = 0,		// Set before request processing
		Ok = 1,				// Set in case of success
		/// <summary>
		/// Alias of Ok with the same value 1; ToString on 1 may return either name.
		/// </summary>
		PatrolModeErrorCode_Success = Ok,
		/// <summary>
		/// Numbering continues from the alias, so this is 2 and FinishByAbort is 6.
		/// </summary>
		PatrolNotClose,
		PatrolNotStarted,
		IncorrectPatrolLength,
		EmptyArmy,
		FinishByAbort,
	}

	public	enum	PatrolModeLength : byte
	{
		Unknown = 0,
		OneHour = 1,
		ThreeHours = 3,
		/// <summary>
		/// Only OneHour and ThreeHours equal their hour counts; SixHours is 5, TwelveHours 10 and
		/// Day 20.
		/// </summary>
		SixHours = 5,
		TwelveHours = 10,
		Day = 20,
	}
}
