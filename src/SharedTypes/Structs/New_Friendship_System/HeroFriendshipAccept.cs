/*
 * Defines two binary structs with the same single-field layout, each carrying the client id of an
 * accepted friendship.
 */
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class HeroFriendshipAccept : IDataStruct
    {
        public int                  acceptedClient;

        public void serialize(ISaver saver) 
        {
            saver.Add(ref acceptedClient);
        }
    }

    public class HeroFriendshipAccepted : IDataStruct
    {
        public int                  acceptedClient;

        public void serialize(ISaver saver) 
        {
            saver.Add(ref acceptedClient);
        }
    }
}
