// Stand-in for the game's servers: the calls of friends, gifts, mail and the chat's mute on the location object.
using System.Collections.Generic;
using Protocol;
using SharedTypes;

namespace GameServer
{
    public sealed partial class LocationEntity
    {
        /// <summary>Prentice: the lowest game-master level, who may mute players (HeroDescription.isPrentice).</summary>
        private const int GM_PRENTICE = 10;

        partial void _callSocial(short methodId, Dictionary<byte, object> pars, ref object result, ref bool done)
        {
            done = true;
            switch (methodId)
            {
                case 10:
                case 68:
                {
                    // rejectFriendRequest / acceptFriendRequest(friendId): the sender's hero id
                    bool accept = methodId == 68;
                    uint friendId = u32(pars, 1);
                    bool answered = connection.answerFriendship(friendId, accept);
                    result = encode(answered ? 1u : 0u);
                    log(accept ? "acceptFriendRequest" : "rejectFriendRequest", friendId.ToString(), answered ? "=> 1" : "=> 0 (no such request)");
                    connection.sendHeroDescription();
                    return;
                }
                case 49:
                case 52:
                {
                    // acceptAllFriendRequest / rejectAllFriendRequest: the number of requests answered
                    bool accept = methodId == 49;
                    List<ulong> senders = new List<ulong>();
                    lock (players.sync)
                    {
                        player.friendshipRequests.ForEach(r => senders.Add(r.fromPlayer));
                    }
                    uint count = 0;
                    foreach (ulong sender in senders)
                    {
                        count += connection.answerFriendship(sender, accept) ? 1u : 0u;
                    }
                    result = encode(count);
                    log(accept ? "acceptAllFriendRequest" : "rejectAllFriendRequest", string.Empty, "=> " + count);
                    connection.sendHeroDescription();
                    return;
                }
                case 23:
                {
                    int target = i32(pars, 1);
                    GiftOperationResult gift = connection.sendGift(player, target);
                    log("sendGiftToPlayer", target.ToString(), "=> " + (GiftOperationError)gift.operationResult);
                    connection.sendGiftState(gift);
                    return;
                }
                case 7:
                case 38:
                {
                    // acceptDungeonRequest(playerFrom, time) / acceptAllDungeonRequests
                    ulong from = methodId == 7 ? u64(pars, 1) : 0;
                    uint time = methodId == 7 ? u32(pars, 2) : 0;
                    bool accepted = connection.acceptDungeonRequest(r => methodId == 38 || r.fromPlayer == from && r.time == time);
                    result = accepted;
                    log(methodId == 7 ? "acceptDungeonRequest" : "acceptAllDungeonRequests", methodId == 7 ? from + ", " + time : string.Empty, "=> " + accepted);
                    connection.sendHeroDescription();
                    return;
                }
                case 30:
                    // the test console's "gm N": the hero's game-master level; the other commands go on
                    done = _gmCheat(text(pars, 1));
                    return;
                case 63:
                    _changeGag(i32(pars, 1), text(pars, 2), flag(pars, 3), i32(pars, 4));
                    return;
                default:
                    done = _callDungeon(methodId, pars, ref result);
                    return;
            }
        }

        partial void _messageSocial(MESSAGES message, ulong objectTo, string strData, int data, ref bool done)
        {
            if (message == MESSAGES.SET_FRIENDS_COUNT)
            {
                // the friends who play, platform friends too: they open the nodes that friends lock
                lock (players.sync)
                {
                    player.friendsPlaying = data;
                }
                log("sendMessage", "SET_FRIENDS_COUNT, " + data, "=> kept");
                sendNodesActivity();
                done = true;
            }
        }

        private bool _gmCheat(string command)
        {
            string[] words = (command ?? string.Empty).Split(' ');
            int level;
            if (words.Length != 2 || words[0].TrimStart('/') != "gm" || !int.TryParse(words[1], out level) || level < 0)
            {
                return false;
            }
            lock (players.sync)
            {
                player.gmLevel = level;
            }
            log("test_ExecuteCheatCommand", "\"" + command + "\"", "=> gm level set");
            connection.sendHeroDescription();
            return true;
        }

        /// <summary>A game master mutes (for length seconds) or unmutes a player: his chat lines are not sent then.</summary>
        private void _changeGag(int clientId, string nick, bool set, int length)
        {
            PlayerState target = players.byClientId(clientId);
            string refusal = null;
            Restrict gag = new Restrict();
            lock (players.sync)
            {
                if (player.gmLevel < GM_PRENTICE)
                {
                    refusal = "not a game master";
                }
                else if (target == null || target == player)
                {
                    refusal = "no such player";
                }
                else
                {
                    target.gagUntil = set && length > 0 ? GameConnection.unixTime() + length : 0;
                    gag.time = target.gagUntil;
                    gag.reason = 0;
                }
            }
            log("changeGag", clientId + ", \"" + nick + "\", " + set + ", " + length, refusal != null ? "refused: " + refusal
                : set ? "=> muted until " + gag.time : "=> unmuted");
            if (refusal == null)
            {
                connection.deliver(target, set ? EVENT_MESSAGE_TYPES.MESSAGE_TYPE_GAG_SET : EVENT_MESSAGE_TYPES.MESSAGE_TYPE_GAG_UNSET, gag, true);
            }
        }
    }
}
