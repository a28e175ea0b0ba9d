// Stand-in for the game's servers: the offers part of the location object (AI.RAILocation): the goods of the
// minishops that are not bag items (gold bought for crystals).
using System;
using System.Collections.Generic;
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
