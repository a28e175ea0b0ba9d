// Stand-in for the game's servers: the battles between heroes on a game connection: a player who enters again is
// not in the rated pool any more (its seek ended with his connection); he gets the PvE challenges and their ladders;
// another player's battle invite (battle_invite:NAME of GAME_SERVER_PLAYER_EVENTS).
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

        /// <summary>A friendly battle of this connection's hero against the other's army.</summary>
        public void friendBattle(PlayerState other)
        {
            _location.friendBattle(other);
        }

        /// <summary>The other player invites the hero to a battle (onBattleInviteRequest), answered by BATTLE_INVITE_RESPONSE.</summary>
        public void battleInvited(PlayerState other)
        {
            int requestId;
            lock (_server.players.sync)
            {
                requestId = ++World.battleInvites;
                player.battleInvites[requestId] = other.heroId;
            }
            log("-> onBattleInviteRequest({0}, {1})", other, requestId);
            client.onBattleInviteRequest(new Protocol.ObjectId(other.heroId), requestId);
        }
    }
}
