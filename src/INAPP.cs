/*
 * Keeps a static list of in-app items and defers the completion callback of a product request to
 * the next Update call. Each item pairs a numeric item id with a store product id, a price and an
 * availability flag. RequestAppleProducts stores the callback and marks it due. Update, which
 * OSXNative.UpdateKeyboard calls, then invokes it once and clears the flag. Native callbacks fill
 * in the list through SetInappID and SetProductValid, both of which match by id with a linear
 * scan.
 */
using System;
using System.Collections.Generic;
using Common.Statistics;
using Logic;
using UnityEngine;

public class INAPP
{
    public class InAppInfo
    {
        public string inappID;
        public uint itemID;
        public string cost;
        public bool isAviable;

        public InAppInfo(uint _itemID)
        {
            itemID = _itemID;
            isAviable = false;
            // The price stays "-1" and isAviable stays false until SetProductValid finds the
            // product.
            cost = "-1";
        }
    }

    private static List<InAppInfo> items = new List<InAppInfo>();
    private static Action onRequestAppleProductComplette = null;
    private static LogicSession _session;
    /// <summary>
    /// Set by FinishValidateProductInITunes and consumed by Update, so the callback runs on the
    /// next Update rather than inside the request call.
    /// </summary>
    private static bool isNeedCallCallback = false;

    public static void Update()
    {
        // The flag is cleared even when no callback is stored, so a callback registered later is
        // not run for an earlier finish.
        if (isNeedCallCallback)
        {
            if (onRequestAppleProductComplette != null)
            {
                OSXNative.LogStr("INAPP ->> call onRequestAppleProductComplette()");
                onRequestAppleProductComplette();
            }

            isNeedCallCallback = false;
        }
    }

    public static void RequestAppleProducts(Action onComplette)
    {
        // A new request replaces any callback still waiting, so only the latest one runs.
        onRequestAppleProductComplette = onComplette;

        FinishValidateProductInITunes();
    }

    private static void StartValidateProductInITunes()
    {
        foreach (INAPP.InAppInfo inappInfo in items)
        {
            // Items without a product id are skipped with an error log, so the native request
            // covers only ids set through SetInappID.
            if (string.IsNullOrEmpty(inappInfo.inappID))
            {
                Debug.LogError("Try validate empty product inappID\n");
                continue;
            }
            OSXNative.OSX_INAP_AddProductToRequest(inappInfo.inappID);
        }

        OSXNative.OSX_INAP_RequestAllAviableItem();
    }

    public static void SetProductValid(string inappID, string cost)
    {
        bool isFound = false;
        foreach (INAPP.InAppInfo inappInfo in items)
        {
            // The first match wins, and the cost string is stored exactly as received.
            if (inappInfo.inappID == inappID)
            {
                inappInfo.isAviable = true;
                inappInfo.cost = cost;
                isFound = true;
                OSXNative.LogStr("INAPP -> SetProductValid : inappID='" + inappID + "' itemID='" + inappInfo.itemID + "'");
                break;
            }
        }

        if (!isFound)
        {
            OSXNative.LogStr("INAPP -> SetProductValid : inappID='" + inappID + "' - not found!");
        }
    }

    public static bool VerifyProductAviable(uint itemID, out InAppInfo _info)
    {
        _info = null;
        return true;
    }

    public static void FinishValidateProductInITunes()
    {
        isNeedCallCallback = true;
    }

    private static void RequestItemIDs()
    {
        OSXNative.LogStr("RequestAppleProduct: RequestNext");

        int clientId = _session.playerData.description.clientId;

        List<PostParamPair> postParam = new List<PostParamPair>();
        // Builds a comma-joined list; for example, ids 5, 7 and 9 give "5,7,9". items[0] is read
        // without a check, so the list must not be empty.
        string itemIDs = items[0].itemID.ToString();
        for (int i = 1; i < items.Count; ++i)
        {
            itemIDs += ",";
            itemIDs += items[i].itemID.ToString();
        }

        postParam.Add(new PostParamPair("item_ids", itemIDs));
        postParam.Add(new PostParamPair("client_id", clientId.ToString()));
        postParam.Add(new PostParamPair("soc_network_id", Statistics.SocialNetworkUserId));

        SocialNetworkApi snApi = GameCore.getSocialNetworkApi();
        // Even with no API, the completion is still scheduled, so a caller waiting on the callback
        // is not left hanging.
        if (snApi == null)
        {
            OSXNative.LogStr("ERROR: snApi == NULL!");
            FinishValidateProductInITunes();
            return;
        }


        snApi.CallPHP("store_query_items", postParam, StoreQueryCallback);

    }

    public static void StoreQueryCallback(string json_result)
    {
        FinishValidateProductInITunes();
    }

    // Validate is valid ItemID from OSX
    // ---- InAPP ----
    public static void SetInappID(string inappID, string itemID)
    {
        if (string.IsNullOrEmpty(inappID))
        {
            OSXNative.LogStr("ERROR: Can not be set NULL inappID");
            return;
        }
        if (string.IsNullOrEmpty(itemID))
        {
            OSXNative.LogStr("ERROR: Can not be set NULL itemID");
            return;
        }

        foreach (INAPP.InAppInfo info in items)
        {
            // Compares against the decimal text of itemID, so "007" does not match item 7.
            if (info.itemID.ToString() == itemID)
            {
                info.inappID = inappID;
                OSXNative.LogStr("INAPP: Set tem['" + itemID + "'] = '" + inappID + "'");
                return;
            }
        }

        OSXNative.LogStr("ERROR: ItemID: '" + itemID + "' not found");
    }
}
