/*
 * Defines the price and shop data exchanged for items. A price holds a money amount with a gold
 * flag plus per-fraction costs, shop item entries embed a price, and shop info nests those entries
 * per node and per location. combinePriceDescription adds several prices into one total, and the
 * Clone methods copy a price together with its fraction list. TryPurchaseItem carries one purchase
 * request over the stream, and PurchaseLog stores that request in MongoDB with hero data and a
 * cost.
 */
using System;
using System.Collections.Generic;
using Network.Core.BinSaver;


namespace SharedTypes
{
    /// <summary>
    /// One fraction's cost; Clone gives an independent copy because both fields are value types.
    /// </summary>
    public class FractionPrice : IDataStruct
    {
        public uint fractionId;
        public UInt64 fractionCost;

        public FractionPrice()
        {
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref fractionId);
            saver.Add(ref fractionCost);
        }

        internal FractionPrice Clone()
        {
            return new FractionPrice()
            {
                fractionId = this.fractionId,
                fractionCost = this.fractionCost
            };
        }
    }
    public class PriceDescription : IDataStruct
    {
        public UInt64 moneyPrice;
        public Boolean isGold;
        public List<FractionPrice> fractionPrice = new List<FractionPrice>();

        public PriceDescription()
        {
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref moneyPrice);
            saver.Add(ref isGold);
            saver.Add(ref fractionPrice);
        }

        /// <summary>
        /// Adds pd, multiplied by count, into this price. It returns false and changes nothing only
        /// when this price already has a money amount and the gold flag differs; when moneyPrice is
        /// 0, the flag is simply taken from pd. pd and its fractionPrice list must not be null.
        /// </summary>
        public Boolean combinePriceDescription(PriceDescription pd, uint count)
        {
            // Try add to existing (only if it has MoneyPrice > 0)
            if (moneyPrice > 0 && isGold != pd.isGold)
            {
                return false;
            }
            else
            {
                // Example: this price has money 0 and no fractions, and pd has money 10, isGold
                // true and fraction 2 costing 5, with count 3. The result is money 30, isGold true
                // and fraction 2 costing 15. Adding a pd with money 4 and fractions 2 costing 1
                // and 7 costing 2, with count 2, then gives money 38 and fractions 2 costing 17
                // and 7 costing 4.
                moneyPrice += pd.moneyPrice * count;
                isGold = pd.isGold;

                for (int i = 0; i < pd.fractionPrice.Count; i++)
                {
                    Boolean found = false;
                    // A linear search of the current list, which includes entries appended earlier
                    // in this call. Two pd entries with the same id therefore end up summed into
                    // one entry.
                    for (int j = 0; j < fractionPrice.Count; j++)
                    {
                        if (fractionPrice[j].fractionId == pd.fractionPrice[i].fractionId)
                        {
                            fractionPrice[j].fractionCost += pd.fractionPrice[i].fractionCost * count;
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        fractionPrice.Add(new FractionPrice()
                        {
                            fractionId = pd.fractionPrice[i].fractionId,
                            fractionCost = pd.fractionPrice[i].fractionCost * count
                        });
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// A deep copy: the fraction entries are cloned one by one, so changing costs in the result
        /// leaves this price untouched.
        /// </summary>
        internal PriceDescription Clone()
        {
            PriceDescription result = new PriceDescription();

            result.isGold = isGold;
            result.moneyPrice = moneyPrice;

            foreach (FractionPrice fraction in fractionPrice)
            {
                result.fractionPrice.Add(fraction.Clone());
            }

            return result;
        }
    }

    /// <summary>
    /// A shop slot for one item, with stock, price and level bounds. minLevel starts at 0 and
    /// maxLevel at int.MaxValue, and isInfinite starts true with actualCount 0.
    /// </summary>
    public class NodeShopItemDescription : IDataStruct
    {
        public uint itemId = uint.MaxValue;

        public bool isInfinite = true;
        public UInt64 actualCount = 0;
        public PriceDescription actualPrice = new PriceDescription();

        public int minLevel;
        public int maxLevel = int.MaxValue;

        public NodeShopItemDescription()
        {
            
        }

        /// <summary>
        /// Copies the scalar fields and clones actualPrice, so the copy does not share the price
        /// object with the original.
        /// </summary>
        internal NodeShopItemDescription Clone()
        {
            return new NodeShopItemDescription()
            {
                itemId = this.itemId,
                actualCount = this.actualCount,
                isInfinite = this.isInfinite,
                minLevel = this.minLevel,
                maxLevel = this.maxLevel,
                actualPrice = this.actualPrice.Clone()
            };
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref itemId);
            
            saver.Add(ref actualCount);
            saver.Add(ref actualPrice);
            saver.Add(ref isInfinite);

            saver.Add(ref minLevel);
            saver.Add(ref maxLevel);
        }
    }

    public class NodeShopInfo : IDataStruct
    {
        public uint globalNodeId;
        public List<NodeShopItemDescription> items = new List<NodeShopItemDescription>();

        public NodeShopInfo()
        {
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref globalNodeId);
            saver.Add(ref items);
        }
    }

    public class LocationNodesShopInfo : IDataStruct
    {
        public int locationId;
        public List<NodeShopInfo> nodesShop = new List<NodeShopInfo>();

        public LocationNodesShopInfo()
        {
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref locationId);
            saver.Add(ref nodesShop);
        }
    }
    
    /// <summary>
    /// The result of a trade session as a result code, a lot id and a remaining item count, sent in
    /// that order.
    /// </summary>
    public class TradeSessionResultData : IDataStruct
    {
        public int tradeSessionResult;
        public string lotId;
        public uint itemsRest;

        public TradeSessionResultData()
        {
        }
        
        public void serialize(ISaver saver)
        {
            saver.Add(ref tradeSessionResult);
            saver.Add(ref lotId);
            saver.Add(ref itemsRest);
        }
    }

    // Buy item from Shop.
    public class TryPurchaseItem : IDataStruct
    {
        public uint itemId;
        // Store MoneyType as int (-1).
        private int _moneyType = -1;
        /// <summary>
        /// Until set, the backing int is -1, so the getter returns (MoneyType)(-1), which C# allows
        /// even if MoneyType names no such member.
        /// </summary>
        public MoneyType moneyType
        {
            get
            {
                return (MoneyType)_moneyType;
            }
            set
            {
                _moneyType = (int)value;
            }
        }
        public uint count;
        public string context;

        public long crystalCount;
        public long freeCrystalCount;
        public bool fromPremiumShop; // Item comes from PremiumShop
        
        public string lotID; // Применённый лот
        public string usedDiscountId;

        public uint visiblePrice; // Цена, видимая в результатах покупок, перетащенных из группы распродаж.
        public List<FeatureTablePriceItem> featurePrices; // Записи ценника, соответствующие некоторым фичам
        public int featureKey = 0; // Ключ записи из ценника, по которой собирается цена

        public TryPurchaseItem()
        {
        }
        
        public void serialize(ISaver saver)
        {
            saver.Add(ref itemId);
            saver.Add(ref _moneyType);
            saver.Add(ref count);
            saver.Add(ref context);

            saver.Add(ref crystalCount);
            saver.Add(ref freeCrystalCount);
            saver.Add(ref fromPremiumShop);
            
            saver.Add(ref lotID);
            saver.Add(ref usedDiscountId);

            saver.Add(ref visiblePrice);
            saver.Add(ref featurePrices);
            saver.Add(ref featureKey);
        }

        // Поиск elem по его ключу
        public FeatureTablePriceItem getFeaturePriceItem(int featureKey)
        {
            // The parameter featureKey hides the field of the same name, so the lookup uses the
            // argument, not the stored featureKey. A null list returns null; otherwise Find
            // returns the first item whose key matches, or null.
            if (featurePrices == null)
            {
                return null;
            }

            FeatureTablePriceItem elem = featurePrices.Find((FeatureTablePriceItem item) => { return item.key == featureKey; });
            return elem;
        }
    }

    /// <summary>
    /// The MongoDB record of a purchase. It is not an IDataStruct, and only heroId and giftHeroId
    /// have explicit element names and order.
    /// </summary>
    [MongoDB.Bson.Serialization.Attributes.BsonIgnoreExtraElements]
    public class PurchaseLog
    {
        [MongoDB.Bson.Serialization.Attributes.BsonElement("heroId", Order = 1)]
        public ulong heroId;
        [MongoDB.Bson.Serialization.Attributes.BsonElement("giftHeroId", Order = 2)]
        public ulong giftHeroId;
        public uint heroLevel;
        public TryPurchaseItem item;
        public PriceDescription cost = null;
        public int time;

        [MongoDB.Bson.Serialization.Attributes.BsonId]
        public MongoDB.Bson.ObjectId _id { get; set; }

        public PurchaseLog(HeroDescription hero, Protocol.ObjectId giftHeroId, TryPurchaseItem item, PriceDescription cost)
        {
            // Keeps references to item and cost rather than copies, and unwraps giftHeroId to its
            // raw value. time is taken from TimeManager.getUnixTime when the log is constructed.
            this.heroId = hero.heroId;
            this.heroLevel = hero.level;
            this.giftHeroId = giftHeroId.value;
            this.item = item;
            this.cost = cost;
            time = ZENRAVIA.Server.Times.TimeManager.getUnixTime();
        }
    }
}
