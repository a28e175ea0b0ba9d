// Stand-in for the game's servers: friends, gifts, mail, chat and the stored events of a player. An event for another
// player goes to his connection when he is online, else waits in his state until he enters (onPopStoredEvents).
using System;
using System.Collections.Generic;
using Network.Core.BinSaver;
using Network.Core.RClasses;
using Protocol;
using SharedTypes;
using ZENRAVIA.Server.ChatServer;
using ZENRAVIAClient.UnityClient;

namespace GameServer
{
    public sealed partial class GameConnection
    {
        /// <summary>The room of the location's chat, where every player is (the "World" channel).</summary>
        public const long WORLD_ROOM_ID = 1;
        /// <summary>The rooms of the clans' chats: this and the clan's id.</summary>
        public const long CLAN_ROOMS = 1L << 32;

        private RIChatClient _chat;
        private readonly Dictionary<long, RIChatRoomForClient> _rooms = new Dictionary<long, RIChatRoomForClient>();
        /// <summary>The room of his clan's chat that he is in (0: none).</summary>
        private long _clanRoom;

        /// <summary>Entering: the gifts he may still send today, the events kept for him, the friends he invited, the chat.</summary>
        partial void _enterSocial()
        {
            sendGiftState(new GiftOperationResult { operationResult = (int)GiftOperationError.UpdatePlayersGiftState });
            List<PlayerRuntimeEventsData> stored;
            lock (_server.players.sync)
            {
                stored = new List<PlayerRuntimeEventsData>(player.storedEvents);
                player.storedEvents.Clear();
            }
            if (stored.Count > 0)
            {
                _popStoredEvents(stored, false);
            }
            List<string> invites;
            lock (_server.players.sync)
            {
                invites = new List<string>(player.invitedFriends);
            }
            log("-> OnSetInvites([{0}])", string.Join(", ", invites));
            client.OnSetInvites(invites);
            sendDungeons();
            log("-> getChatClient()");
            client.getChatClient(_onChatClient);
        }

        private void _onChatClient(RIChatClient chat, int status)
        {
            if (chat == null || status != Network.Core.Consts.S_CALLBACK)
            {
                log("<- getChatClient failed with status {0}: no chat", status);
                return;
            }
            _chat = chat;
            log("<- getChatClient => the chat client; -> setChatRoom(GLOBAL_CHAT_ROOM, {0})", WORLD_ROOM_ID);
            _chat.setChatRoom((byte)ChatRoomTypes.GLOBAL_CHAT_ROOM, WORLD_ROOM_ID, openRoom(WORLD_ROOM_ID));
            lock (_server.players.sync)
            {
                clanRoom(world.clans.ofHero(player.heroId));
            }
            _playLoginEvents();
        }

        /// <summary>The room's object for this client (one per room id).</summary>
        public RIChatRoomForClient openRoom(long roomId)
        {
            RIChatRoomForClient room;
            if (!_rooms.TryGetValue(roomId, out room))
            {
                room = _publish<RIChatRoomForClient>(new ChatRoomEntity(this, roomId));
                _rooms[roomId] = room;
            }
            return room;
        }

        /// <summary>A clan's member is in its room (CLAN_CHAT_ROOM) and leaves it with the clan (clan null), once the chat client is there.</summary>
        public void clanRoom(ClanDescription clan)
        {
            long roomId = clan != null ? CLAN_ROOMS + (long)clan.clanId : 0;
            if (_chat == null || roomId == _clanRoom)
            {
                return;
            }
            if (_clanRoom != 0)
            {
                log("-> setChatRoom(CLAN_CHAT_ROOM, {0}, none): out of the clan", _clanRoom);
                _chat.setChatRoom((byte)ChatRoomTypes.CLAN_CHAT_ROOM, _clanRoom, null);
            }
            _clanRoom = roomId;
            if (roomId != 0)
            {
                log("-> setChatRoom(CLAN_CHAT_ROOM, {0}): the room of {1}", roomId, clan.name);
                _chat.setChatRoom((byte)ChatRoomTypes.CLAN_CHAT_ROOM, roomId, openRoom(roomId));
            }
        }

        /// <summary>A line of the sender in a room of this client.</summary>
        public void chatLine(ChatRoomTypes type, long roomId, PlayerState sender, string text)
        {
            if (_chat == null)
            {
                log("no chat client: the line of {0} is lost", sender);
                return;
            }
            ChatMessage message = new ChatMessage();
            lock (_server.players.sync)
            {
                message.clientId = sender.clientId;
                message.heroId = sender.heroId;
                message.nick = sender.name;
                message.gmLevel = sender.gmLevel;
                message.text = text;
            }
            log("-> onChatMsg({0}, {1}, {2}: \"{3}\")", type, roomId, sender, text);
            _chat.onChatMsg((byte)type, roomId, StructSerializer.toArray(ref message));
        }

        /// <summary>Opens the private room of the two players in this client (with the other's name).</summary>
        public long openPrivateChat(PlayerState other)
        {
            long a = Math.Min(player.clientId, other.clientId), b = Math.Max(player.clientId, other.clientId);
            long roomId = (a << 32) | b;
            if (_chat != null && !_rooms.ContainsKey(roomId))
            {
                PrivateChatParams pars = new PrivateChatParams();
                pars.clientId = other.clientId;
                pars.chatRoomId = roomId;
                pars.playerName = other.name;
                log("-> setChatRoom(PRIVATE_CHAT_ROOM, {0}), setPrivateChatRoomParams({1})", roomId, other);
                _chat.setChatRoom((byte)ChatRoomTypes.PRIVATE_CHAT_ROOM, roomId, openRoom(roomId));
                _chat.setPrivateChatRoomParams(pars);
            }
            return roomId;
        }

        // ---- stored events

        /// <summary>An event for the target: sent now if he is online (with his description first), else kept.</summary>
        public void deliver(PlayerState target, EVENT_MESSAGE_TYPES type, IDataStruct data, bool describe)
        {
            deliver(target, new List<PlayerRuntimeEventsData> { new PlayerRuntimeEventsData(type, data) }, describe);
        }

        /// <summary>Events for the target, in one list: sent now if he is online (with his description first), else kept.</summary>
        public void deliver(PlayerState target, List<PlayerRuntimeEventsData> events, bool describe)
        {
            int now = unixTime();
            events.ForEach(e => e.time = now);
            GameConnection online;
            lock (_server.players.sync)
            {
                online = target.connection;
                if (online == null)
                {
                    target.storedEvents.AddRange(events);
                }
            }
            if (online == null)
            {
                log("{0} is offline: {1} kept for him", target, string.Join(", ", events));
                return;
            }
            if (online == this)
            {
                // this connection's own calls and steps hold its lock: in order, at once
                _popStoredEvents(events, describe);
                return;
            }
            online.later(0, () => online._popStoredEvents(events, describe));
        }

        private void _popStoredEvents(List<PlayerRuntimeEventsData> events, bool describe)
        {
            if (describe)
            {
                sendHeroDescription();
            }
            PlayerRuntimeEventsDataList list = new PlayerRuntimeEventsDataList();
            list.events.AddRange(events);
            log("-> onPopStoredEvents([{0}])", string.Join(", ", events));
            client.onPopStoredEvents(list);
        }

        // ---- friends

        /// <summary>
        /// A friendship request of one player to another: 1 when it reached him (or his auto-reject refused it at
        /// once); 0 for no such player, himself, a friend already or a request already waiting.
        /// </summary>
        public uint requestFriendship(PlayerState from, PlayerState to)
        {
            bool refused = false;
            lock (_server.players.sync)
            {
                if (to == null || to == from || to.isNpc || from.friends.Contains(to.heroId)
                    || to.friendshipRequests.Exists(r => r.fromPlayer == from.heroId))
                {
                    return 0;
                }
                refused = to.autoRejectFriendshipRequests;
                if (!refused)
                {
                    to.friendshipRequests.Add(new FriendshipRequestInfo { fromPlayer = from.heroId, time = (uint)unixTime() });
                }
            }
            log("friendship request of {0} to {1}{2}", from, to, refused ? ": refused by his auto-reject" : string.Empty);
            if (refused)
            {
                deliver(from, EVENT_MESSAGE_TYPES.MESSAGE_TYPE_FRIENDSHIP_REJECTED, new HeroFriendshipRejected { rejectedClient = to.clientId }, false);
            }
            else
            {
                deliver(to, EVENT_MESSAGE_TYPES.MESSAGE_TYPE_FRIENDSHIP_REQUEST, new HeroFriendshipRequest { fromPlayer = from.heroId }, true);
            }
            return 1;
        }

        /// <summary>This player's answer to the request of the sender: false when there is no such request.</summary>
        public bool answerFriendship(ulong senderHeroId, bool accept)
        {
            PlayerState sender = _server.players.byHeroId(senderHeroId);
            lock (_server.players.sync)
            {
                if (player.friendshipRequests.RemoveAll(r => r.fromPlayer == senderHeroId) == 0)
                {
                    return false;
                }
                if (accept && sender != null && !player.friends.Contains(sender.heroId))
                {
                    player.friends.Add(sender.heroId);
                    sender.friends.Add(player.heroId);
                }
            }
            if (sender == null)
            {
                return true;
            }
            if (accept)
            {
                deliver(sender, EVENT_MESSAGE_TYPES.MESSAGE_TYPE_FRIENDSHIP_ACCEPTED, new HeroFriendshipAccepted { acceptedClient = player.clientId }, true);
                deliver(player, EVENT_MESSAGE_TYPES.MESSAGE_TYPE_FRIENDSHIP_ACCEPT, new HeroFriendshipAccept { acceptedClient = sender.clientId }, false);
            }
            else
            {
                deliver(sender, EVENT_MESSAGE_TYPES.MESSAGE_TYPE_FRIENDSHIP_REJECTED, new HeroFriendshipRejected { rejectedClient = player.clientId }, false);
            }
            return true;
        }

        // ---- gifts

        /// <summary>A friend's gift (the gift item of the world), with the sender's daily limits.</summary>
        public GiftOperationResult sendGift(PlayerState from, int toClientId)
        {
            PlayerState to = _server.players.byClientId(toClientId);
            GiftOperationResult result = new GiftOperationResult();
            result.giftToPlayer = toClientId;
            result.dateTime = (uint)unixTime();
            result.itemId = world.giftItemId;
            GiftOperationError error;
            lock (_server.players.sync)
            {
                List<int> today = from.giftsOfToday();
                if (to == from)
                {
                    error = GiftOperationError.CannotSendToHimself;
                }
                else if (to == null || to.isNpc)
                {
                    error = GiftOperationError.GiftInternalServerError;
                }
                else if (today.Contains(toClientId))
                {
                    error = GiftOperationError.GiftToPlayerAlreadySended;
                }
                else if (today.Count >= World.GIFTS_PER_DAY)
                {
                    error = GiftOperationError.MaxGiftsPerDayExceeded;
                }
                else if (world.giftItemId == 0)
                {
                    error = GiftOperationError.GiftNotFoundForPlayerLevel;
                }
                else
                {
                    error = GiftOperationError.AllOk;
                    today.Add(toClientId);
                }
                result.operationResult = (int)error;
            }
            log("gift of {0} to {1}: {2}", from, to != null ? to.ToString() : toClientId.ToString(), error);
            if (error == GiftOperationError.AllOk)
            {
                giveGift(from, to, result.itemId);
            }
            return result;
        }

        /// <summary>Puts the gift in the receiver's mail (his description's gifts) and tells him.</summary>
        public void giveGift(PlayerState from, PlayerState to, uint itemId)
        {
            PlayerGiftInfo gift = new PlayerGiftInfo();
            gift.fromPlayer = (ulong)from.clientId;
            gift.itemId = itemId;
            gift.time = (uint)unixTime();
            lock (_server.players.sync)
            {
                to.gifts.Add(gift);
            }
            GiftFromPlayer data = new GiftFromPlayer();
            data.giftFrom = gift.fromPlayer;
            data.itemId = itemId;
            deliver(to, EVENT_MESSAGE_TYPES.MESSAGE_TYPE_GIFT_RECEIVED, data, true);
        }

        /// <summary>OnSetGiftResult: the result of a gift, or (UpdatePlayersGiftState) what he may still send today.</summary>
        public void sendGiftState(GiftOperationResult result)
        {
            lock (_server.players.sync)
            {
                result.maxGiftsCount = World.GIFTS_PER_DAY;
                result.giftAllPlayers = new List<int>(player.giftsOfToday());
            }
            log("-> OnSetGiftResult({0}, sent today [{1}] of {2})", (GiftOperationError)result.operationResult,
                string.Join(",", result.giftAllPlayers), result.maxGiftsCount);
            client.OnSetGiftResult(result);
        }
        // ---- what other players do, as the settings name it (GAME_SERVER_PLAYER_EVENTS)

        /// <summary>
        /// After each entering, the events of World.loginEvents, in turn: friend_request:NAME, gift:NAME,
        /// castle_attack:NAME:won|lost[:GOLD], collection:NAME:ITEM, collection_answer:NAME, dungeon_request:NAME,
        /// battle_invite:NAME, chat:NAME:TEXT, private_chat:NAME:TEXT, popup:TEXT.
        /// NAME is a player of the server (a new hero of the game data the first time, a Dalvetra user "al" + client id).
        /// </summary>
        private void _playLoginEvents()
        {
            foreach (string[] words in world.loginEvents)
            {
                string more = words.Length > 2 ? words[2] : string.Empty;
                if (words[0] == "popup")
                {
                    StartupNotification note = new StartupNotification();
                    note.message = words[1] + (words.Length > 2 ? ":" + more : string.Empty);
                    deliver(player, EVENT_MESSAGE_TYPES.MESSAGE_TYPE_STARTUP_NOTIFICATION, note, false);
                    continue;
                }
                bool created;
                PlayerState other = _server.players.getOrCreate(words[1], null, out created);
                if (other == player)
                {
                    // what other players do: not the hero himself
                    continue;
                }
                lock (_server.players.sync)
                {
                    if (string.IsNullOrEmpty(other.socNetworkId))
                    {
                        // a player of the default network (Dalvetra), its user id his client id
                        other.socNetworkId = "al" + other.clientId;
                    }
                }
                log("event {0} of {1}{2}", words[0], other, created ? " (a new player)" : string.Empty);
                switch (words[0])
                {
                    case "friend_request":
                        requestFriendship(other, player);
                        break;
                    case "gift":
                        sendGift(other, player.clientId);
                        break;
                    case "castle_attack":
                        _castleAttacked(other, more);
                        break;
                    case "collection":
                        _collectionPartGiven(other, more);
                        break;
                    case "collection_answer":
                        _componentAsksAnswered(other);
                        break;
                    case "dungeon_request":
                        _dungeonHelpAsked(other);
                        break;
                    case "battle_invite":
                        battleInvited(other);
                        break;
                    case "chat":
                    case "private_chat":
                        if (other.isGagged)
                        {
                            log("{0} is muted: his line is not sent", other);
                        }
                        else if (words[0] == "chat")
                        {
                            chatLine(ChatRoomTypes.GLOBAL_CHAT_ROOM, WORLD_ROOM_ID, other, more);
                        }
                        else
                        {
                            chatLine(ChatRoomTypes.PRIVATE_CHAT_ROOM, openPrivateChat(other), other, more);
                        }
                        break;
                    default:
                        log("unknown event kind '{0}'", words[0]);
                        break;
                }
            }
        }

        /// <summary>"won[:GOLD]": the attacker took that gold (as much as the hero has); "lost": the castle held.</summary>
        private void _castleAttacked(PlayerState attacker, string outcome)
        {
            string[] parts = outcome.Split(':');
            bool won = parts[0] == "won";
            long gold;
            if (parts.Length < 2 || !long.TryParse(parts[1], out gold) || gold < 0)
            {
                gold = 0;
            }
            HeroCastleAttackLogItem item = new HeroCastleAttackLogItem();
            HeroCastleAttackLog attackLog = new HeroCastleAttackLog();
            lock (_server.players.sync)
            {
                gold = won ? Math.Min(gold, player.gold) : 0;
                player.gold -= gold;
                item.logId = Guid.NewGuid().ToString("N");
                item.aggressorHeroId = attacker.heroId;
                item.time = unixTime();
                item.isWin = !won;
                if (gold > 0)
                {
                    item.changedResource.Add(new CastleResource { resourceType = CastleStructureResource.Gold, count = (int)-gold });
                }
                player.castleLog.Insert(0, item);
                attackLog.items.AddRange(player.castleLog);
            }
            deliver(player, EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CASTLE_ATTACK_LOG_UPDATE_DATA, attackLog, gold > 0);
            deliver(player, EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CASTLE_ATTACK_LOG_NEW_MESSAGE, item, false);
        }

        /// <summary>"ITEM": the other player gives that part of a collection: it goes to the hero's bag.</summary>
        private void _collectionPartGiven(PlayerState giver, string item)
        {
            uint itemId;
            if (!uint.TryParse(item, out itemId) || !world.itemIds.Contains(itemId))
            {
                log("collection: no item '{0}' in the data", item);
                return;
            }
            _collectionPartGiven(giver, itemId, -1);
        }

        /// <summary>The giver's part of a collection (of that template, -1: none named) goes to the hero's bag.</summary>
        private void _collectionPartGiven(PlayerState giver, uint itemId, int templateId)
        {
            lock (_server.players.sync)
            {
                player.giveItem(itemId, 1);
            }
            AskCollectionItemData data = new AskCollectionItemData();
            data.itemId = itemId;
            data.collectionTemplateId = templateId;
            data.clientId = giver.clientId;
            deliver(player, EVENT_MESSAGE_TYPES.MESSAGE_TYPE_COLLECTION_COMPONENT_GIVE_ITEM, data, true);
        }

        /// <summary>
        /// The friend answers the hero's asks for a component that reached him (the wall post of the workshop's Ask,
        /// LocationEntity._askComponent), once each: the part goes to the hero's bag, named as the friend's
        /// (MESSAGE_TYPE_COLLECTION_COMPONENT_GIVE_ITEM), and the friend gets giveCollectionItem_RewardItemId of
        /// rpg_params in his bag (MESSAGE_TYPE_COLLECTION_COMPONENT_REWARD_FOR_HELP, his first click on the link).
        /// </summary>
        private void _componentAsksAnswered(PlayerState friend)
        {
            List<PlayerState.ComponentAsk> asks;
            uint reward = world.coefficients.giveCollectionItem_RewardItemId;
            lock (_server.players.sync)
            {
                asks = player.componentAsks.FindAll(a => a.friends.Remove(friend));
            }
            if (asks.Count == 0)
            {
                log("collection_answer: {0} has no ask of the hero to answer", friend);
            }
            foreach (PlayerState.ComponentAsk ask in asks)
            {
                log("collection_answer: {0} answers ask {1} (item {2}): his reward item {3}", friend, ask.id, ask.itemId, reward);
                _collectionPartGiven(friend, ask.itemId, ask.templateId);
                lock (_server.players.sync)
                {
                    friend.giveItem(reward, 1);
                }
                AcceptCollectionItemData helped = new AcceptCollectionItemData();
                helped.askData.itemId = ask.itemId;
                helped.askData.collectionTemplateId = ask.templateId;
                helped.askData.clientId = player.clientId;
                helped.eventType = ExternalLinkEventType.FirstClick;
                deliver(friend, EVENT_MESSAGE_TYPES.MESSAGE_TYPE_COLLECTION_COMPONENT_REWARD_FOR_HELP, helped, true);
            }
        }
        /// <summary>The other player calls for help against the first dungeon army of the hero's map.</summary>
        private void _dungeonHelpAsked(PlayerState caller)
        {
            LocationMap map = world.getMap(player.locationId) ?? world.startLocation;
            DungeonRequestInfo info = null;
            foreach (Logic.NodeDescription node in map.nodes.Nodes.Values)
            {
                if (info == null && node.dungeonArmyInfo != null && node.dungeonArmyInfo.Count > 0)
                {
                    info = new DungeonRequestInfo { fromPlayer = (ulong)caller.clientId, nodeId = node.uid,
                        armyId = node.dungeonArmyInfo[0].armyId, time = (uint)unixTime(), requestId = Guid.NewGuid().ToString("N") };
                }
            }
            if (info == null)
            {
                log("dungeon_request: no dungeon on map {0}", map.locationId);
                return;
            }
            lock (_server.players.sync)
            {
                player.dungeonRequests.Add(info);
            }
            deliver(player, EVENT_MESSAGE_TYPES.MESSAGE_TYPE_DUNGEON_REQUEST, info, true);
        }

        /// <summary>This player comes to help: the request leaves his mail and the caller learns it.</summary>
        public bool acceptDungeonRequest(Predicate<DungeonRequestInfo> which)
        {
            List<DungeonRequestInfo> accepted;
            lock (_server.players.sync)
            {
                accepted = player.dungeonRequests.FindAll(which);
                player.dungeonRequests.RemoveAll(which);
            }
            foreach (DungeonRequestInfo info in accepted)
            {
                PlayerState caller = _server.players.byClientId((int)info.fromPlayer);
                if (caller != null)
                {
                    helpersCome(caller, info.nodeId, info.armyId, player.clientId);
                }
            }
            return accepted.Count > 0;
        }
    }
}
