// Stand-in for the game's servers: a chat room (the object the client gets through IChatClient.setChatRoom as a
// ZENRAVIA.Server.ChatServer.RIChatRoomForClient). The lines of the room go to the client's chat client (onChatMsg).
using System.Collections.Generic;
using Network.Core;
using Network.Core.RClasses;
using ZENRAVIA.Server.ChatServer;

namespace GameServer
{
    public sealed class ChatRoomEntity : ServerEntity
    {
        private readonly long _roomId;

        public ChatRoomEntity(GameConnection connection, long roomId)
            : base(connection)
        {
            _roomId = roomId;
        }

        public override int typeId
        {
            get { return RIChatRoomForClient._typeId; }
        }

        public override string md5
        {
            get { return RIChatRoomForClient.MD5; }
        }

        protected override string entityName
        {
            get { return "ChatRoom" + _roomId; }
        }

        protected override bool _call(Node caller, short methodId, Dictionary<byte, object> pars, out object result)
        {
            // the room's changes (225 commit, 226 apply) carry nothing: the room has no state the client sets
            result = null;
            log("method" + methodId, ObjToLogText.Get(pars), methodId == 225 || methodId == 226 ? "nothing to change" : "unknown method id");
            return methodId == 225 || methodId == 226;
        }
    }
}
