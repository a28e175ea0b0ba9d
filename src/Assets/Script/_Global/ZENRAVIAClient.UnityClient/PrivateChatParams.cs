using System;
using Network.Core.BinSaver;

namespace ZENRAVIAClient.UnityClient
{
    /// <summary>The chat server opened a private chat room with a player (IChatClient.setPrivateChatRoomParams).</summary>
    public class PrivateChatParams : IDataStruct
    {
        /// <summary>The other player of the private chat.</summary>
        public int clientId;
        public long chatRoomId;
        public string playerName = string.Empty;

        public void serialize(ISaver saver)
        {
            saver.Add(ref clientId);
            saver.Add(ref chatRoomId);
            saver.Add(ref playerName);
        }
    }
}
