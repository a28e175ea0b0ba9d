using System.Collections.Generic;

/// <summary>
/// The wrapper of the store (GameCore.getItemsStoreApi): it forwards to the store of the active social network
/// (its ISocialNetworkApi component, when that is an IItemsStoreApi too), or to ItemsStoreDefault when the network
/// has no store. The payment's answer goes to the session (LogicSession._openPaymentPromptDelegate), which tells the
/// player when it failed.
/// </summary>
public class ItemsStoreApi
{
    private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(ItemsStoreApi));

    private readonly ItemsStoreDefault _defaultStore = new ItemsStoreDefault();

    /// <summary>
    /// The store of the active social network, or the default one
    /// </summary>
    private IItemsStoreApi _store
    {
        get
        {
            SocialNetworkApi snApi = GameCore.getSocialNetworkApi();
            IItemsStoreApi store = (snApi != null) ? snApi.activeSocialNetworkApi as IItemsStoreApi : null;
            return store ?? _defaultStore;
        }
    }

    public bool IsSupportedMobilePayments()
    {
        return _store.IsSupportedMobilePayments();
    }

    /// <summary>
    /// Opens the payment dialog of the store for count items of itemDesc at price
    /// </summary>
    public bool OpenPaymentPrompt(Loot.ItemDesc itemDesc, ulong price, int count, bool isMobile)
    {
        if (itemDesc == null)
        {
            _log.Error("OpenPaymentPrompt: no item");
            return false;
        }

        _log.Info("OpenPaymentPrompt: item {0}, price {1}, count {2}, mobile {3}", itemDesc.uid, price, count, isMobile);

        Logic.LogicSession session = GameCore.getSession();
        openPaymentPromptDelegate callback = (session != null) ? new openPaymentPromptDelegate(session._openPaymentPromptDelegate) : null;
        return _store.OpenPaymentPrompt(itemDesc, price, count, new List<PostParamPair>(), isMobile, callback);
    }
}
