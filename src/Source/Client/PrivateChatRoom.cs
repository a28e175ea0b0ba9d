/*
 * Plain data holder for one private chat room: its server room proxy plus the client-side tab,
 * history and visibility state.
 */
using System;

using System.Collections.Generic;

namespace ZENRAVIAClient.UnityClient
{
    class PrivateChatRoom
    {
        public ZENRAVIA.Server.ChatServer.RIChatRoomForClient chatRoom;

        public uint channel;

        public List<String> history;

        public long id;

        public String tabName;

        public bool hidden;
    }
}
