using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Linq;
using Common.Logger;
using Loot;
using RPG;
using Runes;
using SharedTypes;

public class SocialNetworkDefaultApi : MonoBehaviour, ISocialNetworkApi
{
	static readonly Logger _log = Logger.get(typeof(SocialNetworkDefaultApi));

    /// <summary>
    /// Must be assigned before any request runs: the instance methods call connector.SNCall without
    /// a null check, while the static CallPHPCommonEnumerable accepts null and then skips the
    /// session step.
    /// </summary>
    public SocialNetworkConnector connector = null;
    /// <summary>
    /// Prepended to every user id this class returns, so id 42 becomes "sn_id42"; it also makes
    /// PHPCallbackScript "callback.sn_id.php".
    /// </summary>
    private const string _prefix = "sn_id";

    public string PHPCallbackScript
    {
        get
        {
            return string.Format("callback.{0}.php", _prefix);
        }
    }

    public bool Init()
    {
        return true;
    }

    /// <summary>
    /// This getter and the checks through IsSupportedDungeonInvite return fixed values: crystal
    /// currency, the facebook id and icon, and every listed feature supported.
    /// </summary>
    public SharedTypes.MoneyType GetCurrency()
    {
        return SharedTypes.MoneyType.Crystal;
    }

    public SocialNetworkOrPlatformIDs GetItemMallName()
    {
        return SharedTypes.SocialNetworkOrPlatformIDs.facebook;
    }

    public string GetIcon()
    {
        return "facebook";
    }

    public bool IsSupportedExpX2()
    {
        return true;
    }

    public bool IsSupportedInvite()
    {
        return true;
    }

    public bool IsSupportedUserDefinedInvite()
    {
        return true;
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

    public void Login(bool needRequestToken, Action onLoginSuccessCallback, Action onLoginFailedCallback)
    {
        // Login, Logout, OnLoginSuccess and OnLoginCancel only log an error; neither login
        // callback is invoked, so a caller waiting on one does not resume.
        Debug.LogError("Ошибака! В данной соц.сети этот функционал не доступен: SocialNetworkDefault.Login\n");
    }

    public void Logout()
    {
        Debug.LogError("Ошибака! В данной соц.сети этот функционал не доступен: SocialNetworkDefault.Logout\n");
    }

    public void OnLoginSuccess(string newToken)
    {
        Debug.LogError("Ошибака! В данной соц.сети этот функционал не доступен: SocialNetworkDefault.OnLoginSuccess\n");
    }

    public void OnLoginCancel()
    {
        Debug.LogError("Ошибака! В данной соц.сети этот функционал не доступен: SocialNetworkDefault.OnLoginCancel\n");
    }

    public void Auth(string version, string platform, authDelegate callback)
    {
        // The platform argument is not passed on.
        StartCoroutine(AuthEnumerator(version, callback));
    }

    private IEnumerator AuthEnumerator(string version, authDelegate callback)
    {
        Debug.LogWarning("SNCall:GetSessionDescription");
        // Passing a literal null to the params array makes args itself null, not an array that
        // holds one null.
        SocialNetworkConnection connection = connector.SNCall("GetSessionDescription", null);

        // complete is set by the connection's own polling coroutine on the connector, so this loop
        // only waits for it at the same 0.1 second rate.
        while (!connection.complete)
        {
            yield return new WaitForSeconds(0.1f);
        }


        // The page's answer is appended right after the script name and followed by "&action=", so
        // it has to start the query string itself; the random rnd value keeps each URL distinct.
        WWW auth = new WWW(GameCore.gameCanvas + "callback.kg.php" + connection.response + "&action=auth&rnd=" + UnityEngine.Random.value);
        UnityEngine.Debug.Log("Send Auth");
        yield return auth;
        UnityEngine.Debug.Log("Error Auth: " + auth.error);
        UnityEngine.Debug.Log("Receive Auth: " + auth.text);
        if (callback != null)
        {
            // The same callback gets the error text on failure, so callers cannot tell success
            // from failure by the argument's type.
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

    private IEnumerator CheckInvitesEnumerator(List<string> snIdExcludes, checkInvitesDelegate callback)
    {
        // Yields once and ends without calling the callback, so CheckInvites never reports a
        // result.
        yield return null;
    }

    public void CallPHP(string methodName, List<PostParamPair> postParams, callPHPDelegate callback)
    {
        StartCoroutine(CallPHPEnumerator(methodName, postParams, callback));
    }

    private IEnumerator CallPHPEnumerator(string methodName, List<PostParamPair> postParams, callPHPDelegate callback)
    {
        // The statistics action repeats the session, form and request steps inline but iterates
        // postParams without a null check, so callers must pass a list; SendStatisticsInfo does.
        if (methodName == "statistics")
        {
            SocialNetworkConnection connection = connector.SNCall("GetSessionDescription", null);

            while (!connection.complete)
            {
                yield return new WaitForSeconds(0.1f);
            }


            WWWForm form = new WWWForm();

            foreach (PostParamPair param in postParams)
            {
                form.AddField(param.key, param.value);
            }

            WWW stat = new WWW(GameCore.gameCanvas + "callback.kg.php" + connection.response + "&action=statistics&rnd=" + UnityEngine.Random.value, form);
            UnityEngine.Debug.Log("Send statistics.");
            yield return stat;
            UnityEngine.Debug.Log("Error statistics: " + stat.error);
            UnityEngine.Debug.Log("Receive statistics: " + stat.text);
            if (callback != null)
            {
                if (String.IsNullOrEmpty(stat.error))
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
            // Other actions reuse the static helper. Re-yielding each of its items hands every
            // WaitForSeconds and WWW to Unity, so this coroutine pauses exactly as the helper
            // would.
            IEnumerable phpCommon = CallPHPCommonEnumerable(connector, "callback.kg.php", methodName, postParams, callback);

            foreach (object itm in phpCommon)
            {
                yield return itm;
            }
        }
    }
    
    /// <summary>
    /// Being static, it needs no instance: the connector and the script name are parameters, and a
    /// null connector skips the session request.
    /// </summary>
    public static IEnumerable CallPHPCommonEnumerable(SocialNetworkConnector connector, string script_url, string methodName, List<PostParamPair> postParams, callPHPDelegate callback)
    {
        string url = GameCore.gameCanvas + script_url;

        if (connector != null)
        {
            SocialNetworkConnection connection = connector.SNCall("GetSessionDescription", null);

            while (!connection.complete)
            {
                yield return new WaitForSeconds(0.1f);
            }

            url += connection.response;
        }
        else
        {
            // Without a session the URL looks like canvas +
            // "callback.kg.php?&action=level&rnd=0.37", with an empty first query pair.
            url += "?";
        }

        WWWForm form = new WWWForm();

        if (postParams != null)
        {
            foreach (PostParamPair param in postParams)
            {
                form.AddField(param.key, param.value);
            }
        }

        // With a session answer of "?s=1" and action "score", the URL ends in
        // "callback.kg.php?s=1&action=score&rnd=" followed by a random number from 0 to 1.
        WWW wwwCallback = new WWW(url + "&action=" + methodName + "&rnd=" + UnityEngine.Random.value, form);
        UnityEngine.Debug.Log("Send " + methodName + ".");
        yield return wwwCallback;
        UnityEngine.Debug.Log("Error " + methodName + ": " + wwwCallback.error);
        UnityEngine.Debug.Log("Receive " + methodName + ": " + wwwCallback.text);
        // The callback runs only after the request finishes; a null callback just drops the
        // result.
        if (callback != null)
        {
            if (String.IsNullOrEmpty(wwwCallback.error))
            {
                callback(wwwCallback.text);
            }
            else
            {
                callback(wwwCallback.error);
            }
        }
    }

    public void InviteFriends(string eventKey, List<string> excludeIds, inviteFriendsDelegate callback)
    {
        // eventKey and excludeIds are not passed on; the page's InvitePrompt gets no arguments.
        StartCoroutine(InviteFriendsEnumerator(callback));
    }

    public IEnumerator InviteFriendsEnumerator(inviteFriendsDelegate callback)
    {
        SocialNetworkConnection connection = connector.SNCall("InvitePrompt", null);

        while (!connection.complete)
        {
            yield return new WaitForSeconds(0.1f);
        }

        // The page's answer is not read; the callback only learns of completion, with null.
        if (callback != null)
        {
            callback(null);
        }
    }

    public void AppRequestFriends(string eventKey, List<string> excludeIds, string title, string message, appRequestFriendsDelegate callback)
    {
        // Не доступно.
    }

    // Не имплементируется, так как функция нужна только в соц. сетивошках.
    public void OpenAppRequestsPrompt(string messageType, string eventKey, List<string> snIds, string title, string message, String eventData, string uniqueTrackingTag, openAppRequestsPromptDelegate callback)
    {
        // The coroutine sends nothing: after one 0.1 second wait it reports true and an empty id
        // list.
        StartCoroutine(OpenAppRequestsPromptEnumerator(messageType, eventKey, snIds, title, message, eventData, callback));
    }

    private IEnumerator OpenAppRequestsPromptEnumerator(string messageType, string eventkey, List<string> snIds, string title, string message, String eventData, openAppRequestsPromptDelegate callback)
    {
        yield return new WaitForSeconds(0.1f);

        if (callback != null)
        {
            callback(true, new List<string>());
        }
    }

    // Не имплементируется, так как функция нужна только в соц. сетивошках.
    public void DeleteAppRequest(string eventKey)
    {
    }

    #region Posting
    // Не имплементируется, так как функция нужна только в соц. сетивошках.
    public void PostToWall()
    {
    }

    public void Publish(SharingInfo info)
    {
        // Only sharing or achievement info is published; any other info is dropped without calling
        // SharingCallback.
        if (info.isSharing || info.isAchievement) {
            // The overload called drops snId, text, properties, stat properties and the
            // confirmation flag before anything reaches the page.
            Publish(info.EventKey, info.SocialNetworkID, info.Title, info.Text, info.Description, info.Image, info.Properties, info.Actions, info.StatProperties, info.SharingCallback, info.WallpostConfirmation);
        }
    }

    // Для соц. сетей не используется
    public void PublishAchievement(string achievement, publishAchievementDelegate callback)
    {
    }

    public void PublishLevel(int level, publishLevelDelegate callback)
    {
        StartCoroutine(PublishLevelEnumerator(level, callback));
    }

    /// <summary>
    /// Not an iterator: the parameter list is built when PublishLevel calls it, and
    /// CallPHPEnumerator's own coroutine is returned, posting the field "level" with the action
    /// "level".
    /// </summary>
    private IEnumerator PublishLevelEnumerator(int level, publishLevelDelegate callback)
    {
        List<PostParamPair> postParams = new List<PostParamPair>();
        postParams.Add(new PostParamPair("level", level.ToString()));

        // The anonymous method adapts the text result to publishLevelDelegate and skips a null
        // callback.
        return CallPHPEnumerator("level", postParams, delegate (string jsonResult) {
                if (callback != null)
                {
                    callback(jsonResult);
                }
            }
        );
    }

    public void PublishOpenGraphActivity(string type, string euid, publishOpenGraphActivityDelegate callback, bool expl = false)
    {
    }

    public void PublishScore(int score, publishScoreDelegate callback)
    {
        StartCoroutine(PublishScoreEnumerator(score, callback));
    }

    /// <summary>
    /// Same shape as the level case, with the field and action "score".
    /// </summary>
    private IEnumerator PublishScoreEnumerator(int score, publishScoreDelegate callback)
    {
        List<PostParamPair> postParams = new List<PostParamPair>();
        postParams.Add(new PostParamPair("score", score.ToString()));

        return CallPHPEnumerator("score", postParams, delegate (string jsonResult) {
                if (callback != null)
                {
                    callback(jsonResult);
                }
            }
        );
    }

    public void PublishWins(int winsCount, publishWinsDelegate callback)
    {
        StartCoroutine(PublishWinsEnumerator(winsCount, callback));
    }

    /// <summary>
    /// Same again with the field and action "wins"; a winsCount of 7 is posted as "7".
    /// </summary>
    private IEnumerator PublishWinsEnumerator(int winsCount, publishWinsDelegate callback)
    {
        List<PostParamPair> postParams = new List<PostParamPair>();
        postParams.Add(new PostParamPair("wins", winsCount.ToString()));

        return CallPHPEnumerator("wins", postParams, delegate (string jsonResult) {
                if (callback != null)
                {
                    callback(jsonResult);
                }
            }
        );
    }
    #endregion
    
    #region Get User Info
    public void GetUserData(getUserDataDelegate callback)
    {
        StartCoroutine(GetUserDataEnumerator(callback));
    }

    private IEnumerator GetUserDataEnumerator(getUserDataDelegate callback)
    {
        // The page answers GetUserId with the raw user id, which is used without the prefix in the
        // API query.
        SocialNetworkConnection connection = connector.SNCall("GetUserId", null);
        while (!connection.complete)
        {
            yield return new WaitForSeconds(0.1f);
        }
        string userId = connection.response;
        WWW wwwUser = new WWW("http://api.kongregate.com/api/user_info.json?user_id=" + userId);
        yield return wwwUser;

        // Built before parsing, so the callback gets an object with the prefixed id even when the
        // reply cannot be read.
        SocialNetworkUserData userData = new SocialNetworkUserData(_prefix + userId);

        try
        {
            JObject data = JObject.Parse(wwwUser.text);
            // user_vars is read before success is checked; if it is missing, the gender lookup
            // below throws and the catch keeps whatever fields were set so far.
            JObject userVars = data.Value<JObject>("user_vars");
            
            if (data.Value<bool>("success"))
            {
                userData.first_name = data.Value<string>("username");
                userData.last_name = string.Empty;
                // Only the exact text "Female" maps to 1; any other value, including a missing
                // one, maps to 2, while the friends path compares without regard to case.
                userData.sex = String.Equals(userVars.Value<string>("gender"), "Female") ? 1 : 2;
                userData.online = true;
                userData.inBattle = false;
                userData.inPatrolMode = false;
                userData.photo = userVars.Value<string>("avatar_url");
                userData.app_user = true;
                userData.client_id = 0;
                userData.level = 0;
            }
            // Runs whether or not success was true, so an unsuccessful reply leaves nickname equal
            // to an unset first name.
            userData.nickname = userData.first_name;
        }
        catch
        {
            Debug.LogWarning("Error parsing User Data: " + wwwUser.text);
        }

        // Reached after every response, parsed or not, so a call to the callback is no sign of
        // success.
        if (callback != null) {
            callback(userData);
        }
    }

    public void GetUserFriendsData(getUserFriendsDataDelegate callback)
    {
        StartCoroutine(GetUserFriendsEnumerator(callback));
    }

    private IEnumerator GetUserFriendsEnumerator(getUserFriendsDataDelegate callback)
    {
        SocialNetworkConnection connection = connector.SNCall("GetUserId", null);
        while (!connection.complete)
        {
            yield return new WaitForSeconds(0.1f);
        }
        string userId = connection.response;

        List<string> userFriendIds = new List<string>();
        // Yielding the started coroutine waits until paging ends and userFriendIds is filled.
        yield return StartCoroutine(_friendIdsEnumerator(userId, userFriendIds));

        List<SocialNetworkUserData> userFriendsData = new List<SocialNetworkUserData>();

        while (userFriendIds.Count > 0)
        {
            // Ids are requested 50 at a time: 120 friends give batches of 50, 50 and 20, which
            // makes three requests.
            int count = (userFriendIds.Count < 50) ? userFriendIds.Count : 50;
            string friend_ids = string.Join(",", userFriendIds.GetRange(0, count).ToArray());
            // Removing the ids just sent shortens the list, and that is what ends the loop.
            userFriendIds.RemoveRange(0, count);

            WWW wwwFriends = new WWW("http://api.kongregate.com/api/user_info.json?user_ids=" + friend_ids);
            yield return wwwFriends;

            // A batch that fails to parse is logged and skipped; earlier batches stay in the
            // result and later ones are still requested.
            try
            {
                JObject data = JObject.Parse(wwwFriends.text);

                if (data.Value<bool>("success"))
                {
                    JArray users = data.Value<JArray>("users");
                    if (users != null) {
                        foreach (JToken user in users)
                        {
                            JObject userVars = user.Value<JObject>("user_vars");

                            // Concatenation turns the user_id token into text, so id 7 becomes
                            // "sn_id7".
                            SocialNetworkUserData userData = new SocialNetworkUserData(_prefix + user["user_id"]);
                            userData.first_name = user.Value<string>("username");
                            userData.last_name = string.Empty;
                            // A user without user_vars throws here; the outer catch then drops the
                            // rest of this batch and keeps the users already added.
                            userData.photo = userVars.Value<string>("avatar_url");
                            userData.nickname = userData.first_name;

                            // Its own try keeps a failed gender read from losing the user: sex
                            // falls back to 2.
                            try
                            {
                                userData.sex = String.Equals(userVars.Value<string>("gender"), "female", StringComparison.OrdinalIgnoreCase) ? 1 : 2;
                            }
                            catch
                            {
                                userData.sex = 2;
                            }

                            userFriendsData.Add(userData);
                        }
                    }
                }
            }
            catch
            {
                Debug.LogWarning("Error parsing Friends Data: " + wwwFriends.text);
            }
        }

        // The callback gets every friend collected, which may be an empty list when paging or
        // parsing failed.
        if (callback != null) {
            callback(userFriendsData);
        }
    }

    public void GetUserAppFriendsId(getUserAppFriendsIdDelegate callback)
    {
        StartCoroutine(GetUserAppFriendsIdEnumerator(callback));
    }

    private IEnumerator GetUserAppFriendsIdEnumerator(getUserAppFriendsIdDelegate callback)
    {
        SocialNetworkConnection connection = connector.SNCall("GetUserId", null);
        while (!connection.complete)
        {
            yield return new WaitForSeconds(0.1f);
        }
        string userId = connection.response;

        List<string> userFriendIds = new List<string>();
        yield return StartCoroutine(_friendIdsEnumerator(userId, userFriendIds));
        // Ids come back prefixed, so "42" becomes "sn_id42", matching the ids GetUserData builds.
        List<string> userAppFriends = userFriendIds.Select(id => _prefix + id).ToList();

        if (callback != null) {
            callback(userAppFriends);
        }
    }

    /// <summary>Reads the ids of the user's friends into userFriendIds, page by page.</summary>
    private IEnumerator _friendIdsEnumerator(string userId, List<string> userFriendIds)
    {
        // page_num 0 and num_pages 1 force one request. Requests use page_num + 1, and each
        // reply's page_num and num_pages drive the next one, so with 3 pages the requests go 1, 2,
        // 3 and the loop stops when page_num reaches 3.
        int page_num = 0;
        int num_pages = 1;
        while (page_num < num_pages)
        {
            WWW wwwUser = new WWW("http://api.kongregate.com/api/user_info.json?user_id=" + userId + "&friends=true&page_num=" + (page_num + 1));
            yield return wwwUser;

            try
            {
                JObject data = JObject.Parse(wwwUser.text);
                if (data.Value<bool>("success"))
                {
                    JArray friendIds = data.Value<JArray>("friend_ids");
                    if (friendIds != null)
                    {
                        // Ids from every page are appended to the caller's list, which is how the
                        // result is handed back.
                        userFriendIds.AddRange(friendIds.Values<string>());
                    }
                    page_num = data.Value<int>("page_num");
                    num_pages = data.Value<int>("num_pages");
                }
                else
                {
                    // An unsuccessful reply ends paging and keeps the ids from earlier pages.
                    break;
                }
            }
            catch
            {
                Debug.LogError("Error parsing User Friends: " + wwwUser.text + "\n" + "Last success page: " + page_num + "/" + num_pages);
                break;
            }
        }
    }
    #endregion

    #region Dialogs
    public void Publish(string eventKey, string snId, string title, string text, string description, string image, List<PublishProperty> properties, List<PublishAction> actions, List<PublishProperty> stat_properties, publishDelegate callback, bool postConfirm)
    {
        StartCoroutine(PublishEnumerator(eventKey, snId, title, text, description, image, properties, actions, callback));
    }

    private IEnumerator PublishEnumerator(string eventKey, string snId, string title, string text, string description, string image, List<PublishProperty> properties, List<PublishAction> actions, publishDelegate callback)
    {
        // Only the first action's name reaches the page, or an empty string when there are no
        // actions.
        SocialNetworkConnection connection = connector.SNCall("PublishPrompt", new object[] { eventKey, title, description, image, actions != null && actions.Count > 0 ? actions[0].name : string.Empty });
        while (!connection.complete)
        {
            yield return new WaitForSeconds(0.1f);
        }

        if (callback != null)
        {
            callback(connection.response);
        }
    }
    #endregion

    #region ItemMall
    private void _onItemContext(ItemDesc itemDesc, string theName, ref string theValue, ref bool theResult)
    {
        // Forwards only the item and the name, value and result references, with the three middle
        // arguments null.
        Common.ItemTooltipHelper.OnContextParam(itemDesc, null, null, null, theName, ref theValue, ref theResult);
    }
#endregion

    public void OnApplicationQuit() {
		// Stopping this component's coroutines ends pending requests without calling their
		// callbacks.
		QuitManager.TryDo(StopAllCoroutines);
	}

    public void OnTutorialEnd()
    {

    }

    public void OnSubscriptionCompleted()
    {
        UnityEngine.Debug.Log("OnSubscriptionCompleted");
    }

    public void OnSuccessPayment()
    {
        UnityEngine.Debug.Log("OnSuccessPayment");
    }

    public void SendStatisticsInfo(string eventType, string messageType, List<PostParamPair> data, callPHPDelegate callback)
    {
        StartCoroutine(SendStatisticsInfoEnumerator(eventType, messageType, data, callback));
    }
    private IEnumerator SendStatisticsInfoEnumerator(string eventType, string messageType, List<PostParamPair> data, callPHPDelegate callback)
    {
        if (data == null)
        {
            // A null list is replaced, so the statistics branch, which needs a list, gets one.
            data = new List<PostParamPair>();
        }

        // The two event fields are put first, which changes the caller's list in place.
        data.Insert(0, new PostParamPair("eventType", eventType));
        data.Insert(1, new PostParamPair("messageType", messageType));

        // Not an iterator, so the inserts happen when SendStatisticsInfo calls it, before the
        // coroutine starts.
        return CallPHPEnumerator("statistics", data, callback);
    }

    public void SendPaymentStatistics(uint itemId, ulong price, int count, string eventSuffix)
    {
        // Runs at once without a coroutine; the page call is sent, but its answer is not awaited.
        SendPaymentStatisticsEnumerator(itemId, price, count, eventSuffix);
    }

    private void SendPaymentStatisticsEnumerator(uint itemId, ulong price, int count, string eventSuffix)
    {
        // Needs a session with loaded player data; the level is sent along with the item fields,
        // in the order item id, price, count, level, suffix.
        uint level = GameCore.getSession().playerData.description.level;
        connector.SNCall("SendPaymentStatistics", new object[] { itemId, price, count, level, eventSuffix });
    }

    public void SendCustomEventStatisticsJS(string data)
    {
        connector.SNCall("SendStatistics", new object[] { data });
    }

    public void InitSocialNetwork(System.Delegate callback)
    {
        // Calls the page's InitSocialNetwork directly, bypassing the connector and its FacebookApi
        // branch; the callback is not used.
        Application.ExternalCall("InitSocialNetwork");
    }

    public static void InitSocialNetworkCommon(System.Delegate callback)
    {
        // The as cast turns any delegate that is not a callPHPDelegate into null, and then no
        // result is delivered.
        GameCore.getSocialNetworkApi().CallPHP("init_social_network", null, callback as callPHPDelegate);
    }

    public bool IsSupportedClientKontagentAPI()
    {
        return false;
    }

    public void SendApplicationAdded(Dictionary<string, string> data)
    {
        SendApplicationAddedCommon(data);
    }

    public static void SendApplicationAddedCommon(Dictionary<string, string> data)
    {
        _log.Info ("Current social network doesn't support sending kontagent APA message from client");
    }
}
