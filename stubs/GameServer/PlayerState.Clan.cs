// Stand-in for the game's servers: what a player keeps of the clans part: the invitations into clans that he got,
// the times of the invitations that he sent (clan_inviteCountPerTimeout in clan_inviteRequestTimeout seconds), and
// in his description the clan's short name and the clan's aura.
using System;
using System.Collections.Generic;
using SharedTypes;
using SharedTypes.GlobalImpacts;

namespace GameServer
{
    public sealed partial class PlayerState
    {
        public readonly List<ClanInvite> clanInvites = new List<ClanInvite>();
        public readonly List<DateTime> clanInvitesSent = new List<DateTime>();

        /// <summary>The clan's short name; the clan's aura while it lasts, a buff of the hero (its licence's leadership).</summary>
        partial void _describeClan(HeroDescription d, World world)
        {
            ClanDescription clan = world.clans.ofHero(heroId);
            d.clanChevron = clan != null ? clan.chevron : string.Empty;
            Loot.ItemDesc license = clan != null && clan.auraIsActivated(GameConnection.unixTime()) ? world.items.getItemDefaults(clan.auraData.licenseItemId) : null;
            if (license != null)
            {
                d.global_buffs.Add(new GlobalImpactDescription(license.value, clan.auraData.timeStartAura, clan.auraData.timeFinishAura));
            }
        }
    }
}
