/*
 * Carries the sending player's id of a friendship request for binary transfer.
 */
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class HeroFriendshipRequest : IDataStruct
    {
        public ulong        fromPlayer;

        public  void serialize(ISaver saver)
        {
            saver.Add(ref fromPlayer);
        }
    }
}
