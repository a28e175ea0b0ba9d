/*
 * Defines two binary structs with the same single-field layout, each carrying the client id of a
 * rejected friendship.
 */
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class HeroFriendshipReject : IDataStruct
    {
        public int rejectedClient;

        public void serialize(ISaver saver) 
        {
            saver.Add(ref rejectedClient);
        }
    }

    public class HeroFriendshipRejected : IDataStruct
    {
        public int rejectedClient;

        public void serialize(ISaver saver) 
        {
            saver.Add(ref rejectedClient);
        }
    }
}
