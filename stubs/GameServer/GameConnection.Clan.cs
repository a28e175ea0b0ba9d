// Stand-in for the game's servers: what the clans part sends a player: at login the legions of the ratings that the
// clan windows show (onSetRatingsManagerData), the clan challenge (updateClanChallengeInfo), his clan (updateClanDescription) and the invitation of a clan of the server's heroes
// that has room, once, when he may join a clan and has none; later his clan again whenever it changes, and the
// clans' stored events (an invitation, a kick, a dissolved clan).
using System;
using SharedTypes;

namespace GameServer
{
    public sealed partial class GameConnection
    {
        partial void _enterClan()
        {
            ClanPvPChallenge challenge;
            InviteClanData invite;
            lock (_server.players.sync)
            {
                world.clans.makeHeroes(_server.players);
                challenge = world.clans.challenge;
                invite = _recruit();
            }
            log("-> onSetRatingsManagerData(legions from {0})", string.Join(", ", world.clans.ratings.legionRatingNeed));
            client.onSetRatingsManagerData(world.clans.ratings);
            log("-> updateClanChallengeInfo({0}, null)", challenge != null ? "challenge " + challenge._id + " of " + challenge.subchallenges.Count + " parts" : "none");
            client.updateClanChallengeInfo(challenge, null);
            sendClan();
            if (invite != null)
            {
                deliver(player, EVENT_MESSAGE_TYPES.MESSAGE_TYPE_INVITE_CLAN, invite, false);
            }
        }

        /// <summary>
        /// The invitation of the first clan of the server's heroes that has room, from its leader, when the player may
        /// join a clan (clan_minPlayerLevel), has none and was not invited by that clan yet.
        /// </summary>
        private InviteClanData _recruit()
        {
            Clans clans = world.clans;
            if (player.level < world.coefficients.clan_minPlayerLevel || clans.ofHero(player.heroId) != null)
            {
                return null;
            }
            ClanDescription clan = clans.all.Find(c => c.members.Count < clans.maxMembers
                && _server.players.byHeroId(c.leaderHeroId).isNpc && !player.clanInvites.Exists(i => i.data.clanId == c.clanId));
            return clan != null ? invite(clan, _server.players.byHeroId(clan.leaderHeroId)) : null;
        }

        /// <summary>Keeps an invitation of the player into the clan from the inviting hero (under players.sync).</summary>
        public InviteClanData invite(ClanDescription clan, PlayerState inviter)
        {
            InviteClanData data = new InviteClanData();
            data.clanId = clan.clanId;
            data.fullClanName = clan.name;
            data.shortClanName = clan.chevron;
            data.heroId = inviter.heroId;
            data.heroName = inviter.name;
            player.clanInvites.RemoveAll(i => i.data.clanId == clan.clanId);
            player.clanInvites.Add(new ClanInvite { data = data, time = DateTime.UtcNow });
            return data;
        }

        /// <summary>Sends the player his clan as it is now (none: null), later from this connection's own thread.</summary>
        public void sendClan()
        {
            later(0, sendClanNow);
        }

        /// <summary>Sends the player his clan as it is now; on this connection's own thread.</summary>
        public void sendClanNow()
        {
            lock (_server.players.sync)
            {
                ClanDescription clan = world.clans.ofHero(player.heroId);
                log("-> updateClanDescription({0})", clan == null ? "none" : string.Format("{0} [{1}] {2} members, {3} points",
                    clan.name, clan.chevron, clan.members.Count, clan.points));
                client.updateClanDescription(clan);
                clanRoom(clan);
            }
        }
    }
}
