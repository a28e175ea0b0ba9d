using System;
using System.Collections.Generic;
using Storage;

namespace Logic
{
    /// <summary>
    /// What keeps a node closed (folder "activity" of a node): the lock kinds (NodeActivityFlags), the hero
    /// level or friends count that opens it, and the shop item that buys it open.
    /// </summary>
    public class ActivityInfo
    {
        /// <summary>NodeActivityFlags bits.</summary>
        public uint flags;
        public uint minLevel;
        public uint friendsCount;
        /// <summary>Item that unlocks the node when bought (LOCK_CAN_BUY_UNLOCK), or uint.MaxValue.</summary>
        public uint unlockItemId = uint.MaxValue;

        public bool isLocked
        {
            get { return flags != 0; }
        }

        public bool canBuyUnlock
        {
            get { return (flags & NodeActivityFlags.LOCK_CAN_BUY_UNLOCK) != 0 && unlockItemId != uint.MaxValue; }
        }

        public void Deserialize(CStorageFolder from)
        {
            flags = 0;
            minLevel = from.GetItemAsUInt("min_level", 0);
            friendsCount = from.GetItemAsUInt("friends", 0);
            unlockItemId = from.GetItemAsUInt("unlock_item", uint.MaxValue);
            if (minLevel > 0)
            {
                flags |= NodeActivityFlags.LOCK_BY_CONDITION;
            }
            if (friendsCount > 0)
            {
                flags |= NodeActivityFlags.LOCK_BY_FRIENDS;
            }
            if (unlockItemId != uint.MaxValue)
            {
                flags |= NodeActivityFlags.LOCK_CAN_BUY_UNLOCK;
            }
        }
    }
}
