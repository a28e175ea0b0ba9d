namespace Protocol
{
	/// <summary>
	/// Holds only constants; const members are static, so no instance is needed to read them.
	/// </summary>
	internal struct Consts
	{
		public const int	LOGIC_FRAME_TIME_MSEC				= 100;		// Время одного логического фрейма боя в мсек.
		/// <summary>
		/// Keep in step with LOGIC_FRAME_TIME_MSEC: 100 ms is 0.1 s. The f suffix gives the float
		/// value of 0.1 widened to double, about 0.1000000015.
		/// </summary>
		public const double	LOGIC_FRAME_TIME_SEC				= 0.1f;	// Время одного логического фрейма боя в секундах.

		/// <summary>
		/// Signed ids use -1 as the absent marker, unlike the uint ids that use uint.MaxValue.
		/// </summary>
		public const int	INVALID_CLIENT_ID					= -1;	// ID клиента, который означает что это не клиент
		/// <summary>
		/// uint ids mark absence with uint.MaxValue, 4294967295, so test against the constant
		/// rather than 0.
		/// </summary>
		public const uint	INVALID_HERO_ID						= uint.MaxValue;	// ID героя, который означает что он не существует

        public const int INVALID_LOCATION_ID					= -1;	// ID локации, который означает, что ее нет
		/// <summary>
		/// Sits 1 above INVALID_Z, so a check for INVALID_Z does not match this start marker.
		/// </summary>
		public const float	INVALID_Z_START						= -9999f;	// Значение недопустимой координаты Z, при ее инициализации
		public const float	INVALID_Z							= -10000f;	// Значение недопустимой координаты Z.

		public const uint	INVALID_BATTLE_ID					= uint.MaxValue;	// ID сражения, который означает, что его нет
		public const uint	INVALID_NODE_ID						= uint.MaxValue;	// ID узла, который означает, что его нет
		public const uint	INVALID_ITEM_ID						= uint.MaxValue;	// ID предмета, который означает, что его нет
		public const uint 	INVALID_BASE_ITEM_ID				= uint.MaxValue;	// ID базового предмета, который означает, что его нет
        public const uint 	INVALID_ITEM_PREFIX					= uint.MaxValue;	// ID префикса, который означает, что его нет
        public const uint 	INVALID_ITEM_SUFFIX					= uint.MaxValue;	// ID суфикса, который означает, что его нет
		public const uint	INVALID_CREATURE_ID					= uint.MaxValue;	// Идентификатор существа, которое убито или не существует
		public const uint	INVALID_ABILITY_ID					= uint.MaxValue;	// ID умения, который показывает, что такого умения нет
		/// <summary>
		/// -1.0f widens to exactly -1.0, unlike the 0.1f frame time above.
		/// </summary>
		public const double	INVALID_INST_SHUTDOWN_TIME			= -1.0f;	// Время завершения работы инстанса, обозначающее, что такого еще нет
		public const uint	INVALID_TEXT_EVENT_ID				= uint.MaxValue;
		public const uint	INVALID_CHALLENGE_ID				= uint.MaxValue;	// ID всех возможных битв "квадрат", который показывает, что такого еще нет
		public const uint	INVALID_VERSION						= uint.MaxValue;	// random-версия таблицы элементарных блоков.
        public const int    INVALID_TEMPLATE_ID					= -1;	// Идентификатор шаблона, который означает что его нет
        public const int    INVALID_GROUP_ID                 = -1;   // new Идентификатор группы, который означает что её нет     
        public const int	INVALID_TOKEN						= -1;	// Идентификатор токена, который означает что его нет
        public const int	INVALID_CHAT_ROOM_ID				= -1;	// Идентификатор чат комнаты
		public const int	INVALID_TRADE_SESSION_ID			= -1;	// Идентификатор торговой сессии
		public const uint	INVALID_RUNE_ID						= uint.MaxValue;	// ID рун

		/// <summary>
		/// LogId absence uses int.MinValue, -2147483648, not the -1 used by other signed ids.
		/// </summary>
		public const int	INVALID_LOG_ID						= int.MinValue;	// LogId, который не указывает на реальные данные

		/// <summary>
		/// Clan ids are ulong, so absence is ulong.MaxValue, 18446744073709551615; the uint clan
		/// data id below uses uint.MaxValue instead.
		/// </summary>
		public const ulong	INVALID_CLAN_ID						= ulong.MaxValue; // ID клана, который означает что клана нет
		public const uint	INVALID_CLAN_DATA_ID				= uint.MaxValue; // ID таблицы клана, который означает что клана нет

		public const uint	INVALID_LOOT_TABLE_ID				= uint.MaxValue;	// ID таблицы лута, который показывает, что его нет

		#region Имена серверов

		public const string LOCATION_COORD_SERVER_NAME          = "LocationCoordinatorSrv";    // Сервер координатор локаций
		public const string LOCATION_COORD_TO_LOBBY_NAME        = "LocationCoordToLobby";      // Протокол коммуникации между Coordinator'ом и LobbySrv
		public const string LOCATION_COORD_TO_LOCATION_NAME     = "LocationCoordToLocation";   // Протокол коммуникации между Coordinator'ом и Location'ом
		public const string LOCATION_SERVER_NAME                = "LocationSrv";               // Сервер игровой локации
		public const string NEIGHBOUR_MANAGER					= "NeighbourManager";			// Добавление/удаление из списка соседей
        public const string CHAT_SERVICE = "ChatService";                    // Сервис по созданию чатов глобал, клановых и энд так далее

		public const string BATTLE_COORD_SERVER_NAME            = "BattleCoordinatorSrv";      // Сервер координатор боёв
		public const string BATTLE_COORD_TO_BATTLE_NAME         = "BattleCoordToBattle";       // Протокол коммуникации между Coordinator'ом и Battle'ом
		public const string BATTLE_SERVER_NAME                  = "BattleSrv";                 // Сервер игрового боя

		public const string LOBBY_SERVER_NAME                   = "LobbySrv";                  // Сервер лобби
		public const string LOBBY_SERVER_TO_NODE_ID_KEEPERS     = "LobbyServerToNodeIdKeepers";// Протокол коммуникации между LobbySrv и NodeIdKeepers

		public const string CHAR_SERVER_NAME                    = "CharSrv";                   // Сервер работы с персонажами
		public const string CHAR_COORD_SERVER_NAME              = "CharCoordinatorSrv";        // Сервер координатор запросов на работу с персонажами		

		public const string PLAYER_STATE_SERVER					= "PlayerStateSrv";			// Сервер состояния игроков
		public const string PLAYER_STATE_SERVER_TO_CHAT			= "PlayerStateSrvToChat";	// Протокол коммуникации между PlayerStateSrv и ChatSrv

		public const string MATCH_MAKER_SERVER                  = "MatchMakerSrv";             // Сервер создания матчей между игроками

		public const string CHARACTER_COORD_TO_CHARACTER_NAME 	= "CharCoordToChar";           // Протокол коммуникации между CharCoord и CharSrv

		public const string EVENT_MANAGER_SERVER                = "EventMgrSrv";               // Сервер управления событиями

		public const string ASYNC_PVP_SERVER_NAME               = "AsyncPvPSrv";               // Сервер асинхронных PvP сражений

        public const string CHAT_COORD_SERVER_NAME              = "ChatCoordinatorSrv";        // Сервер координатор чатов
        public const string CHAT_SERVER_NAME                    = "ChatSrv";                   // Сервер чата
        public const string TRADE_SERVER_NAME                   = "TradeSrv";                  // Сервер торговли
		public const string PRIVATE_CHAT_MAKER                  = "PrivateChatMaker";          // Протокол связи ChatCoordinator с ChatServer для создания комнат приватных чатов
        public const string I_EVENT_MESSAGE                     = "IEventMessage";             // Протокол связи IChatEventManager с ChatRoom и ChatProfile

		public const string PUSH_MESSAGE_SERVER_NAME            = "PushMsgSrv";            // Сервер рассылки сообщений для конкретных пользователей
		public const string PUSH_BROADCAST_MESSAGE_SERVER_NAME  = "PushBrdMsgSrv";         // Сервер рассылки сообщений всем пользователям

		public const string CLAN_SERVER_NAME					= "ClanSrv";				// Сервер кланов
		public const string CLAN_COORD_SERVER_NAME				= "ClanCoordinatorSrv";		// Сервер координатор кланов

        public const string CLAN_COORD_TO_CLAN_NAME             = "ClanCoordToClan";        // Протокол коммуникации между ClanCoord и ClanSrv
			
		public const string CLAN_CHALLENGE_SERVER				= "ClanChallengeSrv";		// Сервер криптованных данных клан-квадратов
		public const string PVE_CHALLENGE_SERVER				= "PveChallengeSrv";		// Сервер криптованных данных pve

		#endregion

		public const int SLOTS_COUNT_FOR_ACTIVE_ARMY_PLAYER	= 5;	// Количество слотов для активной армии игрока

		public const int DEFAULT_CREATURE_MORAL				= 0;		// Значение морали по умолчанию

		public const uint FOOD_ITEM_ID						= 1000115;	// Идентификатор предмета "еда"
		public const uint EMPTY_LOOT_ITEM_ID				= 383138644; // пустой предмет который сервер может выдать вместо предмета игроку, если он его получить недостоин.
	}
}
