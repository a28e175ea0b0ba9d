/*
 * Adapts the game to VK. Each page-side action goes through connector.SNCall, and a coroutine
 * checks the returned connection every 0.1 s until it is complete, then hands its response to the
 * caller's callback. Server-side work goes through CallPHP, which runs the shared
 * CallPHPCommonEnumerable against the script named from _prefix. Ids coming from the page get "vk"
 * prepended, and ids going to it have the prefix stripped, so the rest of the game only sees
 * prefixed ids. Login and logout calls only log errors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json.Linq;

/// <summary>
/// The VKontakte (vk.com) application: the game runs in VK's page, which does the login. The page's JavaScript
/// (through SocialNetworkConnector) gives the session, the user and the friends and opens VK's dialogs (invite, wall
/// post, requests, order box); the game's web callback "callback.vk.php" at GameCore.gameCanvas does the
/// authentication and the server side (statistics, level, invites). Social-network ids are VK's uids with "vk" before.
/// </summary>
public class VKontakteApi : MonoBehaviour, IItemsStoreApi, ISocialNetworkApi
{
    private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(VKontakteApi));

    /// <summary>
    /// The same prefix also names the callback script, so changing it changes both the id format
    /// and the script URL.
    /// </summary>
    private const string _prefix = "vk";
    /// <summary>
    /// _userData reads exactly these keys from each user object; the friends request appends
    /// ",online" to them.
    /// </summary>
    private const string USER_FIELDS = "uid,first_name,last_name,sex,photo_medium";

    /// <summary>
    /// Must be assigned before any of the page calls run, because every SNCall goes through it.
    /// </summary>
    public SocialNetworkConnector connector;

    public string PHPCallbackScript
    {
        // Gives "callback.vk.php", which AuthEnumerator and CallPHP append to GameCore.gameCanvas.
        get { return string.Format("callback.{0}.php", _prefix); }
    }

    public bool Init()
    {
        return true;
    }

    public SharedTypes.MoneyType GetCurrency()
    {
        return SharedTypes.MoneyType.Crystal;
    }

    public SharedTypes.SocialNetworkOrPlatformIDs GetItemMallName()
    {
        return SharedTypes.SocialNetworkOrPlatformIDs.vkontakte;
    }

    public string GetIcon()
    {
        return "vkontakte";
    }

    public bool IsSupportedExpX2()
    {
        return false;
    }

    public bool IsSupportedInvite()
    {
        return true;
    }

    public bool IsSupportedUserDefinedInvite()
    {
        return false;
    }

    public bool IsSupportedShare()
    {
        return true;
    }

    public bool IsSupportedRequest()
    {
        return true;
    }

    public bool IsSupportedDungeonInvite()
    {
        return true;
    }

    public bool IsSupportedClientKontagentAPI()
    {
        return false;
    }

    #region IItemsStoreApi

    public string FormatPrice(int price)
    {
        // A price of 30 becomes "30 votes", with no localisation or plural forms.
        return price.ToString() + " votes";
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
        // IsSupportedMobilePayments returns false, so callers that check it never get here; a
        // direct call throws.
        throw new NotSupportedException("VKontakte has no mobile payments");
    }

    public bool OpenPaymentPrompt(Loot.ItemDesc itemDesc, ulong price, int count, List<PostParamPair> postParams, bool isMobile, openPaymentPromptDelegate callback)
    {
        Screen.fullScreen = false;
        StartCoroutine(PaymentPromptEnumerator(itemDesc, price, count, callback));
        // Always returns true, because the real outcome arrives later through callback once the
        // page answers.
        return true;
    }

    private IEnumerator PaymentPromptEnumerator(Loot.ItemDesc itemDesc, ulong price, int count, openPaymentPromptDelegate callback)
    {
        int clientId = GameCore.getNetworkClient().clientId;
        // The argument order (uid, clientId, price, count) is what the page's PaymentPrompt
        // receives.
        SocialNetworkConnection connection = connector.SNCall("PaymentPrompt", new object[] { itemDesc.uid, clientId, price, count });
        // There is no time limit: the callback fires only after the page marks the connection
        // complete.
        while (!connection.complete)
        {
            yield return new WaitForSeconds(0.1f);
        }
        if (callback != null)
        {
            // Only the exact reply "1" counts as paid; any other reply, an empty one included,
            // reports failure.
            callback(connection.response == "1");
        }
    }

    #endregion

    #region Login and authentication

    public void InitSocialNetwork(Delegate callback)
    {
        SocialNetworkDefaultApi.InitSocialNetworkCommon(callback);
    }

    // The player logs in to VK's page before the game starts: the game has no login of its own there.
    public void Login(bool needRequestToken, Action onLoginSuccessCallback, Action onLoginFailedCallback)
    {
        // Only logs: neither callback is invoked, so a caller waiting on one is never resumed.
        _log.Error("VKontakteApi.Login: the login is VKontakte's page, not the game's");
    }

    public void Logout()
    {
        _log.Error("VKontakteApi.Logout: the logout is VKontakte's page, not the game's");
    }

    public void OnLoginSuccess(string newToken)
    {
        _log.Error("VKontakteApi.OnLoginSuccess: the login is VKontakte's page, not the game's");
    }

    public void OnLoginCancel()
    {
        _log.Error("VKontakteApi.OnLoginCancel: the login is VKontakte's page, not the game's");
    }

    public void Auth(string version, string platform, authDelegate callback)
    {
        // platform is not used; only version reaches the server.
        StartCoroutine(AuthEnumerator(version, callback));
    }

    private IEnumerator AuthEnumerator(string version, authDelegate callback)
    {
        // The reply is pasted between the script name and "&action=auth", so it has to supply the
        // start of the query string.
        SocialNetworkConnection connection = connector.SNCall("GetSessionDescription", null);
        while (!connection.complete)
        {
            yield return new WaitForSeconds(0.1f);
        }

        // version is URL-escaped but the session reply is not. The random rnd value makes each URL
        // different from the last, so a cached answer is not reused.
        WWW auth = new WWW(GameCore.gameCanvas + PHPCallbackScript + connection.response + "&action=auth&version=" + WWW.EscapeURL(version ?? string.Empty) + "&rnd=" + UnityEngine.Random.value);
        yield return auth;
        _log.Info("Auth: error {0}, reply {1}", auth.error, auth.text);
        if (callback != null)
        {
            // A non-empty error wins, so the callback gets either the error text or the reply
            // body, both as a plain string.
            callback(string.IsNullOrEmpty(auth.error) ? auth.text : auth.error);
        }
    }

    public void CallPHP(string methodName, List<PostParamPair> postParams, callPHPDelegate callback)
    {
        StartCoroutine(CallPHPEnumerator(methodName, postParams, callback));
    }

    private IEnumerator CallPHPEnumerator(string methodName, List<PostParamPair> postParams, callPHPDelegate callback)
    {
        // Forwards each step of the shared enumerable so that it runs as this component's
        // coroutine; the callback is invoked inside it.
        foreach (object item in SocialNetworkDefaultApi.CallPHPCommonEnumerable(connector, PHPCallbackScript, methodName, postParams, callback))
        {
            yield return item;
        }
    }

    #endregion

    #region Invites and requests

    public void InviteFriends(string eventKey, List<string> excludeIds, inviteFriendsDelegate callback)
    {
        Screen.fullScreen = false;
        // excludeIds is not passed on to the page.
        StartCoroutine(InviteFriendsEnumerator(eventKey, callback));
    }

    private IEnumerator InviteFriendsEnumerator(string eventKey, inviteFriendsDelegate callback)
    {
        SocialNetworkConnection connection = connector.SNCall("InvitePrompt", new object[] { eventKey });
        while (!connection.complete)
        {
            yield return new WaitForSeconds(0.1f);
        }
        // VK's invite box does not tell whom the player invited
        if (callback != null)
        {
            callback(null);
        }
    }

    public void CheckInvites(List<string> snIds, checkInvitesDelegate callback)
    {
        List<string> uids = new List<string>();
        if (snIds != null)
        {
            // Ids without the prefix are dropped and the rest are stripped: "vk12345" becomes
            // "12345", while "fb99" is skipped.
            uids.AddRange(snIds.Where(id => id.StartsWith(_prefix)).Select(id => id.Substring(_prefix.Length)));
        }

        List<PostParamPair> postParams = new List<PostParamPair>();
        // Reads the client id from the current session, so the player's data must already be
        // loaded.
        postParams.Add(new PostParamPair("client_id", GameCore.getSession().playerData.description.clientId.ToString()));
        // For ["12345", "678"] this sends "12345,678"; no ids send an empty string.
        postParams.Add(new PostParamPair("uids", string.Join(",", uids.ToArray())));
        CallPHP("checkinvite", postParams, delegate(string jsonResult)
        {
            if (callback != null)
            {
                callback(jsonResult);
            }
        });
    }

    // VK has no requests to a chosen list of friends outside OpenAppRequestsPrompt: nobody is asked
    public void AppRequestFriends(string eventKey, List<string> excludeIds, string title, string message, appRequestFriendsDelegate callback)
    {
        _log.Warn("AppRequestFriends is not supported by VKontakte");
        if (callback != null)
        {
            callback(null);
        }
    }

    public void OpenAppRequestsPrompt(string messageType, string eventKey, List<string> snIds, string title, string message, string eventData, string uniqueTrackingTag, openAppRequestsPromptDelegate callback)
    {
        Screen.fullScreen = false;
        // title and uniqueTrackingTag are not passed on to the page.
        StartCoroutine(OpenAppRequestsPromptEnumerator(messageType, eventKey, snIds, message, eventData, callback));
    }

    private IEnumerator OpenAppRequestsPromptEnumerator(string messageType, string eventKey, List<string> snIds, string message, string eventData, openAppRequestsPromptDelegate callback)
    {
        List<string> uids = new List<string>();
        if (snIds != null)
        {
            uids.AddRange(snIds.Where(id => id.StartsWith(_prefix)).Select(id => id.Substring(_prefix.Length)));
        }

        SocialNetworkConnection connection = connector.SNCall("AppRequestsPrompt", new object[] { messageType, eventKey, string.Join(",", uids.ToArray()), message, eventData });
        while (!connection.complete)
        {
            yield return new WaitForSeconds(0.1f);
        }

        List<string> sentTo = null;
        try
        {
            // Expects a JSON array of uids and prefixes each one: ["1","2"] becomes "vk1","vk2".
            sentTo = JArray.Parse(connection.response).Values<string>().Select(id => _prefix + id).ToList();
        }
        catch (Exception e)
        {
            // On an unreadable reply sentTo stays null, which is reported as failure below.
            _log.Warn("AppRequestsPrompt: unexpected reply '{0}': {1}", connection.response, e.Message);
        }

        if (callback != null)
        {
            // The first argument is true only when the reply parsed; the list is never null and is
            // empty on failure.
            callback(sentTo != null, sentTo ?? new List<string>());
        }
    }

    // VK removes a request once its receiver opens it
    public void DeleteAppRequest(string eventKey)
    {
    }

    #endregion

    #region Publishing

    public void Publish(SharingInfo info)
    {
        // VK has no Open Graph actions: only wall posts
        if (info.isSharing || info.isAchievement)
        {
            // Any info that is neither sharing nor an achievement is dropped without a call or a
            // callback.
            Publish(info.EventKey, info.SocialNetworkID, info.Title, info.Text, info.Description, info.Image, info.Properties, info.Actions, info.StatProperties, info.SharingCallback, info.WallpostConfirmation);
        }
    }

    public void Publish(string eventKey, string snId, string title, string text, string description, string image, List<PublishProperty> properties, List<PublishAction> actions, List<PublishProperty> stat_properties, publishDelegate callback, bool postConfirm)
    {
        if (postConfirm)
        {
            // Without confirmation the screen mode is left as it is.
            Screen.fullScreen = false;
        }
        // properties and stat_properties are not passed to the coroutine, so they never reach the
        // page.
        StartCoroutine(PublishEnumerator(eventKey, snId, title, text, description, image, actions, callback));
    }

    private IEnumerator PublishEnumerator(string eventKey, string snId, string title, string text, string description, string image, List<PublishAction> actions, publishDelegate callback)
    {
        // "vk555" gives owner "555"; a null, empty or unprefixed snId gives an empty owner.
        string ownerId = (!string.IsNullOrEmpty(snId) && snId.StartsWith(_prefix)) ? snId.Substring(_prefix.Length) : string.Empty;
        // Only the first action's name is sent; the others are ignored.
        string action = (actions != null && actions.Count > 0) ? actions[0].name : string.Empty;
        SocialNetworkConnection connection = connector.SNCall("PublishPrompt", new object[] { eventKey, ownerId, title, text, description, image, action });
        while (!connection.complete)
        {
            yield return new WaitForSeconds(0.1f);
        }
        if (callback != null)
        {
            // The raw page reply is handed over unparsed.
            callback(connection.response);
        }
    }

    public void PublishAchievement(string achievement, publishAchievementDelegate callback)
    {
        // The achievement, level, score and wins calls share one pattern: a single POST parameter
        // to the callback script under its own method name, with the JSON reply passed through.
        CallPHP("achievement", new List<PostParamPair> { new PostParamPair("achievement", achievement) }, delegate(string jsonResult)
        {
            if (callback != null)
            {
                callback(jsonResult);
            }
        });
    }

    public void PublishLevel(int level, publishLevelDelegate callback)
    {
        // The number is sent as decimal text, so level 12 is posted as "12".
        CallPHP("level", new List<PostParamPair> { new PostParamPair("level", level.ToString()) }, delegate(string jsonResult)
        {
            if (callback != null)
            {
                callback(jsonResult);
            }
        });
    }

    public void PublishScore(int score, publishScoreDelegate callback)
    {
        CallPHP("score", new List<PostParamPair> { new PostParamPair("score", score.ToString()) }, delegate(string jsonResult)
        {
            if (callback != null)
            {
                callback(jsonResult);
            }
        });
    }

    public void PublishWins(int winsCount, publishWinsDelegate callback)
    {
        CallPHP("wins", new List<PostParamPair> { new PostParamPair("wins", winsCount.ToString()) }, delegate(string jsonResult)
        {
            if (callback != null)
            {
                callback(jsonResult);
            }
        });
    }

    // VK has no Open Graph
    public void PublishOpenGraphActivity(string type, string euid, publishOpenGraphActivityDelegate callback, bool expl = false)
    {
    }

    #endregion

    #region User data

    private static SocialNetworkUserData _userData(JObject user)
    {
        // A uid of 123 becomes the id "vk123".
        SocialNetworkUserData userData = new SocialNetworkUserData(_prefix + user.Value<string>("uid"));
        userData.first_name = user.Value<string>("first_name");
        userData.last_name = user.Value<string>("last_name");
        // The nickname is a copy of the first name.
        userData.nickname = userData.first_name;
        // 1 stays 1; every other value, 0 included, becomes 2.
        userData.sex = user.Value<int>("sex") == 1 ? 1 : 2;
        userData.photo = user.Value<string>("photo_medium");
        return userData;
    }

    public void GetUserData(getUserDataDelegate callback)
    {
        StartCoroutine(GetUserDataEnumerator(callback));
    }

    private IEnumerator GetUserDataEnumerator(getUserDataDelegate callback)
    {
        SocialNetworkConnection connection = connector.SNCall("GetUserData", new object[] { USER_FIELDS });
        while (!connection.complete)
        {
            yield return new WaitForSeconds(0.1f);
        }

        SocialNetworkUserData userData = null;
        try
        {
            JArray users = JArray.Parse(connection.response);
            // Exactly one user is expected; an empty or longer array leaves userData null.
            if (users.Count == 1)
            {
                userData = _userData((JObject)users[0]);
                // The current player is marked as online and as an app user, since the game is
                // running.
                userData.online = true;
                userData.app_user = true;
            }
        }
        catch (Exception e)
        {
            _log.Error("GetUserData: unexpected reply '{0}': {1}", connection.response, e.Message);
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
        SocialNetworkConnection connection = connector.SNCall("GetUserFriendsData", new object[] { USER_FIELDS + ",online" });
        while (!connection.complete)
        {
            yield return new WaitForSeconds(0.1f);
        }

        List<SocialNetworkUserData> friends = new List<SocialNetworkUserData>();
        try
        {
            // Each element is cast to JObject, so a non-object element throws. The catch below
            // then keeps the friends parsed before it.
            foreach (JObject user in JArray.Parse(connection.response))
            {
                SocialNetworkUserData userData = _userData(user);
                // Reads online as int?, so a missing field gives null and counts as offline.
                userData.online = user.Value<int?>("online") == 1;
                friends.Add(userData);
            }
        }
        catch (Exception e)
        {
            _log.Error("GetUserFriendsData: unexpected reply '{0}': {1}", connection.response, e.Message);
        }

        if (callback != null)
        {
            callback(friends);
        }
    }

    public void GetUserAppFriendsId(getUserAppFriendsIdDelegate callback)
    {
        StartCoroutine(GetUserAppFriendsIdEnumerator(callback));
    }

    private IEnumerator GetUserAppFriendsIdEnumerator(getUserAppFriendsIdDelegate callback)
    {
        SocialNetworkConnection connection = connector.SNCall("GetUserAppFriendsId", null);
        while (!connection.complete)
        {
            yield return new WaitForSeconds(0.1f);
        }

        // Starts empty so the callback gets an empty list, never null, when parsing fails.
        List<string> ids = new List<string>();
        try
        {
            ids = JArray.Parse(connection.response).Values<string>().Select(id => _prefix + id).ToList();
        }
        catch (Exception e)
        {
            _log.Error("GetUserAppFriendsId: unexpected reply '{0}': {1}", connection.response, e.Message);
        }

        if (callback != null)
        {
            callback(ids);
        }
    }

    #endregion

    #region Events and statistics

    public void OnApplicationQuit()
    {
        // Stopping every coroutine means no pending page call will invoke its callback after quit
        // starts.
        QuitManager.TryDo(() => { StopAllCoroutines(); });
    }

    public void OnTutorialEnd()
    {
    }

    public void OnSubscriptionCompleted()
    {
        _log.Info("OnSubscriptionCompleted");
    }

    public void OnSuccessPayment()
    {
        _log.Info("OnSuccessPayment");
    }

    public void SendStatisticsInfo(string eventType, string messageType, List<PostParamPair> data, callPHPDelegate callback)
    {
        List<PostParamPair> postParams = new List<PostParamPair>();
        // eventType and messageType go first, then any extra pairs in their given order; null data
        // adds nothing.
        postParams.Add(new PostParamPair("eventType", eventType));
        postParams.Add(new PostParamPair("messageType", messageType));
        if (data != null)
        {
            postParams.AddRange(data);
        }
        // callback is passed straight to CallPHP, so it receives the server's raw reply.
        CallPHP("statistics", postParams, callback);
    }

    public void SendApplicationAdded(Dictionary<string, string> data)
    {
        SocialNetworkDefaultApi.SendApplicationAddedCommon(data);
    }

    #endregion
}
