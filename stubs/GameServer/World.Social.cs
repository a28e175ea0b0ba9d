// Stand-in for the game's servers: the rules of friends' gifts, and the events that its settings name to send after a
// login (GAME_SERVER_PLAYER_EVENTS: what other players do that the stand-in doesn't play by itself).
using System;
using System.Collections.Generic;

namespace GameServer
{
    public sealed partial class World
    {
        /// <summary>Gifts a player may send a day, each to another friend (the data files don't give it).</summary>
        public const int GIFTS_PER_DAY = 5;
        public const string PLAYER_EVENTS_VARIABLE = "GAME_SERVER_PLAYER_EVENTS";

        /// <summary>The item a friend's gift holds: the first item of the data (the welcome gift's item too).</summary>
        public uint giftItemId { get; private set; }

        /// <summary>GAME_SERVER_PLAYER_EVENTS, one event a ';': its words split at ':' ("friend_request:Aldric").</summary>
        public readonly List<string[]> loginEvents = new List<string[]>();

        partial void _loadSocial()
        {
            giftItemId = itemIds.Count > 0 ? itemIds[0] : 0;
            string events = Environment.GetEnvironmentVariable(PLAYER_EVENTS_VARIABLE) ?? string.Empty;
            foreach (string e in events.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] words = e.Split(new char[] { ':' }, 3);
                if (words.Length >= 2)
                {
                    loginEvents.Add(words);
                }
                else
                {
                    Log.line("data", "{0}: '{1}' is not kind:name[:more]: skipped", PLAYER_EVENTS_VARIABLE, e);
                }
            }
        }
    }
}
