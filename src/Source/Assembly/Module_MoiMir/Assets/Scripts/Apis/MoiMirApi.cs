/*
 * Connects the game to the Moi Mir social network. Each call either answers from a constant or
 * asks the SocialNetworkConnector for a named operation. In that case a Unity coroutine polls the
 * returned connection every 0.1 s and then hands the parsed response to the caller's delegate.
 * Server requests go to callback.mm.php under GameCore.gameCanvas, with the connector's session
 * description placed in the URL. User ids from the network gain an "mm" prefix and lose it again
 * before they are sent back to the server. The connector field must be set before any coroutine
 * runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Common;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
public class MoiMirApi : MonoBehaviour, IItemsStoreApi, ISocialNetworkApi
{
	/// <summary>
	/// Prefix that marks ids from this network. It is added to each uid read from the connector and
	/// stripped in CheckInvites, so "123" becomes "mm123" and back again.
	/// </summary>
	private const string _prefix = "mm";
	/// <summary>
	/// Bridge to the page-side network calls. SNCall returns a connection whose complete flag and
	/// response the coroutines below poll.
	/// </summary>
	public SocialNetworkConnector connector;

    public string PHPCallbackScript
    {
        // Resolves to "callback.mm.php", the script that non-statistics calls pass to the shared
        // CallPHP helper.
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
		return SharedTypes.SocialNetworkOrPlatformIDs.moimir;
	}

    public string GetIcon()
    {
        return "moimir";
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

	public string FormatPrice(int price)
	{
        // Plain count with a suffix: 15 becomes "15 m.", with no grouping or conversion.
        return price.ToString() + " m.";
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
		throw new NotImplementedException();
	}

	public void Login(bool needRequestToken, Action onLoginSuccessCallback, Action onLoginFailedCallback)
	{
		// Login, logout and their two callbacks only log an error here. They change no state and
		// never invoke the supplied callbacks.
		Debug.LogError("Неверно! В версии под моймириуме этот метод не вызывается: MoiMirApi.Login\n");
	}
	public void Logout()
	{
		Debug.LogError("Неверно! В версии под моймириуме этот метод не вызывается: MoiMirApi.Logout\n");
	}
	public void OnLoginSuccess(string newToken) { Debug.LogError("Неверно! В версии под моймириуме этот метод не вызывается: MoiMirApi.OnLoginSuccess\n"); }
	public void OnLoginCancel() { Debug.LogError("Неверно! В версии под моймириуме этот метод не вызывается: MoiMirApi.OnLoginCancel\n"); }

	public void Auth(string version, string platform, authDelegate callback)
	{
        Debug.Log("begin Auth: " + platform);
		// Returns at once; the result arrives later through callback, and only while this
		// component keeps running its coroutines.
		StartCoroutine(AuthEnumerator(version, callback));
	}
    private IEnumerator AuthEnumerator(string version, authDelegate callback)
    {
        Debug.Log("begin Auth 2: ");
        // Fetches the session description first. Its response is appended verbatim between the
        // script name and "&action", so the auth request carries it.
        SocialNetworkConnection connection = connector.SNCall("GetSessionDescription");
        Debug.Log("begin Auth GetSessionDescription: ");
        while (!connection.complete)
        {
            yield return new WaitForSeconds(0.1f);
        }

        // The rnd value changes with every request, so two identical auth calls still produce
        // different URLs.
        WWW auth = new WWW(GameCore.gameCanvas + "callback.mm.php" + connection.response + "&action=auth" + "&rnd=" + UnityEngine.Random.value);
        yield return auth;
        Debug.Log("Error Auth: " + auth.error);
        Debug.Log("Receive Auth: " + auth.text);
        // The same delegate receives either the response body or, on failure, the error text in
        // its place.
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
    /// <summary>
    /// This method has no yield, so the id filtering and the session lookup run synchronously when
    /// CheckInvites calls it. Only the returned CallPHPEnumerator runs as a coroutine.
    /// </summary>
    private IEnumerator CheckInvitesEnumerator(List<string> snIds, checkInvitesDelegate callback)
    {
        List<string> delUIDs = new List<string>();
        if (snIds != null)
        {
            foreach (string snId in snIds)
            {
                // Keeps only prefixed ids, minus the prefix: ["mm1","x2","mm3"] gives "1,3" in the
                // uids field. A null list sends an empty string.
                if (snId.StartsWith(_prefix))
                {
                    delUIDs.Add(snId.Substring(_prefix.Length));
                }
            }
        }

        var postParams = new List<PostParamPair>();
        postParams.Add(new PostParamPair("client_id", GameCore.getSession().playerData.description.clientId.ToString()));
        postParams.Add(new PostParamPair("uids", string.Join(",", delUIDs.ToArray())));
        return CallPHPEnumerator("checkinvite", postParams, delegate(string jsonResult) { if (callback != null) { callback(jsonResult); } });
    }

    public void CallPHP(string methodName, List<PostParamPair> postParams, callPHPDelegate callback)
    {
        StartCoroutine(CallPHPEnumerator(methodName, postParams, callback));
    }

    private IEnumerator CallPHPEnumerator(string methodName, List<PostParamPair> postParams, callPHPDelegate callback)
    {
        // Statistics is posted directly to callback.mm.php with a fresh session description. Every
        // other method name goes through the shared helper with PHPCallbackScript.
        if (methodName == "statistics")
        {
            SocialNetworkConnection connection = connector.SNCall("GetSessionDescription");
            while (!connection.complete)
            {
                yield return new WaitForSeconds(0.1f);
            }

            WWWForm form = new WWWForm();
            // postParams must be non-null here, since foreach over null throws. Each pair becomes
            // one form field, in list order.
            foreach (PostParamPair param in postParams)
            {
                form.AddField(param.key, param.value);
            }
            WWW stat = new WWW(GameCore.gameCanvas + "callback.mm.php" + connection.response + "&action=statistics" + "&rnd=" + UnityEngine.Random.value, form);
            Debug.Log("Send statistics.");
            yield return stat;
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
            // Re-yields each step of the shared enumerable, so this coroutine lasts exactly as
            // long as the helper does.
            foreach (var item in SocialNetworkDefaultApi.CallPHPCommonEnumerable(connector, PHPCallbackScript, methodName, postParams, callback))
                yield return item;
		}
	}

	public void InviteFriends(string eventKey, List<string> excludeIds, inviteFriendsDelegate callback)
	{
		// Leaves full screen before the connector opens its prompt. The request, publish and
		// payment prompts take the same step.
		Screen.fullScreen = false;
		StartCoroutine(InviteFriendsEnumerator(callback));
	}

	public IEnumerator InviteFriendsEnumerator(inviteFriendsDelegate callback)
	{
		SocialNetworkConnection connection = connector.SNCall("InvitePrompt");
		while (!connection.complete)
		{
			yield return new WaitForSeconds(0.1f);
		}
		if (callback != null)
		{
			// Called with null whenever the prompt completes; the connector's response is never
			// read.
			callback(null);
		}
	}

	public void AppRequestFriends(string eventKey, List<string> excludeIds, string title, string message, appRequestFriendsDelegate callback)
	{
		Debug.Log("AppRequestFriends: 1:" + eventKey + " 2: " + excludeIds + " 3: " + title + " 4: " + message);
	}

	public void OpenAppRequestsPrompt(string messageType, string eventKey, List<string> snIds, string title, string message, string eventData, string uniqueTrackingTag, openAppRequestsPromptDelegate callback)
	{
		Screen.fullScreen = false;
		StartCoroutine(OpenAppRequestsPromptEnumerator(messageType, eventKey, snIds, title, message, eventData, callback));
	}

    private IEnumerator OpenAppRequestsPromptEnumerator(string messageType, string eventKey, List<string> snIds, string title, string message, string eventData, openAppRequestsPromptDelegate callback)
    {
        // Makes no connector call. After a 0.1 s wait it reports success with an empty id list,
        // whatever snIds contained.
        yield return new WaitForSeconds(0.1f);
        if (callback != null)
        {
            callback(true, new List<string>());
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
        // Info that is neither a share nor an achievement is dropped without calling its callback.
        if (info.isSharing || info.isAchievement)
        {
            Publish(info.EventKey, info.SocialNetworkID, info.Title, info.Text, info.Description, info.Image, info.Properties, info.Actions, info.StatProperties, info.SharingCallback, info.WallpostConfirmation);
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
		// The connection is not polled, and callback is never called.
		connector.SNCall("PublishLevel", new object[] { level });
		Debug.Log("PublishLevel");
		yield return null;
	}

    public void PublishScore(int score, publishScoreDelegate callback)
    {
    }

    public void PublishWins(int winsCount, publishWinsDelegate callback)
    {
    }

    public void PublishOpenGraphActivity(string type, string euid, publishOpenGraphActivityDelegate callback, bool expl = false)
    {
        
    }

	public void GetUserData(getUserDataDelegate callback)
	{
		StartCoroutine(GetUserDataEnumerator(callback));
	}

    private IEnumerator GetUserDataEnumerator(getUserDataDelegate callback)
    {
        SocialNetworkConnection connection = connector.SNCall("GetUserData", "uid,first_name,last_name,sex,pic");
        while (!connection.complete)
        {
            yield return new WaitForSeconds(0.1f);
        }
        Debug.Log(connection.response);
        SocialNetworkUserData userData = null;
        // The response must be a JSON array. Otherwise parsing throws, which ends the coroutine
        // before callback runs.
        JArray arr = JArray.Parse(connection.response);

        // Only a one-element array yields a user. An empty or longer array leaves userData null,
        // and the callback receives null.
        if (arr.Count == 1)
        {
            JObject data = (JObject)arr[0];
            // The uid is appended as text, so uid 42 gives "mm42".
            userData = new SocialNetworkUserData(_prefix + data["uid"]);
            userData.first_name = data.Value<string>("first_name");
            userData.last_name = data.Value<string>("last_name");
            // Any sex value other than 1 maps to 2; for example, 0 and 2 both give 2.
            userData.sex = data.Value<int>("sex") == 1 ? 1 : 2;
            userData.online = true;
            userData.photo = data.Value<string>("pic");
            // The current user is always reported as online and as an app user.
            userData.app_user = true;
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
        SocialNetworkConnection connection = connector.SNCall("GetUserFriendsData", "uid,first_name,last_name,sex,pic");
		while (!connection.complete)
		{
			yield return new WaitForSeconds(0.1f);
		}
		Debug.Log(connection.response);
		List<SocialNetworkUserData> userFriendsData = new List<SocialNetworkUserData>();
		JArray users = JArray.Parse(connection.response);
		foreach (JObject user in users)
		{
			SocialNetworkUserData userData = new SocialNetworkUserData(_prefix + user["uid"]);
			userData.first_name = user.Value<string>("first_name");
			userData.last_name = user.Value<string>("last_name");
			userData.sex = user.Value<int>("sex") == 1 ? 1 : 2;
			userData.photo = user.Value<string>("pic");
            // Unlike GetUserData, online is left unset here, and app_user is true only when
            // app_installed equals 1.
            userData.app_user = user.Value<int>("app_installed") == 1;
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
		SocialNetworkConnection connection = connector.SNCall("GetUserAppFriendsId");
		while (!connection.complete)
		{
			yield return new WaitForSeconds(0.1f);
		}
		if (callback != null)
		{
			// Prefixes every id in the array: ["5","7"] becomes ["mm5","mm7"].
			callback(JArray.Parse(connection.response).Values<string>().Select((id)=>{return _prefix + id;}).ToList());
		}
	}

    public void Publish(string eventKey, string snId, string title, string text, string description, string image, List<PublishProperty> properties, List<PublishAction> actions, List<PublishProperty> stat_properties, publishDelegate callback, bool postConfirm)
    {
        if (postConfirm)
        {
            Screen.fullScreen = false;
        }
        // Only eventKey, title, description, image and the first action reach the prompt.
        // postConfirm only decides the full-screen switch.
        StartCoroutine(PublishEnumerator(eventKey, snId, title, text, description, image, properties, actions, callback));
    }

    private IEnumerator PublishEnumerator(string eventKey, string snId, string title, string text, string description, string image, List<PublishProperty> properties, List<PublishAction> actions, publishDelegate callback)
    {
        // With no actions, the action name sent is an empty string.
        SocialNetworkConnection connection = connector.SNCall("PublishPrompt", eventKey, title, description, image, actions != null && actions.Count > 0 ? actions[0].name : string.Empty);
        // Polling is skipped when there is no callback, so the coroutine ends at once without
        // waiting for the response.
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
        Screen.fullScreen = false;
        StartCoroutine(PaymentPromptEnumerator(itemDesc, price, count, callback));
        // Returns true as soon as the coroutine starts; the purchase outcome arrives only through
        // callback.
        return true;
    }

    private IEnumerator PaymentPromptEnumerator(Loot.ItemDesc itemDesc, ulong price, int count, openPaymentPromptDelegate callback)
    {
        string title = Common.TextManager.Singleton.GetText(itemDesc.name);
        // Placeholders in the description text are filled through _onItemContext, which defers to
        // ItemTooltipHelper for this item.
        string desc = Common.TextManager.Singleton.ParseAndFormat(itemDesc.textDescription, delegate(string theName, ref string theValue, ref bool theResult) { _onItemContext(itemDesc, theName, ref theValue, ref theResult); });
        string itemId = itemDesc.uid.ToString();
        int clientId = GameCore.getNetworkClient().clientId;
        SocialNetworkConnection connection = connector.SNCall("PaymentPrompt", title, desc, itemId, price, count, clientId);
        while (!connection.complete)
        {
            yield return new WaitForSeconds(0.1f);
        }
        if (callback != null)
        {
            // Succeeds only when the response is exactly "1"; any other text, including "true",
            // counts as failure.
            callback(connection.response.Equals("1"));
        }
    }
	
    void _onItemContext(Loot.ItemDesc itemDesc, string theName, ref string theValue, ref bool theResult)
    {
        Common.ItemTooltipHelper.OnContextParam(itemDesc, null, null, null, theName, ref theValue, ref theResult);
    }

    public void OnApplicationQuit()
    {
        // Stops every pending polling coroutine on quit, so none of their callbacks fires
        // afterwards. QuitManager.TryDo wraps the call.
        QuitManager.TryDo(() => { StopAllCoroutines(); });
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
    /// <summary>
    /// This method has no yield, so the inserts run as soon as SendStatisticsInfo is called. They
    /// go into the caller's own list: eventType first and messageType second, ahead of the existing
    /// pairs.
    /// </summary>
    private IEnumerator SendStatisticsInfoEnumerator(string eventType, string messageType, List<PostParamPair> data, callPHPDelegate callback)
    {
        if (data == null) data = new List<PostParamPair>();
        data.Insert(0, new PostParamPair("eventType", eventType));
        data.Insert(1, new PostParamPair("messageType", messageType));
        return CallPHPEnumerator("statistics", data, callback);
    }

	public void SendPaymentStatistics(uint itemId, ulong price, int count, string eventSuffix)
	{
		SendPaymentStatisticsEnumerator(itemId, price, count, eventSuffix);
	}
	/// <summary>
	/// Runs synchronously, with no coroutine. It reads the player's level from the session, passes
	/// it with the item data to the connector and gets no result back.
	/// </summary>
	private void SendPaymentStatisticsEnumerator(uint itemId, ulong price, int count, string eventSuffix)
	{
		uint level = GameCore.getSession().playerData.description.level;
		connector.SNCall("SendPaymentStatistics", new object[] { itemId, price, count, level, eventSuffix });
	}

    public void SendCustomEventStatisticsJS(string data)
	{
		connector.SNCall("SendStatistics", new object[] { data });
	}

    /// <summary>
    /// Builds the same POST as the statistics branch of CallPHPEnumerator, but for any action and
    /// with a session string supplied by the caller.
    /// </summary>
    private WWW GetPHP(string method, string session, List<PostParamPair> postParams)
    {
        WWWForm form = new WWWForm();
        foreach (PostParamPair param in postParams)
        {
            form.AddField(param.key, param.value);
        }
        return new WWW(GameCore.gameCanvas + "callback.mm.php" + session + "&action=" + method + "&rnd=" + UnityEngine.Random.value, form);
    }

	public void InitSocialNetwork(Delegate callback)
	{
		// Network init and application-added reporting are delegated to the shared default
		// implementation.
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
