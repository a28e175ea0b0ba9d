using System;
using System.Collections.Generic;
using Common.Logger;
using DataStructs;
using Shared.GlobalImpacts;
using SharedTypes;
using ZENRAVIA.Server.Times;
using GlobalImpactDescription = SharedTypes.GlobalImpacts.GlobalImpactDescription;

namespace Logic
{
    /// <summary>
    /// Состояние игрока, которое присылает сервер, и менеджеры его частей: описание героя, магазин, клан,
    /// друзья, подземелья, подарки, замок; квесты, видимость и активность узлов карты, состояния актёров,
    /// медали доблести, армии и магазины узлов текущей локации. LogicSession держит его в playerData.
    ///
    /// Узел карты во всей игре задаётся глобальным id: старшие 16 бит - id локации, младшие - uid узла в ней
    /// (getGlobalNodeId, getLocationId, getNodeId).
    /// </summary>
    public class PlayerPersistentData
    {
        private static readonly Logger _log = Logger.get(typeof(PlayerPersistentData));

        private const int NODE_ID_BITS = 16;
        private const uint NODE_ID_MASK = (1u << NODE_ID_BITS) - 1;

        private readonly LogicSession _session;

        private readonly List<ActiveQuestDescription> _activeQuests = new List<ActiveQuestDescription>();
        private readonly List<ArchiveQuest> _historyQuests = new List<ArchiveQuest>();

        private readonly HashSet<uint> _visibleNodes = new HashSet<uint>();
        private readonly HashSet<uint> _activeNodes = new HashSet<uint>();
        private readonly Dictionary<uint, CFlags> _disabledNodes = new Dictionary<uint, CFlags>();
        private readonly Dictionary<uint, ActorLogicState> _actorStates = new Dictionary<uint, ActorLogicState>();

        private readonly HashSet<uint> _valorNodes = new HashSet<uint>();
        private readonly Dictionary<uint, CountLimitPair> _valorVictories = new Dictionary<uint, CountLimitPair>();

        private readonly Dictionary<uint, List<NodeShopItemDescription>> _nodeShops = new Dictionary<uint, List<NodeShopItemDescription>>();

        /// <summary>Существа по расам: раса -> тир -> место в ряду -> uid существа (fillUnitsStoreInfo).</summary>
        private readonly Dictionary<int, Dictionary<int, Dictionary<int, uint>>> _unitsStoreInfo = new Dictionary<int, Dictionary<int, Dictionary<int, uint>>>();

        public PlayerPersistentData(LogicSession session)
        {
            _session = session;
            itemsForCredits = new ItemForCreditList2();
            activeArmies = new List<NodeArmyDescription>();
            dungeonArmies = new List<NodeArmyDescription>();
            inventoryHelper = new InventoryHelper(session);
            friendshipManager = new FriendshipManager(session);
            dungeonManager = new DungeonManager(session);
            giftsManager = new GiftsManager(session);
            castleAttackLogManager = new CastleAttackLogManager(session);
            customSettings = new CustomSettings(session);
        }

        #region parts

        /// <summary>Описание героя (последнее, что прислал сервер).</summary>
        public HeroDescription description { get; set; }

        /// <summary>Лоты магазина за кристаллы.</summary>
        public ItemForCreditList2 itemsForCredits { get; private set; }

        /// <summary>Клан героя; null - героя нет в клане.</summary>
        public ClanDescription clanDescription { get; set; }

        /// <summary>Замок героя; null, пока сервер его не прислал.</summary>
        public HeroCastleData castle { get; private set; }

        public InventoryHelper inventoryHelper { get; private set; }
        public FriendshipManager friendshipManager { get; private set; }
        public DungeonManager dungeonManager { get; private set; }
        public GiftsManager giftsManager { get; private set; }
        public CastleAttackLogManager castleAttackLogManager { get; private set; }
        public CustomSettings customSettings { get; private set; }

        /// <summary>Открыты ли герою существа всех тиров (флаг сервера; иначе тиры открываются по уровню).</summary>
        public bool isAllTiers { get; set; }

        /// <summary>Армии узлов текущей локации и армии подземелий.</summary>
        public List<NodeArmyDescription> activeArmies { get; private set; }
        public List<NodeArmyDescription> dungeonArmies { get; private set; }

        public void setItemsForCredits(ItemForCreditList2 info)
        {
            itemsForCredits = info ?? new ItemForCreditList2();
        }

        /// <summary>Замок героя целиком (при входе в игру).</summary>
        public void initCastleData(HeroCastleData data)
        {
            castle = data;
            _session.raiseCastleUpdatedEvent();
        }

        public void updateCastleData(CastleData data)
        {
            if (castle == null)
            {
                castle = new HeroCastleData();
            }
            castle.castle = data;
            _session.raiseCastleUpdatedEvent();
        }

        /// <summary>Журнал нападений на замок (событие сервера) - менеджеру сообщений о нападениях.</summary>
        public void updateCastleAttackLogData(HeroCastleAttackLog log)
        {
            castleAttackLogManager.setAttackLog(log);
        }

        /// <summary>Есть ли у героя лицензия этого типа, и не истекла ли она.</summary>
        public bool checkLicense(GlobalImpactsIds licenseType)
        {
            if (description == null)
            {
                return false;
            }
            GlobalImpactDescription license;
            if (!GlobalImpactDescription.licenseIsPresent(description.licenses, licenseType, out license))
            {
                return false;
            }
            GlobalImpactsCollection impacts = GlobalImpactsCollection.the;
            GlobalImpactBase impact = impacts != null ? impacts.getGlobalImpact(license.impactId) : null;
            bool isTimeLimited = impact == null || impact.isTimeLimited;
            return !isTimeLimited || license.expDateTime > TimeManager.getUnixTime();
        }

        #endregion

        #region hero description

        /// <summary>
        /// Инвентарь в описании героя есть всегда (пустой, если сервер его не прислал); подписчики на изменение
        /// инвентаря узнают о новом описании.
        /// </summary>
        public void checkInventoryFulfill()
        {
            if (description != null && description.inventory == null)
            {
                description.inventory = new InventoryDescription();
            }
            inventoryHelper.raiseInventoryUpdatedEvent();
        }

        /// <summary>Активная армия и гарнизон в описании героя есть всегда.</summary>
        public void checkArmyFulfill()
        {
            if (description == null)
            {
                return;
            }
            if (description.activeArmyDescription == null)
            {
                description.activeArmyDescription = new ArmyDescription();
            }
            if (description.garrisonArmyDescription == null)
            {
                description.garrisonArmyDescription = new ArmyDescription();
            }
        }

        /// <summary>Книга заклинаний в описании героя есть всегда.</summary>
        public void checkSpellbookFulfill()
        {
            if (description != null && description.spellbook == null)
            {
                description.spellbook = new SpellbookDescription();
            }
        }

        #endregion

        #region units store

        /// <summary>Раскладывает известных существ (не удалённых из игры) по расам и тирам, по возрастанию uid.</summary>
        public void fillUnitsStoreInfo()
        {
            _unitsStoreInfo.Clear();
            List<ArmyUnit> units = new List<ArmyUnit>(ArmyUnit.allUnits);
            units.Sort((lhs, rhs) => lhs.uid.CompareTo(rhs.uid));
            foreach (ArmyUnit unit in units)
            {
                if (unit.deleted)
                {
                    continue;
                }
                Dictionary<int, Dictionary<int, uint>> race;
                if (!_unitsStoreInfo.TryGetValue((int)unit.race, out race))
                {
                    race = new Dictionary<int, Dictionary<int, uint>>();
                    _unitsStoreInfo.Add((int)unit.race, race);
                }
                Dictionary<int, uint> tier;
                if (!race.TryGetValue((int)unit.tier, out tier))
                {
                    tier = new Dictionary<int, uint>();
                    race.Add((int)unit.tier, tier);
                }
                tier.Add(tier.Count, unit.uid);
            }
        }

        /// <summary>Расы, у которых есть существа.</summary>
        public List<int> getUnitRaces()
        {
            return new List<int>(_unitsStoreInfo.Keys);
        }

        /// <summary>Существа расы: тир -> место в ряду -> uid; null, если таких нет.</summary>
        public Dictionary<int, Dictionary<int, uint>> getRaceStoreData(int race)
        {
            Dictionary<int, Dictionary<int, uint>> result;
            return _unitsStoreInfo.TryGetValue(race, out result) ? result : null;
        }

        #endregion

        #region quests

        public void initQuestsData(QuestsInitData data)
        {
            _activeQuests.Clear();
            _historyQuests.Clear();
            if (data == null)
            {
                return;
            }
            if (data.questsActive != null)
            {
                _activeQuests.AddRange(data.questsActive);
            }
            if (data.questsHistory != null)
            {
                _historyQuests.AddRange(data.questsHistory);
            }
        }

        public void addNewQuest(ActiveQuestDescription quest)
        {
            if (quest == null)
            {
                return;
            }
            _activeQuests.RemoveAll(q => q != null && q.UID == quest.UID);
            _activeQuests.Add(quest);
        }

        /// <summary>Заменяет активный квест новым состоянием (или добавляет, если его не было).</summary>
        public void updateQuest(ActiveQuestDescription quest)
        {
            if (quest == null)
            {
                return;
            }
            int index = _activeQuests.FindIndex(q => q != null && q.UID == quest.UID);
            if (index < 0)
            {
                _log.Warn("PlayerPersistentData.updateQuest(): quest {0} is not active, added", quest.UID);
                _activeQuests.Add(quest);
            }
            else
            {
                _activeQuests[index] = quest;
            }
        }

        public void updateQuestCounter(RemoteQuestsCounterDesc counter)
        {
            if (counter == null)
            {
                return;
            }
            ActiveQuestDescription quest = getActiveQuestDesc(counter.questUID);
            if (quest == null)
            {
                _log.Warn("PlayerPersistentData.updateQuestCounter(): quest {0} is not active", counter.questUID);
                return;
            }
            quest.updateCounter(counter);
        }

        /// <summary>Завершённый квест уходит из активных в историю.</summary>
        public void addHistoryQuest(ArchiveQuest quest)
        {
            if (quest == null)
            {
                return;
            }
            _activeQuests.RemoveAll(q => q != null && q.UID == quest.UID);
            _historyQuests.RemoveAll(q => q != null && q.UID == quest.UID);
            _historyQuests.Add(quest);
        }

        public ActiveQuestDescription getActiveQuestDesc(uint questUid)
        {
            return _activeQuests.Find(q => q != null && q.UID == questUid);
        }

        public ArchiveQuest getHistoryQuestDesc(uint questUid)
        {
            return _historyQuests.Find(q => q != null && q.UID == questUid);
        }

        /// <summary>Копия списка активных квестов (его можно сортировать).</summary>
        public List<ActiveQuestDescription> getActiveQuestsInfo()
        {
            return new List<ActiveQuestDescription>(_activeQuests);
        }

        public List<ArchiveQuest> getHistoryQuestsInfo()
        {
            return new List<ArchiveQuest>(_historyQuests);
        }

        public bool hasActiveQuests()
        {
            return _activeQuests.Count > 0;
        }

        #endregion

        #region map nodes

        public static uint getGlobalNodeId(uint locationId, uint nodeId)
        {
            return (locationId << NODE_ID_BITS) | (nodeId & NODE_ID_MASK);
        }

        public static uint getLocationId(uint globalNodeId)
        {
            return globalNodeId >> NODE_ID_BITS;
        }

        public static uint getNodeId(uint globalNodeId)
        {
            return globalNodeId & NODE_ID_MASK;
        }

        /// <summary>Видимые герою узлы (глобальные id); список заменяет прежний.</summary>
        public void processNodesVisibility(List<uint> nodes)
        {
            _visibleNodes.Clear();
            if (nodes != null)
            {
                _visibleNodes.UnionWith(nodes);
            }
            _session.updateNodesVisibility();
        }

        public bool isNodeVisible(uint globalNodeId)
        {
            return _visibleNodes.Contains(globalNodeId);
        }

        /// <summary>
        /// Заблокированные узлы с причинами (NodeActivityFlags) и открытые узлы (глобальные id); заменяют прежние.
        /// </summary>
        public void processNodesActivity(List<EntityFlags> nodesDisabled, List<uint> nodesActive)
        {
            _disabledNodes.Clear();
            _activeNodes.Clear();
            if (nodesDisabled != null)
            {
                foreach (EntityFlags node in nodesDisabled)
                {
                    if (node != null)
                    {
                        _disabledNodes[node.uid] = node.flags;
                    }
                }
            }
            if (nodesActive != null)
            {
                _activeNodes.UnionWith(nodesActive);
            }
            _session.updateNodesActivity();
            _session.updateGuiState();
        }

        public bool isNodeActive(uint globalNodeId)
        {
            return _activeNodes.Contains(globalNodeId) && !_disabledNodes.ContainsKey(globalNodeId);
        }

        /// <summary>Почему узел заблокирован (NodeActivityFlags); null, если не заблокирован.</summary>
        public CFlags getNodeLockFlags(uint globalNodeId)
        {
            CFlags flags;
            return _disabledNodes.TryGetValue(globalNodeId, out flags) ? flags : null;
        }

        /// <summary>Особые состояния актёров (по uid актёра); присланные заменяют прежние состояния тех же актёров.</summary>
        public void processActorStates(List<ActorLogicState> states)
        {
            if (states == null)
            {
                return;
            }
            foreach (ActorLogicState state in states)
            {
                if (state != null)
                {
                    _actorStates[state.actorUid] = state;
                }
            }
            _session.updateActorStates();
            _session.updateSubNodesStates();
        }

        public ActorLogicState getActorState(uint actorUid)
        {
            ActorLogicState state;
            return _actorStates.TryGetValue(actorUid, out state) ? state : null;
        }

        #endregion

        #region valor medals

        /// <summary>Узлы с полученной медалью доблести и счётчики побед на узлах (глобальные id).</summary>
        public void initNodeMedals(List<uint> nodes, List<CountLimitPair> nodesVictories)
        {
            _valorNodes.Clear();
            _valorVictories.Clear();
            if (nodes != null)
            {
                _valorNodes.UnionWith(nodes);
            }
            if (nodesVictories != null)
            {
                foreach (CountLimitPair victories in nodesVictories)
                {
                    if (victories != null)
                    {
                        _valorVictories[victories.nodeId] = victories;
                    }
                }
            }
        }

        public void setValorMedal(uint globalNodeId, bool isSet)
        {
            if (isSet)
            {
                _valorNodes.Add(globalNodeId);
            }
            else
            {
                _valorNodes.Remove(globalNodeId);
            }
            _session.updateNodeMedal(globalNodeId);
        }

        public void setValorMedalVictoriesCount(CountLimitPair victories)
        {
            if (victories == null)
            {
                return;
            }
            _valorVictories[victories.nodeId] = victories;
            _session.updateNodeMedal(victories.nodeId);
        }

        /// <summary>Получена ли на узле медаль доблести.</summary>
        public bool isValorNode(uint locationId, uint nodeId)
        {
            return _valorNodes.Contains(getGlobalNodeId(locationId, nodeId));
        }

        /// <summary>Победы на узле к медали доблести (count из limit); null, если на узле медали нет.</summary>
        public CountLimitPair getValorNodeVictoriesInfo(uint locationId, uint nodeId)
        {
            CountLimitPair victories;
            return _valorVictories.TryGetValue(getGlobalNodeId(locationId, nodeId), out victories) ? victories : null;
        }

        #endregion

        #region node armies and shops

        public void setActiveArmies(List<NodeArmyDescription> armies)
        {
            activeArmies = armies ?? new List<NodeArmyDescription>();
        }

        public void setDungeonArmies(List<NodeArmyDescription> armies)
        {
            dungeonArmies = armies ?? new List<NodeArmyDescription>();
        }

        /// <summary>Армия на узле (uid узла текущей локации) с id шаблона armyId, из обычных и подземельных.</summary>
        public NodeArmyDescription getNodeArmy(uint nodeId, uint armyId)
        {
            Predicate<NodeArmyDescription> match = army => army != null && army.nodeId == nodeId && army.army != null && army.army.armyId == armyId;
            return activeArmies.Find(match) ?? dungeonArmies.Find(match);
        }

        /// <summary>Магазины узлов локации; заменяют прежние магазины узлов этой локации.</summary>
        public void setNodeShopInfo(LocationNodesShopInfo info)
        {
            if (info == null || info.nodesShop == null)
            {
                return;
            }
            foreach (NodeShopInfo shop in info.nodesShop)
            {
                if (shop != null)
                {
                    _nodeShops[shop.globalNodeId] = shop.items ?? new List<NodeShopItemDescription>();
                }
            }
        }

        /// <summary>Товары магазина узла; null, если на узле нет магазина.</summary>
        public List<NodeShopItemDescription> getNodeShop(uint globalNodeId)
        {
            List<NodeShopItemDescription> items;
            return _nodeShops.TryGetValue(globalNodeId, out items) ? items : null;
        }

        #endregion
    }
}
