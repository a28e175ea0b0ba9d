// Stand-in for the game's servers: what the offers part sends after each entering: the daily reward at the first
// login of a day (MESSAGE_TYPE_KING_REWARD), and the events of GAME_SERVER_OFFER_EVENTS, whose condition the stand-in
// doesn't keep: red_brilliant:HOURS (the red brilliant's visit with its offer of crystals), daily_reward:DAYS (at his
// first entering, the hero played the DAYS - 1 days before today in a row), advertisement:1 (the advertisement's
// purchase dialog: the client shows the special offer or the premium licence's), royal_support:CREATURE:COUNT[:...]
// (the royal support's reinforcement: the creatures join the hero, MESSAGE_TYPE_REINFORCEMENT lists them),
// steam_dlc:NAME (the Steam user owns the DLC NAME of rpg_params steam_dlc: MESSAGE_TYPE_ACTIVATE_STEAM_DLC, once).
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
                if (words.Length == 2 && words[0] == "steam_dlc")
                {
                    _steamDlc(words[1]);
                }
                else if (words.Length < 2 || !int.TryParse(words[1], out n) || n <= 0)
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
                else if (words[0] == "royal_support")
                {
                    _royalSupport(words);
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

        /// <summary>The creatures of royal_support:CREATURE:COUNT[:CREATURE:COUNT...] (types of the game data) join the hero.</summary>
        private void _royalSupport(string[] words)
        {
            ArmyStoreDescriptionList support = new ArmyStoreDescriptionList();
            for (int i = 1; i + 1 < words.Length; i += 2)
            {
                uint creatureId, count;
                if (!uint.TryParse(words[i], out creatureId) || !uint.TryParse(words[i + 1], out count) || count == 0
                    || !world.creatures.Exists(c => c.Key == creatureId))
                {
                    log("event royal_support: no creature '{0}:{1}'", words[i], words[i + 1]);
                    return;
                }
                support.armyStore.Add(new ArmyStoreDescription(creatureId, count));
            }
            if (support.armyStore.Count == 0)
            {
                log("event royal_support: no creatures");
                return;
            }
            lock (_server.players.sync)
            {
                support.armyStore.ForEach(s => player.giveCreatures(s.creature_id, s.count));
            }
            log("event royal_support: {0}", string.Join(", ", support.armyStore.ConvertAll(s => s.creature_id + " x" + s.count)));
            deliver(player, EVENT_MESSAGE_TYPES.MESSAGE_TYPE_REINFORCEMENT, support, true);
        }

        /// <summary>The DLC's items go to the bag the first time the hero enters as its owner; the client shows them.</summary>
        private void _steamDlc(string name)
        {
            SteamDlc.DlcDescription dlc;
            if (!world.coefficients.steamDlcContainer.tryGetDlc(name, out dlc))
            {
                log("event steam_dlc: no DLC '{0}'", name);
                return;
            }
            lock (_server.players.sync)
            {
                if (!player.steamDlcs.Add(name))
                {
                    return;
                }
                dlc.items.ForEach(i => player.giveItem(i.itemId, i.count));
            }
            log("event steam_dlc: {0} activated, {1}", name, string.Join(", ", dlc.items.ConvertAll(i => i.itemId + " x" + i.count)));
            ActivateSteamDlcResult activated = new ActivateSteamDlcResult();
            activated.list.Add(name);
            deliver(player, EVENT_MESSAGE_TYPES.MESSAGE_TYPE_ACTIVATE_STEAM_DLC, activated, true);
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
