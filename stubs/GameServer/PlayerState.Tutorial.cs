// Stand-in for the game's servers: the tutorial's part of a player's state. The hero's custom flags (Logic.CustomFlag:
// the tutorial's parts done or turned off...) are kept as the client commits them (RICustomSettings) and sent back in
// his description; the friend whom the tutorial battle shows is kept as setTutorialFriendData gives him; whether the
// tutorial ended.
using System.Collections.Generic;
using SharedTypes;

namespace GameServer
{
    public sealed partial class PlayerState
    {
        /// <summary>The hero's custom flags (flagType: Logic.CustomFlag, flagValue 0/1), as the client last committed them.</summary>
        public List<ClientFlag> clientFlags = new List<ClientFlag>();
        /// <summary>The friend of the tutorial battle; replaced whole when the client gives another (so descriptions may share it).</summary>
        public TutorialFriendData tutorialFriend = new TutorialFriendData();
        /// <summary>The tutorial's battle was won: the tutorial ended with its award.</summary>
        public bool tutorialEnded;

        partial void _seedTutorial(World world)
        {
            if (!world.tutorialForNewHeroes)
            {
                // as if the hero had turned the tutorial off (the flag of all its parts)
                clientFlags.Add(new ClientFlag { flagType = (int)Logic.CustomFlag.Tutorial_Begin, flagValue = 1 });
            }
        }

        partial void _describeTutorial(HeroDescription d, World world)
        {
            d.clientFlags = clientFlags.ConvertAll(f => f.Clone());
            d.tutorialFriendData = tutorialFriend;
        }
    }
}
