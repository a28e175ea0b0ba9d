// Stand-in for the game's servers: the battles between heroes on a game connection: a player who enters again is
// not in the rated pool any more (its seek ended with his connection); he gets the PvE challenges and their ladders.
using System.Linq;

namespace GameServer
{
    public sealed partial class GameConnection
    {
        partial void _enterPvp()
        {
            lock (_server.players.sync)
            {
                player.inPool = false;
            }
            log("-> updatePveChallengeInfo([{0}]) and their ladders", string.Join(", ", world.pveChallenges.Select(c => c._id + ": army " + c.armyId + ", levels " + c.minPlayerLevel + "-" + c.maxPlayerLevel)));
            client.updatePveChallengeInfo(world.pveChallenges);
            foreach (SharedTypes.PveChallenge c in world.pveChallenges)
            {
                SharedTypes.PveChallengeLadder ladder;
                lock (_server.players.sync)
                {
                    ladder = world.pveLadder(_server.players, c.armyId);
                }
                client.updatePveChallengeLadderInfo(c._id, ladder, false);
            }
        }
    }
}
