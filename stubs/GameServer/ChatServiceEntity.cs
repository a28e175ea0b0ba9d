// Stand-in for the game's servers: the chat service that the client calls through
// ZENRAVIA.Server.Location.RIChatService: private chats between two players who are online.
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
                    // a private chat with the player of that client id: a room for both, when he is online
                    int clientId = i32(pars, 1);
                    PlayerState other = players.byClientId(clientId);
                    GameConnection his;
                    lock (players.sync)
                    {
                        his = other != null ? other.connection : null;
                    }
                    PChatErrors error = other == null || !other.isOnline ? PChatErrors.PCE_CANT_CONNECT_TO_PLAYER
                        : other == player || his == null ? PChatErrors.PCE_CANT_CREATE_ROOM : PChatErrors.PCE_SUCCESS;
                    result = (byte)error;
                    log("requestChatWithPlayer", clientId.ToString(), "=> " + error);
                    if (error == PChatErrors.PCE_SUCCESS)
                    {
                        connection.openPrivateChat(other);
                        PlayerState me = player;
                        his.later(0, () => his.openPrivateChat(me));
                    }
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
