// Stand-in for the game's servers: what the server keeps of a player for friends, gifts, mail and chat.
using System;
using System.Collections.Generic;
using Protocol;
using SharedTypes;

namespace GameServer
{
    public sealed partial class PlayerState
    {
        /// <summary>The friendship requests that others sent him (fromPlayer: the sender's hero id).</summary>
        public readonly List<FriendshipRequestInfo> friendshipRequests = new List<FriendshipRequestInfo>();
        /// <summary>The events that wait for him to enter (onPopStoredEvents).</summary>
        public readonly List<PlayerRuntimeEventsData> storedEvents = new List<PlayerRuntimeEventsData>();
        /// <summary>The client ids he sent a gift to on giftDay (the server's date).</summary>
        public readonly List<int> giftedToday = new List<int>();
        public DateTime giftDay;
        /// <summary>Friends' calls for help in a dungeon (fromPlayer: the caller's client id).</summary>
        public readonly List<DungeonRequestInfo> dungeonRequests = new List<DungeonRequestInfo>();
        /// <summary>The attacks on his castle (the mail's castle log).</summary>
        public readonly List<HeroCastleAttackLogItem> castleLog = new List<HeroCastleAttackLogItem>();
        /// <summary>Muted in the chat until this unix time (0: not muted).</summary>
        public int gagUntil;
        public int gmLevel;
        /// <summary>The friends who play, as his client counts them with his platform's friends (SET_FRIENDS_COUNT).</summary>
        public int friendsPlaying;
        /// <summary>The social network ids of the friends he invited to the game (OnSetInvites).</summary>
        public readonly List<string> invitedFriends = new List<string>();

        public bool isGagged
        {
            get { return gagUntil > (int)(DateTime.UtcNow - UnixEpoch).TotalSeconds; }
        }

        /// <summary>The gifts he sent today; a new day (UTC, as the client counts it) starts empty.</summary>
        public List<int> giftsOfToday()
        {
            if (giftDay != DateTime.UtcNow.Date)
            {
                giftDay = DateTime.UtcNow.Date;
                giftedToday.Clear();
            }
            return giftedToday;
        }

        partial void _describeSocial(HeroDescription d, World world)
        {
            d.friendshipRequests = new List<FriendshipRequestInfo>(friendshipRequests);
            d.dungeonRequests = new List<DungeonRequestInfo>(dungeonRequests);
            d.giftedFriends = new List<int>(giftsOfToday());
            d.freeGiftsLeft = (uint)Math.Max(0, World.GIFTS_PER_DAY - giftedToday.Count);
            d.gmLevel = gmLevel;
            d.gag = new Restrict();
            if (isGagged)
            {
                d.gag.time = gagUntil;
                d.gag.reason = 0;
            }
        }
    }
}
