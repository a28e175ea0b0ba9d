// Stand-in for the game's servers: the chat service that the client calls through
// ZENRAVIA.Server.Location.RIChatService. The stand-in opens no chat rooms.
using System.Collections.Generic;
using Network.Core;
using Network.Core.RClasses;
using Protocol;
using ZENRAVIA.Server.Location;

namespace GameServer
{
    public sealed class ChatServiceEntity : ServerEntity
    {
        public ChatServiceEntity(GameConnection connection)
            : base(connection)
        {
        }

        public override int typeId
        {
            get { return RIChatService._typeId; }
        }

        public override string md5
        {
            get { return RIChatService.MD5; }
        }

        protected override string entityName
        {
            get { return "ChatService"; }
        }

        protected override bool _call(Node caller, short methodId, Dictionary<byte, object> pars, out object result)
        {
            switch (methodId)
            {
                case 0:
                {
                    // a private chat with the player of that client id: offline players can't be reached; the others
                    // neither, as the stand-in has no chat rooms
                    int clientId = i32(pars, 1);
                    PlayerState other = players.byClientId(clientId);
                    PChatErrors error = other == null || !other.isOnline || other.isNpc
                        ? PChatErrors.PCE_CANT_CONNECT_TO_PLAYER : PChatErrors.PCE_CANT_CREATE_ROOM;
                    result = (byte)error;
                    log("requestChatWithPlayer", clientId.ToString(), "=> " + error);
                    return true;
                }
                default:
                    result = null;
                    log("method" + methodId, ObjToLogText.Get(pars), "unknown method id");
                    return false;
            }
        }
    }
}
