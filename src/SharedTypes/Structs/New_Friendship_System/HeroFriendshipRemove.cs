/*
 * Defines two binary structs with the same single-field layout, each carrying the client id of a
 * removed friendship.
 */
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class HeroFriendshipRemove : IDataStruct
    {
        public int removedClient;

        public void serialize(ISaver saver) 
        {
            saver.Add(ref removedClient);
        }
    }

    public class HeroFriendshipRemoved : IDataStruct
    {
        public int removedClient;

        public void serialize(ISaver saver) 
        {
            saver.Add(ref removedClient);
        }
    }
}
