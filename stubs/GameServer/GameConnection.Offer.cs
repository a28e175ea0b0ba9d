// Stand-in for the game's servers: what the offers part sends after each entering: the daily reward at the first
// login of a day (MESSAGE_TYPE_KING_REWARD), and the events of GAME_SERVER_OFFER_EVENTS, whose condition the stand-in
// doesn't keep: red_brilliant:HOURS (the red brilliant's visit with its offer of crystals), daily_reward:DAYS (at his
// first entering, the hero played the DAYS - 1 days before today in a row), advertisement:1 (the advertisement's
// purchase dialog: the client shows the special offer or the premium licence's).
using System;
using SharedTypes;

namespace GameServer
{
    public sealed partial class GameConnection
    {
        partial void _enterOffer()
        {
            foreach (string[] words in world.offerEvents)
            {
                int n;
                if (words.Length < 2 || !int.TryParse(words[1], out n) || n <= 0)
                {
                    log("unknown offer event '{0}'", string.Join(":", words));
                }
                else if (words[0] == "red_brilliant")
                {
                    lock (_server.players.sync)
                    {
                        player.rubyStart = unixTime();
                        player.rubyEnd = player.rubyStart + n * 3600;
                    }
                    log("event red_brilliant: the red brilliant stays {0} h", n);
                    sendHeroDescription();
                }
                else if (words[0] == "advertisement")
                {
                    log("event advertisement: the purchase dialog");
                    deliver(player, EVENT_MESSAGE_TYPES.MESSAGE_TYPE_SHOW_ADVERTISEMENT_PURCHASE_DIALOG, null, false);
                }
                else if (words[0] == "daily_reward" && !player.welcomed)
                {
                    lock (_server.players.sync)
                    {
                        player.rewardDay = unixTime() / 86400 - 1;
                        player.rewardLevel = n - 1;
                    }
                    log("event daily_reward: the hero played {0} days in a row before today", n - 1);
                }
            }
            _dailyReward();
        }

        /// <summary>
        /// At the first login of a day, the reward of the days in a row (the next day of the row after yesterday's
        /// login, else day 1; the last day of the table repeats): its gold and item (mall.xml daily).
        /// </summary>
        private void _dailyReward()
        {
            int today = unixTime() / 86400;
            KingReward reward = new KingReward();
            lock (_server.players.sync)
            {
                if (player.rewardDay == today || world.dailyRewards.Count == 0)
                {
                    return;
                }
                player.rewardLevel = player.rewardDay == today - 1 ? Math.Min(player.rewardLevel + 1, world.dailyRewards.Count) : 1;
                player.rewardDay = today;
                World.DailyReward day = world.dailyRewards[player.rewardLevel - 1];
                reward.rewardLevel = player.rewardLevel;
                reward.moneyReward = day.gold;
                player.gold += day.gold;
                if (day.itemId != 0)
                {
                    reward.rewardItems.items.Add(new KingReward.RewardItem { itemId = day.itemId, count = day.count });
                    player.giveItem(day.itemId, (ulong)day.count);
                }
            }
            log("daily reward of day {0}: {1} gold{2}", reward.rewardLevel, reward.moneyReward,
                reward.rewardItems.items.Count > 0 ? ", item " + reward.rewardItems.items[0].itemId + " x" + reward.rewardItems.items[0].count : string.Empty);
            deliver(player, EVENT_MESSAGE_TYPES.MESSAGE_TYPE_KING_REWARD, reward, true);
        }
    }
}
