// Stand-in for the game's servers: the data of the offers part: the goods of the game-money minishop
// (data/rpg_params.xml gameMoneyMiniShop) and the packs of crystals for real money (mall.xml crystal), sent with the
// mall's price list with the special offers (mall.xml special, each from the server's start for its hours); the
// lottery boxes' lots (mall.xml lottery); the daily rewards (mall.xml daily); the offer events of its settings
// (GAME_SERVER_OFFER_EVENTS).
using System;
using System.Collections.Generic;
using System.Xml;
using SharedTypes;

namespace GameServer
{
    public sealed partial class World
    {
        /// <summary>The reward of a day in a row (mall.xml daily): gold, an item (0: none) and its count.</summary>
        public sealed class DailyReward
        {
            public uint gold, itemId;
            public int count;
        }

        /// <summary>The daily rewards by day in a row (day 1 first).</summary>
        public readonly List<DailyReward> dailyRewards = new List<DailyReward>();

        /// <summary>A lot of a lottery box (mall.xml lottery): the box, the item and count it gives, its weight in the draw.</summary>
        public sealed class LotteryLot
        {
            public uint boxId, itemId;
            public int count, weight;
        }

        public readonly List<LotteryLot> lotteryLots = new List<LotteryLot>();

        /// <summary>GAME_SERVER_OFFER_EVENTS, one event a ';': its words split at ':' ("red_brilliant:2").</summary>
        public readonly List<string[]> offerEvents = new List<string[]>();

        partial void _loadOffer()
        {
            string events = Environment.GetEnvironmentVariable("GAME_SERVER_OFFER_EVENTS") ?? string.Empty;
            foreach (string e in events.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                offerEvents.Add(e.Split(':'));
            }
            foreach (uint itemId in coefficients.gameMoneyMiniShopList)
            {
                if (!mall.gameMoneyMiniShopList.Contains(itemId))
                {
                    mall.gameMoneyMiniShopList.Add(itemId);
                }
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(mallFile);
            foreach (XmlElement e in doc.DocumentElement.SelectNodes("crystal"))
            {
                CrystalForReal pack = new CrystalForReal();
                pack.itemId = _uint(e, "item");
                pack.centPrice = pack.socCurrencyPrice = _uint(e, "cents");
                (e.GetAttribute("red_brilliant") == "true" ? mall.crystalForRedBrilliant : mall.crystalForReal).Add(pack);
            }
            foreach (XmlElement e in doc.DocumentElement.SelectNodes("special"))
            {
                SpecialOffer offer = new SpecialOffer();
                offer.primaryLotID = e.GetAttribute("lot");
                offer.count = Math.Max(1, _uint(e, "count"));
                offer.priority = _uint(e, "priority");
                offer.endTime = e.HasAttribute("hours") ? (uint)(GameConnection.unixTime() + _uint(e, "hours") * 3600) : 0;
                offer.payConditionType = (uint)PAYMENT_CONDITION_TYPE.PLAYER_PAYER_ANY;
                offer.saleAbilities = new List<uint>();
                offer.secondaryLotId = new List<string>(e.GetAttribute("secondary").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                mall.specialOffers.Add(offer);
            }
            foreach (XmlElement e in doc.DocumentElement.SelectNodes("lottery"))
            {
                lotteryLots.Add(new LotteryLot { boxId = _uint(e, "box"), itemId = _uint(e, "item"), count = (int)Math.Max(1, _uint(e, "count")), weight = (int)Math.Max(1, _uint(e, "weight")) });
            }
            foreach (XmlElement e in doc.DocumentElement.SelectNodes("daily"))
            {
                dailyRewards.Add(new DailyReward { gold = _uint(e, "gold"), itemId = _uint(e, "item"), count = (int)Math.Max(1, _uint(e, "count")) });
            }
        }
    }
}
