using System.Collections.Generic;

/// <summary>
/// The store of a social network or platform, where the player buys crystals for real money. The social-network
/// APIs implement it beside ISocialNetworkApi; ItemsStoreDefault is the store when the network has none.
/// </summary>
public interface IItemsStoreApi
{
    /// <summary>A price in the network's own currency, as shown in the shop.</summary>
    string FormatPrice(int price);

    /// <summary>A price in cents of USD, in the player's local currency.</summary>
    string FormatLocalPrice(int centPrice, uint itemId);

    bool IsSupportedMobilePayments();

    /// <summary>The price of an item as the mobile store gives it.</summary>
    string FormatMobilePrice(uint itemId);

    /// <summary>Opens the network's payment dialog for count items at price; callback tells whether it was paid.</summary>
    bool OpenPaymentPrompt(Loot.ItemDesc itemDesc, ulong price, int count, List<PostParamPair> postParams, bool isMobile,
        openPaymentPromptDelegate callback);
}
