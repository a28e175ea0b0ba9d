// Stand-in for the game's servers: the battles between heroes on a game connection: a player who enters again is
// not in the rated pool any more (its seek ended with his connection).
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
        }
    }
}
