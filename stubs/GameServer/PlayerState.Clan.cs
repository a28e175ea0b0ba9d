// Stand-in for the game's servers: what a player keeps of the clans part: the invitations into clans that he got,
// the times of the invitations that he sent (clan_inviteCountPerTimeout in clan_inviteRequestTimeout seconds), and
// the clan's short name in his description.
using System;
using System.Collections.Generic;
using SharedTypes;

namespace GameServer
{
    public sealed partial class PlayerState
    {
        public readonly List<ClanInvite> clanInvites = new List<ClanInvite>();
        public readonly List<DateTime> clanInvitesSent = new List<DateTime>();

        partial void _describeClan(HeroDescription d, World world)
        {
            ClanDescription clan = world.clans.ofHero(heroId);
            d.clanChevron = clan != null ? clan.chevron : string.Empty;
        }
    }
}
