// Stand-in for the game's servers: the tutorial's calls of AILocation. setTutorialFriendData keeps the platform friend
// whom the tutorial battle shows, by TutorialFriendData's own rule (no name or no web avatar: given up), and sends the
// hero's description that carries him.
using System.Collections.Generic;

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
    }
}
