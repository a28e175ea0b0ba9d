// Stand-in for the game's servers: whether a new hero starts with the tutorial. GAME_SERVER_TUTORIAL=off gives new
// heroes the tutorial turned off, as a player who skipped it has it.
using System;

namespace GameServer
{
    public sealed partial class World
    {
        public const string TUTORIAL_VARIABLE = "GAME_SERVER_TUTORIAL";

        public bool tutorialForNewHeroes { get; private set; }

        partial void _loadTutorial()
        {
            tutorialForNewHeroes = Environment.GetEnvironmentVariable(TUTORIAL_VARIABLE) != "off";
        }
    }
}
