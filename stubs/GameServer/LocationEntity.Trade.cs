// Stand-in for the game's servers: the purchases of the game's own currencies. A trade context (the answer to a
// RAILocation.get*TradeContext call) names what the purchase buys, its price and its currency; the client then sends
// MESSAGES.MALL_INTERACTION "itemId:count:lotId:price:featureKey[:context]" (LogicSession.sendBuyItemInItemMall), and
// the server checks the context, the price the client saw and the hero's money, takes the price, carries out what was
// bought and answers onPurchaseResult (then the hero's new description).
using System;
using System.Collections.Generic;
using System.Globalization;
using Protocol;
using SharedTypes;

namespace GameServer
{
    /// <summary>What a trade context buys: an item of the mall (or a feature), its price a unit and what paying does.</summary>
    public sealed class TradeOffer
    {
        public uint itemId;
        public string lotId = string.Empty;
        public MoneyType currency = MoneyType.Money;
        /// <summary>The price of one unit.</summary>
        public long price;
        /// <summary>The feature that the purchase buys (an upgrade's level...), as the client sends it; int.MinValue: none.</summary>
        public int featureKey = int.MinValue;
        /// <summary>What the purchase is, for the log.</summary>
        public string what = string.Empty;
        /// <summary>Carries out the purchase of count units, under the players' lock, once the price is taken.</summary>
        public Action<uint> apply;
        /// <summary>Tells the client what changed beside the hero's description (after a paid purchase, outside the lock).</summary>
        public Action notify;
    }

    public sealed partial class PlayerState
    {
        /// <summary>The trade contexts given to the player and not used yet, by context id.</summary>
        public readonly Dictionary<string, TradeOffer> trades = new Dictionary<string, TradeOffer>();
        public int tradeNumber;

        public long moneyOf(MoneyType currency)
        {
            return currency == MoneyType.Crystal ? crystals : gold;
        }

        public void pay(MoneyType currency, long amount)
        {
            if (currency == MoneyType.Crystal)
            {
                crystals -= amount;
            }
            else
            {
                gold -= amount;
            }
        }
    }

    public sealed partial class LocationEntity
    {
        /// <summary>
        /// The mall's offer of an item (its lot in the price list that the client got, with the discount of the hero's
        /// level), and of one of its features when featureKey is not int.MinValue; null when the mall doesn't sell it.
        /// Paying puts the items in the hero's bag unless the caller sets another apply.
        /// </summary>
        public TradeOffer mallOffer(uint itemId, int featureKey)
        {
            PlayerState p = player;
            lock (players.sync)
            {
                ItemForCredits2 lot = world.mall.getLotDataByItemId(itemId, p.level, 0);
                if (lot == null || !lot.isAvalibleForBuy(p.level))
                {
                    return null;
                }
                FeatureTablePriceItem feature = featureKey != int.MinValue ? lot.getFeaturePriceItem(featureKey) : null;
                if (featureKey != int.MinValue && feature == null)
                {
                    return null;
                }
                TradeOffer offer = new TradeOffer();
                offer.itemId = itemId;
                offer.lotId = lot.lotId;
                offer.currency = lot.credits ? MoneyType.Crystal : MoneyType.Money;
                offer.price = feature != null ? feature.actualPrice : lot.actualPrice;
                offer.featureKey = featureKey;
                offer.what = "item " + itemId + (feature != null ? " feature " + featureKey : string.Empty);
                offer.apply = count => p.giveItem(itemId, count);
                return offer;
            }
        }

        /// <summary>getItemMallTradeContext(itemId, tradeType, count): a context for the mall's lot of the item ("" if none).</summary>
        private string _mallTradeContext(uint itemId, int tradeType, int count)
        {
            TradeOffer offer = count > 0 ? mallOffer(itemId, int.MinValue) : null;
            string context = offer != null ? openTrade(offer) : string.Empty;
            log("getItemMallTradeContext", itemId + ", " + tradeType + ", " + count, offer != null
                ? "=> \"" + context + "\" (" + offer.price + " " + offer.currency + " each)" : "=> \"\": the mall doesn't sell it");
            return context;
        }

        /// <summary>Gives a trade context for the offer: the string that the client sends back with the purchase.</summary>
        public string openTrade(TradeOffer offer)
        {
            lock (players.sync)
            {
                string context = "trade-" + player.clientId + "-" + (++player.tradeNumber);
                player.trades[context] = offer;
                return context;
            }
        }

        /// <summary>MALL_INTERACTION: "itemId:count:lotId:price:featureKey[:context]", the price being what the client showed.</summary>
        private void _buy(string strData)
        {
            string[] f = (strData ?? string.Empty).Split(new char[] { ':' }, 6);
            uint itemId = 0, count = 0;
            ulong shownPrice = 0;
            int featureKey = int.MinValue;
            string context = f.Length > 5 ? f[5] : string.Empty;
            TradeSessionResult result = TradeSessionResult.RES_OK;
            string why = string.Empty;
            TradeOffer offer = null;
            if (f.Length < 5 || !uint.TryParse(f[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out itemId)
                || !uint.TryParse(f[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out count) || count == 0
                || !ulong.TryParse(f[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out shownPrice)
                || !int.TryParse(f[4], NumberStyles.Integer, CultureInfo.InvariantCulture, out featureKey))
            {
                result = TradeSessionResult.RES_UNSPECIFIED_ERROR;
                why = "malformed";
            }
            lock (players.sync)
            {
                if (result == TradeSessionResult.RES_OK && !player.trades.TryGetValue(context, out offer))
                {
                    result = TradeSessionResult.RES_TRADE_SESSION_NOT_EXIST;
                    why = "no trade context \"" + context + "\"";
                }
                else if (result == TradeSessionResult.RES_OK)
                {
                    player.trades.Remove(context);
                    long total = offer.price * count;
                    if (offer.itemId != itemId || offer.featureKey != featureKey || (ulong)total != shownPrice)
                    {
                        result = TradeSessionResult.RES_INVALID_PRICELIST;
                        why = "the context sells item " + offer.itemId + " (feature " + offer.featureKey + ") at " + total
                            + ", the client showed item " + itemId + " (feature " + featureKey + ") at " + shownPrice;
                    }
                    else
                    {
                        result = _pay(offer, count, out why);
                    }
                }
            }
            log("sendMessage", "MALL_INTERACTION, \"" + strData + "\"", "=> " + result + ": " + why);
            _answerPurchase(offer, count, result);
        }

        /// <summary>Takes the price of count units of the offer from the hero and carries the purchase out (under the players' lock).</summary>
        private TradeSessionResult _pay(TradeOffer offer, uint count, out string why)
        {
            long total = offer.price * count;
            if (player.moneyOf(offer.currency) < total)
            {
                why = offer.what + " costs " + total + " " + offer.currency + ", the hero has " + player.moneyOf(offer.currency);
                return offer.currency == MoneyType.Crystal ? TradeSessionResult.RES_INSUFFICIENT_CRYSTALS : TradeSessionResult.RES_INSUFFICIENT_FUNDS;
            }
            player.pay(offer.currency, total);
            if (offer.apply != null)
            {
                offer.apply(count);
            }
            why = offer.what + " x" + count + " for " + total + " " + offer.currency;
            return TradeSessionResult.RES_OK;
        }

        /// <summary>
        /// Tells the client how the purchase went: onPurchaseResult; after a paid one the purchase event (an item of the
        /// data: the client shows what was bought) and what else changed; then the hero's description.
        /// </summary>
        private void _answerPurchase(TradeOffer offer, uint count, TradeSessionResult result)
        {
            TradeSessionResultData answer = new TradeSessionResultData();
            answer.tradeSessionResult = (int)result;
            answer.lotId = offer != null ? offer.lotId : string.Empty;
            client.onPurchaseResult(answer);
            if (result == TradeSessionResult.RES_OK && world.items.dictItemDefaults.ContainsKey(offer.itemId))
            {
                TryPurchaseItem bought = new TryPurchaseItem();
                bought.itemId = offer.itemId;
                bought.moneyType = offer.currency;
                bought.count = count;
                bought.lotID = offer.lotId;
                bought.context = bought.usedDiscountId = string.Empty;
                bought.fromPremiumShop = !string.IsNullOrEmpty(offer.lotId);
                bought.visiblePrice = (uint)(offer.price * count);
                bought.featurePrices = new List<FeatureTablePriceItem>();
                bought.featureKey = offer.featureKey;
                connection.deliver(player, EVENT_MESSAGE_TYPES.MESSAGE_TYPE_PURCHASE_FOR_VIRTUAL_MONEY, bought, false);
            }
            if (result == TradeSessionResult.RES_OK && offer.notify != null)
            {
                offer.notify();
            }
            connection.sendHeroDescription();
        }
    }
}
