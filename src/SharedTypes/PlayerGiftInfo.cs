/*
 * Describes one received gift: the sender, the item and a time.
 */
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class PlayerGiftInfo : IDataStruct
    {
        public ulong fromPlayer;
        public uint itemId;
        public uint time;

        /// <summary>
        /// Two gifts match only when the sender, the item and the time are all equal; a null
        /// argument throws NullReferenceException.
        /// </summary>
        public bool isEqual(PlayerGiftInfo other)
        {
            return fromPlayer == other.fromPlayer && itemId == other.itemId && time == other.time;
        }

        #region IDataStruct implementation
        public void serialize(ISaver saver)
        {
            saver.Add(ref fromPlayer);
            saver.Add(ref itemId);
            saver.Add(ref time);
        }
        #endregion
    }
}
