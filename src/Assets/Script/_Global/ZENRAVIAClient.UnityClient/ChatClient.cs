/*
 * The server first calls setChatRoom to record membership: one room id per non-private type in
 * _rooms, and each private room in _privateRooms with a channel of its own. onChatMsg drops any
 * line whose room was not recorded first. A private room gets its tab name, and its link to the
 * other player, only in setPrivateChatRoomParams. Lines go to the current ChatWidget when there is
 * one. Otherwise private lines live only in their room's history and other lines wait in _pending.
 * setChatCtrl swaps the widget, flushes _pending and rebuilds the named private tabs with their
 * history.
 */
using System.Collections.Generic;
using Common;
using Common.Logger;
using Gui;
using Network.Core.RClasses;
using Protocol;
using ZENRAVIA.Server.ChatServer;

namespace ZENRAVIAClient.UnityClient
{
    /// <summary>
    /// What the chat server calls: the rooms the player is in and the lines of those rooms (ChatMessage), which it
    /// shows in the chat widget of the current screen (the adventure HUD or the arena form). Channels are the tabs those
    /// forms make: 3 the location's room, 2 the clan's, 1 the battle's; each private room gets a channel and a tab of
    /// its own (PrivateChatRoom). A typed line that starts with '/' is a command of the test console
    /// (LogicSession.executeCheatCommand); the others show in the chat as they are.
    /// </summary>
    public class ChatClient : IChatClient
    {
        private static readonly Logger _log = Logger.get(typeof(ChatClient));

        /// <summary>The channel of the first private room; the next ones follow.</summary>
        public const uint FIRST_PRIVATE_CHANNEL = 10;

        /// <summary>
        /// Maps a room type to the id of the only room of that type the player is in.
        /// </summary>
        private readonly Dictionary<byte, long> _rooms = new Dictionary<byte, long>();
        private readonly Dictionary<long, PrivateChatRoom> _privateRooms = new Dictionary<long, PrivateChatRoom>();
        /// <summary>
        /// Keyed by the other player's client id; an entry appears only once
        /// setPrivateChatRoomParams has named the room.
        /// </summary>
        private readonly Dictionary<int, PrivateChatRoom> _privateChats = new Dictionary<int, PrivateChatRoom>();
        /// <summary>
        /// Only ever increments, so closed rooms do not give their channel back: rooms opened as 10
        /// and 11, then 10 closed, and the next room still gets 12.
        /// </summary>
        private uint _nextPrivateChannel = FIRST_PRIVATE_CHANNEL;
        private ChatWidget _chat;
        /// <summary>The lines that came while no screen had a chat (the scene was loading).</summary>
        private readonly List<ChatItem> _pending = new List<ChatItem>();

        /// <summary>
        /// Global rooms, and any type not listed, fall to channel 3.
        /// </summary>
        private static uint _channel(byte theRoomType)
        {
            switch ((ChatRoomTypes)theRoomType)
            {
                case ChatRoomTypes.CLAN_CHAT_ROOM: return 2;
                case ChatRoomTypes.BATTLE_CHAT_ROOM: return 1;
                default: return 3;
            }
        }

        public void setChatCtrl(ChatWidget theChat)
        {
            if (_chat != null)
            {
                // Unhooks the old widget so a typed line is not handled by both the old and the
                // new screen.
                _chat.Listener -= _onTyped;
            }
            _chat = theChat;
            if (_chat == null)
            {
                return;
            }
            _chat.Listener += _onTyped;
            // Flushed in arrival order and then cleared, so no line is shown twice.
            foreach (ChatItem item in _pending)
            {
                _chat.AddItem(item.ChannelId, item.Text, item.Nick, item.Chevron, item.PlayerId, item.HeroId, false);
            }
            _pending.Clear();
            // the private rooms go on in the chat of the new screen
            foreach (PrivateChatRoom room in _privateRooms.Values)
            {
                // A room whose params have not arrived has no tab name and gets no tab yet.
                if (room.tabName != null)
                {
                    _chat.AddTabByIds(room.tabName, "chat_tab_tool_tip_private", room.channel);
                    room.history.ForEach(line => _chat.AddItem(room.channel, line));
                }
            }
        }

        public bool IsClanChatAvailable()
        {
            return _rooms.ContainsKey((byte)ChatRoomTypes.CLAN_CHAT_ROOM);
        }

        public bool IsBattleChatAvailable()
        {
            return _rooms.ContainsKey((byte)ChatRoomTypes.BATTLE_CHAT_ROOM);
        }

        public void showChat()
        {
            if (_chat != null)
            {
                _chat.SetFocus();
            }
        }

        /// <summary>Shows the private chat with a player when it is open already.</summary>
        public bool activatePrivateChatcIfExist(int theClientId)
        {
            PrivateChatRoom room;
            // Looks up by the other player's id, so it finds only rooms already named.
            if (!_privateChats.TryGetValue(theClientId, out room))
            {
                return false;
            }
            _showRoom(room);
            return true;
        }

        public void onChatMsg(byte type, long chatId, byte[] msgData)
        {
            bool success;
            ChatMessage message = StructDeserializer.fromArray<ChatMessage>(null, msgData, out success);
            // Data that fails to deserialize is dropped without a log line.
            if (!success)
            {
                return;
            }
            PrivateChatRoom room = null;
            long known;
            // Private rooms are matched by id alone. Other types must be known and hold the same
            // id: with the clan room stored as 5, a clan message for room 7 is warned about and
            // dropped.
            if (type == (byte)ChatRoomTypes.PRIVATE_CHAT_ROOM ? !_privateRooms.TryGetValue(chatId, out room)
                : !_rooms.TryGetValue(type, out known) || known != chatId)
            {
                _log.Warn("Message of chat room {0}:{1} that the player is not in", type, chatId);
                return;
            }
            // An empty chevron picks the plain line format; any chevron picks the clan format.
            string line = TextManager.Singleton.ParseAndFormat(string.IsNullOrEmpty(message.chevron) ? "CH_Line" : "CH_LineClan",
                message.nick, message.text, message.chevron);
            if (room != null)
            {
                // History is kept even with no widget, so setChatCtrl can replay it on the next
                // screen.
                room.history.Add(line);
                if (_chat != null)
                {
                    _chat.AddItem(room.channel, line, message.nick, message.chevron, message.clientId, message.heroId, true);
                }
            }
            else if (_chat != null)
            {
                _chat.AddItem(_channel(type), line, message.nick, message.chevron, message.clientId, message.heroId, false);
            }
            else
            {
                // Only non-private lines are queued; private ones already sit in their room's
                // history.
                _pending.Add(new ChatItem(_channel(type), line, message.nick, message.chevron, message.clientId, message.heroId));
            }
        }

        public void onMegaphoneMsg(int gmLevel, string nick, string chevron, string msg)
        {
            if (_chat != null)
            {
                // Megaphone lines go to channel 3 with player and hero ids 0, and are lost when no
                // widget is set.
                _chat.AddItem(_channel((byte)ChatRoomTypes.GLOBAL_CHAT_ROOM), msg, nick, chevron, 0, 0, false);
            }
        }

        public void onMegaphoneEvent(SharedTypes.MegaphoneEvent eventData)
        {
            _log.Info("Megaphone event {0}", eventData);
        }

        public void setChatRoom(byte type, long chatRoomId, RIChatRoomForClient chatRoom)
        {
            if (type == (byte)ChatRoomTypes.PRIVATE_CHAT_ROOM)
            {
                if (chatRoom == null)
                {
                    // Iterates over a copy of the keys, because removing from a Dictionary while
                    // enumerating it throws InvalidOperationException.
                    foreach (int clientId in new List<int>(_privateChats.Keys))
                    {
                        if (_privateChats[clientId].id == chatRoomId)
                        {
                            _privateChats.Remove(clientId);
                        }
                    }
                    _privateRooms.Remove(chatRoomId);
                }
                else if (!_privateRooms.ContainsKey(chatRoomId))
                {
                    PrivateChatRoom room = new PrivateChatRoom();
                    room.id = chatRoomId;
                    room.chatRoom = chatRoom;
                    room.channel = _nextPrivateChannel++;
                    room.history = new List<string>();
                    _privateRooms[chatRoomId] = room;
                }
            }
            else if (chatRoom == null)
            {
                _rooms.Remove(type);
            }
            else
            {
                // Replaces whatever room of this type was recorded before.
                _rooms[type] = chatRoomId;
            }
        }

        public void setPrivateChatRoomParams(PrivateChatParams par)
        {
            PrivateChatRoom room;
            if (!_privateRooms.TryGetValue(par.chatRoomId, out room))
            {
                _log.Warn("Private chat room {0} with {1} that the player is not in", par.chatRoomId, par.playerName);
                return;
            }
            room.tabName = par.playerName;
            // A later params call for the same client id points that player at the newer room.
            _privateChats[par.clientId] = room;
            _showRoom(room);
        }

        private void _showRoom(PrivateChatRoom room)
        {
            if (_chat != null)
            {
                _chat.AddTabByIds(room.tabName, "chat_tab_tool_tip_private", room.channel);
                _chat.SelectTab(room.channel);
                _chat.SetFocus();
            }
        }

        private void _onTyped(ChatWidget theChat, ChatEvent theEvent, string theText, ref bool theEcho)
        {
            Logic.LogicSession session = GameCore.getSession();
            // With no session, a line starting with '/' is echoed like any other line.
            theEcho = !theText.StartsWith("/") || session == null;
            if (!theEcho)
            {
                session.executeCheatCommand(theText);
            }
        }
    }
}
