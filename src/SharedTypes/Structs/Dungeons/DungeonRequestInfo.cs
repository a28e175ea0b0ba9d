/*
 * Describes one incoming dungeon request from another player, sent in binary form with its fields
 * in declaration order.
 */
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class DungeonRequestInfo : IDataStruct
    {
        public ulong    fromPlayer;
        public uint     nodeId;
        public uint     armyId;
        public uint     time;
        public string   requestId;

        /// <summary>
        /// Equal only when all five fields match; requestId is compared by string value, and other
        /// must not be null.
        /// </summary>
        public bool isEqual(DungeonRequestInfo other) {
            return  fromPlayer == other.fromPlayer &&
                    nodeId == other.nodeId &&
                    armyId == other.armyId &&
                    requestId == other.requestId &&
                    time == other.time;
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref fromPlayer);
            saver.Add(ref nodeId);
            saver.Add(ref armyId);
            saver.Add(ref time);
            saver.Add(ref requestId);
        }
    }
}
