/*
 * Implements the item store and social network interfaces for one web platform. It sends named
 * calls through a SocialNetworkConnector and requests a PHP callback script on the game's host.
 * Most operations start a coroutine that calls connector.SNCall, polls the returned connection
 * every 0.1 s until it is complete, then parses the response, often a JSON array, and passes the
 * result to the caller's delegate. Inside the game, platform user ids carry the "ag" prefix; it is
 * stripped before ids are sent and added to ids that come back. Unsupported features return false,
 * do nothing or log an error, and prompts first leave full-screen mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Common;

using Newtonsoft.Json.Linq;

using UnityEngine;

public class ArmorGamesApi : MonoBehaviour, IItemsStoreApi, ISocialNetworkApi
{
    /// <summary>
    /// Prefix that marks platform user ids inside the game, e.g. "ag123" in the game is "123" on
    /// the platform.
    /// </summary>
    private const string _prefix = "ag";

    private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(ArmorGamesApi));

    public string PHPCallbackScript
    {
        get
        {
            // Produces "callback.ag.php", the script used for PHP calls.
            return string.Format("callback.{0}.php", _prefix);
        }
    }

    /// <summary>
    /// Used by every connector call here without a null check, so it must be assigned before those
    /// calls.
    /// </summary>
    public SocialNetworkConnector connector;

    #region ISocialNetworkApi Members

    public bool Init()
    {
        // Needs no setup and always reports success.
        return true;
    }

    #endregion

    #region IItemsStoreApi Members

    public SharedTypes.MoneyType GetCurrency()
    {
        // Prices in this store are in crystals.
        return SharedTypes.MoneyType.Crystal;
    }

    public SharedTypes.SocialNetworkOrPlatformIDs GetItemMallName()
    {
        return SharedTypes.SocialNetworkOrPlatformIDs.armorgames;
    }

    public string GetIcon()
    {
        return "armorgames";
    }

    #endregion

    public bool IsSupportedExpX2()
    {
        return false;
    }

    public bool IsSupportedInvite()
    {
        return false;
    }

    public bool IsSupportedUserDefinedInvite()
    {
        return false;
    }

    public bool IsSupportedShare()
    {
        return false;
    }

    public bool IsSupportedRequest()
    {
        return false;
    }

    /// <summary>
    /// Dungeon invite is the only one of the IsSupported flags here that returns true.
    /// </summary>
    public bool IsSupportedDungeonInvite()
    {
        return true;
    }

    public string FormatPrice(int price)
    {
        // Puts a dollar sign before the integer as given, e.g. 5 gives "$ 5".
        return "$ " + price;
    }

    public string FormatLocalPrice(int centPrice, uint itemId)
    {
        return ItemsStoreDefault.FormatLocalPriceCommon(centPrice, itemId, false);
    }

    public bool IsSupportedMobilePayments()
    {
        return false;
    }

    public string FormatMobilePrice(uint itemId)
    {
        // Callers must first check IsSupportedMobilePayments, which returns false.
        throw new NotSupportedException();
    }

    public void Login(bool needRequestToken, Action onLoginSuccessCallback, Action onLoginFailedCallback)
    {
        // This and the next three login entry points only log an error; no callback is invoked.
        Debug.LogError("Неверно! В данном соц.сети вход происходит от игрока: ArmorGamesApi.Login\n");
    }

    public void Logout()
    {
        Debug.LogError("Неверно! В данном соц.сети вход происходит от игрока: ArmorGamesApi.Logout\n");
    }

    public void OnLoginSuccess(string newToken)
    {
        Debug.LogError("Неверно! В данном соц.сети вход происходит от игрока: ArmorGamesApi.OnLoginSuccess\n");
    }

    public void OnLoginCancel()
    {
        Debug.LogError("Неверно! В данном соц.сети вход происходит от игрока: ArmorGamesApi.OnLoginCancel\n");
    }

    public void Auth(string version, string platform, authDelegate callback)
    {
        // The platform argument is not used.
        StartCoroutine(AuthEnumerator(version, callback));
    }

    private IEnumerator AuthEnumerator(string version, authDelegate callback)
    {
        // The session description returned here is appended to the callback script URL.
        SocialNetworkConnection connection = connector.SNCall("GetSessionDescription", null);
        while (!connection.complete)
        {
            yield return new WaitForSeconds(0.1f);
        }

        // The script name matches PHPCallbackScript; the rnd value from Random.value gives every
        // request a distinct URL.
        WWW auth = new WWW(GameCore.gameCanvas + "callback.ag.php" + connection.response + "&action=auth&rnd=" + UnityEngine.Random.value);
        yield return auth;

        // Both lines log on every request, including successful ones.
        Debug.Log("Error Auth: " + auth.error);
        Debug.Log("Receive Auth: " + auth.text);

        // The callback receives either the response body or the error text through the same string
        // parameter.
        if (callback != null)
        {
            if (String.IsNullOrEmpty(auth.error))
            {
                callback(auth.text);
            }
            else
            {
                callback(auth.error);
            }
        }
    }

    public void CheckInvites(List<string> snIds, checkInvitesDelegate callback)
    {
        StartCoroutine(CheckInvitesEnumerator(snIds, callback));
    }

    /// <summary>
    /// This method has no yield, so id filtering and parameter building run as soon as it is
    /// called, and the coroutine runs the enumerator returned by CallPHPEnumerator.
    /// </summary>
    private IEnumerator CheckInvitesEnumerator(List<string> snIds, checkInvitesDelegate callback)
    {
        List<string> uids = new List<string>();
        if (snIds != null)
        {
            foreach (string snId in snIds)
            {
                // Ids without the prefix are dropped, e.g. ["ag12", "x5"] sends only "12".
                if (snId.StartsWith(_prefix))
                {
                    uids.Add(snId.Substring(_prefix.Length));
                }
            }
        }

        List<PostParamPair> postParams = new List<PostParamPair>();
        postParams.Add(new PostParamPair("client_id", GameCore.getSession().playerData.description.clientId.ToString()));
        // Ids are joined with commas; an empty list sends an empty string.
        postParams.Add(new PostParamPair("uids", string.Join(",", uids.ToArray())));

        return CallPHPEnumerator(
            "checkinvite",
            postParams,
            (string json_result) =>
            {
                if (callback != null)
                {
                    callback(json_result);
                }
            }
        );
    }

    public void CallPHP(string methodName, List<PostParamPair> postParams, callPHPDelegate callback)
    {
        StartCoroutine(CallPHPEnumerator(methodName, postParams, callback));
    }

    private IEnumerator CallPHPEnumerator(string methodName, List<PostParamPair> postParams, callPHPDelegate callback)
    {
        // Statistics are posted directly to the callback script with the session description;
        // every other method goes through the shared default implementation.
        if(methodName == "statistics")
        {
            SocialNetworkConnection connection = connector.SNCall("GetSessionDescription", null);
            while (!connection.complete)
            {
                yield return new UnityEngine.WaitForSeconds(0.1f);
            }
            
            WWWForm form = new WWWForm();
            foreach (PostParamPair param in postParams)
            {
                // Each parameter becomes a POST field.
                form.AddField(param.key, param.value);
            }
            WWW stat = new WWW(GameCore.gameCanvas + PHPCallbackScript + connection.response + "&action=statistics&rnd=" + UnityEngine.Random.value, form);
            Debug.Log("Send statistics.");
            yield return stat;
            if(callback != null)
            {
                // As in Auth, the callback receives either the body or the error text.
                if(String.IsNullOrEmpty(stat.error))
                {
                    callback(stat.text);
                }
                else
                {
                    callback(stat.error);
                }

            }
        }
        else
        {
            IEnumerable phpCommon = SocialNetworkDefaultApi.CallPHPCommonEnumerable(connector, PHPCallbackScript, methodName, postParams, callback);

            foreach(var item in phpCommon)
            {
                // Re-yields each step of the shared enumerator, so this coroutine lasts exactly as
                // long as that one.
                yield return item;
            }
        }
    }

    public void InviteFriends(string eventKey, List<string> excludeIds, inviteFriendsDelegate callback)
    {
        // Leaves full-screen mode before the platform's invite prompt; eventKey and excludeIds are
        // not used.
        Screen.fullScreen = false;
        StartCoroutine(InviteFriendsEnumerator(callback));
    }

    public IEnumerator InviteFriendsEnumerator(inviteFriendsDelegate callback)
    {
        SocialNetworkConnection connection = connector.SNCall("InvitePrompt", null);
        while (!connection.complete)
        {
            yield return new WaitForSeconds(0.1f);
        }

        if (callback != null)
        {
            // Once the prompt call completes, the callback always receives null.
            callback(null);
        }
    }

    public void AppRequestFriends(string eventKey, List<string> excludeIds, string title, string message, appRequestFriendsDelegate callback)
    {
    }

    public void OpenAppRequestsPrompt(string messageType, string eventKey, List<string> snIds, string title, string message, string eventData, string uniqueTrackingTag, openAppRequestsPromptDelegate callback)
    {
        Screen.fullScreen = false;
        StartCoroutine(OpenAppRequestsPromptEnumerator(messageType, eventKey, snIds, title, message, eventData, uniqueTrackingTag, callback));
    }

    private IEnumerator OpenAppRequestsPromptEnumerator(string messageType, string eventKey, List<string> snIds, string title, string message, string eventData, string uniqueTrackingTag, openAppRequestsPromptDelegate callback)
    {
        List<string> uids = new List<string>();
        if (snIds != null)
        {
            foreach (string snId in snIds)
            {
                if (snId.StartsWith(_prefix))
                {
                    uids.Add(snId.Substring(_prefix.Length));
                }
            }
        }

        // Sends the stripped ids as one comma-joined string, with the message and event key.
        SocialNetworkConnection connection = connector.SNCall("AppRequestPrompt", new object[] { string.Join(",", uids.ToArray()) , message, eventKey });
        while (!connection.complete)
        {
            yield return new WaitForSeconds(0.1f);
        }

        if (callback != null)
        {
            // Reports success with each returned id prefixed, e.g. ["12","34"] becomes
            // ["ag12","ag34"]; the response must be a JSON array of strings.
            callback(true, JArray.Parse(connection.response).Values<string>().Select((string id) => _prefix + id).ToList());
        }
    }

    public void DeleteAppRequest(string eventKey)
    {
    }

    public void PostToWall()
    {
    }

    public void Publish(SharingInfo info)
    {
        // Only sharing or achievement entries are forwarded; any other entry is ignored.
        if (info.isSharing || info.isAchievement)
        {
            Publish(
                info.EventKey, info.SocialNetworkID,
                info.Title, info.Text, info.Description, info.Image, info.Properties, info.Actions, info.StatProperties,
                info.SharingCallback, info.WallpostConfirmation
                );

        }
    }

    public void PublishAchievement(string achievement, publishAchievementDelegate callback)
    {
    }

    public void PublishLevel(int level, publishLevelDelegate callback)
    {
        StartCoroutine(PublishLevelEnumerator(level, callback));
    }

    private IEnumerator PublishLevelEnumerator(int level, publishLevelDelegate callback)
    {
        // The call is not awaited and the callback is never invoked.
        connector.SNCall("PublishLevel", new object[] { level });
        yield return null;
    }

    public void PublishOpenGraphActivity(string type, string euid, publishOpenGraphActivityDelegate callback, bool expl = false)
    {
    }

    public void PublishScore(int score, publishScoreDelegate callback)
    {
    }

    public void PublishWins(int winsCount, publishWinsDelegate callback)
    {
    }

    public void GetUserData(getUserDataDelegate callback)
    {
        StartCoroutine(GetUserDataEnumerator(callback));
    }

    private IEnumerator GetUserDataEnumerator(getUserDataDelegate callback)
    {
        // The requested fields are passed as one comma-separated string.
        SocialNetworkConnection connection = connector.SNCall("GetUserData", new object[] { "uid,username,gender,avatar" });
        while (!connection.complete)
        {
            yield return new WaitForSeconds(0.1f);
        }

        SocialNetworkUserData userData = null;

        JArray arr = JArray.Parse(connection.response);
        // Only a response holding exactly one user produces data; any other count passes null to
        // the callback.
        if (arr.Count == 1)
        {
            JObject data = (JObject)arr[0];
                                    
            // The platform uid gets the prefix, e.g. 123 becomes "ag123"; gender "Female" maps to
            // 1 and any other or missing value to 2, and the photo is read from avatar_med.
            userData = new SocialNetworkUserData(_prefix + data["uid"])
            {
                first_name = data.Value<string>("username"),
                last_name = string.Empty,
                nickname = data.Value<string>("username"),
                sex = string.Equals(data.Value<string>("gender"), "Female") ? 1 : 2,
                online = true,
                photo = data.Value<string>("avatar_med"),
                app_user = true
            };
        }

        if (callback != null)
        {
            callback(userData);
        }
    }

    public void GetUserFriendsData(getUserFriendsDataDelegate callback)
    {
        StartCoroutine(GetUserFriendsEnumerator(callback));
    }

    private IEnumerator GetUserFriendsEnumerator(getUserFriendsDataDelegate callback)
    {
        SocialNetworkConnection connection = connector.SNCall("GetUserFriendsData", new object[] { "uid,username,gender,avatar" });
        while (!connection.complete)
        {
            yield return new WaitForSeconds(0.1f);
        }

        List<SocialNetworkUserData> userFriendsData = new List<SocialNetworkUserData>();

        // Every array element must be a JSON object; an empty array gives an empty list.
        JArray users = JArray.Parse(connection.response);
        foreach (JObject user in users)
        {
            // Same mapping as for the current user, except that app_user is true only when
            // plays_game equals 1.
            SocialNetworkUserData userData = new SocialNetworkUserData(_prefix + user["uid"])
            {
                first_name = user.Value<string>("username"),
                last_name = string.Empty,
                sex = string.Equals(user.Value<string>("gender"), "Female") ? 1 : 2,
                photo = user.Value<string>("avatar_med"),
                app_user = user.Value<int>("plays_game") == 1
            };

            userFriendsData.Add(userData);
        }

        if (callback != null)
        {
            callback(userFriendsData);
        }
    }

    public void GetUserAppFriendsId(getUserAppFriendsIdDelegate callback)
    {
        Debug.Log("GetUserAppFriendsId");
        StartCoroutine(GetUserAppFriendsIdEnumerator(callback));
    }
    
    private IEnumerator GetUserAppFriendsIdEnumerator(getUserAppFriendsIdDelegate callback)
    {
        SocialNetworkConnection connection = connector.SNCall("GetUserAppFriendsId", null);
        while (!connection.complete)
        {
            yield return new WaitForSeconds(0.1f);
        }

        if (callback != null)
        {
            // Each returned id gets the prefix, e.g. "7" becomes "ag7".
            callback(JArray.Parse(connection.response).Values<string>().Select((string id) => _prefix + id).ToList());
        }
    }

    public void Publish(string eventKey, string snId, string title, string text, string description, string image,
        List<PublishProperty> properties, List<PublishAction> actions, List<PublishProperty> stat_properties, publishDelegate callback, bool postConfirm)
    {
        if (postConfirm)
        {
            Screen.fullScreen = false;
        }

        // stat_properties is not passed on to the coroutine.
        StartCoroutine(PublishEnumerator(eventKey, snId, title, text, description, image, properties, actions, callback));
    }

    private IEnumerator PublishEnumerator(string eventKey, string snId, string title, string text, string description, string image,
        List<PublishProperty> properties, List<PublishAction> actions, publishDelegate callback)
    {
        // Only the first action's name is sent, or an empty string when actions is null.
        SocialNetworkConnection connection = connector.SNCall("PublishPrompt", new object[] { eventKey, title, description, image, actions != null ? actions[0].name : string.Empty });
        // Without a callback the loop does not wait, so the coroutine ends right after the call.
        while (!connection.complete && callback != null)
        {
            yield return new WaitForSeconds(0.1f);
        }

        if (callback != null)
        {
            callback(connection.response);
        }
    }

    public bool OpenPaymentPrompt(Loot.ItemDesc itemDesc, ulong price, int count, List<PostParamPair> postParams, bool isMobile, openPaymentPromptDelegate callback)
    {
        // Returns true at once; the result of the payment arrives later through the callback.
        Screen.fullScreen = false;
        StartCoroutine(PaymentPromptEnumerator(itemDesc, price, count, callback));
        return true;
    }

    private IEnumerator PaymentPromptEnumerator(Loot.ItemDesc itemDesc, ulong price, int count, openPaymentPromptDelegate callback)
    {
        string name = TextManager.Singleton.GetText(itemDesc.name);
        // Placeholders in the item description are filled in through _onItemContext.
        string description = TextManager.Singleton.ParseAndFormat(itemDesc.textDescription,
            (string theName, ref string theValue, ref bool theResult) => { _onItemContext(itemDesc, theName, ref theValue, ref theResult); });
        string itemId = itemDesc.uid.ToString();
        int clientId = GameCore.getNetworkClient().clientId;

        SocialNetworkConnection connection = connector.SNCall("PaymentPrompt", new object[] { name, description, itemId, price, count, clientId });
       
        while (!connection.complete)
        {
            yield return new WaitForSeconds(0.1f);
        }

        if (callback != null)
        {
            // Only the exact response "1" counts as a successful payment.
            callback(connection.response.Equals("1"));
        }
    }

    private void _onItemContext(Loot.ItemDesc itemDesc, string theName, ref string theValue, ref bool theResult)
    {
        Common.ItemTooltipHelper.OnContextParam(itemDesc, null, null, null, theName, ref theValue, ref theResult);
    }

    public void OnApplicationQuit()
    {
        // Running coroutines are stopped through QuitManager.TryDo when the application quits.
        QuitManager.TryDo(StopAllCoroutines);
    }

    public void OnTutorialEnd()
    {
    }

    public void OnSubscriptionCompleted()
    {
        Debug.Log("OnSubscriptionCompleted");
    }

    public void OnSuccessPayment()
    {
        Debug.Log("OnSuccessPayment");
    }

    public void SendStatisticsInfo(string eventType, string messageType, List<PostParamPair> data, callPHPDelegate callback)
    {
        StartCoroutine(SendStatisticsInfoEnumerator(eventType, messageType, data, callback));
    }

    private IEnumerator SendStatisticsInfoEnumerator(string eventType, string messageType, List<PostParamPair> data, callPHPDelegate callback)
    {
        // A null list is replaced so that the two event fields can still be inserted.
        if (data == null)
        {
            data = new List<PostParamPair>();
        }

        // Inserts into the caller's own list, so eventType and messageType become its first two
        // entries and stay there after the call.
        data.Insert(0, new PostParamPair("eventType", eventType));
        data.Insert(1, new PostParamPair("messageType", messageType));

        // No yield here either; the statistics branch of CallPHPEnumerator performs the request.
        return CallPHPEnumerator("statistics", data, callback);
    }

    public void SendPaymentStatistics(uint itemId, ulong price, int count, string eventSuffix)
    {
        // Runs synchronously: a single connector call with the player's level added, with no
        // coroutine and no wait.
        SendPaymentStatisticsEnumerator(itemId, price, count, eventSuffix);
    }

    private void SendPaymentStatisticsEnumerator(uint itemId, ulong price, int count, string eventSuffix)
    {
        uint playerLevel = GameCore.getSession().playerData.description.level;
        connector.SNCall("SendPaymentStatistics", new object[] { itemId, price, count, playerLevel, eventSuffix });
    }

    public void SendCustomEventStatisticsJS(string data)
    {
        // The data string is passed to the connector unchanged.
        connector.SNCall("SendStatistics", new object[] { data });
    }

    private WWW GetPHP(string method, string session, List<PostParamPair> postParams)
    {
        WWWForm form = new WWWForm();
        foreach (PostParamPair param in postParams)
        {
            form.AddField(param.key, param.value);
        }
        return new WWW(GameCore.gameCanvas + "callback.ag.php" + session + "&action=" + method + "&rnd=" + UnityEngine.Random.value, form);
    }

    public void InitSocialNetwork(System.Delegate callback)
    {
        SocialNetworkDefaultApi.InitSocialNetworkCommon(callback);
    }

    public bool IsSupportedClientKontagentAPI()
    {
        return false;
    }

    public void SendApplicationAdded(Dictionary<string, string> data)
    {
        SocialNetworkDefaultApi.SendApplicationAddedCommon(data);
    }
}
