using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// The store when the social network has none (SocialNetworkDefaultApi, or no network chosen): nothing can be bought,
/// so a payment is answered unpaid. Its static helpers format prices for the stores of every network: in the player's
/// local currency (the currency settings of SocialNetworkApi) and as the mobile store gives them.
/// </summary>
public class ItemsStoreDefault : IItemsStoreApi
{
    private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(ItemsStoreDefault));

    private const string PRICE_ICON = " <image=textures/interface/common/icons/real_30x30>";

    public string FormatPrice(int price)
    {
        return price.ToString() + PRICE_ICON;
    }

    public string FormatLocalPrice(int centPrice, uint itemId)
    {
        return FormatLocalPriceCommon(centPrice, itemId, false);
    }

    public bool IsSupportedMobilePayments()
    {
        return false;
    }

    public string FormatMobilePrice(uint itemId)
    {
        return FormatMobilePriceCommon(itemId);
    }

    public bool OpenPaymentPrompt(Loot.ItemDesc itemDesc, ulong price, int count, List<PostParamPair> postParams, bool isMobile,
        openPaymentPromptDelegate callback)
    {
        _log.Warn("OpenPaymentPrompt: the current social network has no store; item {0} is not paid",
            itemDesc != null ? itemDesc.uid.ToString() : "null");
        if (callback != null)
        {
            callback(false);
        }
        return false;
    }

    /// <summary>
    /// A price given in cents of USD, in the player's currency: SocialNetworkApi.USDExchangeInverseRate local units a
    /// dollar (0: the price stays in dollars), rounded up to 1/UserCurrencyOffset of the unit, with
    /// UserCurrencyTitle. When isMobile and the mobile store knows the item, its own price.
    /// </summary>
    public static string FormatLocalPriceCommon(int centPrice, uint itemId, bool isMobile)
    {
        if (isMobile)
        {
            string mobilePrice = FormatMobilePriceCommon(itemId);
            if (!string.IsNullOrEmpty(mobilePrice))
            {
                return mobilePrice;
            }
        }

        string title = "USD";
        double rate = 1.0;
        int offset = 100;

        SocialNetworkApi snApi = GameCore.getSocialNetworkApi();
        if (snApi != null)
        {
            if (!string.IsNullOrEmpty(snApi.UserCurrencyTitle))
            {
                title = snApi.UserCurrencyTitle;
            }
            if (snApi.USDExchangeInverseRate > 0)
            {
                rate = snApi.USDExchangeInverseRate;
                offset = Math.Max(1, snApi.UserCurrencyOffset);
            }
        }

        double local = Math.Ceiling(centPrice / 100.0 * rate * offset) / offset;
        string format = (offset > 1) ? "0.00" : "0";
        return local.ToString(format, CultureInfo.InvariantCulture) + " " + title;
    }

    /// <summary>
    /// The price of an item as the mobile store formatted it (CrystalMinishopForm.FormattedPrices, by product id),
    /// or an empty string when the store did not give one
    /// </summary>
    public static string FormatMobilePriceCommon(uint itemId)
    {
        string productId;
        Dictionary<string, string> prices = Gui.CrystalMinishopForm.FormattedPrices;
        if (prices != null && Loot.CrystalPacks.ItemId2ProductId.TryGetValue(itemId, out productId))
        {
            string price;
            if (prices.TryGetValue(productId, out price))
            {
                return price;
            }
        }
        return string.Empty;
    }
}
