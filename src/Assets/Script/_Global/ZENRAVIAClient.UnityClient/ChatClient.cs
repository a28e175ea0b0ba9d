using System.Collections.Generic;
using System.Text;
using Common.Logger;
using Gui;
using Protocol;
using ZENRAVIA.Server.ChatServer;

namespace ZENRAVIAClient.UnityClient
{
    /// <summary>
    /// What the chat server calls: the rooms the player is in and the messages of those rooms, which it shows in the
    /// chat widget of the current screen (the adventure HUD or the arena form). Channels are the tabs those forms make:
    /// 3 the location's room, 2 the clan's, 1 the battle's.
    /// </summary>
    public class ChatClient : IChatClient
    {
        private static readonly Logger _log = Logger.get(typeof(ChatClient));

        private readonly Dictionary<byte, long> _rooms = new Dictionary<byte, long>();
        private readonly Dictionary<int, PrivateChatParams> _privateChats = new Dictionary<int, PrivateChatParams>();
        private ChatWidget _chat;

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
            _chat = theChat;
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
                _chat.SelectTab(_channel((byte)ChatRoomTypes.PRIVATE_CHAT_ROOM));
                _chat.SetFocus();
            }
        }

        /// <summary>Shows the private chat with a player when it is open already.</summary>
        public bool activatePrivateChatcIfExist(int theClientId)
        {
            if (!_privateChats.ContainsKey(theClientId))
            {
                return false;
            }
            showChat();
            return true;
        }

        public void onChatMsg(byte type, long chatId, byte[] msgData)
        {
            long room;
            if (!_rooms.TryGetValue(type, out room) || room != chatId)
            {
                _log.Warn("Message of chat room {0}:{1} that the player is not in", type, chatId);
            }
            if (_chat != null)
            {
                _chat.AddItem(_channel(type), Encoding.UTF8.GetString(msgData));
            }
        }

        public void onMegaphoneMsg(int gmLevel, string nick, string chevron, string msg)
        {
            if (_chat != null)
            {
                _chat.AddItem(_channel((byte)ChatRoomTypes.GLOBAL_CHAT_ROOM), msg, nick, chevron, 0, 0, false);
            }
        }

        public void onMegaphoneEvent(SharedTypes.MegaphoneEvent eventData)
        {
            _log.Info("Megaphone event {0}", eventData);
        }

        public void setChatRoom(byte type, long chatRoomId, RIChatRoomForClient chatRoom)
        {
            if (chatRoom == null)
            {
                _rooms.Remove(type);
            }
            else
            {
                _rooms[type] = chatRoomId;
            }
        }

        public void setPrivateChatRoomParams(PrivateChatParams par)
        {
            _privateChats[par.clientId] = par;
            showChat();
        }
    }
}
