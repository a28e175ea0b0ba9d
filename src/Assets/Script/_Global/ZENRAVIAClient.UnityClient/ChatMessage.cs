using Network.Core.BinSaver;

namespace ZENRAVIAClient.UnityClient
{
    /// <summary>A line of a chat room (the msgData of IChatClient.onChatMsg): who wrote it and what.</summary>
    public class ChatMessage : IDataStruct
    {
        public int clientId = -1;
        public ulong heroId = uint.MaxValue;
        public string nick = string.Empty;
        public string chevron = string.Empty;
        public int gmLevel;
        public string text = string.Empty;

        public void serialize(ISaver saver)
        {
            saver.Add(ref clientId);
            saver.Add(ref heroId);
            saver.Add(ref nick);
            saver.Add(ref chevron);
            saver.Add(ref gmLevel);
            saver.Add(ref text);
        }
    }
}
