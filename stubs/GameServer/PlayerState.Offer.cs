// Stand-in for the game's servers: what the offers part keeps of a player: the red brilliant's visit (its offer of
// crystals for real money).
using SharedTypes;

namespace GameServer
{
    public sealed partial class PlayerState
    {
        /// <summary>When the red brilliant came and until when it stays (unix times; 0: not there).</summary>
        public int rubyStart, rubyEnd;

        partial void _describeOffer(HeroDescription d, World world)
        {
            d.rubyInfo = new RubyInfo { startTime = rubyStart, endTime = rubyEnd };
        }
    }
}
