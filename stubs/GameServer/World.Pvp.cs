// Stand-in for the game's servers: the rules of the battles between heroes (rated duels, raids, battle invites) that
// the client's data doesn't hold: the Elo rating a hero starts with and its step, and how long the rated pool seeks.
namespace GameServer
{
    public sealed partial class World
    {
        /// <summary>The Elo rating of a new hero.</summary>
        public const double START_ELO = 1200;
        /// <summary>The Elo step: a win against an equal opponent gives half of it.</summary>
        public const double ELO_K = 32;
        /// <summary>Seconds the rated pool seeks an opponent before it matches the player.</summary>
        public static double poolSeekSeconds = 3;
        /// <summary>Heroes in the rating table (getPvpTop).</summary>
        public const int PVP_TOP_SIZE = 100;
    }
}
