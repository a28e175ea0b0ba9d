/*
 * Records a friendship request by sender and time; isEqual matches only when both fields agree,
 * and other must not be null.
 */
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class FriendshipRequestInfo : IDataStruct
    {
        public ulong    fromPlayer;
        public uint     time;

        public bool isEqual(FriendshipRequestInfo other) {
            return  fromPlayer == other.fromPlayer &&
                    time == other.time;
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref fromPlayer);
            saver.Add(ref time);
        }
    }
}
