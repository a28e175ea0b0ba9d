// Stand-in for the game's servers: the tutorial's calls of AILocation. setTutorialFriendData keeps the platform friend
// whom the tutorial battle shows, by TutorialFriendData's own rule (no name or no web avatar: given up), and sends the
// hero's description that carries him. The hero's first battle won while his tutorial runs ends the tutorial.
using System.Collections.Generic;
using SharedTypes;

namespace GameServer
{
    public sealed partial class LocationEntity
    {
        partial void _callTutorial(short methodId, Dictionary<byte, object> pars, ref object result, ref bool done)
        {
            if (methodId != 36)
            {
                return;
            }
            done = true;
            string first = text(pars, 1), last = text(pars, 2), avatar = text(pars, 3);
            int sex = i32(pars, 4);
            SharedTypes.TutorialFriendData friend = new SharedTypes.TutorialFriendData();
            friend.setData(first, last, avatar, sex);
            bool taken = friend.isInit;
            lock (players.sync)
            {
                player.tutorialFriend = friend;
            }
            log("setTutorialFriendData", string.Format("\"{0}\", \"{1}\", \"{2}\", {3}", first, last, avatar, sex),
                taken ? "=> the tutorial battle's friend" : "=> given up (no name or no web avatar)");
            connection.sendHeroDescription();
        }
    
        /// <summary>
        /// A battle won: the first while the hero's tutorial runs (its flag of all parts unset) is the tutorial's battle. The
        /// tutorial ends with its award (AchievementIds.ACHIEVEMENT_TUTORIAL_BATTLE: 600), which shows the gifts of
        /// rpg_params' tutorial_complete_gifts, put in the bag.
        /// </summary>
        private void _tutorialBattleWon()
        {
            lock (players.sync)
            {
                if (player.tutorialEnded || player.clientFlags.Exists(f => f.flagType == (int)Logic.CustomFlag.Tutorial_Begin && f.flagValue != 0))
                {
                    return;
                }
                player.tutorialEnded = true;
                foreach (StartupItemDescription gift in world.coefficients.tutorialCompleteGifts)
                {
                    player.giveItem(gift.itemId, gift.count);
                }
            }
            connection.log("the tutorial's battle won: the tutorial ends, its gifts in the bag");
            connection.deliver(player, EVENT_MESSAGE_TYPES.MESSAGE_TYPE_ACHIEVEMENT, new AchievementData { id = 600 }, true);
        }
    }
}
