/*
 * Holds the client's game session. At construction it loads static game data from resource folders
 * into containers: locations, actors, quests, items, coefficients and more. It exposes that data
 * alongside the player's persistent data, the current location or arena, and the RAILocation
 * through which requests reach the server. Work that touches the UI is queued as LogicTask objects
 * with addTask and run each frame by proceedLogic. proceedLogic also drives day and minute timers
 * once serverTimeSync has set the clock offset. Waiting flags for battle start, move result and
 * trade completion feed isInterfaceLocked, which gates many requests. Events such as
 * armiesChanged, questAccepted and a once-per-second tick let other code react, and the
 * constructor subscribes three of its own handlers to them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AI;
using Castle;
using Common.Logger;
using DataStructs;
using Experience;
using Gui;
using ZENRAVIA.Server.Location;
using ZENRAVIA.Server.Location.ArmyManager;
using ZENRAVIA.Server.Location.CastleManager;
using ZENRAVIA.Server.Location.Neighbours;
using Loot;
using Newtonsoft.Json.Linq;
using Protocol;
using Runes;
using RPG;
using Shared.GlobalImpacts;
using SharedTypes;
using UnityEngine;
using ZENRAVIAClient.UnityClient;
using ZENRAVIA.Server.Times;
using ItemsCollections;
using Storage;
using GlobalImpact = SharedTypes.GlobalImpacts.GlobalImpactDescription;
using IndexOfStone = SharedTypes.ClanPvPChallenge.Subchallenge.IndexNumber;

using moneyBuyFunc = System.Action;

namespace Logic
{
    /// <summary>
    /// Central session object owned by a GameCore. Most of its state can be null before the
    /// relevant data arrives, so its methods guard with null checks and SceneMode tests before
    /// touching location, arena or serverLocation.
    /// </summary>
    public class LogicSession
    {
        /// <summary>
        /// Resource names handed to ResourceLoader.loadData by the matching _load methods below.
        /// Renaming one changes which resource folder is read.
        /// </summary>
        public const string ACTORS_FILE_NAME = "actors";
        public const string QUESTS_FILE_NAME = "quests";
        public const string ARMY_TEMPLATES_FILE_NAME = "army_templates";
        public const string GLOBAL_BUFFS_FOLDER_NAME = "GlobalBuffs";
        public const string LOC_DESC_FILE_NAME = "locations_index";
        public const string EXPIERENCE_TABLE_FILE_NAME = "exp_level";
        public const string BASECOEFF_TABLE_FILE_NAME = "rpg_params";
        public const string NODE_LENGTH_FILE_NAME = "zenravia_node_length";
        public const string FEATURE_ITEMS_FILE_NAME = "feature_shop_items";
        public const string ACHIEVEMENTS_FILE_NAME = "achievements";
        public const string SHARE_REWARD_FILE_NAME = "share_reward";
        public const string PVE_CHALLENGES_FILE_NAME = "pve_challenges";
        public const string KONTAGENT_FILE_NAME = "kontagent";
        public const string CASTLE_DESCRIPTION_FILE_NAME = "castle_config";
        public const string CASTLE_NODE_FILE_NAME = "castle_node";
        public SeekingRatedMatchForm seekingRatedMatchForm;

        /// <summary>
        /// Owning core, passed to the constructor. Many calls still go through static GameCore
        /// accessors instead of this reference.
        /// </summary>
        public GameCore                 game;
        private PremiumLicenseShop _premiumLicenseShop = null;

        public ZENRAVIA.Server.Location.RIChatService chatService;

        public bool                     bInited;

        /// <summary>
        /// Static logger, so every instance of the class writes through the same named logger.
        /// </summary>
        static Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(LogicSession));

        /// <summary>
        /// These blink flags are static, so they are shared process-wide rather than per session.
        /// questButtonBlinking is raised in updateQuestsInfo when a quest turns active, and lowered
        /// there whenever the quest journal form is open to show the update.
        /// </summary>
        public static bool questButtonBlinking = false;
        public static bool inventoryButtonBlinking = false;
        public static bool armyManagerButtonBlinking = false;
        public static bool spellbookButtonBlinking = false;
        public static bool workshopButtonBlinking = false;


        public Experience.ExperienceTable       experienceTable;
        public GlobalImpactsCollection globalImpacts;
        public Loot.ItemsCollection             itemsCollection;
        public Loot.ItemConstuctor              itemsConstructor;
        public BaseCoefficients baseCoefficients;

        public  PlayerPersistentData            playerData;

        /// <summary>
        /// Current battle-start wait. Anything other than NO_WAITING makes waitingForStartBattle
        /// true and therefore locks the interface.
        /// </summary>
        private WaitBattleState                 _waitBattleState;
        /// <summary>
        /// Set by tryToMoveToVertex and cleared only by dropWaitingForMoveResult. While set,
        /// isInterfaceLocked is true and further move requests are ignored.
        /// </summary>
        private bool                            _waitingForMoveResult;
        private bool                            _waitForFriends;
        /// <summary>
        /// Raised when a purchase request is sent and lowered when a result or prompt callback
        /// arrives. Shop calls refuse to send while it is set, so only one trade is in flight at a
        /// time.
        /// </summary>
        private bool                            _waitingForTradeComplete;

        /// <summary>
        /// Cleared in onStartBattleFailed so that a failed start does not trigger another pool
        /// join.
        /// </summary>
        public bool                             tryRejoinToPvPPool;

        //пришел флаг того что нужно синхронизировать состояние со сендером
        private bool                            _waitingForAsyncTradePrepareComplete;
        

        /// <summary>
        /// Tasks run in two phases. addTask appends to _newTasks under _taskLock, and _proceedTasks
        /// moves them into _tasks at the start of each pass. Handling can therefore queue new tasks
        /// without changing the list being iterated.
        /// </summary>
        private List<LogicTask>                 _tasks      = new List<LogicTask>();
        private List<LogicTask>                 _newTasks   = new List<LogicTask>();
        private object                          _taskLock   = new object();

        /// <summary>
        /// Tasks that asked to be removed are collected here through the _taskRemoving callback and
        /// taken out of _tasks at the start of the next _proceedTasks. The foreach over _tasks is
        /// never modified mid-loop. A separate lock lets removal requests arrive while _taskLock is
        /// held.
        /// </summary>
        private List<LogicTask>                 _tasksToRemove = new List<LogicTask>();
        private object                          _removeTaskLock = new object();
    

        /// <summary>
        /// Both start from the local UTC date and are realigned to server time in serverTimeSync.
        /// currDay marks the day whose gifts are current, and lastCheckTime marks the last cooldown
        /// sweep in _proceedTimers.
        /// </summary>
        public DateTime                         currDay = DateTime.UtcNow.Date;
        public DateTime                         lastCheckTime = DateTime.UtcNow.Date;

        public  uint                            lastNodUid = uint.MaxValue;

        /// <summary>
        /// Filled once in _loadItemsData. scrollItems holds every consumable scroll template.
        /// impactItems maps each license item's value to its template, and only the first template
        /// per value is kept.
        /// </summary>
        public List<Loot.ItemDesc>   scrollItems = new List<Loot.ItemDesc>();
        public Dictionary<uint, Loot.ItemDesc> impactItems = new Dictionary<uint, Loot.ItemDesc>();

        public SharedTypes.AchievementsData            achievements;

        private SharedTypes.ShareRewardData            _shareReward;
        
        public SharedTypes.KontagentData               _kontagent;

        private FeatureItemsContainer           _featureItems;

        /// <summary>
        /// Remembers the last opened page per spellbook category. spellbookRecentPage defaults to
        /// All.
        /// </summary>
        public Dictionary<SpellbookCategory, int> spellbookRecentlyOpenPages = new Dictionary<SpellbookCategory, int>();

        public SpellbookCategory spellbookRecentPage = SpellbookCategory.All;
        

        public Graphics.Image                   tutorialFriendImage;
        /// <summary>
        /// Guards tryGetAvatarTutorialFriend so that only one avatar load is pending at a time. It
        /// is reset inside the load callback.
        /// </summary>
        private bool                            _isWaitTutorialFriendImage = false;

        /// <summary>
        /// Despite the name, this holds the server time at which realtimeSinceStartup was zero, not
        /// a span. DateTime.MinValue means no sync has happened yet, and _proceedTimers does
        /// nothing until serverTimeSync replaces it.
        /// </summary>
        private DateTime                       _serverClientTimeDiff = DateTime.MinValue;


        public StoredEventProcessor             eventProcessor;

        /// <summary>
        /// Cleared through setInformer(null) in Clear, so a scene change drops any informer that
        /// was attached.
        /// </summary>
        public Common.MessageInformerContainer  _informer = new Common.MessageInformerContainer();

        /// <summary>
        /// Each event uses a private backing delegate behind a public add/remove pair. Only this
        /// class can invoke it, and outside code can only subscribe. The raise methods check the
        /// delegate for null because an event with no subscribers has no delegate to call.
        /// </summary>
        private event Action _oneSecondPassed;
        public event Action oneSecondPassed
        {
            add { _oneSecondPassed += value; }
            remove { _oneSecondPassed -= value; }
        }

        private event Action<Protocol.PlayerRuntimeEventsData> _storedEventRecieved;
        public event Action<Protocol.PlayerRuntimeEventsData> storedEventRecieved
        {
            add { _storedEventRecieved += value; }
            remove { _storedEventRecieved -= value; }
        }

        private event Action<NodeDescription> _nodeReached;
        public event Action<NodeDescription> nodeReached
        {
            add { _nodeReached += value; }
            remove { _nodeReached -= value; }
        }

        private event Action<ActiveQuestDescription> _questAccepted;
        public event Action<ActiveQuestDescription> questAccepted
        {
            add { _questAccepted += value; }
            remove { _questAccepted -= value; }
        }

        private event Action<CastleData> _castleUpdated;
        public event Action<CastleData> castleUpdated
        {
            add { _castleUpdated += value; }
            remove { _castleUpdated -= value; }
        }

        private event Action<List<NodeArmyDescription>, List<NodeArmyDescription>> _armiesChanged;
        public event Action<List<NodeArmyDescription>, List<NodeArmyDescription>> armiesChanged
        {
            add { _armiesChanged += value; }
            remove { _armiesChanged -= value; }
        }

        private event Action<ZENRAVIAClient.UnityClient.BattleStartErrorCodes> _startBattleFailed;
        public event Action<ZENRAVIAClient.UnityClient.BattleStartErrorCodes> startBattleFailed
        {
            add { _startBattleFailed += value; }
            remove { _startBattleFailed -= value; }
        }
        
        private event Action _heroDescUpdated;
        public event Action heroDescUpdated
        {
            add { _heroDescUpdated += value; }
            remove { _heroDescUpdated -= value; }
        }

        private event Action<bool> _tradeOperationResultSet;
        public event Action<bool> tradeOperationResultSet
        {
            add { _tradeOperationResultSet += value; }
            remove { _tradeOperationResultSet -= value; }
        }

        public event Action _updatingGuiState;
        public event Action updatingGuiState
        {
            add { _updatingGuiState += value; }
            remove { _updatingGuiState -= value; }
        }

        private event Action _itemMallUpdated;
        public event Action itemMallUpdated
        {
            add { _itemMallUpdated += value; }
            remove { _itemMallUpdated -= value; }
        }

        /// <summary>
        /// Forwards a stored runtime event to subscribers. processStoredEvent calls this after
        /// eventProcessor has handled the event, so listeners see the already-processed state.
        /// </summary>
        public void raiseStoredEventRecievedEvent(Protocol.PlayerRuntimeEventsData storedEvent)
        {
            if (null != _storedEventRecieved)
            {
                _storedEventRecieved(storedEvent);
            }
        }

        public void raiseNodeReachedEvent(NodeDescription node)
        {
            if (null != _nodeReached)
            {
                _nodeReached(node);
            }
        }

        public void raiseQuestAcceptedEvent(ActiveQuestDescription quest)
        {
            if (null != _questAccepted)
            {
                _questAccepted(quest);
            }
        }

        /// <summary>
        /// Raises nothing unless there are subscribers and the player has castle data. Subscribers
        /// get the inner CastleData from playerData.castle.castle.
        /// </summary>
        public void raiseCastleUpdatedEvent()
        {
            if (null != _castleUpdated && playerData != null && playerData.castle != null)
            {
                _castleUpdated(playerData.castle.castle);
            }
        }

        /// <summary>
        /// Passes the current active and dungeon army lists from playerData. The constructor
        /// subscribes _updateSubNodesStates here, so every raise also refreshes sub-node states on
        /// the loaded location.
        /// </summary>
        public void raiseArmiesChangedEvent()
        {
            if (null != _armiesChanged && playerData != null)
            {
                _armiesChanged(playerData.activeArmies, playerData.dungeonArmies);
            }
        }




        /// <summary>
        /// Built lazily on first read with three items, one for each Grade value 0, 1 and 2. Item i
        /// takes its content from baseCoefficients.premiumLicenseShopContent[i], so that table must
        /// have at least three entries and baseCoefficients must already be loaded. The
        /// constructor's _loadBaseCoeffs does this. Later reads return the same cached shop.
        /// </summary>
        public PremiumLicenseShop premiumLicenseShop
        { 
            get 
            { 
                if(_premiumLicenseShop == null)
                {
                    _premiumLicenseShop = new PremiumLicenseShop();
                    for(int i = 0; i <= 2; ++i)
                    {
                        _premiumLicenseShop.items.Add(PremiumLicenseShop.Item.Create((PremiumLicenseShop.Item.Grade)i, baseCoefficients.premiumLicenseShopContent[i]));
                    }
                }
                return _premiumLicenseShop;
            } 
        }


        /// <summary>
        /// Server-side managers injected through the setRI* methods once the connection provides
        /// them. They stay null until then, and sendUpdateArmyStacks needs armyManager to be set.
        /// </summary>
        public RINeighbourManager   neighbourManager { get; private set; }
        public RIArmyManager        armyManager { get; private set; }
        public RICastleManager      castleManager { get; private set; }
        public RICustomSettings     customSettings { get; private set; }

        public CActorsContainer     actorsContainer { get; private set; }
        public CQuestContainer      questTemplates { get; private set; }
        public CPlayerParamsContainer  playerParams { get; private set; }
        public CArmiesContainer armiesContainer { get; private set; }

        public LocDescContainer     locationDescriptions { get; private set; }
        /// <summary>
        /// Static, so shared by every session in the process. _loadAllAdventureLocations fills both
        /// on first use and never reloads them. Keys are world folder names.
        /// </summary>
        public static Dictionary<string, NodeContainer> locationNodes { get; private set; }
        public static Dictionary<string, WorldGraph> locationWorldGraphs { get; private set; }

        /// <summary>
        /// Stays null if the castle node resource is missing. _loadActors checks for that before
        /// adding castle dislocations.
        /// </summary>
        public CastleNodeDescription    castleNodeDescription { get; private set; }
        public Dictionary<uint, SharedTypes.PveChallengeLadder> pveLadders { get; private set; }
        public List<PveChallenge>       pveChallenges { get; private set; }
        public CastleDescription    castleDescription { get; private set; }

        public SceneState               sceneState { get; private set; }
        public SceneMode                sceneMode { get; private set; }

        public Location                 location { get; private set; }
        public Arena                    arena { get; private set; }

        public ObjectId                 playerId { get; private set; }
        public RAILocation              serverLocation { get; private set; }

        public  int                     locationId { get; set; }

        public WaitBattleState          waitBattleState { get { return _waitBattleState; } }

        /// <summary>
        /// The interface counts as locked while a battle start or a move result is awaited. Trade
        /// waiting is tracked separately in waitingForTradeOperationResult, which combines the
        /// synchronous and asynchronous trade flags.
        /// </summary>
        public bool                     waitingForStartBattle { get { return (WaitBattleState.NO_WAITING != _waitBattleState); } }
        public bool                     waitingForMoveResult { get { return _waitingForMoveResult; } }
        public bool                     isInterfaceLocked { get { return (waitingForStartBattle || waitingForMoveResult); } }
        /// <summary>
        /// The setter calls _updateWaitForFriends only when the value actually changes, so repeated
        /// assignments of the same value do not refresh the army forms.
        /// </summary>
        public bool                     waitForFriends { get { return _waitForFriends; } set { if (_waitForFriends != value) { _waitForFriends = value; _updateWaitForFriends(); } } }
        public bool                     waitingForTradeOperationResult { get { return _waitingForTradeComplete || _waitingForAsyncTradePrepareComplete; } }

        /// <summary>
        /// NOTE: client-server costum setting
        /// </summary>
        public bool                     autoReinforceArmyDisabled
        { 
            // Requires playerData.customSettings to exist. Reading and writing go straight to the
            // persisted custom flags instead of a local field.
            get 
            { 
                return playerData.customSettings.Is(CustomFlag.AutoReinforceDisabled);
            } 
            set
            {
                playerData.customSettings.Set(CustomFlag.AutoReinforceDisabled, value);
            }
        }

        public DateTime                 serverClientTimeDiff { get { return _serverClientTimeDiff; } }
        public bool                     timeSyncedWithServer { get; private set; }
        /// <summary>
        /// Estimated server time: the synced base plus seconds since client start. Suppose
        /// serverTimeSync got server second 1,000,000 when realtimeSinceStartup was 100. The base
        /// is then originTime plus 999,900 seconds, and 50 seconds later this returns originTime
        /// plus 1,000,050 seconds. Before any sync the base is DateTime.MinValue, so the result is
        /// meaningless.
        /// </summary>
        public DateTime                 serverTime { get { return serverClientTimeDiff.AddSeconds(Time.realtimeSinceStartup); } }

        //Ranking
        public SharedTypes.TryJoinPvPPoolResult matchMakerStats { get; private set; }
        public SharedTypes.RatingsManagerData ratingsManagerData { get; set; }

        /// <summary>
        /// Setting the list also recomputes activeEvents for the current hero level, but only once
        /// playerData.description exists. Before that, activeEvents keeps its old value.
        /// </summary>
        public List<TextEventInfoSimple> currentEvents
        {
            get
            {
                return _currentEvents;
            }
            set
            {
                _currentEvents = value;
                if (playerData.description != null)
                {
                    updateActiveEvents(playerData.description.level);
                }
            }
        }

        public int fakeSubnodeIndex = -1;
        private List<TextEventInfoSimple> _currentEvents = new List<TextEventInfoSimple>();
        public List<TextEventInfoSimple> activeEvents = new List<TextEventInfoSimple>();

        /// <summary>
        /// Scans activeEvents in order and returns the first Christmas or Halloween entry it meets.
        /// Other event types are skipped. The result is None when the list is null, empty or has
        /// neither type.
        /// </summary>
        public SharedTypes.EventType activeEventType
        {
            get
            {
                if (activeEvents != null)
                {
                    foreach (var evt in activeEvents)
                    {
                        switch (evt.eventType)
                        {
                            case TextEventType.Christmas : return SharedTypes.EventType.Christmas;
                            case TextEventType.Halloween: return SharedTypes.EventType.Halloween;
                        }                        
                    }
                }
                return SharedTypes.EventType.None;
            }
        }

        /// <summary>
        /// Keeps the events whose inclusive level range contains heroLevel and that isActual
        /// reports as current at serverTime. With minLevel 5 and maxLevel 10, heroes of level 5
        /// through 10 qualify. A null currentEvents gives a null activeEvents, which
        /// activeEventType tolerates. The result is pushed to the item-collection manager, and the
        /// open actors panel is refreshed.
        /// </summary>
        public void updateActiveEvents(uint heroLevel)
        {
            activeEvents = currentEvents == null ? null : (from evt in currentEvents
                                                           where (evt.minLevel <= heroLevel && heroLevel <= evt.maxLevel && evt.isActual(serverTime))
                                                           select evt).ToList();
            ItemsCollections.Manager.setEvents(activeEvents);
            if(Gui.ActorsPanelWidget.currentActorsPanelWidget != null)
            {
                Gui.ActorsPanelWidget.currentActorsPanelWidget.setActors();
            }
        }

        public MoneyType moneyType { get; set; }
        public APvpCache aPvpCache { get; private set; }

        /// <summary>
        /// Loads the avatar at most once. It does nothing while a load is pending, before the hero
        /// description exists, or after an image has been stored. The callback clears the pending
        /// flag and stores whatever image it is given.
        /// </summary>
        public void tryGetAvatarTutorialFriend(string avatarUrl, int sex)
        {
            if (!_isWaitTutorialFriendImage && (null != playerData) && (null != playerData.description) && (null == tutorialFriendImage))
            {
                _isWaitTutorialFriendImage = true;
                GameCore.getSocialNetworkApi().LoadAvatar(avatarUrl, sex, delegate(object param, Graphics.Image texture)
                {
                    _isWaitTutorialFriendImage = false;
                    tutorialFriendImage = texture;
                }, true, false);
            }
        }

        /// <summary>
        /// The ladder dictionary is created on first use, and a repeated challenge id overwrites
        /// its earlier ladder. An open PVE challenge form is told to refresh.
        /// </summary>
        public void addPveChallangeLadder(uint pveChallengeId, SharedTypes.PveChallengeLadder ladder)
        {
            if (null == pveLadders)
            {
                pveLadders = new Dictionary<uint, SharedTypes.PveChallengeLadder>();
            }
            pveLadders[pveChallengeId] = ladder;

            if (null != Gui.PVEChallenegeForm.Form)
            {
                Gui.PVEChallenegeForm.Form.updateData(true);
            }
        }

        public void setPveChallanges(List<SharedTypes.PveChallenge> challenges)
        {
            pveChallenges = challenges;
        }

        /// <summary>
        /// The flag index is TutorialArmyDisabled plus the numeric TutorialPart. A part with value
        /// 2 maps to TutorialArmyDisabled + 2. This relies on the tutorial flags being consecutive
        /// in the same order as TutorialPart, and getTutorialDisabled uses the same mapping.
        /// </summary>
        public void setTutorialDisabled(Gui.TutorialPart thePart, bool theValue)
        {
            playerData.customSettings.Set((CustomFlag)((int)CustomFlag.TutorialArmyDisabled + (int)thePart), theValue);
        }
        public bool getTutorialDisabled(Gui.TutorialPart thePart)
        {
            return playerData.customSettings.Is((CustomFlag)((int)CustomFlag.TutorialArmyDisabled + (int)thePart));
        }

        /// <summary>
        /// Loading order matters here. playerData and eventProcessor must exist before Clear(true),
        /// because Clear calls eventProcessor.setActiveChatWidget. _loadArmyUnits calls
        /// playerData.fillUnitsStoreInfo. Location nodes and the castle node must be loaded before
        /// _loadActors, which walks them to record actor dislocations.
        /// </summary>
        public LogicSession(GameCore game)
        {
            this.game = game;
            playerData = new PlayerPersistentData(this);
            eventProcessor = new StoredEventProcessor(this);
            aPvpCache = new APvpCache(this);
           
            // Resets scene references and the server location so the session starts with no
            // location and locationId -1.
            Clear(true);

            sceneState = SceneState.Normal;
            sceneMode = SceneMode.Lobby;

            // статические словари с инициализацией через функцию
            _loadLocDescData();
            // Static and idempotent: a second session reuses the dictionaries built by the first.
            _loadAllAdventureLocations();
            _loadCastleNode();

            //статические словари с отложенной инициализацией
            _loadActors();

            // These loaders mostly create their container first and return early on missing data.
            // Consumers then find an empty container rather than null, with the failure only
            // logged. _loadBaseCoeffs runs before anything reads the premium license shop.
            _loadQuestTemplates();
            _loadArmyTemplates();
            _loadArmyUnits();
            _loadPlayerParams();
            _loadGroupUnitsData();
            _loadExperienceTable();
            _loadAbilitiesData();
            _loadRunesData();
            _loadItemsData();
            _loadBaseCoeffs();
            _loadGlobalImpactsData();
            _loadFeatureItems();
            _loadShareReward();
            _loadAchievements();
            _loadKontagentData();
            _loadItemCollectionTemplates();
            _loadTactics();
            _loadCastleDescription();
            
            // Crystal is the fallback currency. It is replaced by the social network's currency
            // only when that API exists and reports itself initialised.
            moneyType = MoneyType.Crystal;
            
            SocialNetworkApi soc = GameCore.getSocialNetworkApi();
            if (null != soc && soc.Inited())
            {
                moneyType = soc.GetCurrency();
            }
            
            // Internal wiring. Army changes refresh location sub-nodes, an accepted quest arms a
            // one-shot effect for its armies, and each second tick checks whether to offer a
            // premium license renewal.
            armiesChanged += _updateSubNodesStates;
            questAccepted += _accentNewQuestArmies;
            oneSecondPassed += _premiumLicenseStateCheck;

            // The timer coroutine is hosted on GameCore.instance, not on this object, so it runs
            // as long as that MonoBehaviour keeps running coroutines.
            GameCore.instance.StartCoroutine(_oneSecondPassedEventTimerRoutine());
        }

        /// <summary>
        /// Endless loop that invokes the one-second subscribers and then waits. WaitForSeconds uses
        /// scaled game time, so the tick slows or stops when Unity's time scale does.
        /// </summary>
        IEnumerator _oneSecondPassedEventTimerRoutine()
        {
            while (true)
            { 
                if (_oneSecondPassed != null)
                { 
                    _oneSecondPassed(); 
                }
                
                yield return new WaitForSeconds(1.0f);
            }            
        }

        /// <summary>
        /// Only acts while a location is loaded. In lobby or battle the army update is stored in
        /// playerData but not drawn.
        /// </summary>
        void _updateSubNodesStates(List<NodeArmyDescription> normalArmies, List<NodeArmyDescription> dungeonArmies)
        {
            if (null != location)
            {
                location.updateSubNodesStates(normalArmies, dungeonArmies);
            }
        }


        /// <summary>
        /// Registers a handler for the next armiesChanged only, because the new quest's armies
        /// arrive in that update. The local is declared as null first so the delegate can refer to
        /// itself and unsubscribe before doing its work. It then plays the appearance effect on
        /// each army widget whose army is a quest army listing this quest's UID. Without a loaded
        /// location it returns without subscribing.
        /// </summary>
        void _accentNewQuestArmies(ActiveQuestDescription quest)
        {
            if (null == location)
            {
                return;
            }
            System.Action<List<NodeArmyDescription>, List<NodeArmyDescription>> onArmiesChanged = null;
            onArmiesChanged = delegate(List<NodeArmyDescription> normalArmies, List<NodeArmyDescription> dungeonArmies) 
            {
                armiesChanged -= onArmiesChanged;
                SubNodeBehaviour[] lst = location.getSubNodes(s => (null != s.widget) && (s.widget is ArmyNodeWidget));
                foreach (SubNodeBehaviour subNode in lst)
                {
                    ArmyNodeWidget wgt = (ArmyNodeWidget)subNode.widget;
                    if ((wgt.data.armyDesc.army.isQuestArmy) && (wgt.data.armyDesc.army.quests.Contains(quest.UID)))
                    {
                        wgt.playAppearanceEffect();
                    }
                }
            };
            armiesChanged += onArmiesChanged;
        }
        
       

        public void setRINeibourManager(RINeighbourManager manager)
        {
            neighbourManager = manager;
        }

        public void setRIArmyManager(RIArmyManager manager)
        {
            armyManager = manager;
        }
        public void setRICastleManager(RICastleManager manager)
        {
            castleManager = manager;
        }
        public void setRICustomSettings(RICustomSettings settings)
        {
            customSettings = settings;
        }

        public void setRIChatService(ZENRAVIA.Server.Location.RIChatService chatService)
        {
            this.chatService = chatService;
        }

        /// <summary>
        /// Runs once per process: once both dictionaries exist it returns immediately, even if they
        /// ended up empty. World subfolders without a name are logged and skipped. Worlds without a
        /// map folder are skipped silently. For each remaining world the nodes and the world graph
        /// are both built from the map's nested node folder and stored under the world's folder
        /// name.
        /// </summary>
        private static void _loadAllAdventureLocations()
        {
            if(null != locationNodes && null != locationWorldGraphs)
            {
                // уже загружено
                return;
            }

            locationNodes = new Dictionary<string, NodeContainer>();
            locationWorldGraphs = new Dictionary<string, WorldGraph>();

            CStorageFolder worldsFolder = ResourceLoader.loadAllAdventureLocations();
            if(null == worldsFolder)
            {
                // вообще не загрузилось
                return;
            }

            // теперь пробегаемся по папкам миров и грузим их
            foreach(CStorageItem subItem in worldsFolder.Items)
            {
                CStorageFolder worldFolder = subItem as CStorageFolder;
                if(null == worldFolder)
                {
                    continue;
                }
                string worldName = worldFolder.Name;
                if(string.IsNullOrEmpty(worldName))
                {
                    _log.ErrorA("Empty location folder name");
                    continue;
                }

                // сначала карту грузим
                CStorageFolder mapsFolder = worldFolder.GetFolder("game_location_map_c");
                if(null == mapsFolder)
                {
                    // нет карты - ничего страшного - выходим спокойненько
                    continue;
                }
                // теперь ноды
                CStorageFolder nodesFolder = mapsFolder.GetFolder("kbamap");
                NodeContainer oneNodes = new NodeContainer();
                // The container is registered under the world name before it is filled, so the
                // entry exists even if deserialization leaves it partly populated.
                locationNodes.Add(worldName, oneNodes);
                oneNodes.Deserialize(nodesFolder);

                // и граф
                WorldGraph graph = new WorldGraph(nodesFolder, String.Empty, worldName);
                locationWorldGraphs.Add(worldName, graph);
            }
        }

        /// <summary>
        /// Forces the one-time load and returns null for an unknown world name or a null entry.
        /// Callers need no separate initialisation step.
        /// </summary>
        public static NodeContainer getLocationNodes(string locationName)
        {
            _loadAllAdventureLocations();
            NodeContainer res = null;
            if (!locationNodes.TryGetValue(locationName, out res) || null == res)
            {
                return null;
            }
            return res;
        }
        
        /// <summary>
        /// Same contract as getLocationNodes, but for the graph built from the same node folder.
        /// </summary>
        public static WorldGraph getLocationWorldGraph(string locationName)
        {
            _loadAllAdventureLocations();
            WorldGraph res = null;
            if (!locationWorldGraphs.TryGetValue(locationName, out res) || (null == res))
            {
                return null;
            }
            return res;
        }

        /// <summary>
        /// The container is created even when the resource is missing, so locationDescriptions is
        /// never null afterwards. On success the log reports how many locations and arenas were
        /// read.
        /// </summary>
        private void _loadLocDescData()
        {
            locationDescriptions = new LocDescContainer();

            Storage.CStorageFolder locDescFolder = ResourceLoader.loadData(LOC_DESC_FILE_NAME);
            if (null == locDescFolder)
            {
                _log.ErrorA("Locations descriptions data are empty");
                return;
            }
            locationDescriptions.Deserialize(locDescFolder);
            _log.Info("Loaded {0} location and {1} arena info", locationDescriptions.getLocations().Count, locationDescriptions.getArenas().Count);
        }

        /// <summary>
        /// The loader's boolean result is only logged. A failed load still leaves a fresh, possibly
        /// empty table in experienceTable.
        /// </summary>
        private void _loadExperienceTable()
        {
            experienceTable = new ExperienceTable();

            Storage.CStorageFolder expFolder = ResourceLoader.loadData(EXPIERENCE_TABLE_FILE_NAME);
            bool loadRes = experienceTable.loadFromStorageFolder(expFolder);

            _log.Info("Loading experience table - {0}", loadRes);
        }

        /// <summary>
        /// Global buffs come from a folder resource loaded with extra loader options. When it is
        /// missing the collection stays empty and the error is logged.
        /// </summary>
        private void _loadGlobalImpactsData()
        {
            _log.Info("Begin loading global impacts data");
            globalImpacts = new GlobalImpactsCollection();
            Storage.CStorageFolder folder = null;
            folder = ResourceLoader.loadData(GLOBAL_BUFFS_FOLDER_NAME, null, true, true);
            if (null == folder)
            {
                _log.ErrorA("Global buffs data are empty");
                return;
            }
            globalImpacts.loadAllData(folder);
            _log.Info("Loading global impacts data - {0}", true);
        }

        /// <summary>
        /// Feature items back getFeatureItem. If the resource is missing the container stays empty
        /// and every lookup returns 0.
        /// </summary>
        private void _loadFeatureItems()
        {
            _log.Info("Begin loading feature items data");
            _featureItems = new FeatureItemsContainer();

            Storage.CStorageFolder folder = ResourceLoader.loadData(FEATURE_ITEMS_FILE_NAME);
            if (null == folder)
            {
                _log.ErrorA("Feature items data are empty");
                return;
            }
            _featureItems.Deserialize(folder);
            _log.Info("Loading feature items data - {0}", true);
        }

        /// <summary>
        /// An empty AchievementsData object is kept when the resource is missing, so the public
        /// achievements field is never null after construction.
        /// </summary>
        private void _loadAchievements()
        {
            _log.Info("Begin loading Achievements data");
            achievements = new SharedTypes.AchievementsData();

            Storage.CStorageFolder folder = ResourceLoader.loadData(ACHIEVEMENTS_FILE_NAME);
            if (null == folder)
            {
                _log.ErrorA("Feature Achievements are empty");
                return;
            }
            achievements.Deserialize(folder);
            _log.Info("Loading Achievements data - {0}", true);
        }

        private void _loadKontagentData()
        {
            _log.Info("Begin loading Kontagent data");
            _kontagent = new SharedTypes.KontagentData();

            Storage.CStorageFolder folder = ResourceLoader.loadData(KONTAGENT_FILE_NAME);
            if (null == folder)
            {
                _log.ErrorA("Feature Kontagent are empty");
                return;
            }
            _kontagent.Deserialize(folder);
            _log.Info("Loading Kontagent data - {0}", true);
        }

        /// <summary>
        /// Share rewards back getShareRewardInfo. Without data the reward list stays as the empty
        /// object leaves it.
        /// </summary>
        private void _loadShareReward()
        {
            _log.Info("Begin loading Share Reward data");
            _shareReward = new SharedTypes.ShareRewardData();

            Storage.CStorageFolder folder = ResourceLoader.loadData(SHARE_REWARD_FILE_NAME);
            if (null == folder)
            {
                _log.ErrorA("Feature Share Reward are empty");
                return;
            }
            _shareReward.Deserialize(folder);
            _log.Info("Loading Share Reward data - {0}", true);
        }


        /// <summary>
        /// Abilities, runes and item-collection templates are held by static or singleton owners
        /// outside this session. These three loaders only trigger the load and log a failure, with
        /// nothing to roll back.
        /// </summary>
        private void _loadAbilitiesData()
        {
            if(!AbilityBase.loadData())
            {
                _log.Error("Invalid load all abilities description.");
                return;
            }
        }

        private void _loadRunesData()
        {
            if(!RuneManager.instance.loadRunesDataForClient())
            {
                _log.Error("LogicSession._loadRunesData(): Invalid load all runes description.");
                return;
            }
        }

        private void _loadItemCollectionTemplates()
        {
            if (!ItemsCollections.Manager.loadDataForClientCode())
            {
                _log.Error("Invalid load all 'item collection templates' description.");
                return;
            }
        }

        /// <summary>
        /// Item templates load first. Two passes over itemDefaults then build scrollItems and
        /// impactItems, and the equipment tree loads last. If the base items resource is missing
        /// the method returns early, so equipment descriptions are not loaded either. A duplicate
        /// license value is logged and the first template for that value is kept.
        /// </summary>
        private void _loadItemsData()
        {
            itemsCollection = new ItemsCollection();
            itemsConstructor = new ItemConstuctor(itemsCollection);

            Storage.CStorageFolder itemsFolder = ResourceLoader.loadData("items");
            if(null == itemsFolder)
            {
                _log.Error("Can't load items data");
                return;
            }

            // сначала общие данные для всех итемов
            itemsCollection.loadTemplatesFromStorageFolder(itemsFolder);
            _log.Info("Loaded items data");

            itemsCollection.itemDefaults.ForEach(itemDesc =>
                    {
                        if (itemDesc.category == Loot.ItemDecl.ItemCategories.Consumable && itemDesc.type == Loot.ItemDecl.ItemTypes.Scroll)
                        {
                            scrollItems.Add(itemDesc);
                        }
                    });
            
            itemsCollection.itemDefaults.ForEach(itemDesc =>
            {
                if (itemDesc.type == Loot.ItemDecl.ItemTypes.License)
                {
                    if (impactItems.ContainsKey(itemDesc.value))
                    { 
                        _log.Error("Duplicate item for license, licenseId={0}, itemId={1}", itemDesc.value, itemDesc.baseItemId);
                    }
                    else
                    {
                        impactItems.Add(itemDesc.value, itemDesc); 
                    }
                    
                }
            });

            _log.Info("Have {0} scroll items", scrollItems.Count);

            itemsFolder = ResourceLoader.loadData("equipment_desc");
            if(null == itemsFolder)
            {
                _log.Error("Can't load equipment description data");
                return;
            }

            // теперь данные для равиопочных итемов древовидной структуры
            itemsCollection.loadEquipmentDescription(itemsFolder);
            _log.Info("Loaded equipment description data");
        }

        /// <summary>
        /// As with the experience table, a failed load is only logged. Later readers such as
        /// premiumLicenseShop and _premiumLicenseStateCheck use whatever the table holds.
        /// </summary>
        private void _loadBaseCoeffs()
        {
            baseCoefficients = new BaseCoefficients();

            Storage.CStorageFolder baseCoeffsFolder = ResourceLoader.loadData(BASECOEFF_TABLE_FILE_NAME);
            bool loadRes = baseCoefficients.loadFromStorageFolder(baseCoeffsFolder);
            
            _log.Info("Loading base coefficients table - {0}", loadRes);        
        }


        private void _loadPlayerParams()
        {
            playerParams = new CPlayerParamsContainer();
            playerParams.loadData();
            _log.Info("Player params loaded");
        }

        /// <summary>
        /// Unlike most loaders, the description object is created only after the data is found, so
        /// castleNodeDescription stays null when the resource is missing.
        /// </summary>
        private void _loadCastleNode()
        {
            Storage.CStorageFolder castleNodeFolder = ResourceLoader.loadData(CASTLE_NODE_FILE_NAME);
            if (null == castleNodeFolder)
            {
                _log.ErrorA("Castle node data are empty");
                return;
            }

            castleNodeDescription = new CastleNodeDescription();
            castleNodeDescription.Deserialize(castleNodeFolder);
        }

        /// <summary>
        /// Actor records load first. Then every named node in every location adds a dislocation for
        /// each actor id it lists. Actors on the castle node are added once per location name: with
        /// three worlds and castle actor 7, actor 7 gets three castle dislocations. A missing
        /// actors resource returns before any dislocations are recorded.
        /// </summary>
        private void _loadActors()
        {
            actorsContainer = new CActorsContainer();

            //загружаем именованые действующие лица
            Storage.CStorageFolder actorsFolder = ResourceLoader.loadData(ACTORS_FILE_NAME);
            if(null == actorsFolder)
            {
                _log.ErrorA("Actors data are empty");
                return;
            }

            actorsContainer.Deserialize(actorsFolder);
            _log.Info("Loaded {0} actors", actorsContainer.Count);

            //пробегаемся по глобальным нодам и выбираем именованные - там есть указание какому действующему "лицу" принадлежит данная нода
            foreach (KeyValuePair<string, NodeContainer> pair in locationNodes)
            {
                if (null == pair.Value)
                {
                    continue;
                }

                string locationName = pair.Key;
                foreach (KeyValuePair<uint, NodeDescription> subPair in pair.Value)
                {
                    NodeDescription node = subPair.Value;
                    if (!node.isNamed)
                    {
                        continue;
                    }
                    // и в каждом собственно "актере" отмечаем точку его возможной дислокации
                    List<uint> actors = node.actors;
                    if (null == actors || actors.Count == 0)
                    {
                        continue;
                    }
                    foreach (uint actorId in actors)
                    {
                        actorsContainer.addDislocation(locationName, actorId, node);
                    }
                }

                if (null != castleNodeDescription && null != castleNodeDescription.actors)
                {
                    foreach (uint actorId in castleNodeDescription.actors)
                    {
                        actorsContainer.addDislocation(locationName, actorId, castleNodeDescription);
                    }
                }
                
            }
            _log.Info("Loaded actor dislocations");
        }

        /// <summary>
        /// Quest templates go into a fresh container. The count in the log is the number of
        /// templates actually deserialized.
        /// </summary>
        private void _loadQuestTemplates()
        {
            questTemplates = new CQuestContainer();

            Storage.CStorageFolder questsFolder = ResourceLoader.loadData(QUESTS_FILE_NAME);
            if (null == questsFolder)
            {
                _log.ErrorA("Quests data are empty");
                return;
            }

            questTemplates.Deserialize(questsFolder);

            _log.Info("Loaded {0} quest templates", questTemplates.Count);
        }

        /// <summary>
        /// Army templates follow the same create, check and deserialize pattern, with the loaded
        /// count logged.
        /// </summary>
        private void _loadArmyTemplates()
        {
            armiesContainer = new CArmiesContainer();

            Storage.CStorageFolder armTemplatesFolder = ResourceLoader.loadData(ARMY_TEMPLATES_FILE_NAME);
            if(null == armTemplatesFolder)
            {
                _log.ErrorA("Army templates data are empty");
                return;
            }

            armiesContainer.Deserialize(armTemplatesFolder);
            _log.Info("Loaded {0} army templates", armiesContainer.Count);
        }

        /// <summary>
        /// checkData runs after deserialization. A failed check is only logged, and the
        /// deserialized description stays in place.
        /// </summary>
        private void _loadCastleDescription()
        {
            castleDescription = new CastleDescription();

            CStorageFolder data = ResourceLoader.loadData(CASTLE_DESCRIPTION_FILE_NAME);
            if (null == data)
            {
                _log.ErrorA("Castle config data are empty");
                return;
            }

            castleDescription.Deserialize(data);
            if (!castleDescription.checkData())
            {
                _log.ErrorA("Castle config data are wrong");
                return;
            }

            _log.Info("Castle config loaded");
        }

        /// <summary>
        /// ArmyUnit.init must run first. Both fillUnitsStoreInfo and the death-animation pass look
        /// units up in the data it loads.
        /// </summary>
        private void _loadArmyUnits()
        {
            Storage.CStorageFolder armyUnit = ResourceLoader.getArmyUnitData();
            if (null == armyUnit)
            {
                _log.Error("Can't get army units data.");
                return;
            }
            ArmyUnit.init(armyUnit);
            playerData.fillUnitsStoreInfo();
            _cameraAnimOfDeathInfo();
        }

        /// <summary>
        /// Each entry is expected to be a folder with a "cheat" string naming a unit shortcut.
        /// Every unit found by that shortcut has its death camera animation turned off. Entries
        /// without the string, or whose shortcut matches no unit, change nothing.
        /// </summary>
        private void _cameraAnimOfDeathInfo()
        {
            CStorageFolder armyUnit = ResourceLoader.getCameraAnimOfDeathInfo();
            if (null == armyUnit || armyUnit.Count == 0)
            {
                _log.Error("Can't get camera animation of death data.");
                return;
            }


            for (int i = 0; i < armyUnit.Count; ++i)
            {
                CStorageItem subItem = armyUnit.GetItem(i);
                if (null == subItem)
                {
                    _log.Error("_cameraAnimOfDeathInfo(): Can't get next item number={0}", i);
                    continue;
                }
                CStorageFolder itemFolder = (CStorageFolder)subItem;
                string cheat = itemFolder.GetItemAsString("cheat", string.Empty);

                if (!string.IsNullOrEmpty(cheat))
                {
                    ArmyUnit unit = ArmyUnit.getDescByShortcut(cheat);
                    if (null != unit)
                    {
                        unit.cameraAnimOfDeathEnabled = false;
                    }
                }
            }
        }

        private void _loadTactics()
        {
        }

        /// <summary>
        /// Group unit data is loaded into a static owner. Failure is only logged.
        /// </summary>
        private void _loadGroupUnitsData()
        {
            Storage.CStorageFolder groupUnit = ResourceLoader.getGroupUnitsData();
            if(null == groupUnit)
            {
                _log.Error("Can't get groups unit data.");
                return;
            }
            GroupsArmyUnit.loadData(groupUnit);
        }

        /// <summary>
        /// Shutdown path. The task lists are set to null, so addTask and proceedLogic must not be
        /// called afterwards. The server location is disposed before Clear(true) drops the
        /// reference, and the data containers are released.
        /// </summary>
        internal void clearAll()
        {
            _tasks = null;
            _newTasks = null;
            _tasksToRemove = null;
            if (null != serverLocation)
            {
                serverLocation.Dispose();
                serverLocation = null;
            }
            locationId = -1;
            actorsContainer = null;
            questTemplates = null;
            playerParams = null;
            Clear(true);
        }

        public void setPlayerId(ObjectId id)
        {
            playerId = id;
        }

        /// <summary>
        /// Stores the server time at client start, then derives the current day from it. Suppose
        /// the server sends second 1,000,000 while realtimeSinceStartup is 100. The base becomes
        /// originTime plus 999,900 seconds. lastCheckTime is pulled back when it lies ahead of
        /// server time. A future lastCheckTime would make the elapsed span in _proceedTimers
        /// negative, and the minute check would never fire.
        /// </summary>
        public void serverTimeSync(int serverUnixTime)
        {
            _serverClientTimeDiff = TimeManager.originTime.AddSeconds(serverUnixTime - (int)UnityEngine.Time.realtimeSinceStartup);
            currDay = serverTime.Date;

            if (lastCheckTime > serverTime)
            {
                lastCheckTime = serverTime;
            }

            _log.Debug("Time synced, diff is {0}", _serverClientTimeDiff);
            timeSyncedWithServer = true;
        }

        public void setSceneState(SceneState state)
        {
            _log.Debug("setSceneState({0})", state);
            sceneState = state;
        }

        public void setSceneMode(SceneMode mode)
        {
            _log.Debug("setSceneMode({0})", mode);
            sceneMode = mode;
        }

        /// <summary>
        /// Disposes the previous location only when a different object replaces it. Receiving the
        /// same object again keeps it alive. The log line after Dispose reads the entity ids of the
        /// old and new objects.
        /// </summary>
        public void setServerLocation(AI.RAILocation srvLocation)
        {
            if (null != serverLocation)
            {
                if (serverLocation != srvLocation)
                {
                    serverLocation.Dispose();
                    _log.Debug("Disposing serverLocation, entityId={0}, new value entityId={1}", serverLocation.entityId, srvLocation.entityId);
                }
                else
                {
                    _log.Debug("Got the same RAILocation object");
                }
            }
            serverLocation = srvLocation;
        }

        /// <summary>
        /// With bClearLocation false, only scene-level objects are dropped: location, arena, the
        /// informer and the active chat widget. The server connection and locationId survive. With
        /// true, both are reset, serverLocation to null and locationId to -1, but serverLocation is
        /// not disposed here.
        /// </summary>
        public void Clear(bool bClearLocation)
        {
            location = null;
            arena = null;
            
            if(bClearLocation)
            { 
                serverLocation = null;
                locationId = -1; 
            }

            _informer.setInformer(null);
            eventProcessor.setActiveChatWidget(null);
        }

        /// <summary>
        /// A failed scene load marks the scene as Failed with an undefined mode and closes the
        /// network connection.
        /// </summary>
        public void errorSceneLoading()
        {
            setSceneState(SceneState.Failed);
            setSceneMode(SceneMode.Undefined);
            GameCore.getNetworkClient().closeConnection();
        }

        public void setLocation(Location loc)
        {
            location = loc;
        }
        public void setArena(Arena a)
        {
            arena = a;
        }

        /// <summary>
        /// Called once per frame. Tasks run before timers, so a task queued during timer handling
        /// waits until the next frame.
        /// </summary>
        internal void proceedLogic(double deltaTime, double time)
        {
            //processing tasks
            _proceedTasks();

            //processing timers
            _proceedTimers(deltaTime, time);
        }



        /// <summary>
        /// Does nothing until the first time sync. The day check fires once a whole day has passed
        /// since currDay's midnight: from 00:00 to 00:00:01 the next day, Days is 1, so gifts are
        /// cleared and currDay moves on. The cooldown sweep runs when the Minutes component of the
        /// span since lastCheckTime reaches one. The friends bar timer is updated on every frame
        /// regardless.
        /// </summary>
        private void _proceedTimers(double deltaTime, double time)
        {
            if (_serverClientTimeDiff == DateTime.MinValue)
            {
               return; 
            }
            DateTime now = serverTime;
            
            if ((now - currDay).Days >= 1)
            {
                currDay = now.Date;
                playerData.giftsManager.clearPlayersGift();
            }
            
            if ((now - lastCheckTime).Minutes >= 1)
            {
                lastCheckTime = now;
                playerData.dungeonManager.checkExpiredDungeonCooldown(now);
                playerData.inventoryHelper.checkExpiredRequestsCooldown(now);
            }

            GameCore.getFriendsBarCache().updateTimer();
        }

        /// <summary>
        /// Applies removal requests gathered since the last pass. Removing a task that is not in
        /// _tasks is harmless, because List.Remove just returns false.
        /// </summary>
        private void _proceedRemovingTasks()
        {
            lock (_removeTaskLock)
            {
                foreach (LogicTask task in _tasksToRemove)
                {
                    _tasks.Remove(task);
                }
                _tasksToRemove.Clear();
            }    
        }

        /// <summary>
        /// Removals from the previous pass are applied first, then pending tasks are merged and
        /// each ready task is handled. A task that throws is treated as finished, so it is removed
        /// instead of failing again every frame. Executed tasks request removal, which takes effect
        /// at the start of the next pass. Handlers may call addTask on the same thread, because the
        /// lock is re-entrant and new tasks go to _newTasks.
        /// </summary>
        private void _proceedTasks()
        {
            _proceedRemovingTasks();

            lock (_taskLock)
            {
                foreach (LogicTask task in _newTasks)
                {
                    _tasks.Add(task);
                }
                _newTasks.Clear();

                foreach (LogicTask task in _tasks)
                {
                    if (task.canHandle())
                    {
                        bool bExecuted = false;
                        try 
                        {
                            bExecuted = task.handleTask();
                        }
                        catch (Exception exc)
                        {
                            bExecuted = true;
                            _log.ErrorA("Error executing task.", exc);
                        }
                        if (bExecuted)
                        { 
                            task.removeTask();
                        }
                    }   
                }
            }
        }

        /// <summary>
        /// Only merged tasks are checked, not ones still waiting in _newTasks. A task counts if it
        /// reports itself as executing and carries the requested flags.
        /// </summary>
        public bool hasExecutingTask(uint flags)
        {
            foreach (var task in _tasks)
            {
                if (task.isExecuting && task.hasFlags(flags))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Matches tasks of type T that are not also of type ignored. With findExecutingOnly true,
        /// only merged tasks are searched. Otherwise tasks added since the last frame count too.
        /// </summary>
        public bool hasTaskOfType<T, ignored>(bool findExecutingOnly)
            where T : class
            where ignored : class
        {
            bool res = (null != _tasks.Find(task => ((task is T) && !(task is ignored))));
            if (!findExecutingOnly)
            {
                res |= (null != _newTasks.Find(task => ((task is T) && !(task is ignored))));
            }
            return res;
        }

        /// <summary>
        /// The default searches pending tasks as well. That lets _premiumLicenseStateCheck avoid
        /// queuing a second offer task in the same frame.
        /// </summary>
        public bool hasTaskOfType<T>(bool findExecutingOnly = false)
            where T : class
        {
            bool res = (null != _tasks.Find(task => (task is T)));
            if (!findExecutingOnly)
            {
                res |= (null != _newTasks.Find(task => (task is T)));
            }
            return res;
        }

        /// <summary>
        /// Removal callback handed to every task in addTask. It only records the task, and the
        /// actual removal waits for _proceedRemovingTasks.
        /// </summary>
        private void _taskRemoving(LogicTask task)
        {
            lock (_removeTaskLock)
            {
                _tasksToRemove.Add(task);
            }
        }

        /// <summary>
        /// The removal callback is attached before the task is queued, so the task can request its
        /// own removal as soon as it runs. A null task is logged and ignored.
        /// </summary>
        internal void addTask(LogicTask task)
        {
            if (null == task)
            {
                _log.ErrorA("Task is null"); 
                return;
            }
            lock (_taskLock)
            {
                task.setRemovingCallback(_taskRemoving);
                _newTasks.Add(task); 
            }
        }

        /// <summary>
        /// Running tasks are asked to remove themselves, which is deferred to the next pass. Tasks
        /// not yet merged are dropped from _newTasks immediately, so they never run.
        /// </summary>
        internal void removeTasks(System.Predicate<LogicTask> func)
        {
            lock (_taskLock)
            {
                List<LogicTask> lst = _tasks.FindAll(func);
                if (null != lst)
                {
                    foreach(LogicTask logicTask in lst)
                    {
                        logicTask.removeTask();
                    }
                }

                _newTasks.RemoveAll(func);
            }
        }

        /// <summary>
        /// Messages are silently dropped when no server location is set.
        /// </summary>
        public void sendMessage(int messageId, ObjectId objectTo, string strData, int data)
        {
            if (null != serverLocation)
            {
                serverLocation.sendMessage(messageId, objectTo, strData, data);
            }
        }


        /// <summary>
        /// A result of 0 means acceptance. "Y" or "N" goes in the string field and the session id
        /// in the integer field.
        /// </summary>
        public void sendNeighbourInviteResponse(int sessionId, int result)
        {
            string strData = (0 == result) ? "Y" : "N";
            sendMessage((int)MESSAGES.NEIGHBOUR_INVITE_RESPONSE, ObjectId.invalidId, strData, sessionId);
        }

        /// <summary>
        /// An acceptance with an empty active army is turned into the "E" answer, a warning is
        /// shown, and it stops counting as positive. Only a real acceptance moves the session into
        /// WAIT_PVE, and only if no battle wait is already in progress.
        /// </summary>
        public void sendBattleInviteResponse(int sessionId, int result)
        {
            bool isPositive = (0 == result);
            string strData = isPositive ? "Y" : "N";
            if (isPositive && playerData != null && playerData.description != null && playerData.description.activeArmyDescription.isArmyEmpty)
            {
                _showEmptyArmyWarning();
                strData = "E";
                isPositive = false;              
            }

            _log.Debug("Player answers {0} (result={1}) on PvP battle request", strData, result);

            sendMessage((int)MESSAGES.BATTLE_INVITE_RESPONSE, ObjectId.invalidId, strData, sessionId);

            if (!waitingForStartBattle && isPositive)
            {
                setWaitingForStartBattle(WaitBattleState.WAIT_PVE);
            }
        }

        /// <summary>
        /// addTask only appends to _newTasks, so setting the title and text afterwards still
        /// happens before the task is first handled in _proceedTasks when called from the same
        /// thread.
        /// </summary>
        private void _showEmptyArmyWarning()
        {
            InfoMessageTask task = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess);
            addTask(task);
            task.setTitle("MT_Warning");
            task.setText(Common.Helper.getStartBattleError(BattleStartErrorCodes.CantStartBattleWithEmptyPlayerArmy));
        }

        /// <summary>
        /// An army with fewer non-empty stacks than the rated-PvP minimum gets a Yes/No prompt
        /// instead of a pool join. Answering Yes opens the army manager, but only if a location
        /// form exists.
        /// </summary>
        public void sendStartBattleWithPlayer(uint challengeId, IndexOfStone subchallenge)
        {
            if (playerData.description.activeArmyDescription.countNonEmptyStacks < baseCoefficients.minimumArmyStacksForRatedPvPBattle)
            {
                InfoMessageTask task = new InfoMessageTask(InfoMessageForm.DialogMode.YesNo, InfoMessageForm.BackType.Princess);
                addTask(task);
                task.setTitle("MT_Error");
                task.setText("MT_ArmyTooSmallForPvP_Text", baseCoefficients.minimumArmyStacksForRatedPvPBattle);
                task.setButtonsCallback( delegate(InfoMessageForm.InfoButton button)                    
                { 
                    if (button == InfoMessageForm.InfoButton.YES && null != Location.instance && null != Location.instance.form)
                        Location.instance.form.onArmyManagerButtonClick();
                } );
            }
            else
            {
                tryJoinPvPPool(challengeId, subchallenge);
            }
        }

        /// <summary>
        /// Returns early if the army is empty, which shows the warning, or if no location is
        /// loaded. The move is deferred into a task restricted to adventure state, and the location
        /// instance and its form are checked again when it runs.
        /// </summary>
        public void sendStartBattleWithArmy(uint sessId, bool isDungeon, bool tryUsePowerRune)
        {
            if (!canStartBattle(true))
            {
                return;
            }

            if(null == location)
            {
                return;
            }

            addTask(new UpdateCallbackTask(UpdateCallbackTask.CheckState.AdventureOnly, delegate()
                                                                                        {
                                                                                            if ((null == Location.instance) || (null == Location.instance.form))
                                                                                            {
                                                                                                return;
                                                                                            }
                                                                                            Location.instance.moveToSubnode(sessId, isDungeon, tryUsePowerRune);
                                                                                        }));
        }

        /// <summary>
        /// Only a purchase from the shop at the current node is accepted. Its global node id is
        /// rebuilt from the location and node uids and must match the argument. The payload is
        /// "itemId:count:lotID": item 15, count 2, lot "A" gives "15:2:A". It is addressed to the
        /// node's object, and the trade wait is raised until a result clears it.
        /// </summary>
        public bool sendBuyItemInNodeShop(uint globalNodeId, uint itemId, int count, string lotID)
        {
            if(isInterfaceLocked || _waitingForTradeComplete)
            {
                return false;
            }

            if(null == location)
            {
                return false;
            }

            if (null == location.currentNode)
            {
                _log.Error("Current node shop not init");
                return false;
            }

            uint locGlobalNod = PlayerPersistentData.getGlobalNodeId(location.uid, location.currentNode.uid);
            if (locGlobalNod != globalNodeId)
            {
                _log.Error("Trying to buy item from not current node shop");
                return false;
            }

            ObjectId addresat = ObjectId.invalidId;
            MESSAGES message = MESSAGES.NODE_INTERACTION;

            addresat = ObjectId.getObjectIdByMobUid(location.currentNode.uid);
            sendMessage((int)message, addresat, itemId.ToString() + ":" + count.ToString() + ":" + lotID , (int)AI.RAILocation.InteractionMode.NodeShopBuy);
            setWaitForTradeComplete(true);
            
            return true;
        }
        

        /// <summary>
        /// The payload is itemId:count:lotID:visiblePrice:featureKey, with ":context" appended only
        /// when a context is given. Item 15, count 2, lot "L1", price 300 and key 4 give
        /// "15:2:L1:300:4". The message goes to the invalid object id, and the trade wait is
        /// raised.
        /// </summary>
        public bool sendBuyItemInItemMall(uint itemId, string context, int count, string lotID, ulong visiblePrice, int featureKey)
        {
            if (isInterfaceLocked || _waitingForTradeComplete)
            {
                return false;
            }

            ObjectId addresat = ObjectId.invalidId;
            MESSAGES message = MESSAGES.MALL_INTERACTION;

            string str = itemId.ToString() + ":" + count.ToString() + ":" + lotID + ":" + visiblePrice.ToString() + ":" + featureKey;
            if (!string.IsNullOrEmpty(context))
            {
                str += ":" + context;
            }
            sendMessage((int)message, addresat, str , 0);
            setWaitForTradeComplete(true);

            
            return true;
        }

        /// <summary>
        /// Called when the credits prompt opens. The pending trade is reported as failed before the
        /// wait flag is cleared.
        /// </summary>
        public void _openCreditsPromptDelegate()
        {
            setTradeOperationResult(false);
            setWaitForTradeComplete(false);
        }

        /// <summary>
        /// The payment reply is parsed as JSON. An "error" property shows a payment-failure dialog
        /// and reports false. An "order" property reports true, but only after the social network
        /// API acknowledges success, so without that API no result is raised. A reply with neither
        /// reports false. The trade wait is always cleared last.
        /// </summary>
        public void _buyItemDelegate(string result)
        {
            JObject json = JObject.Parse(result);
            JProperty error = json.Property("error");
            if (null != error)
            {
                _log.Debug("error: {0}", error.Value.ToString());
                InfoMessageTask task = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Money);
                task.setTitle("MT_Error");
                task.setText("MT_PaymentOperationFalse");
                addTask(task);
                setTradeOperationResult(false);
            }
            else
            {
                JProperty order = json.Property("order");
                if (null != order)
                {
                    _log.Debug("order: {0}", order.Value.ToString());
                    SocialNetworkApi soc = GameCore.getSocialNetworkApi();
                    if (null != soc)
                    {
                        soc.OnSuccessPayment();
                        setTradeOperationResult(true);
                    }
                }
                else
                {
                    setTradeOperationResult(false);
                }
            }
            setWaitForTradeComplete(false);
        }

        /// <summary>
        /// A false result shows the payment-failure dialog. The wait is cleared before the result
        /// event fires, so result listeners already see the interface unlocked.
        /// </summary>
        public void _openPaymentPromptDelegate(bool result)
        {
            if (!result)
            { 
                InfoMessageTask task = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Money);
                addTask(task);
                task.setTitle("MT_Error");
                task.setText("MT_PaymentOperationFalse");
            }
            setWaitForTradeComplete(false);
            setTradeOperationResult(result);
        }

        /// <summary>
        /// A move is sent only when the interface is unlocked and no trade is pending. Setting
        /// _waitingForMoveResult locks the interface until dropWaitingForMoveResult is called.
        /// serverLocation must be set by then.
        /// </summary>
        internal void tryToMoveToVertex(uint uid)
        {
            if(!isInterfaceLocked && !waitingForTradeOperationResult)
            {
                _waitingForMoveResult = true;
                serverLocation.tryToMoveToVertex(uid);
            }
        }

        internal void clientCancelsPvPBattleRequest()
        {
            serverLocation.clientCancelsPvPBattleRequest();
        }

        /// <summary>
        /// This and the next updaters act only in Adventure mode, where location is expected to be
        /// loaded. In lobby or battle they return without touching the scene.
        /// </summary>
        internal void updateActorStates()
        {
            if (SceneMode.Adventure != sceneMode)
            {
                return;
            }
            location.updateActorsStates();
        }

        internal void updateSubNodesStates()
        {
            if (SceneMode.Adventure != sceneMode)
            {
                return;
            }
            location.updateSubNodesStates();
        }

        /// <summary>
        /// Path nodes are recomputed after visibility changes because the path display depends on
        /// which nodes are visible.
        /// </summary>
        internal void updateNodesVisibility()
        {
            if(SceneMode.Adventure != sceneMode)
            {
                return;
            }
            location.updateNodesVisibility();
            location.updatePathNodes();
        }

        /// <summary>
        /// As with visibility, a change in activity also refreshes the path nodes.
        /// </summary>
        internal void updateNodesActivity()
        {
            if(SceneMode.Adventure != sceneMode)
            {
                return;
            }
            location.updateNodesActivity();
            location.updatePathNodes();
        }

        internal void updateNodeMedal(uint globalNodeId)
        {
            if (SceneMode.Adventure != sceneMode)
            {
                return;
            }
            location.updateNodeMedalState(globalNodeId);
        }

        /// <summary>
        /// Inventory, army and spellbook checks on playerData come first. Then the adventure scene
        /// is refreshed, and subscribers are notified only when a hero description exists.
        /// </summary>
        internal void updateHeroDescription()
        {
            playerData.checkInventoryFulfill();
            playerData.checkArmyFulfill();
            playerData.checkSpellbookFulfill();
            if(SceneMode.Adventure == sceneMode)
            {
                _log.Assert(null != location, "Location not loaded");
                location.updateHeroDescription();
            }
            if (null != _heroDescUpdated && playerData != null && playerData.description != null)
            {
                _heroDescUpdated();
            }
            
        }

        /// <summary>
        /// An active update makes the quest button blink. If the journal form is open it shows the
        /// update right away and the blink is cancelled.
        /// </summary>
        internal void updateQuestsInfo(bool bActive)
        {
            if (bActive)
            {
                questButtonBlinking = true;
            }
            if (null != Gui.QuestJournalForm.Form)
            {
                Gui.QuestJournalForm.Form.updateInfo();
                questButtonBlinking = false;
            }

            if (SceneMode.Adventure == sceneMode)
            {
                _log.Assert(null != location, "Location not loaded");
                location.updateQuestsInfo(bActive);
            }
        }

        /// <summary>
        /// Broadcasts a GUI refresh. Waiting-state and trade-state setters call this whenever their
        /// flags change.
        /// </summary>
        public void updateGuiState()
        {
            if(null != _updatingGuiState)
            {
                _updatingGuiState();
            }
        }

        /// <summary>
        /// Both army lists are stored before the event is raised, so subscribers read consistent
        /// data from playerData. Subscribers include _updateSubNodesStates and any pending one-shot
        /// quest-army handler.
        /// </summary>
        internal void setNodeArmies(uint nodeGlobalId, List<NodeArmyDescription>  activeArmies, List<NodeArmyDescription>  dungeonArmies)
        {
            playerData.setActiveArmies(activeArmies);
            playerData.setDungeonArmies(dungeonArmies);
            raiseArmiesChangedEvent();
        }

        /// <summary>
        /// The shop info is always stored. The on-screen refresh is skipped, with a warning, when
        /// the info belongs to a location other than the loaded one.
        /// </summary>
        internal void setLocationNodeShopsInfo(LocationNodesShopInfo locationNodeShopsInfo)
        {
            playerData.setNodeShopInfo(locationNodeShopsInfo);
            if ( null != location && null != locationNodeShopsInfo && (long)location.uid != locationNodeShopsInfo.locationId)
            {
                _log.Warn("NodeMallInfo for location {0} not corresponds the current location {1}", locationNodeShopsInfo.locationId, location.uid);
                return;                
            }

            if (null != location)
                location.updateNodeShopInfo();
        }

        /// <summary>
        /// Stores the premium item list and then notifies item mall listeners. The log line tags
        /// each call with a fresh GUID.
        /// </summary>
        internal void setItemsForCredits(ItemForCreditList2 info)
        {
            _log.Debug("Set items for credits({0})", Guid.NewGuid());
            playerData.setItemsForCredits(info);
            if(null != _itemMallUpdated)
            {
                _itemMallUpdated();
            }
        }

        /// <summary>
        /// Requires a non-empty army, warning otherwise. The friend-duel request goes to the server
        /// and the friend-PvP waiting form is shown.
        /// </summary>
        internal void tryStartBattleWithHero(ObjectId heroId)
        {
            if (!canStartBattle(true))
            {
                return;
            }

            serverLocation.tryStartBattleWithPlayer(heroId);
            setWaitingForStartBattle(WaitBattleState.WAIT_PVP_FRIEND);
        }

        /// <summary>
        /// No warning is shown on an empty army here. Old matchmaker stats are cleared so that only
        /// this join's result is kept, and ranked waiting starts straight away. The result arrives
        /// through _onGotTryJoinPvPPoolResult.
        /// </summary>
        public void tryJoinPvPPool(uint challengeId, IndexOfStone subchallenge)
        {
            if (canStartBattle(false))
            {
                matchMakerStats = null;
                serverLocation.tryJoinPvPPool(challengeId, (byte)subchallenge, _onGotTryJoinPvPPoolResult);
                setWaitingForStartBattle(WaitBattleState.WAIT_PVP_RANKED);
            }
        }

        /// <summary>
        /// The item id is narrowed to uint for the server call. The reply handler finishes the
        /// Equip tutorial step whatever the outcome.
        /// </summary>
        public void wearEquipmentItem(uint slotId, ulong baseItemId)
        {
            serverLocation.wearInventoryItem(slotId, (uint)baseItemId, _onGotWearInventoryItem);
        }

        void _onGotWearInventoryItem(bool result, int status)
        {
            Gui.TutorialManager.Singleton.Finish(TutorialPart.Equip);
        }

        /// <summary>
        /// A non-zero status, a missing result or any result other than Ok is reported as the
        /// player leaving the pool, which resets the battle wait. Stats are stored only on success.
        /// </summary>
        void _onGotTryJoinPvPPoolResult(SharedTypes.TryJoinPvPPoolResult joinResult, int status)
        {
            if ((0 != status) || (null == joinResult) || (SharedTypes.TryJoinPvPPoolResult.JoinPoolResult.Ok != joinResult.result))
            {
                _log.Error("_onGotTryJoinPvPPoolResult({0})", (null == joinResult) ? "unknown" : joinResult.result.ToString());
                onStartBattleFailed(BattleStartErrorCodes.PlayerLeftPvPPool);
            }
            else
            {
                matchMakerStats = joinResult;
            }
        }

        public void leavePvPPool()
        {
            serverLocation.leavePvPPool();
        }

        /// <summary>
        /// The confirmation object is created only while the interface is unlocked. The same lock
        /// gates the other item and gift requests below.
        /// </summary>
        public void askUseInventoryItem(uint baseItemId, string overrideText)
        {
            if (!isInterfaceLocked)
            {
                new InventoryUseItemConfirm(baseItemId, overrideText);
            }
        }

        public void askSellEquipmentItem(uint baseItemId)
        {
            if (!isInterfaceLocked)
            {
                new InventorySellItemConfirm(baseItemId);
            }
        }

        public void sendUpgradeUnit(uint id)
        {
        }

        public void sendUseInventoryItem(uint baseItemId)
        {
            if (!isInterfaceLocked)
            {
                serverLocation.useInventoryItem(baseItemId);
            }
        }


        public void sendSellInventoryItem(uint baseItemId, uint count)
        {
            if (!isInterfaceLocked)
            {
                serverLocation.sellEquipmentItem(baseItemId, count);
            }
        }

        /// <summary>
        /// Returns whether the request was sent, so the caller can tell a locked interface apart
        /// from a sent request.
        /// </summary>
        public bool acceptGiftFromPlayer(UInt64 playerFrom, UInt32 time)
        {
            if (!isInterfaceLocked)
            {
                serverLocation.acceptGiftFromPlayer(playerFrom, time);
                return true;
            }
            return false;
        }

        internal void test_ExecuteCheatCommand(string command)
        {
            serverLocation.test_ExecuteCheatCommand(command);
        }

        /// <summary>
        /// The only check is army emptiness. dropError decides whether the empty-army warning is
        /// queued.
        /// </summary>
        public bool canStartBattle(bool dropError)
        {
            if (isEmptyArmy())
            {
                if (dropError)
                {
                    _showEmptyArmyWarning();
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// A missing hero description counts as empty and logs an error. So does a null or empty
        /// stack list. Otherwise stacks 0 to 4 are scanned, so a non-empty list needs at least five
        /// entries. A slot counts when its creature_id is not uint.MaxValue and its count is
        /// positive, for example creature 12 with count 3.
        /// </summary>
        public bool isEmptyArmy()
        {
            if (null == playerData || null == playerData.description)
            {
                _log.ErrorA("Hero description is null");
                return true;
            }
            if ((null == playerData.description.activeArmyDescription.stacks) || (playerData.description.activeArmyDescription.stacks.Count == 0))
            {
                return true;
            }
            for (int i = 0; i < 5; ++i)
            {
                if (playerData.description.activeArmyDescription.stacks[i].creature_id != uint.MaxValue && playerData.description.activeArmyDescription.stacks[i].count > 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// NoError is ignored. Otherwise the rejoin flag is dropped, the battle wait is reset
        /// (which closes the waiting forms), a warning shows if the code has a message, and
        /// subscribers get the code.
        /// </summary>
        internal void onStartBattleFailed(ZENRAVIAClient.UnityClient.BattleStartErrorCodes errorCode)
        {
            _log.Debug("onStartBattleFailed({0})", errorCode);
            if(BattleStartErrorCodes.NoError == errorCode)
            {
                return;
            }

            tryRejoinToPvPPool = false;
            setWaitingForStartBattle(WaitBattleState.NO_WAITING);

            string message = Common.Helper.getStartBattleError(errorCode);
            if(null != message)
            {
                InfoMessageTask task = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess);
                task.setTitle("MT_Warning");
                task.setText(message);
                addTask(task);
            }

            if(null != _startBattleFailed)
            {
                _startBattleFailed(errorCode);
            }
        }

        /// <summary>
        /// The invite answer is routed through the session returned by GameCore.getSession rather
        /// than this instance.
        /// </summary>
        internal void onBattleInviteRequest(ObjectId agressor, int requestId)
        {
            _log.Debug("onBattleInviteRequest({0})", agressor);
            addTask(new InviteRequestTask(InviteRequestTask.Mode.InviteToBattle, agressor, requestId, GameCore.getSession().sendBattleInviteResponse));
        }

        /// <summary>
        /// Cancels the local battle wait and queues a task that closes the aggressor's request
        /// dialog.
        /// </summary>
        public void onBattleInviteRequestCanceled(ObjectId agressor, BattleStartErrorCodes errorCode)
        {
            _log.Debug("onBattleInviteRequestCanceled({0}, {1})", agressor, errorCode);
            setWaitingForStartBattle(WaitBattleState.NO_WAITING);
            addTask(new ClosePvPBattleRequestTask(agressor));
        }

        public void setWaitingForStartBattle(WaitBattleState state)
        {
            setWaitingForStartBattle(state, true);
        }

        /// <summary>
        /// With showForm true, the state's form is opened or the waiting forms are closed, and then
        /// the GUI is refreshed. With false, only the GUI refresh happens.
        /// </summary>
        public void setWaitingForStartBattle(WaitBattleState state, bool showForm)
        {
            _waitBattleState = state;
            if (showForm)
            {
                setWaitingForStartBattleShowForm();
            }
            else
            {
				updateGuiState();
            }            
        }

        /// <summary>
        /// WAIT_PVE and WAIT_APVP share the starting-battle form, friend PvP has its own form, and
        /// ranked PvP opens the match-seeking form. With no wait in progress, the starting and
        /// friend-PvP forms are closed.
        /// </summary>
        public void setWaitingForStartBattleShowForm()
        {
            if(waitingForStartBattle)
            {
                switch(_waitBattleState)
                {
                    case WaitBattleState.WAIT_PVE :
                    case WaitBattleState.WAIT_APVP :
                        StartingBattleForm.Show();
                        break;
                    case WaitBattleState.WAIT_PVP_FRIEND :
                        WaitingPvPBattleForm.Show();
                        break;
                    case WaitBattleState.WAIT_PVP_RANKED:
                        SeekingRatedMatchForm.show();
                        break;
                }
            }
            else
           {
                StartingBattleForm.Close();
                WaitingPvPBattleForm.Close();
            }

            updateGuiState();
        }

        public void dropWaitingForMoveResult()
        {
            _waitingForMoveResult = false;
        }
        /// <summary>
        /// The GUI is refreshed only on a real change, so repeated clears are cheap.
        /// </summary>
        public void setWaitForTradeComplete(bool value)
        {
            if(_waitingForTradeComplete != value)
            {
                _waitingForTradeComplete = value;
                updateGuiState();
            }
        }

        /// <summary>
        /// Raised once per finished trade by each result path. Callers treat true as a completed
        /// purchase.
        /// </summary>
        public void setTradeOperationResult(bool result)
        {
            if(null != _tradeOperationResultSet)
            {
                _tradeOperationResultSet(result);
            }
        }

        public void setWaitForAsyncTradePrepareComplete(bool value)
        {
            if (_waitingForAsyncTradePrepareComplete != value)
            {
                _waitingForAsyncTradePrepareComplete = value;
                updateGuiState();
            }
        }

        /// <summary>
        /// Each result code maps to a message key. Any failure shows an error dialog. Insufficient
        /// funds or crystals turn it into a Yes/No warning whose Yes opens the matching minishop.
        /// Crystals has no key in the switch, but that branch sets its own text. A returned lot id
        /// updates the local remaining count of the discounted item. The wait is cleared before the
        /// success flag is reported.
        /// </summary>
        internal void onPurchaseResult(TradeSessionResultData result)
        {
            string locKey = string.Empty;
            switch(result.tradeSessionResult)
            {
                case (byte)TradeSessionResult.RES_OK:
                    locKey = "MT_PurchaseOk";
                    break;
                case (byte)TradeSessionResult.RES_INSUFFICIENT_FUNDS:
                    locKey = "MT_PurchaseUnsifficientFunds";
                    break;
                case (byte)TradeSessionResult.RES_INSUFFICIENT_QUANTITY:
                    locKey = "MT_PurchaseUnsifficientQuantity";
                    break;
                case (byte)TradeSessionResult.RES_CANT_BUY_PREMIUM_ITEM:
                    locKey = "MT_CantBuyPremiumItem";
                    break;
                case (byte)TradeSessionResult.RES_UNSPECIFIED_ERROR :
                    locKey = "MT_PurchaseUnspecifiedError";
                    break;
                case (byte)TradeSessionResult.RES_LEVEL_ERROR :
                    locKey = "MT_PurchaseLevelError";
                    break;
                case (byte)TradeSessionResult.RES_TRADE_SESSION_NOT_EXIST:
                    locKey = "MT_TradeSessionNotExist";
                    break;
                case (byte)TradeSessionResult.RES_INVALID_PRICELIST:
                    locKey = "MT_PriceInvalid";
                    break;
            }

            if ((byte)TradeSessionResult.RES_OK != result.tradeSessionResult)
            {
                InfoMessageTask task = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess);
                addTask(task);
                task.setTitle("MT_Error");
                task.setText(locKey);
                
                if ((byte)TradeSessionResult.RES_INSUFFICIENT_FUNDS == result.tradeSessionResult)
                {
                    task.setDialogMode(InfoMessageForm.DialogMode.YesNo);
                    task.setBackType(InfoMessageForm.BackType.Money);
                    task.setTitle("MT_Warning");
                    task.setText("MT_NotEnoughMoney_Text");
                    task.setButtonsCallback( delegate(InfoMessageForm.InfoButton button)                    
                    { 
                        if (button == InfoMessageForm.InfoButton.YES)
                            Gui.GameMoneyMinishopForm.show();
                    } );
                }

                if ((byte)TradeSessionResult.RES_INSUFFICIENT_CRYSTALS == result.tradeSessionResult)
                {
                    task.setDialogMode(InfoMessageForm.DialogMode.YesNo);
                    task.setBackType(InfoMessageForm.BackType.Money);
                    task.setTitle("MT_Warning");
                    task.setText("MT_NotEnoughCrystal_Text");
                    task.setButtonsCallback( delegate(InfoMessageForm.InfoButton button)                    
                    { 
                        if (button == InfoMessageForm.InfoButton.YES)
                            Gui.CrystalMinishopForm.show();
                    } );
                }
            }

            // decrement itemRest of local object
            if (!string.IsNullOrEmpty(result.lotId))
            {
                ItemForCredits2 item = ShopHelper.getPremiumShopItemForLotId(result.lotId);
                if (null != item && null != item.discount)
                {
                    item.discount.remainingCount = result.itemsRest;
                }
            }

            setWaitForTradeComplete(false);
            setTradeOperationResult((byte)TradeSessionResult.RES_OK == result.tradeSessionResult);
        }

        public void buyMoneyMessage(string label, bool bResurrection, MoneyType moneyType)
        {
            buyMoneyMessage(label, bResurrection, moneyType, null);
        }

        /// <summary>
        /// The message keys are built from the money type's name. Crystal gives
        /// "MT_NotEnoughCrystalForBuy_Text", or "...ForResurrection_Text" when bResurrection is
        /// set. Yes opens the matching minishop and passes a callback that reports true to
        /// onComplete later. No reports a failed trade and calls onComplete(false) at once. Other
        /// buttons do nothing.
        /// </summary>
        public void buyMoneyMessage(string label, bool bResurrection, MoneyType moneyType, Action<bool> onComplete)
        {
            InfoMessageForm form = InfoMessageForm.show("AskBuyMoneyForm");
            form.setTitle("MT_Warning");
            form.setText("MT_TryBuyStaff_Tmpl", label, (bResurrection) ? ("MT_NotEnough" + moneyType + "ForResurrection_Text") : ("MT_NotEnough" + moneyType + "ForBuy_Text"), "MT_Buy"+moneyType+"_Text");
            form.init(InfoMessageForm.DialogMode.YesNo, InfoMessageForm.BackType.Money, 
                delegate(InfoMessageForm.InfoButton button)                    
                { 
                    moneyBuyFunc callback = delegate() {
                        if (onComplete != null)
                        {
                            // если мы еще где то ждем ответа - то сбрасываем ожидание
                            onComplete(button == InfoMessageForm.InfoButton.YES);
                        }
                    };
                    
                    if (button == InfoMessageForm.InfoButton.YES)
                    {
                        if (moneyType == MoneyType.Crystal) 
                            Gui.CrystalMinishopForm.show(callback);
                        else 
                            Gui.GameMoneyMinishopForm.show(callback);
                    } 
                    else if (button == InfoMessageForm.InfoButton.NO) 
                    {
                        setTradeOperationResult(false);
                        callback();
                    }
                } ); 
        }

        /// <summary>
        /// The local hero description is updated first, so the UI already shows the new stacks. The
        /// army manager is then told which army changed, and it must already be set.
        /// </summary>
        internal void sendUpdateArmyStacks(List<StackDescription> armyStacks, bool isActiveArmy)
        {
            if(isActiveArmy)
            {
                playerData.description.activeArmyDescription.stacks = armyStacks;
            }
            else
            {
                playerData.description.garrisonArmyDescription.stacks = armyStacks;
            }

            armyManager.onSetArmyDescription(armyStacks, isActiveArmy);
        }

        internal void processStoredEvent(Protocol.PlayerRuntimeEventsData storedEvent)
        {
            eventProcessor.processStoredEvent(storedEvent);
            raiseStoredEventRecievedEvent(storedEvent);
        }

        /// <summary>
        /// The text is split on single spaces. Word 0 is left as is and word 1 selects the
        /// sub-command. Branches that end in return are handled only on the client. The rest fall
        /// through, and the full text is forwarded to the server. "alltiers" sets the local flag
        /// and is forwarded as well.
        /// </summary>
        internal void executeCheatCommand(String theText)
        {
            var parsedCmds = theText.Split(new[] { " " }, StringSplitOptions.None);
            if (parsedCmds.Length > 1)
            {
                if (parsedCmds[1].Equals("showfps"))
                {
                    FPSCounter.mEnabled = !FPSCounter.mEnabled;
                    return;
                }

                if (parsedCmds[1].Equals("cameralimitsoff") && playerData.description.isAdmin)
                {
                    var mainCameraGO = GameObject.Find(CameraFreeMove.MainCameraName);
                    if (mainCameraGO != null)
                    {
                        var cameraFreeMove = mainCameraGO.GetComponent<CameraFreeMove>();
                        cameraFreeMove.bCameraLimitsOff = !cameraFreeMove.bCameraLimitsOff;
                    }
                    return;
                }

                if (parsedCmds[1].Equals("alltiers"))
                {
                    if (parsedCmds.Length != 3)
                    {
                        return;
                    }
                    int intFlag = 0;
                    if (!int.TryParse(parsedCmds[2], out intFlag))
                    {
                        return;
                    }
                    playerData.isAllTiers = (intFlag != 0);
                }

                // Rewrites the 1-based quest index into that quest's UID. With "x caqc 2 y", the
                // second active quest in journal sort order, say UID 345, gives "x caqc 345 y",
                // which is forwarded. Non-numeric, zero or out-of-range indexes return without
                // forwarding.
                if (parsedCmds[1].Equals("caqc"))
                {
                    //TEST: show fake subnode for [QuestStatus.Completed_Ready] quest
                    if (parsedCmds.Length < 3)
                    {
                        return;
                    }
                    int questIndex = -1;
                    if (!int.TryParse(parsedCmds[2], out questIndex))
                    {
                        return;
                    }
                    if (questIndex <= 0)
                    {
                        return;
                    }
                    questIndex--;
                    List<ActiveQuestDescription> activeQuests = playerData.getActiveQuestsInfo();
                    if ((null == activeQuests) || (activeQuests.Count <= questIndex))
                    {
                        return;
                    }
                    activeQuests.Sort(QuestJournalForm.activeQuestsSort);
                    ActiveQuestDescription quest = activeQuests[questIndex];
                    if (null == quest)
                    {
                        return;
                    }

                    string newText = parsedCmds[0] + " " + parsedCmds[1] + " " + quest.UID.ToString();
                    if (parsedCmds.Length > 3)
                    {
                        for (int i = 3; i < parsedCmds.Length; i++)
                        {
                            newText += " " + parsedCmds[i];
                        }
                    }
                    theText = newText;
                }
                // PVP prediciton state command
                else if (parsedCmds[1].Equals("prediction"))
                {
                    if (arena != null && null != arena.networkHelper)
                    {
                        if (parsedCmds[2].Equals("on"))
                        {
                            arena.networkHelper.sendChangePredictionModeRequest(true);
                        }
                        else if (parsedCmds[2].Equals("off"))
                        {
                            arena.networkHelper.sendChangePredictionModeRequest(false);
                        }
                    }
                }
                else if (parsedCmds[1].Equals("netlags"))
                {
                    if (arena != null && null != arena.networkHelper)
                    {
                        arena.networkHelper.parseNetlagCmd(parsedCmds);
                    }
                }
                else if (parsedCmds[1].Equals("render"))
                {
                    if (parsedCmds.Length > 2)
                    {
                        if (parsedCmds[2].Equals("fast"))
                        {
                            GameSettings.SetRenderQuality(GameSettings.RenderQualityPreset.FAST);
                        }
                        else if (parsedCmds[2].Equals("good"))
                        {
                            GameSettings.SetRenderQuality(GameSettings.RenderQualityPreset.GOOD);
                        }
                    }
                    return;
                }
                else if (parsedCmds[1].Equals("pvpduel"))
                {
                    if (parsedCmds.Length > 2)
                    {
                        var s = GameCore.getSession();
                        s.tryStartBattleWithHero(new Protocol.ObjectId(Convert.ToUInt32(parsedCmds[2])));
                    }
                }
                else if (parsedCmds[1].Equals("skiptutorial"))
                {
                    TutorialManager.Singleton.DisableAll();
                    if(arena != null)
                    {
                        arena.networkHelper.sendRequestEscapeFromBattle();
                    }
                }
                else if(parsedCmds[1].Equals("mts") || parsedCmds[1].Equals("memorytestsave"))
                {
                    MemoryTest.instance.saveMemorySnap();
                }
                else if(parsedCmds[1].Equals("mts+") || parsedCmds[1].Equals("memorytestsave+"))
                {
                    MemoryTest.instance.saveMemorySnap(true);
                }
                else if(parsedCmds[1].Equals("mtc") || parsedCmds[1].Equals("memorytestcompare"))
                {
                    MemoryTest.instance.compareSnap();
                }
                else if(parsedCmds[1].Equals("mtc+") || parsedCmds[1].Equals("memorytestcompare+"))
                {
                    MemoryTest.instance.compareSnap(true);
                }
                else if(parsedCmds[1].Equals("mtwt") || parsedCmds[1].Equals("memorytestwritetexture"))
                {
                    MemoryTest.instance.showTexture(parsedCmds[2]);
                }
                else if(parsedCmds[1].Equals("ttsa") || parsedCmds[1].Equals("texturetestshowall"))
                {
                    TextureTest.instance.showAll();
                }
                else if(parsedCmds[1].Equals("foodForm"))
                {
                    FoodsStackForm.show(1736635715u, delegate(FoodsStackForm form)
                    {
                        UnityEngine.Debug.LogWarning("OLOLO");
                    });
                }
                else if(parsedCmds[1].Equals("raid"))
                {
                    // A missing or unparsable enemy id leaves it at 0 before the raid helper is
                    // called.
                    ulong enemyId = 0;
                    if(parsedCmds.Count() > 2) ulong.TryParse(parsedCmds[2], out enemyId);
                    Castle.CastleHelper.raidEnemyCastle(enemyId, true);
                }
                else if (parsedCmds[1].Equals("addfriend"))
                {
                    // The id is parsed as ulong and narrowed to uint for the request. A result of
                    // 1 triggers a friends list reload.
                    ulong friendId = 0;
                    if (parsedCmds.Count() > 2) ulong.TryParse(parsedCmds[2], out friendId);
                    serverLocation.sendFriendRequest((uint)friendId, delegate(uint result, int status) 
                    {
                        if (result == 1)
                        {
                            GameCore.getFriendsBarCache().RequestFriends();
                        }
                    });       
                }
                else if (parsedCmds[1].Equals("removefriend"))
                {
                    ulong friendId = 0;
                    if (parsedCmds.Count() > 2) ulong.TryParse(parsedCmds[2], out friendId);
                    serverLocation.removeInGameFriend(friendId, delegate(uint result, int status) 
                    {
                        if (result == 1)
                        {
                            GameCore.getFriendsBarCache().RequestFriends();
                        }
                    });
                }
                else if (parsedCmds[1].Equals("updatefriends"))
                {
                    GameCore.getSession().location.form.friendsPanel.RequestData();
                }
            }

            if (serverLocation != null)
            {
                serverLocation.test_ExecuteCheatCommand(theText);
            }
        }


        /// <summary>
        /// Reports the friend count to the server in the integer field of a message addressed to
        /// the invalid object id.
        /// </summary>
        public void sendFriendsCount(int count)
        {
            ObjectId addresat = ObjectId.invalidId;
            MESSAGES message = MESSAGES.FRIENDS_COUNT_CHANGE;
            sendMessage((int)message, addresat, string.Empty, count);
        }

        internal void proceedGiftResult(SharedTypes.GiftOperationResult result)
        {
            playerData.giftsManager.setGiftsState(result);
        }

        /// <summary>
        /// The friends panel is taken from the adventure form or the arena form, depending on scene
        /// mode. With no matching form the call does nothing.
        /// </summary>
        internal void updateGiftsSate()
        {
            FriendsWidget friendsWigd = null;
            if (SceneMode.Adventure == sceneMode && null != location && null != location.form)
            {
                friendsWigd = location.form.friendsPanel;
            }
            else if (SceneMode.Battle == sceneMode && null != arena && null != arena.arenaForm)
            {
                friendsWigd = arena.arenaForm.friendsPanel;
            }

            if(null == friendsWigd)
            {
                return;
            }
            friendsWigd.UpdateGiftsState();
        }

        /// <summary>
        /// Uses the same panel selection as updateGiftsSate, but refreshes the friend widgets
        /// instead of gift state.
        /// </summary>
        internal void updateFriendsWidget()
        {
            FriendsWidget wgt = null;
            if (SceneMode.Adventure == sceneMode && null != location && null != location.form)
            {
                wgt = location.form.friendsPanel;
            }
            else if (SceneMode.Battle == sceneMode && null != arena && null != arena.arenaForm)
            {
                wgt = arena.arenaForm.friendsPanel;
            }

            if (null == wgt)
            {
                return;
            }
            wgt.UpdateFriendsWidgets();
        }

        internal List<ulong> getListFriendsToBattle()
        {
            FriendsBarCache f = GameCore.getFriendsBarCache();
            return f.getFriendsIds();
        }

        /// <summary>
        /// Runs when waitForFriends changes and refreshes the army selector and the invite lists.
        /// </summary>
        public void _updateWaitForFriends()
        {
            ArmySelectorForm.updateGuiState();
            ArmyInfoForm.updateInvites();
        }

        /// <summary>
        /// Returns 0 when no feature item is configured for the type, so 0 means that no item
        /// exists.
        /// </summary>
        internal uint getFeatureItem(FeatureBuyType type)
        {
            FeatureItem item = _featureItems.getFeature(type);
            if(null == item)
            {
                return 0;
            }
            return item.itemId;
        }

        /// <summary>
        /// List.Find returns null when no reward has the id.
        /// </summary>
        internal SharedTypes.ShareRewardInfo getShareRewardInfo(uint giftID)
        {
            return _shareReward.rewards.Find(delegate(SharedTypes.ShareRewardInfo item)
            { 
                return item.id == giftID;
            });
        }

        internal void inviteFriends()
        {
            inviteFriends(false);
        }

        /// <summary>
        /// Does nothing while the focused form is the arena form. Otherwise the in-game invite form
        /// is used if the social network supports user-defined invites, and the network's own
        /// invite dialog if not.
        /// </summary>
        internal void inviteFriends(bool logUserAction)
        {                           
            // разрешаем приглашать друзей на любой форме, кроме форм РПГ арены
            var focusForm = Gui.Manager.Singleton.GetFocusForm();
            var arenaForm = focusForm as ArenaForm;
            if (null == arenaForm)
            {
                SocialNetworkApi soc = GameCore.getSocialNetworkApi();
                if ((null != soc) && (soc.IsSupportedUserDefinedInvite()))
                { 
                    Invite50FriendsForm.Show(logUserAction);
                }
                else if (null != soc)
                {
                    soc.InviteFriends();   
                }
            }
        }

        /// <summary>
        /// Runs every second. timeLeft is the premium expiry minus current Unix time. The first
        /// offer fires between the second and third remind times; the second fires below the third.
        /// Suppose the limits are 86400 and 3600. At 50000 seconds left with no offer shown, it
        /// fires and the count becomes 1. At 3000 seconds left it fires again and the count becomes
        /// 2. Nothing fires after that, even once expired.
        /// </summary>
        private void _premiumLicenseStateCheck()
        {
            if (playerData != null && playerData.description != null && playerData.description.licenses != null)
            {
                GlobalImpact premiumImpactLicense = PremiumLicenseHelper.FindPremium();
                if (premiumImpactLicense != null)
                {
                    //Check if premium license is about to expire
                    int timeLeft = premiumImpactLicense.expDateTime - TimeManager.getUnixTime();
                    bool premiumOfferTrigger = (((timeLeft < baseCoefficients.premiumLicenseOfferSecondRemindTime) && (timeLeft > baseCoefficients.premiumLicenseOfferThirdRemindTime) && (_PremiumLicenseOffersCount < 1)) || 
                                                 ((timeLeft < baseCoefficients.premiumLicenseOfferThirdRemindTime) && (_PremiumLicenseOffersCount < 2)));
                    if (premiumOfferTrigger)
                    {
                        // The count is increased even when an offer task is already queued, so a
                        // pending offer still uses up one of the two reminders.
                        if (!(hasTaskOfType<ShowPremiumLicenseOfferTask>(false)))
                            addTask(new ShowPremiumLicenseOfferTask(PremiumLicenseShop.Item.Grade.Bronze));
                        ++_PremiumLicenseOffersCount;
                    }
                }
            }
        }

        /// <summary>
        /// Static, so the reminder count survives across session instances in the same process and
        /// limits offers per process run.
        /// </summary>
        private static uint _PremiumLicenseOffersCount = 0;

        /// <summary>
        /// NO_WAITING makes waitingForStartBattle false. The other values choose which waiting form
        /// setWaitingForStartBattleShowForm opens.
        /// </summary>
        public enum WaitBattleState
        {
            NO_WAITING                                              = 0,
            WAIT_PVE                                                = 1,
            WAIT_PVP_FRIEND                                         = 2,
            WAIT_PVP_RANKED                                         = 3,
            WAIT_APVP                                               = 4
        }
	}

}
