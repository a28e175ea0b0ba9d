// Stand-in for the game's servers: what the offers part keeps of a player: the red brilliant's visit (its offer of
// crystals for real money), his days in a row for the daily reward and the Steam DLCs activated for him.
using System.Collections.Generic;
using SharedTypes;

namespace GameServer
{
    public sealed partial class PlayerState
    {
        /// <summary>When the red brilliant came and until when it stays (unix times; 0: not there).</summary>
        public int rubyStart, rubyEnd;

        /// <summary>The day (unix days) of the last daily reward, or of the hero's creation; the days in a row it made.</summary>
        public int rewardDay, rewardLevel;

        /// <summary>The names of the Steam DLCs whose items the hero got.</summary>
        public readonly HashSet<string> steamDlcs = new HashSet<string>();

        partial void _seedOffer(World world)
        {
            // the day a hero is made counts as played: its first reward comes at the next day's first login
            rewardDay = GameConnection.unixTime() / 86400;
        }

        partial void _describeOffer(HeroDescription d, World world)
        {
            d.rubyInfo = new RubyInfo { startTime = rubyStart, endTime = rubyEnd };
        }
    }
}
