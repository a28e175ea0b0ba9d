// Stand-in for the game's servers: what the offers part sends after each entering: the events of
// GAME_SERVER_OFFER_EVENTS, whose condition the stand-in doesn't keep (red_brilliant:HOURS, the red brilliant's visit
// with its offer of crystals).
namespace GameServer
{
    public sealed partial class GameConnection
    {
        partial void _enterOffer()
        {
            foreach (string[] words in world.offerEvents)
            {
                int hours;
                if (words[0] == "red_brilliant" && words.Length > 1 && int.TryParse(words[1], out hours) && hours > 0)
                {
                    lock (_server.players.sync)
                    {
                        player.rubyStart = unixTime();
                        player.rubyEnd = player.rubyStart + hours * 3600;
                    }
                    log("event red_brilliant: the red brilliant stays {0} h", hours);
                    sendHeroDescription();
                }
                else
                {
                    log("unknown offer event '{0}'", string.Join(":", words));
                }
            }
        }
    }
}
