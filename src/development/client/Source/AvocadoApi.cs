/*
 * Adapts one social network to the game's store and social interfaces, and Unity drives it as a
 * MonoBehaviour. Most operations send a named call through the shared connector field and start a
 * coroutine. The coroutine polls the returned connection every 0.1 s until it completes, then
 * parses its response and passes the result to the caller's callback. Server-side PHP actions
 * either go through a shared helper or, for statistics, straight to a URL built from the canvas
 * address and the session description. Network user ids carry the "av" prefix inside the game and
 * have it removed before they are sent to the network, then added back to ids that come back.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using Common;
using Newtonsoft.Json.Linq;

/// <summary>
/// Many interface members here are empty or return fixed values. Only those that start a coroutine
/// or call the connector make a round trip to the network.
/// </summary>
public class AvocadoApi : MonoBehaviour, IItemsStoreApi, ISocialNetworkApi
{
    /// <summary>
    /// Must be assigned before any network call runs, because every coroutine and statistics method
    /// here calls SNCall on it.
    /// </summary>
    public SocialNetworkConnector connector;
    /// <summary>
    /// Marks game-side ids that belong to this network. For example, "av123" becomes "123" when it
    /// is sent out, and a returned "123" becomes "av123".
    /// </summary>
    private String _prefix = "av";

    #region Публичные-методы

    /// <summary>
    /// With the "av" prefix this gives "callback.av.php". CallPHPEnumerator hands it to the shared
    /// PHP helper for every action except statistics.
    /// </summary>
    public string PHPCallbackScript
    {
        get { return String.Format("callback.{0}.php",_prefix); }
    }

    //Инициализация api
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
        return SharedTypes.SocialNetworkOrPlatformIDs.avocado;
    }

    public string GetIcon()
    {
        return "avocado";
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
        return false;
    }

    public bool IsSupportedDungeonInvite()
    {
        return true;
    }

    /// <summary>
    /// Produces the amount followed by an inline rich-text image tag. For example, 150 becomes "150
    /// &lt;image=...naver_coin_30x30&gt;".
    /// </summary>
    public string FormatPrice(int price)
    {
        return price.ToString() + " <image=textures/interface/common/icons/naver_coin_30x30>";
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
        throw new NotSupportedException();
    }

    //Авторизирует пользователя
    public void Login(bool needRequestToken, Action onLoginSuccessCallback, Action onLoginFailedCallback)
    {
        Debug.LogError("Warning! В классе наследнике этот вызов необходимо вызвать из давочки: Avocado.Login\n");
    }

    //Выход из профиля текущего пользователя в соц.сети
    public void Logout()
    {
        Debug.LogError("Warning! В классе наследнике этот вызов необходимо вызвать из давочки: Avocado.Logout\n");
    }

    public void OnLoginSuccess(string newToken)
    {
        Debug.LogError("Warning! В классе наследнике этот вызов необходимо вызвать из давочки: Avocado.OnLoginSuccess\n");
    }

    public void OnLoginCancel()
    {
        Debug.LogError("Warning! В классе наследнике этот вызов необходимо вызвать из давочки: Avocado.OnLoginCancel\n");
    }

    /// <summary>
    /// Starts the authentication coroutine and returns at once, so the result arrives only through
    /// the callback.
    /// </summary>
    public void Auth(string version, string platform, authDelegate callback)
    {
        this.StartCoroutine(AuthEnumerator(version, callback));
    }

    /// <summary>
    /// First fetches the session description from the network, then requests the auth action from
    /// the PHP script with that description appended. The callback gets the response text on
    /// success, or the error string on failure, through the same parameter.
    /// </summary>
    private IEnumerator AuthEnumerator(String version, authDelegate callback)
    {
        SocialNetworkConnection connection = connector.SNCall("GetSessionDescription", null);

        while (!connection.complete)
            yield return new WaitForSeconds(0.1f);

        // The session description is joined straight after the script name, with no separator. The
        // random value makes each request URL different.
        var auth = new WWW(String.Format(GameCore.gameCanvas + "{0}{1}&action={2}&rnd={3}", 
            "callback.av.php", connection.response, "auth", UnityEngine.Random.value));
        yield return auth;

        Debug.Log("Error Auth: " + auth.error);
        Debug.Log("Receive Auth: " + auth.text);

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
        this.StartCoroutine(CheckInvitesEnumerator(snIds, callback));
    }

    /// <summary>
    /// Contains no yield, so the id filtering and parameter building run at once when CheckInvites
    /// calls it. The coroutine that follows is the enumerator returned by CallPHPEnumerator.
    /// </summary>
    private IEnumerator CheckInvitesEnumerator(List<string> snIds, checkInvitesDelegate callback)
    {
        List<string> ids = new List<string>();
        // Ids without the "av" prefix are dropped. For example, ["av1","xx2","av3"] gives uids
        // "1,3". A null or empty list sends an empty uids value.
        if(snIds != null)
            foreach (var snId in snIds)
            {
                if(snId.StartsWith(_prefix))
                    ids.Add(snId.Substring(_prefix.Length));
            }

        List<PostParamPair> data = new List<PostParamPair>();
        data.Add(new PostParamPair("client_id", GameCore.getSession().playerData.description.clientId.ToString()));
        data.Add(new PostParamPair("uids", string.Join(",", ids.ToArray())));

        return CallPHPEnumerator("checkinvite", data, 
            delegate(string json_result)
            {
                if (callback != null)
                {
                    callback(json_result);
                }
            });
    }

    public void CallPHP(string methodName, List<PostParamPair> postParams, callPHPDelegate callback)
    {
        this.StartCoroutine(CallPHPEnumerator(methodName, postParams, callback));
    }

    /// <summary>
    /// Handles "statistics" here by posting to the callback script with the session description.
    /// Every other action goes to the shared helper, whose steps are yielded one by one so they run
    /// inside this coroutine.
    /// </summary>
    private IEnumerator CallPHPEnumerator(String methodName, List<PostParamPair> postParams, callPHPDelegate callback)
    {
        if (methodName == "statistics")
        {
            SocialNetworkConnection connection = connector.SNCall("GetSessionDescription", null);

            while (!connection.complete)
                yield return new WaitForSeconds(0.1f);

            WWWForm form = new WWWForm();
            // Iterates postParams without a null check, so callers of the statistics path must
            // pass a list. SendStatisticsInfoEnumerator always does.
            foreach (var param in postParams)
            {
                form.AddField(param.key, param.value);
            }

            var stat = new WWW(String.Format(GameCore.gameCanvas + "{0}{1}&action={2}&rnd={3}", 
                "callback.av.php", connection.response, methodName, UnityEngine.Random.value), form);
            Debug.Log("Send statistics.");
            yield return stat;

            // As in auth, the callback gets either the response body or the error text, and
            // nothing tells the two apart.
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
            var enumerator = SocialNetworkDefaultApi.CallPHPCommonEnumerable(connector, PHPCallbackScript, 
                methodName, postParams, callback);
            foreach (var s in enumerator)
                yield return s;
        }
    }

    //Запрашиваем открытие окна приглашения друзей
    public void InviteFriends(string eventKey, List<string> excludeIds, inviteFriendsDelegate callback)
    {
        // Full screen is switched off before each browser-side prompt started here: invites, app
        // requests, payments, and publishes that need confirmation.
        Screen.fullScreen = false;
        this.StartCoroutine(InviteFriendsEnumerator(callback));
    }

    /// <summary>
    /// Waits only for the invite prompt to close. The callback always gets null, whatever the user
    /// chose.
    /// </summary>
    public IEnumerator InviteFriendsEnumerator(inviteFriendsDelegate callback)
    {
        SocialNetworkConnection connection = connector.SNCall("InvitePrompt", null);

        while (!connection.complete)
            yield return new WaitForSeconds(0.1f);

        if (callback != null)
        {
            callback(null);
        }
    }

    public void AppRequestFriends(string eventKey, List<string> excludeIds, string title, string message, appRequestFriendsDelegate callback)
    { } //Not suppoted

    //Запрашиваем отправку запроса в соц.сеть
    public void OpenAppRequestsPrompt(string messageType, string eventKey, List<string> snIds, string title, string message, string eventData, string uniqueTrackingTag,
        openAppRequestsPromptDelegate callback)
    {
        Screen.fullScreen = false;
        this.StartCoroutine(OpenAppRequestsPromptEnumerator(messageType, eventKey, snIds, title, message, eventData, callback));
    }

    /// <summary>
    /// Strips the prefix the same way as CheckInvitesEnumerator, then passes the ids as one
    /// comma-separated string along with the message and event key.
    /// </summary>
    private IEnumerator OpenAppRequestsPromptEnumerator(string messageType, string eventKey, List<string> snIds, string title, string message, string eventData, 
        openAppRequestsPromptDelegate callback)
    {
        List<string> uids = new List<string>();
        if(snIds!=null)
            foreach (var snId in snIds)
            {
                if(snId.StartsWith(_prefix))
                    uids.Add(snId.Substring(_prefix.Length));
            }

        SocialNetworkConnection connection = connector.SNCall("AppRequestPrompt", string.Join(",", uids.ToArray()), message, eventKey);

        while (!connection.complete)
            yield return new WaitForSeconds(0.1f);

        // The response must be a JSON array of id strings, or JArray.Parse throws. Success is
        // always reported as true, and each returned id gets the "av" prefix back.
        if (callback != null)
        {
            callback(true, JArray.Parse(connection.response).Values<String>().Select(id => _prefix + id).ToList() );
        }
    }

    public void DeleteAppRequest(string eventKey)
    { } //Not supported

    public void PostToWall()
    { } //Not supported

    /// <summary>
    /// Forwards only sharing or achievement info. Any other SharingInfo is ignored, and its
    /// callback is never called.
    /// </summary>
    public void Publish(SharingInfo info)
    {
        if (info.isSharing || info.isAchievement)
        {
            Publish(info.EventKey, info.SocialNetworkID, info.Title, info.Text, info.Description, info.Image, info.Properties, info.Actions, info.StatProperties,
                info.SharingCallback, info.WallpostConfirmation);
        }
    }

    public void PublishAchievement(string achievement, publishAchievementDelegate callback)
    { } //Not supported

    public void PublishLevel(int level, publishLevelDelegate callback)
    {
        this.StartCoroutine(PublishLevelEnumerator(level, callback));
    }

    /// <summary>
    /// Sends the level and yields once without waiting for completion. The callback argument is
    /// never invoked.
    /// </summary>
    private IEnumerator PublishLevelEnumerator(int level, publishLevelDelegate callback)
    {
        connector.SNCall("PublishLevel", level);
        yield return null;
    }

    public void PublishOpenGraphActivity(string type, string euid, publishOpenGraphActivityDelegate callback, bool expl = false)
    { } //Not supported

    public void PublishScore(int score, publishScoreDelegate callback)
    { } //Not supported

    public void PublishWins(int winsCount, publishWinsDelegate callback)
    { } //Not supported

    public void GetUserData(getUserDataDelegate callback)
    {
        this.StartCoroutine(GetUserDataEnumerator(callback));
    }

    /// <summary>
    /// Asks for the listed fields. Only a response array with exactly one element yields a user,
    /// otherwise the callback gets null. Sex 1 stays 1 and any other value maps to 2.
    /// </summary>
    private IEnumerator GetUserDataEnumerator(getUserDataDelegate callback)
    {
        SocialNetworkConnection connection = connector.SNCall("GetUserData", "uid,first_name,last_name,sex,photo");

        while (!connection.complete)
            yield return new WaitForSeconds(0.1f);

        SocialNetworkUserData userData = null;
        var arr = JArray.Parse(connection.response);
        if (arr.Count == 1)
        {
            var data = (JObject)arr[0];
            // The id is made by joining the prefix to the uid token, so uid 42 becomes "av42". The
            // current user is always marked online and as an app user.
            userData = new SocialNetworkUserData(this._prefix + data["uid"])
            {
                first_name = data.Value<String>("first_name"),
                last_name = data.Value<String>("last_name"),
                sex = data.Value<Int32>("sex") == 1 ? 1 : 2,
                online = true,
                photo = data.Value<String>("photo"),
                app_user = true,
            };
        }

        if (callback != null)
        {
            callback(userData);
        }
    }

    public void GetUserFriendsData(getUserFriendsDataDelegate callback)
    {
        this.StartCoroutine(GetUserFriendsEnumerator(callback));
    }

    /// <summary>
    /// Unlike the single-user case, app_user comes from the response (1 means true), and online is
    /// left at its default. An empty array gives an empty list, not null.
    /// </summary>
    private IEnumerator GetUserFriendsEnumerator(getUserFriendsDataDelegate callback)
    {
        SocialNetworkConnection connection = connector.SNCall("GetUserFriendsData", "uid,first_name,last_name,sex,photo");

        while (!connection.complete)
            yield return new WaitForSeconds(0.1f);

        List<SocialNetworkUserData> userFriendsData = new List<SocialNetworkUserData>();

        var users = JArray.Parse(connection.response);
        // Every array element must be a JSON object, because the cast in the foreach throws
        // otherwise.
        foreach (JObject user in users)
        {
            SocialNetworkUserData userData = new SocialNetworkUserData(this._prefix + user["uid"])
            {
                first_name = user.Value<String>("first_name"),
                last_name = user.Value<String>("last_name"),
                sex = user.Value<Int32>("sex") == 1 ? 1 : 2,
                photo = user.Value<String>("photo"),
                app_user = user.Value<Int32>("app_user") == 1,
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
        this.StartCoroutine(GetUserAppFriendsIdEnumerator(callback));
    }

    private IEnumerator GetUserAppFriendsIdEnumerator(getUserAppFriendsIdDelegate callback)
    {
        SocialNetworkConnection connection = connector.SNCall("GetUserAppFriendsId", null);

        while (!connection.complete)
            yield return new WaitForSeconds(0.1f);

        if (callback != null)
        {
            // The response must be a JSON array of id strings. Each id is prefixed, so ["5","7"]
            // becomes ["av5","av7"].
            callback(JArray.Parse(connection.response).Values<String>().Select(id => _prefix + id).ToList() );
        }
    }

    //Запрашиваем публикацию публикацию записи на стене
    public void Publish(string eventKey, string snId, string title, string text, string description, string image, 
		List<PublishProperty> properties, List<PublishAction> actions, List<PublishProperty> stat_properties, 
		publishDelegate callback, bool postConfirm)
    {
        // Full screen is left on unless confirmation is requested. stat_properties is not passed
        // on to the coroutine.
        if (postConfirm)
        {
            Screen.fullScreen = false;
        }
        this.StartCoroutine(PublishEnumerator(eventKey, snId, title, text, description, image, properties, actions, callback));
    }

    /// <summary>
    /// Sends only the event key, title, description, image and the first action's name, or an empty
    /// string when there are no actions. Text and properties are not sent to the network.
    /// </summary>
    private IEnumerator PublishEnumerator(string eventKey, string snId, string title, string text, string description, string image,
        List<PublishProperty> properties, List<PublishAction> actions, publishDelegate callback)
    {
        SocialNetworkConnection connection = connector.SNCall("PublishPrompt",
            eventKey, title, description, image, actions != null && actions.Count > 0 ? actions[0].name : string.Empty);

        // With a null callback the loop condition is false at once, so the coroutine ends without
        // waiting for the prompt to finish.
        while (!connection.complete && callback != null)
            yield return new WaitForSeconds(0.1f);

        if (callback != null)
        {
            callback(connection.response);
        }
    }

    /*
     * Запрашиваем оплату предмета
     * 	price - стоимость предмета,
     * 	count - количество
     */
    public bool OpenPaymentPrompt (Loot.ItemDesc itemDesc, ulong price, int count, List<PostParamPair> postParams, bool isMobile, openPaymentPromptDelegate callback)
    {
        Screen.fullScreen = false;
        this.StartCoroutine(PaymentPromptEnumerator(itemDesc, price, count, callback));
        return true;
    }

    /// <summary>
    /// Resolves the localized item name, and fills the description's placeholders through
    /// _onItemContext. It then sends them with the item uid, price, count and network client id to
    /// the payment prompt, and succeeds only when the response is exactly "1".
    /// </summary>
    private IEnumerator PaymentPromptEnumerator(Loot.ItemDesc itemDesc, ulong price, int count, openPaymentPromptDelegate callback)
    {
        string name = TextManager.Singleton.GetText(itemDesc.name);
        string desc = TextManager.Singleton.ParseAndFormat(
            itemDesc.textDescription,
            delegate(string theName, ref string theValue, ref bool theResult)
            {
                _onItemContext(itemDesc, theName, ref theValue, ref theResult);
            });
        string uid = itemDesc.uid.ToString();
        int clientId = GameCore.getNetworkClient().clientId;
        SocialNetworkConnection connection = connector.SNCall("PaymentPrompt", name, desc, uid, price, count, clientId);

        while (!connection.complete)
            yield return new WaitForSeconds(0.1f);

        if (callback != null)
        {
            //No matter if success or not
            callback(connection.response.Equals("1"));
        }
    }

    /// <summary>
    /// Resolves one placeholder name for the item description by delegating to the tooltip helper
    /// with no extra context objects. It sets theValue and theResult through the ref parameters.
    /// </summary>
    private void _onItemContext(Loot.ItemDesc itemDesc, string theName, ref string theValue, ref bool theResult)
    {
        ItemTooltipHelper.OnContextParam(itemDesc, null, null, null, theName, ref theValue, ref theResult);
    }

    public void OnApplicationQuit()
    {
        // Stopping all coroutines on quit also drops every pending callback that is still waiting
        // on the connector.
        QuitManager.TryDo(delegate { this.StopAllCoroutines(); });
    }

    public void OnTutorialEnd()
    { }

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
        this.StartCoroutine(SendStatisticsInfoEnumerator(eventType, messageType, data, callback));
    }

    /// <summary>
    /// When the caller passes a list, it is modified in place: eventType and messageType are
    /// inserted at positions 0 and 1 ahead of the caller's own entries. Like CheckInvitesEnumerator
    /// it has no yield, so this runs before the coroutine starts.
    /// </summary>
    private IEnumerator SendStatisticsInfoEnumerator(string eventType, string messageType, List<PostParamPair> data, callPHPDelegate callback)
    {
        if (data == null)
        {
            data = new List<PostParamPair>();
        }
        data.Insert(0, new PostParamPair("eventType", eventType));
        data.Insert(1, new PostParamPair("messageType", messageType));

        return CallPHPEnumerator("statistics", data, callback);
    }

    public void SendPaymentStatistics(uint itemId, ulong price, int count, string eventSuffix)
    {
        SendPaymentStatisticsEnumerator(itemId, price, count, eventSuffix);
    }

    /// <summary>
    /// Runs synchronously despite its name. It reads the player's current level from the session
    /// and sends it with the purchase data without waiting for a reply.
    /// </summary>
    private void SendPaymentStatisticsEnumerator(uint itemId, ulong price, int count, string eventSuffix)
    {
        uint level = GameCore.getSession().playerData.description.level;
        connector.SNCall("SendPaymentStatistics", itemId, price, count, level, eventSuffix);
    }

    public void SendCustomEventStatisticsJS(string data)
    {
        connector.SNCall("SendStatistics", data);
    }

    /// <summary>
    /// Builds a POST request with the same URL layout as the statistics path. The given session
    /// text is appended after the script name, followed by a random value. Creating the WWW object
    /// starts the request.
    /// </summary>
    private WWW GetPHP(string method, string session, List<PostParamPair> postParams)
    {
        WWWForm form = new WWWForm();
        foreach (var param in postParams)
        {
            form.AddField(param.key, param.value);
        }

        return new WWW(String.Format(GameCore.gameCanvas + "{0}{1}&action={2}&rnd={3}", 
            "callback.av.php", session, method, UnityEngine.Random.value), form);
    }

    /// <summary>
    /// Asks the hosting page to run its InitSocialNetwork function. The callback argument is not
    /// called here.
    /// </summary>
    public void InitSocialNetwork(Delegate callback)
    {
        Application.ExternalCall("InitSocialNetwork");
    }

	public bool IsSupportedClientKontagentAPI() {
		return false;
	}

    public void SendApplicationAdded(Dictionary<string, string> data)
    {
        SocialNetworkDefaultApi.SendApplicationAddedCommon(data);
    }

    #endregion
}
