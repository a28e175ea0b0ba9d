// Stand-in for the game's servers: the offers part of the location object (AI.RAILocation): the goods of the
// minishops that are not bag items (gold bought for crystals); lottery boxes opened from the bag.
using System;
using System.Collections.Generic;
using System.Linq;
using Loot;
using SharedTypes;

namespace GameServer
{
    public sealed partial class LocationEntity
    {
        partial void _callOffer(short methodId, Dictionary<byte, object> pars, ref object result, ref bool done)
        {
            ItemDesc item = methodId == 41 ? _item(u32(pars, 1)) : null;
            if (item != null && item.category == ItemDecl.ItemCategories.Money)
            {
                result = _moneyTradeContext(item, i32(pars, 2), i32(pars, 3));
                done = true;
            }
            item = methodId == 67 ? _item(u32(pars, 1)) : null;
            if (item != null && item.type == ItemDecl.ItemTypes.LotteryBox)
            {
                _openLotteryBox(item);
                done = true;
            }
        }

        private static readonly Random _lotteryDraw = new Random();

        /// <summary>
        /// useInventoryItem of a lottery box: the box leaves the bag and three of its lots (mall.xml lottery), drawn by
        /// weight, go into it (MESSAGE_TYPE_LOTTERY_BOX_OPENED).
        /// </summary>
        private void _openLotteryBox(ItemDesc box)
        {
            List<World.LotteryLot> lots = world.lotteryLots.FindAll(l => l.boxId == box.uid);
            LotteryBoxOpenedResult opened = new LotteryBoxOpenedResult { usedItemId = box.uid };
            lock (players.sync)
            {
                if (lots.Count == 0 || !player.takeItem(box.uid, 1))
                {
                    log("useInventoryItem", box.uid.ToString(), lots.Count == 0 ? "=> refused: the box holds no lots" : "=> refused: the bag has no box " + box.uid);
                    return;
                }
                World.LotteryLot[] drawn = new World.LotteryLot[3];
                for (int i = 0; i < drawn.Length; i++)
                {
                    int roll = _lotteryDraw.Next(lots.Sum(l => l.weight));
                    drawn[i] = lots.First(l => (roll -= l.weight) < 0);
                    player.giveItem(drawn[i].itemId, (ulong)drawn[i].count);
                }
                opened.item1 = drawn[0].itemId;
                opened.count1 = drawn[0].count;
                opened.item2 = drawn[1].itemId;
                opened.count2 = drawn[1].count;
                opened.item3 = drawn[2].itemId;
                opened.count3 = drawn[2].count;
            }
            log("useInventoryItem", box.uid.ToString(), string.Format("=> lottery box opened: {0}x{1}, {2}x{3}, {4}x{5}",
                opened.item1, opened.count1, opened.item2, opened.count2, opened.item3, opened.count3));
            connection.deliver(player, EVENT_MESSAGE_TYPES.MESSAGE_TYPE_LOTTERY_BOX_OPENED, opened, true);
        }

        /// <summary>getItemMallTradeContext of a Money item: its mall lot, paying for which credits the item's value in gold.</summary>
        private string _moneyTradeContext(ItemDesc item, int tradeType, int count)
        {
            string context = _mallTradeContext(item.uid, tradeType, count);
            PlayerState p = player;
            lock (players.sync)
            {
                TradeOffer offer;
                if (p.trades.TryGetValue(context, out offer))
                {
                    offer.apply = n => p.gold += (long)item.value * n;
                    offer.what = "gold " + item.value + " (item " + item.uid + ")";
                }
            }
            return context;
        }
    }
}
