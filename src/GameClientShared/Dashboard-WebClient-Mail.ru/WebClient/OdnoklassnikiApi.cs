/*
 * Implements the store and social-network interfaces for one social network. Most requests go to a
 * SocialNetworkConnector; authentication and statistics also go over HTTP to a server-side
 * callback script. Each asynchronous request follows one pattern. A public method starts a
 * coroutine, which calls connector.SNCall, checks the returned connection every 0.1 seconds until
 * complete is set, then reads connection.response and passes the result to the optional callback.
 * User ids returned by this class get the two-letter network prefix, and ids sent to the request
 * prompt have it removed. The connector field must be assigned before any of these calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using Newtonsoft.Json.Linq;

using Logger = Common.Logger.Logger;
using Random = UnityEngine.Random;
using System.Linq;

public class OdnoklassnikiApi : MonoBehaviour, IItemsStoreApi, ISocialNetworkApi
{
    /// <summary>
    /// Network prefix. It is added to every user id this class returns, removed from ids sent to
    /// the request prompt, and used to name the callback script, e.g. "callback.od.php".
    /// </summary>
    private const string _prefix = "od";

    /// <summary>
    /// Connector used for every SNCall. The methods read it without a null check, so it must be
    /// assigned before any request is made.
    /// </summary>
    public SocialNetworkConnector connector;

    /// <summary>
    /// The script name is built from the prefix and appended to GameCore.gameCanvas to form the
    /// base URL of auth and statistics requests.
    /// </summary>
    public string PHPCallbackScript
    {
        get { return string.Format("callback.{0}.php", _prefix); }
    }

    #region ISocialNetworkApi методы

    /// <summary>
    /// No setup is needed for this network, so initialization reports success at once.
    /// </summary>
    public bool Init()
    {
        return true;
    }

    /// <summary>
    /// Purchases through this network are priced in crystals.
    /// </summary>
    public SharedTypes.MoneyType GetCurrency()
    {
        return SharedTypes.MoneyType.Crystal;
    }

    public SharedTypes.SocialNetworkOrPlatformIDs GetItemMallName()
    {
        return SharedTypes.SocialNetworkOrPlatformIDs.odnoklassniki;
    }

    public string GetIcon()
    {
        return "odnoklassniki";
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

    /// <summary>
    /// Appends the network currency suffix to the raw number with no scaling or grouping, e.g. 50
    /// becomes "50 OK".
    /// </summary>
    public string FormatPrice(int price)
    {
        return price + " OK";
    }

    /// <summary>
    /// Delegates to the shared store formatter and passes the false flag unchanged.
    /// </summary>
    public string FormatLocalPrice(int centPrice, uint itemId)
    {
        return ItemsStoreDefault.FormatLocalPriceCommon(centPrice, itemId, false);
    }

    public bool IsSupportedMobilePayments()
    {
        // Временно до решения платежной системы для мобильных устройств
        return false;
    }

    /// <summary>
    /// Throws because IsSupportedMobilePayments reports false, so callers must check that first.
    /// </summary>
    public string FormatMobilePrice(uint itemId)
    {
        throw new NotSupportedException();
    }
    
    /// <summary>
    /// Login and the three login callbacks below are not available for this network. They only log
    /// an error, and the callbacks passed to Login are never invoked.
    /// </summary>
    public void Login(bool needRequestToken, Action onLoginSuccessCallback, Action onLoginFailedCallback)
    {
        Debug.LogError("Ошибака! В данной соц.сети этот функционал не доступен: OdnoklassnikiApi.Login\n");
    }

    public void Logout()
    {
        Debug.LogError("Ошибака! В данной соц.сети этот функционал не доступен: OdnoklassnikiApi.Logout\n");
    }

    public void OnLoginSuccess(string newToken)
    {
        Debug.LogError("Ошибака! В данной соц.сети этот функционал не доступен: OdnoklassnikiApi.OnLoginSuccess\n");
    }

    public void OnLoginCancel()
    {
        Debug.LogError("Ошибака! В данной соц.сети этот функционал не доступен: OdnoklassnikiApi.OnLoginCancel\n");
    }

    /// <summary>
    /// Starts the auth coroutine; the result arrives only through callback, on a later frame.
    /// </summary>
    public void Auth(string version, string platform, authDelegate callback)
    {
        StartCoroutine(AuthEnumerator(version, callback));
    }
    /// <summary>
    /// First asks the connector for the session description, then sends it to the callback script
    /// with action=auth. The connector response is placed unchanged between the script name and the
    /// action parameters, and Random.value makes each request URL different. The same callback
    /// receives the body on success or the error text on failure, so callers must tell the two
    /// apart themselves.
    /// </summary>
    private IEnumerator AuthEnumerator(string version, authDelegate callback)
    {
        SocialNetworkConnection connection = connector.SNCall("GetSessionDescription", null);
   
        // Ждем пока не закончится SNCall
        while (!connection.complete)
        {
            yield return new WaitForSeconds(.1f);
        }
        WWW auth = new WWW(GameCore.gameCanvas + PHPCallbackScript + connection.response + "&action=auth&rnd=" + Random.value);
        Debug.Log("Send Auth");
        yield return auth;
        Debug.Log("Error Auth: " + auth.error);
        Debug.Log("Receive Auth: " + auth.text);
        // A null callback is allowed; the request is still sent and its outcome is only logged.
        if (callback != null)
        {
            if (string.IsNullOrEmpty(auth.error))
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
        yield return null;
    }

    /// <summary>
    /// The request runs as a coroutine on this component, so the callback fires on a later frame,
    /// never during this call.
    /// </summary>
    public void CallPHP(string methodName, List<PostParamPair> postParams, callPHPDelegate callback)
    {
        StartCoroutine(CallPHPEnumerator(methodName, postParams, callback));
    }
    /// <summary>
    /// The "statistics" method is handled here: the session description is fetched first, then a
    /// form is posted to the callback script. Every other method name goes to the shared
    /// SocialNetworkDefaultApi routine. For statistics, postParams must not be null because it is
    /// enumerated without a check, and the callback gets either the response body or the error
    /// text.
    /// </summary>
    private IEnumerator CallPHPEnumerator(string methodName, List<PostParamPair> postParams, callPHPDelegate callback)
    {
        if (methodName == "statistics")
        {
            SocialNetworkConnection connection = connector.SNCall("GetSessionDescription", null);
   
            // Ждем пока не закончится SNCall
            while (!connection.complete)
            {
                yield return new WaitForSeconds(.1f);
            }
            // Each parameter becomes a POST field in list order. Supplying a form makes WWW send a
            // POST instead of a GET.
            var form = new WWWForm();
            foreach (var param in postParams)
            {
                form.AddField(param.key, param.value);
            }
            WWW stat = new WWW(GameCore.gameCanvas + PHPCallbackScript + connection.response + "&action=statistics&rnd=" + Random.value, form);
            Debug.Log("Send statistics.");
            yield return stat;
            Debug.Log("Error statistics: " + stat.error);
            Debug.Log("Receive statistics: " + stat.text);
            if (callback != null)
            {
                if (string.IsNullOrEmpty(stat.error))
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
            // Yielding each step again runs the shared routine inside this component's coroutine,
            // so its waits and requests happen on this MonoBehaviour.
            IEnumerable phpCommon = SocialNetworkDefaultApi.CallPHPCommonEnumerable(connector, PHPCallbackScript, methodName, postParams, callback);
            foreach (var item in phpCommon)
            {
                yield return item;
            }
        }
    }

    #region Invitation
    /// <summary>
    /// Full-screen mode is turned off before the invite prompt is requested through the connector.
    /// </summary>
    public void InviteFriends(String eventKey, List<String> excludeIds, inviteFriendsDelegate callback)
    {
        // https://apiok.ru/wiki/display/api/REST%20API%20methods
        Screen.fullScreen = false;
        StartCoroutine(InviteFriendsEnumerator(callback));
    }
    /// <summary>
    /// Waits for the invite prompt to finish, then calls back with null whatever the connector
    /// returned.
    /// </summary>
    public IEnumerator InviteFriendsEnumerator(inviteFriendsDelegate callback)
    {
        SocialNetworkConnection connection = connector.SNCall("InvitePrompt", null);

        // Ждем пока не закончится SNCall
        while (!connection.complete)
        {
            yield return new WaitForSeconds(.1f);
        }
        if (callback != null)
        {
            callback(null);
        }
    }
	#endregion

	#region AppRequest

    public void AppRequestFriends(string eventKey, List<string> excludeIds, string title, string message, appRequestFriendsDelegate callback)
    {
        
    }

    /// <summary>
    /// Switches off full screen before the request prompt coroutine starts.
    /// </summary>
    public void OpenAppRequestsPrompt(String messageType, String eventKey, List<string> snIds,
                                      String title, String message, String eventData,
                                      string uniqueTrackingTag, openAppRequestsPromptDelegate callback)
    {
        // https://apiok.ru/wiki/display/api/REST%20API%20methods
        Screen.fullScreen = false;
        StartCoroutine(OpenAppRequestsPromptEnumerator(messageType, eventKey, snIds, title, message, eventData, callback));
    }
    /// <summary>
    /// Keeps only ids that carry this network's prefix and removes it, e.g. ["od123", "xx9",
    /// "od45"] becomes "123,45". The joined ids and the message are the values sent. Once the
    /// prompt completes, the callback always receives true and an empty list.
    /// </summary>
    IEnumerator OpenAppRequestsPromptEnumerator(string messageType, string eventkey, List<string> snIds,
                                      string title, String message, String eventData, openAppRequestsPromptDelegate callback)
    {
        // Формируем список сетевых идентификаторов игроков без префикса соц.сети.
        List<string> uids = new List<string>();
        // A null list gives an empty id string instead of an error.
        if (snIds != null)
        {
            foreach (var snId in snIds)
            {
                if (snId.StartsWith(_prefix))
                {
                    uids.Add(snId.Substring(_prefix.Length));
                }
            }
        }
            
        SocialNetworkConnection connection = connector.SNCall("AppRequestPrompt", new object [] {string.Join(",", uids.ToArray()), message});

        // Ждем пока не закончится SNCall
        while (!connection.complete)
        {
            yield return new WaitForSeconds(.1f);
        }
        if (callback != null)
        {
            callback(true, new List<string>());
        }
    }
    public void DeleteAppRequest(string eventKey)
    {
    }

    #endregion
    
    #region PostToWall

    public void PostToWall()
    {
    }

	#endregion

	#endregion

	#region ISocialNetworkInterface Методы

	/// <summary>
	/// Only sharing or achievement info is published; any other info is dropped without invoking
	/// its callback.
	/// </summary>
	public void Publish(SharingInfo info)
    {
        if (info.isSharing || info.isAchievement)
        {
            Publish(info.EventKey, info.SocialNetworkID, info.Title, info.Text, info.Description, info.Image,
                    info.Properties, info.Actions, info.StatProperties, info.SharingCallback, info.WallpostConfirmation);
        }
    }

    public void PublishAchievement(string achievement, publishAchievementDelegate callback)
    {

    }

    public void PublishLevel(int level, publishLevelDelegate callback)
    {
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

    #endregion

    #region ISocialNetworkInterface

    /// <summary>
    /// The user record is delivered only through the callback, on a later frame.
    /// </summary>
    public void GetUserData(getUserDataDelegate callback)
    {
        StartCoroutine(GetUserDataEnumerator(callback));
    }
    /// <summary>
    /// Requests the listed fields for the current user and expects a JSON array. Exactly one
    /// element produces a user record; any other count gives the callback null. A response that is
    /// not a JSON array makes JArray.Parse throw, which ends the coroutine before the callback
    /// runs.
    /// </summary>
    private IEnumerator GetUserDataEnumerator(getUserDataDelegate callback)
    {
        SocialNetworkConnection connection = connector.SNCall("GetUserData", new object [] {"uid,first_name,last_name,gender,pic_1"});
   
        // Ждем пока не закончится SNCall
        while (!connection.complete)
        {
            yield return new WaitForSeconds(.1f);
        }
            
        SocialNetworkUserData userData = null;
        JArray arr = JArray.Parse(connection.response);
        if (arr.Count == 1)
        {
            var data = (JObject)arr[0];
            // The uid gets the prefix, e.g. 123 becomes "od123". A gender of "female" maps to sex
            // 1; any other value, including a missing one, maps to 2. Online and app_user are set
            // to true for the current user.
            userData = new SocialNetworkUserData(_prefix + data["uid"])
                                   {
                                       first_name = data.Value<string>("first_name"),
                                       last_name = data.Value<string>("last_name"),
                                       sex = string.Equals(data.Value<string>("gender"), "female") ? 1 : 2,
                                       online = true,
                                       photo = data.Value<string>("pic_1"),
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
        StartCoroutine(GetUserFriendsEnumerator(callback));
    }
    /// <summary>
    /// Builds one record per array element with the same field mapping as the current user, but
    /// leaves online and app_user at their defaults. Each element must be a JSON object because the
    /// foreach casts it to JObject. An empty array gives the callback an empty list.
    /// </summary>
    private IEnumerator GetUserFriendsEnumerator(getUserFriendsDataDelegate callback)
    {
        SocialNetworkConnection connection = connector.SNCall("GetUserFriendsData", new object [] {"uid,first_name,last_name,gender,pic_1"});
   
        // Ждем пока не закончится SNCall
        while (!connection.complete)
        {
            yield return new WaitForSeconds(.1f);
        }

        var userFriendsData = new List<SocialNetworkUserData>();
        JArray users = JArray.Parse(connection.response);
        foreach (JObject user in users)
        {
            SocialNetworkUserData userData = new SocialNetworkUserData(_prefix + user["uid"])
                                                 {
                                                     first_name = user.Value<string>("first_name"),
                                                     last_name = user.Value<string>("last_name"),
                                                     sex = string.Equals(user.Value<string>("gender"), "female") ? 1 : 2,
                                                     photo = user.Value<string>("pic_1"),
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
    /// <summary>
    /// Expects a JSON array of id strings and adds the prefix to each, e.g. ["7","8"] becomes
    /// ["od7","od8"]. Parsing happens only when a callback is supplied.
    /// </summary>
    private IEnumerator GetUserAppFriendsIdEnumerator(getUserAppFriendsIdDelegate callback)
    {
        SocialNetworkConnection connection = connector.SNCall("GetUserAppFriendsId", null);
   
        // Ждем пока не закончится SNCall
        while (!connection.complete)
        {
            yield return new WaitForSeconds(.1f);
        }
        if (callback != null)
        {
            callback(JArray.Parse(connection.response).Values<string>().Select(id => _prefix + id).ToList());
        }
    }

    #endregion

    #region Publish APIs

    /// <summary>
    /// Full screen is left only when a post confirmation is requested, before the publish coroutine
    /// starts.
    /// </summary>
    public void Publish(string eventKey, string snId, string title, string text, string description, string image,
                        List<PublishProperty> properties, List<PublishAction> actions,
                        List<PublishProperty> stat_properties,
                        publishDelegate callback, bool postConfirm)
    {
        // https://apiok.ru/wiki/display/api/REST%20API%20methods
        if (postConfirm)
        {
            Screen.fullScreen = false;
        }
        StartCoroutine(PublishEnumerator(eventKey, snId, title, text, description, image, properties, actions, callback));
    }
    /// <summary>
    /// Sends eventKey, title, description, image and the name of the first action, or an empty
    /// string when there are no actions. The wait loop runs only while a callback exists, so
    /// without one the coroutine ends right after the call. With one, the raw response string is
    /// passed back.
    /// </summary>
    private IEnumerator PublishEnumerator(string eventKey, string snId, string title, string text, string description, string image,
                                         List<PublishProperty> properties, List<PublishAction> actions, publishDelegate callback)
    {
        SocialNetworkConnection connection = connector.SNCall("PublishPrompt", new object [] {eventKey, title, description, image, (actions != null && actions.Count > 0 ? actions[0].name : string.Empty)});

        // Ждем пока не закончится SNCall
        while (!connection.complete && callback != null)
        {
            yield return new WaitForSeconds(.1f);
        }
        if (callback != null)
        {
            callback(connection.response);
        }
    }

	#endregion

    #region Payment APIs

	/// <summary>
	/// Returns true at once; the real outcome of the payment arrives later through callback.
	/// </summary>
	public bool OpenPaymentPrompt(Loot.ItemDesc itemDesc, ulong price, int count, List<PostParamPair> postParams, bool isMobile, openPaymentPromptDelegate callback)
	{
        Screen.fullScreen = false;
		StartCoroutine(PaymentPromptEnumerator(itemDesc, price, count, callback));
		return true;
	}
	/// <summary>
	/// Sends the connector the localized item name and a description whose placeholders are
	/// resolved through _onItemContext. It also sends the item uid as a string, the price, the
	/// count and the network client id. The payment counts as successful only when the response is
	/// exactly "1"; any other text gives false.
	/// </summary>
	IEnumerator PaymentPromptEnumerator(Loot.ItemDesc itemDesc, ulong price, int count, openPaymentPromptDelegate callback)
	{
        var name = Common.TextManager.Singleton.GetText(itemDesc.name);

        string description = Common.TextManager.Singleton.ParseAndFormat(itemDesc.textDescription, (string theName, ref string theValue, ref bool theResult) =>
                                                                                                   _onItemContext(itemDesc, theName, ref theValue, ref theResult));

        var itemId = itemDesc.uid.ToString();

        var clientId = GameCore.getNetworkClient().clientId;

        var connection = connector.SNCall("PaymentPrompt", new object[] { name, description, itemId, price, count, clientId });
        
		// Ждем пока не закончится SNCall
		while (!connection.complete)
		{
			yield return new WaitForSeconds(.1f);
		}
        if (callback != null)
        {
            callback(connection.response.Equals("1"));
        }
	}

    /// <summary>
    /// Unity calls this on quit. Stopping all coroutines ends any loops still polling the
    /// connector, with the stop call handed to QuitManager.TryDo.
    /// </summary>
    public void OnApplicationQuit()
    {
        QuitManager.TryDo(StopAllCoroutines);
    }

    #endregion

    /// <summary>
    /// Passes each placeholder name from the description template to the shared tooltip resolver,
    /// which may set theValue and theResult.
    /// </summary>
    void _onItemContext (Loot.ItemDesc itemDesc, string theName, ref string theValue, ref bool theResult)
    {
        Common.ItemTooltipHelper.OnContextParam(itemDesc, null, null, null, theName, ref theValue, ref theResult);
    }

    #region Обратные вызовы из клиента Одноклассников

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

    #endregion

    #region StatisticsInfo

    /// <summary>
    /// Отправить любую статистическую информацию через SocialNetworkConnection, например, отправить
    /// информацию о новых появившихся игроках
    /// </summary>
    public void SendStatisticsInfo(String eventType, String messageType, List<PostParamPair> data, callPHPDelegate callback)
    {
        StartCoroutine(SendStatisticsInfoEnumerator(eventType, messageType, data, callback));
    }
    /// <summary>
    /// This method contains no yield, so its body runs immediately when SendStatisticsInfo calls
    /// it. eventType and messageType are inserted as the first two entries of the caller's list,
    /// which is changed in place. A null list is replaced by a new one holding only these two
    /// entries. The coroutine then runs the returned statistics iterator.
    /// </summary>
    private IEnumerator SendStatisticsInfoEnumerator(String eventType, String messageType, List<PostParamPair> data, callPHPDelegate callback)
    {
        if (data == null)
        {
            data = new List<PostParamPair>();
        }
        data.Insert(0, new PostParamPair("eventType", eventType));
        data.Insert(1, new PostParamPair("messageType", messageType));
        return CallPHPEnumerator("statistics", data, callback);
    }

    /// <summary>
    /// Отправка статистики только по покупкам в игре с использованием кросс-промо трекинга.
    /// </summary>
    public void SendPaymentStatistics(uint itemId, ulong price, int count, string eventSuffix)
    {
        SendPaymentStatisticsEnumerator(itemId, price, count, eventSuffix);
    }

    /// <summary>
    /// Runs synchronously despite its name. It reads the player's level from the current session,
    /// which must exist, and makes the connector call without waiting for or reading the response.
    /// </summary>
    void SendPaymentStatisticsEnumerator(uint itemId, ulong price, int count, string eventSuffix)
    {
        var level = GameCore.getSession().playerData.description.level;
        connector.SNCall("SendPaymentStatistics", new object[] { itemId, price, count, level, eventSuffix });
    }

    /// <summary>
    /// Passes the data string to the connector unchanged, without waiting for a response.
    /// </summary>
    public void SendCustomEventStatisticsJS(string data)
    {
        connector.SNCall("SendStatistics", new object[] { data });
    }

    #endregion
    
    /// <summary>
    /// Initialization and application-added reporting use the shared default implementations.
    /// </summary>
    public void InitSocialNetwork(Delegate callback)
    {
        SocialNetworkDefaultApi.InitSocialNetworkCommon(callback);
    }

    public bool IsSupportedClientKontagentAPI()
    {
        return false;
    }

    public void SendApplicationAdded(Dictionary<String, String> data)
    {

        SocialNetworkDefaultApi.SendApplicationAddedCommon(data);
    }
}
