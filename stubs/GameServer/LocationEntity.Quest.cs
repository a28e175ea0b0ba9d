// Stand-in for the game's servers: the quests part of the location object. The actors' conversations (a
// NODE_INTERACTION with an actor, then CHAT_ANSWER), the quests' counters (a walk's arrival, a won battle: onBattleWon),
// handing a quest in for its reward, the experience and the level-ups with their awards, the valor medals (victories,
// the reward's choice: VALOR_MEDAL_REWARD_ANSWER), the nodes' locks and their keys (getUnlockNodeKeyTradeContext), and
// the cheat "win NODE ARMY" (a won battle, for the console).
using System;
using System.Collections.Generic;
using System.Globalization;
using AI;
using Gui;
using Logic;
using Protocol;
using SharedTypes;
using SharedTypes.GlobalImpacts;

namespace GameServer
{
    public sealed partial class LocationEntity
    {
        /// <summary>The answers of the actors' conversations (ChatAnswerDataDescription.answerId).</summary>
        public const uint ANSWER_ACCEPT = 1;
        public const uint ANSWER_DECLINE = 2;
        public const uint ANSWER_HAND_IN = 3;

        partial void _callQuest(short methodId, Dictionary<byte, object> pars, ref object result, ref bool done)
        {
            if (methodId == 43)
            {
                result = _unlockNodeTradeContext(u32(pars, 1));
                done = true;
            }
            else if (methodId == 30)
            {
                done = _cheatWin(text(pars, 1));
            }
        }

        partial void _messageQuest(MESSAGES message, ulong objectTo, string strData, int data, ref bool done)
        {
            uint number;
            bool isNumber = uint.TryParse(strData, NumberStyles.None, CultureInfo.InvariantCulture, out number);
            if (message == MESSAGES.NODE_INTERACTION && data == (int)RAILocation.InteractionMode.NodeShopBuy && isNumber
                && (objectTo & ObjectId.MOB_ID_FLAG) != 0)
            {
                _talk((uint)(objectTo & ~ObjectId.MOB_ID_FLAG), number);
                done = true;
            }
            else if (message == MESSAGES.CHAT_ANSWER && isNumber)
            {
                _answer(data, number);
                done = true;
            }
            else if (message == MESSAGES.VALOR_MEDAL_REWARD_ANSWER)
            {
                _chooseValorReward(data, strData);
                done = true;
            }
        }

        // ---- the actors and their conversations

        private uint _actorOf(uint questUid)
        {
            QuestRules rules = world.getQuest(questUid);
            return rules != null ? rules.quest.ActorUID : uint.MaxValue;
        }

        /// <summary>
        /// An actor on the hero's node speaks: of the quest he waits for (handing it in), else of the quest he offers
        /// (take it or not), else of the quest under way, else a greeting (onShowChat). An actor that doesn't stand
        /// where the hero stands says nothing.
        /// </summary>
        private void _talk(uint nodeUid, uint actorUid)
        {
            PlayerState p = player;
            NodeDescription node = _map.nodes.getNodeInfo(nodeUid);
            ChatDataDescription chat = null;
            int chatId = 0;
            lock (players.sync)
            {
                p.updateMove(DateTime.UtcNow);
                if (node != null && node.actors != null && node.actors.Contains(actorUid) && p.nodeId == nodeUid && !p.isMoving)
                {
                    chat = _conversation(p, actorUid);
                    chatId = p.chatId = ++p.sessionNumber;
                    p.chatQuest = chat.questUid;
                }
            }
            string args = "NODE_INTERACTION, node " + nodeUid + ", actor " + actorUid;
            if (chat == null)
            {
                log("sendMessage", args, "=> nothing: the actor doesn't stand where the hero stands");
                return;
            }
            log("sendMessage", args, "=> onShowChat(" + chat + ", " + chatId + ")");
            client.onShowChat(chat, chatId);
        }

        private ChatDataDescription _conversation(PlayerState p, uint actorUid)
        {
            ChatDataDescription chat = new ChatDataDescription();
            chat.actorUid = actorUid;
            chat.questUid = uint.MaxValue;
            chat.voice = string.Empty;
            chat.close = string.Empty;
            ActiveQuestDescription done = p.quests.Find(q => q.isComplete && _actorOf(q.UID) == actorUid);
            ActiveQuestDescription current = p.quests.Find(q => _actorOf(q.UID) == actorUid);
            List<QuestRules> offers = p.offers(world, actorUid);
            if (done != null)
            {
                chat.questUid = done.UID;
                chat.questState = (int)ActorDialogForm.ChatFormState.QuestInProgress;
                chat.header = "ADF_QuestDone";
                chat.answers.Add(_chatAnswer(ANSWER_HAND_IN, "ADF_HandIn", ActorDialogForm.ChatFormState.QuestComplete));
            }
            else if (offers.Count > 0)
            {
                chat.questUid = offers[0].uid;
                chat.questState = (int)ActorDialogForm.ChatFormState.QuestBegin;
                chat.header = offers[0].quest.DescLabel;
                chat.answers.Add(_chatAnswer(ANSWER_ACCEPT, "ADF_Accept", ActorDialogForm.ChatFormState.QuestAccept));
                chat.answers.Add(_chatAnswer(ANSWER_DECLINE, "ADF_Decline", ActorDialogForm.ChatFormState.QuestDecline));
            }
            else
            {
                chat.questUid = current != null ? current.UID : uint.MaxValue;
                chat.questState = (int)(current != null ? ActorDialogForm.ChatFormState.QuestInProgress : ActorDialogForm.ChatFormState.None);
                chat.header = current != null ? "ADF_QuestInProgress" : "ADF_Greeting";
                chat.close = "ADF_Close";
            }
            return chat;
        }

        private static ChatAnswerDataDescription _chatAnswer(uint id, string label, ActorDialogForm.ChatFormState state)
        {
            ChatAnswerDataDescription answer = new ChatAnswerDataDescription();
            answer.answerId = id;
            answer.answerLabel = label;
            answer.answerState = (int)state;
            return answer;
        }

        /// <summary>CHAT_ANSWER of the open conversation: take the quest offered (within the active quests' limit),
        /// turn it down, or hand in the quest done.</summary>
        private void _answer(int chatId, uint answerId)
        {
            PlayerState p = player;
            string outcome;
            ActiveQuestDescription taken = null;
            QuestRules rules;
            lock (players.sync)
            {
                bool open = chatId != 0 && chatId == p.chatId;
                rules = open ? world.getQuest(p.chatQuest) : null;
                p.chatId = 0;
                if (rules == null)
                {
                    outcome = open ? "=> nothing to answer" : "=> refused: no such conversation";
                }
                else if (answerId == ANSWER_ACCEPT && !p.offers(world, rules.quest.ActorUID).Contains(rules))
                {
                    outcome = "=> refused: quest " + rules.uid + " is not offered";
                }
                else if (answerId == ANSWER_ACCEPT && p.quests.Count >= world.maxActiveQuests)
                {
                    outcome = "=> refused: " + p.quests.Count + " quests under way already";
                }
                else if (answerId == ANSWER_ACCEPT)
                {
                    taken = rules.start(GameConnection.unixTime());
                    p.quests.Add(taken);
                    outcome = "=> quest " + rules.uid + " taken";
                }
                else if (answerId == ANSWER_HAND_IN)
                {
                    ActiveQuestDescription q = p.activeQuest(rules.uid);
                    outcome = q != null && q.isComplete ? "=> quest " + rules.uid + " handed in" : "=> refused: quest " + rules.uid + " is not done";
                    rules = q != null && q.isComplete ? rules : null;
                }
                else
                {
                    outcome = "=> quest " + rules.uid + " turned down";
                    rules = null;
                }
            }
            log("sendMessage", "CHAT_ANSWER, " + answerId + ", chat " + chatId, outcome);
            if (taken != null)
            {
                connection.log("-> onAddNewQuest(quest {0}, {1} counters)", taken.UID, taken.counters.Count);
                client.onAddNewQuest(taken);
                sendActorStates();
            }
            else if (rules != null && answerId == ANSWER_HAND_IN)
            {
                _handIn(rules);
            }
        }

        /// <summary>The quest goes to the history; its reward (gold, experience with the level-ups it brings) is given.</summary>
        private void _handIn(QuestRules rules)
        {
            PlayerState p = player;
            ArchiveQuest archive = new ArchiveQuest();
            archive.UID = rules.uid;
            archive.completed = true;
            archive.endTime = GameConnection.unixTime();
            List<PlayerRuntimeEventsData> events = new List<PlayerRuntimeEventsData>();
            events.Add(new PlayerRuntimeEventsData(EVENT_MESSAGE_TYPES.MESSAGE_TYPE_QUEST_END,
                new QuestEndMessage { questUid = rules.uid, state = (int)eQuestState.QUEST_SUCCEED }));
            events.Add(new PlayerRuntimeEventsData(EVENT_MESSAGE_TYPES.MESSAGE_TYPE_MONEY_CHANGED, new Int64DataStruct(rules.gold)));
            events.Add(new PlayerRuntimeEventsData(EVENT_MESSAGE_TYPES.MESSAGE_TYPE_EXP_CHANGED, new Int64DataStruct(rules.exp)));
            LevelUpData up;
            lock (players.sync)
            {
                p.quests.Remove(p.activeQuest(rules.uid));
                p.questHistory.Add(archive);
                p.gold += rules.gold;
                up = p.setExp(p.exp + rules.exp, world);
            }
            connection.log("-> onAddHistoryQuest(quest {0} completed)", archive.UID);
            client.onAddHistoryQuest(archive);
            addLevelUpEvents(up, events);
            connection.deliver(player, events, false);
            sendActorStates();
            if (up != null)
            {
                sendNodesActivity();
            }
            connection.sendHeroDescription();
        }

        /// <summary>setSpecificStates: what each actor of the map has for the hero (a quest done, offered, under way).</summary>
        public void sendActorStates()
        {
            List<ActorLogicState> states = new List<ActorLogicState>();
            lock (players.sync)
            {
                PlayerState p = player;
                HashSet<uint> actors = new HashSet<uint>();
                foreach (uint nodeUid in _map.graph.nodes)
                {
                    NodeDescription node = _map.nodes.getNodeInfo(nodeUid);
                    actors.UnionWith(node != null && node.actors != null ? node.actors : new List<uint>());
                }
                foreach (uint actorUid in actors)
                {
                    ActorLogicState state = new ActorLogicState();
                    state.actorUid = actorUid;
                    List<QuestRules> offers = p.offers(world, actorUid);
                    if (p.quests.Exists(q => q.isComplete && _actorOf(q.UID) == actorUid))
                    {
                        state.state = eSpecificLogicState.MobQuestCurrent;
                        state.operateImportantQuest = eImportantQuestState.QuestChangeOrEnd;
                    }
                    else if (offers.Count > 0)
                    {
                        int delta = (int)offers[0].quest.Difficulty - (int)p.level;
                        state.state = delta > world.questLevelDelta ? eSpecificLogicState.MobQuestOfferingHard
                            : delta < -(int)world.questLevelDelta ? eSpecificLogicState.MobQuestOfferingEasy : eSpecificLogicState.MobQuestOffering;
                        state.operateImportantQuest = offers[0].quest.IsPrimary() ? eImportantQuestState.QuestBegin : eImportantQuestState.Normal;
                    }
                    else if (p.quests.Exists(q => _actorOf(q.UID) == actorUid))
                    {
                        state.state = eSpecificLogicState.MobQuestCurrent;
                    }
                    states.Add(state);
                }
            }
            connection.log("-> setSpecificStates([{0}])", string.Join(", ", states.ConvertAll(s => s.actorUid + ":" + s.state + "/" + s.operateImportantQuest)));
            client.setSpecificStates(states);
        }

        // ---- the quests' counters

        /// <summary>The hero reached a node (a walk's arrival): the goals of walking there count one.</summary>
        private void _onArrivedQuest(uint nodeUid)
        {
            _count(false, nodeUid);
        }

        /// <summary>
        /// A battle won by the hero on the node (uid in this location) against the army (army_templates uid): the quests'
        /// goals of beating that army count one, and so do the victories toward the node's valor medal; the medal
        /// earned offers its reward (onSetValorMedalReward). The battle calls this when the hero wins.
        /// </summary>
        public void onBattleWon(uint nodeUid, uint armyId)
        {
            connection.log("battle won on node {0} against army {1}", nodeUid, armyId);
            _tutorialBattleWon();
            _count(true, armyId);
            uint node = _map.toGlobalNodeId(nodeUid);
            uint limit;
            NodeDescription desc = _map.nodes.getNodeInfo(nodeUid);
            if (!world.valorVictories.TryGetValue(node, out limit) || desc == null || desc.valorMedalInfo == null)
            {
                return;
            }
            CountLimitPair victories = null;
            ValorMedalReward reward = null;
            int session = 0;
            lock (players.sync)
            {
                PlayerState p = player;
                if (!p.valorMedals.Contains(node))
                {
                    uint count;
                    p.valorVictories.TryGetValue(node, out count);
                    p.valorVictories[node] = count = Math.Min(limit, count + 1);
                    victories = new CountLimitPair { nodeId = node, count = count, limit = limit };
                    if (count >= limit)
                    {
                        p.valorMedals.Add(node);
                        session = p.valorSession = ++p.sessionNumber;
                        p.valorRewardNode = node;
                        reward = new ValorMedalReward { nodId = node, count = count, money = desc.valorMedalInfo.moneyRewardForValorMedal };
                        reward.units = desc.valorMedalInfo.getRemoteUnitsReward();
                    }
                }
            }
            if (victories == null)
            {
                return;
            }
            connection.log("-> onSetValorMedalVictoriesCount(node {0}: {1} of {2})", node, victories.count, victories.limit);
            client.onSetValorMedalVictoriesCount(victories);
            if (reward != null)
            {
                connection.log("-> onSetValorMedal({0}, true), onSetValorMedalReward(money {1}, {2} creature choices, session {3})", node, reward.money, reward.units.Count, session);
                client.onSetValorMedal(node, true);
                client.onSetValorMedalReward(reward, session);
            }
        }

        private void _count(bool isArmy, uint target)
        {
            List<RemoteQuestsCounterDesc> changed = new List<RemoteQuestsCounterDesc>();
            lock (players.sync)
            {
                foreach (ActiveQuestDescription q in player.quests)
                {
                    QuestRules rules = world.getQuest(q.UID);
                    foreach (QuestGoal goal in rules != null ? rules.goals : new List<QuestGoal>())
                    {
                        QuestCounter counter = q.getCounter(goal.name);
                        if (goal.isArmy == isArmy && goal.target == target && counter != null && !counter.isDone)
                        {
                            counter.value++;
                            QuestCounter copy = new QuestCounter { name = counter.name, value = counter.value, checkValue = counter.checkValue };
                            changed.Add(new RemoteQuestsCounterDesc { questUID = q.UID, counter = copy });
                        }
                    }
                }
            }
            foreach (RemoteQuestsCounterDesc c in changed)
            {
                connection.log("-> onUpdateQuestCounter(quest {0}, {1} = {2} of {3})", c.questUID, c.counter.name, c.counter.value, c.counter.checkValue);
                client.onUpdateQuestCounter(c);
            }
            if (changed.Count > 0)
            {
                sendActorStates();
            }
        }

        /// <summary>"win NODE ARMY" (the console): the hero won a battle on that node against that army.</summary>
        private bool _cheatWin(string command)
        {
            string[] words = (command ?? string.Empty).Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            int at = Array.FindIndex(words, w => w.TrimStart('/').ToLowerInvariant() == "win");
            uint node, army;
            if (at < 0 || at + 2 >= words.Length || !uint.TryParse(words[at + 1], out node) || !uint.TryParse(words[at + 2], out army))
            {
                return false;
            }
            log("test_ExecuteCheatCommand", "\"" + command + "\"", "=> a battle won");
            onBattleWon(node, army);
            return true;
        }

        // ---- experience, level-ups and awards

        /// <summary>
        /// The events of the levels crossed: the level-up (LevelUpForm), and for each level that data/achievements.xml
        /// lists as an award of its kind (AchievementIds.LvlUp), that award.
        /// </summary>
        public void addLevelUpEvents(LevelUpData up, List<PlayerRuntimeEventsData> events)
        {
            if (up == null)
            {
                return;
            }
            events.Add(new PlayerRuntimeEventsData(EVENT_MESSAGE_TYPES.MESSAGE_TYPE_HERO_LEVELUP, up));
            for (int level = up.level - up.levelDiff + 1; level <= up.level; ++level)
            {
                short id = (short)((int)AchievementIds.LvlUp * 100 + level);
                if (world.achievements.achievements.Exists(a => a.matches(new AchievementId(id))))
                {
                    events.Add(new PlayerRuntimeEventsData(EVENT_MESSAGE_TYPES.MESSAGE_TYPE_ACHIEVEMENT, new AchievementData { id = id }));
                }
            }
        }

        /// <summary>Level-up events, then what the new level changes (the nodes it opens, the quests' difficulty).</summary>
        public void sendLevelUp(LevelUpData up)
        {
            if (up == null)
            {
                return;
            }
            List<PlayerRuntimeEventsData> events = new List<PlayerRuntimeEventsData>();
            addLevelUpEvents(up, events);
            connection.deliver(player, events, false);
            sendActorStates();
            sendNodesActivity();
        }

        // ---- valor medals

        /// <summary>initHeroNodesMedal: the medals earned and the victories toward each medal of the map.</summary>
        public void sendValorMedals()
        {
            List<uint> medals = new List<uint>();
            List<CountLimitPair> victories = new List<CountLimitPair>();
            lock (players.sync)
            {
                foreach (KeyValuePair<uint, uint> v in world.valorVictories)
                {
                    if (PlayerPersistentData.getLocationId(v.Key) != (uint)_map.locationId)
                    {
                        continue;
                    }
                    uint count;
                    player.valorVictories.TryGetValue(v.Key, out count);
                    victories.Add(new CountLimitPair { nodeId = v.Key, count = count, limit = v.Value });
                    if (player.valorMedals.Contains(v.Key))
                    {
                        medals.Add(v.Key);
                    }
                }
            }
            connection.log("-> initHeroNodesMedal([{0}], [{1}])", string.Join(",", medals), string.Join(", ", victories.ConvertAll(v => v.nodeId + ":" + v.count + "/" + v.limit)));
            client.initHeroNodesMedal(medals, victories);
        }

        /// <summary>VALOR_MEDAL_REWARD_ANSWER (the reward's session, the creature chosen): the medal's gold and the chosen creatures.</summary>
        private void _chooseValorReward(int session, string choice)
        {
            PlayerState p = player;
            int index;
            if (!int.TryParse(choice, NumberStyles.Integer, CultureInfo.InvariantCulture, out index))
            {
                index = -1;
            }
            string outcome;
            long money = 0;
            lock (players.sync)
            {
                NodeDescription node = session != 0 && session == p.valorSession ? _map.nodes.getNodeInfo(PlayerPersistentData.getNodeId(p.valorRewardNode)) : null;
                if (node == null || node.valorMedalInfo == null)
                {
                    outcome = "=> refused: no such reward";
                }
                else
                {
                    p.valorSession = 0;
                    money = node.valorMedalInfo.moneyRewardForValorMedal;
                    p.gold += money;
                    outcome = "=> " + money + " gold";
                    List<ValorMedalReward.RewardUnit> units = node.valorMedalInfo.getRemoteUnitsReward();
                    if (index >= 0 && index < units.Count)
                    {
                        p.giveCreatures(units[index].uid, units[index].count);
                        outcome += " and creature " + units[index].uid + " x" + units[index].count;
                    }
                }
            }
            log("sendMessage", "VALOR_MEDAL_REWARD_ANSWER, \"" + choice + "\", session " + session, outcome);
            if (money > 0)
            {
                connection.deliver(player, EVENT_MESSAGE_TYPES.MESSAGE_TYPE_MONEY_CHANGED, new Int64DataStruct(money), false);
                connection.sendHeroDescription();
            }
        }

        // ---- locked nodes

        /// <summary>setHeroNodesActivity: the map's closed nodes with why (NodeActivityFlags), and the open ones (global ids).</summary>
        public void sendNodesActivity()
        {
            List<EntityFlags> closed = new List<EntityFlags>();
            List<uint> open = new List<uint>();
            lock (players.sync)
            {
                foreach (uint uid in _map.graph.nodes)
                {
                    uint global = _map.toGlobalNodeId(uid);
                    uint flags = player.nodeLockFlags(_map.nodes.getNodeInfo(uid), global);
                    if (flags != 0)
                    {
                        EntityFlags f = new EntityFlags();
                        f.uid = global;
                        f.flags.Set(flags);
                        closed.Add(f);
                    }
                    else
                    {
                        open.Add(global);
                    }
                }
            }
            connection.log("-> setHeroNodesActivity(closed [{0}], open [{1}])", string.Join(", ", closed.ConvertAll(f => f.uid + ":" + f.flags.Flags)), string.Join(",", open));
            client.setHeroNodesActivity(closed, open);
        }

        /// <summary>
        /// getUnlockNodeKeyTradeContext(global node id): a trade context for the key of a closed node that its key opens,
        /// at the mall's price of the key item; paying opens the node ("" when there is nothing to buy).
        /// </summary>
        private string _unlockNodeTradeContext(uint globalNodeId)
        {
            PlayerState p = player;
            uint nodeUid = _map.toLocalNodeId(globalNodeId);
            NodeDescription node = PlayerPersistentData.getLocationId(globalNodeId) == (uint)_map.locationId ? _map.nodes.getNodeInfo(nodeUid) : null;
            uint flags;
            lock (players.sync)
            {
                flags = node != null ? p.nodeLockFlags(node, globalNodeId) : 0;
            }
            TradeOffer offer = node != null && node.activityInfo.canBuyUnlock && (flags & NodeActivityFlags.LOCK_CAN_BUY_UNLOCK) != 0
                ? mallOffer(node.activityInfo.unlockItemId, int.MinValue) : null;
            string context = string.Empty;
            if (offer != null)
            {
                offer.what = "the key of node " + nodeUid;
                offer.apply = count => p.unlockedNodes.Add(globalNodeId);
                offer.notify = sendNodesActivity;
                context = openTrade(offer);
            }
            log("getUnlockNodeKeyTradeContext", globalNodeId.ToString(), offer != null
                ? "=> \"" + context + "\" (" + offer.price + " " + offer.currency + ")" : "=> \"\": no key to buy for node " + nodeUid);
            return context;
        }
    }
}
