/*
 * Connects the game to Kongregate through two channels. The first is bridge calls on a
 * SocialNetworkConnector, answered asynchronously through SocialNetworkConnection objects. The
 * second is HTTP requests made with WWW, either to a PHP callback script under GameCore.gameCanvas
 * or to Kongregate's user_info.json API. Most asynchronous methods start a coroutine that sends a
 * bridge call and polls its complete flag every 0.1 s, then makes any HTTP request and passes the
 * result to the optional callback. Every one of these depends on the shared connector field.
 * Friend data comes in two stages, a paged id lookup followed by batched detail requests, and
 * several interface members only return fixed values or do nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class KongregateApi : MonoBehaviour, IItemsStoreApi, ISocialNetworkApi
{
	/// <summary>
	/// Names the PHP callback script and is put before every Kongregate user id, so user 123
	/// becomes kg123.
	/// </summary>
	private string _prefix = "kg";
	/// <summary>
	/// With the default prefix this resolves to callback.kg.php, and callers place it after
	/// GameCore.gameCanvas and before their own query text.
	/// </summary>
	public string PHPCallbackScript
	{
		get
		{
			return string.Format("callback.{0}.php", _prefix);
		}
	}
	/// <summary>
	/// Every bridge call goes through this field, and the coroutines use it without a null check,
	/// so it must be assigned before any of them run.
	/// </summary>
	public SocialNetworkConnector connector;

	public bool Init ()
	{
		return true;
	}

	public SharedTypes.MoneyType GetCurrency() {
		return SharedTypes.MoneyType.Crystal;
	}

	public SharedTypes.SocialNetworkOrPlatformIDs GetItemMallName() { return SharedTypes.SocialNetworkOrPlatformIDs.kongregate; }
	public string GetIcon() { return "kongregate"; }
	public bool IsSupportedExpX2() { return false; }
	public bool IsSupportedInvite() { return true; }
	public bool IsSupportedUserDefinedInvite() { return false; }
	public bool IsSupportedShare() { return true; }
	public bool IsSupportedRequest() { return true; }
	public bool IsSupportedDungeonInvite() { return true; }
	/// <summary>
	/// Shows a plain integer amount, so 30 becomes "30 Kreds".
	/// </summary>
	public string FormatPrice(int price) { return price.ToString() + " Kreds"; }
	public string FormatLocalPrice(int centPrice, uint itemId) { return ItemsStoreDefault.FormatLocalPriceCommon(centPrice, itemId, false); }

	public bool IsSupportedMobilePayments() { return false; }
	public string FormatMobilePrice(uint itemId) { return string.Empty; }

	/// <summary>
	/// The login members only log an error and never invoke the success or failure callbacks.
	/// </summary>
	public void Login(bool needRequestToken, System.Action onLoginSuccessCallback, System.Action onLoginFailedCallback) { Debug.LogError("Ошибака! В данной соц.сети этот функционал не доступен: KongregateApi.Login\n"); }
	public void Logout() { Debug.LogError("Ошибака! В данной соц.сети этот функционал не доступен: KongregateApi.Logout\n"); }
	public void OnLoginSuccess(string newToken) { Debug.LogError("Ошибака! В данной соц.сети этот функционал не доступен: KongregateApi.OnLoginSuccess\n"); }
	public void OnLoginCancel() { Debug.LogError("Ошибака! В данной соц.сети этот функционал не доступен: KongregateApi.OnLoginCancel\n"); }

	/// <summary>
	/// The platform argument is dropped, and only version and callback reach the coroutine.
	/// </summary>
	public void Auth(string version, string platform, authDelegate callback)
	{
		StartCoroutine(AuthEnumerator (version, callback));
	}

	private IEnumerator AuthEnumerator(string version, authDelegate callback)
	{
		Debug.LogWarning("SNCall:GetSessionDescription");
		// The session description returned here is inserted between the script name and
		// &action=auth in the request URL.
		SocialNetworkConnection connection = connector.SNCall("GetSessionDescription", null);

		// Polls every 0.1 s until the connector marks the call complete, and only then reads its
		// response.
		while (!connection.complete)
		{
			yield return new WaitForSeconds(0.1f);
		}

		// The appended rnd value makes each request URL differ.
		WWW auth = new WWW(GameCore.gameCanvas + PHPCallbackScript + connection.response + "&action=auth&rnd=" + UnityEngine.Random.value);
		Debug.Log("Send Auth");

		yield return auth;

		Debug.Log("Error Auth: " + auth.error);
		Debug.Log("Receive Auth: " + auth.text);

		// On failure the error message goes through the same string parameter that a successful
		// response body would use.
		if (callback != null) {
			if (string.IsNullOrEmpty(auth.error))
				callback(auth.text);
			else
				callback(auth.error);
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

	public void CallPHP(string methodName, List<PostParamPair> postParams, callPHPDelegate callback)
	{
		StartCoroutine(CallPHPEnumerator(methodName, postParams, callback));
	}

	private IEnumerator CallPHPEnumerator(string methodName, List<PostParamPair> postParams, callPHPDelegate callback)
	{
		// Only the statistics method is handled here, and every other name goes to the shared
		// SocialNetworkDefaultApi helper.
		if(methodName == "statistics")
		{
			SocialNetworkConnection connection = connector.SNCall("GetSessionDescription", null);
			while (!connection.complete)
			{
				yield return new WaitForSeconds(0.1f);
			}

			// Giving WWW a form makes it send a POST carrying each pair as a field.
			WWWForm form = new WWWForm();
			foreach(PostParamPair param in postParams)
			{
				form.AddField(param.key, param.value);
			}

			WWW stat = new WWW(GameCore.gameCanvas + PHPCallbackScript + connection.response + "&action=statistics&rnd=" + UnityEngine.Random.value, form);
			Debug.Log("Send statistics.");
   			yield return stat;
			Debug.Log("Error statistics: " + stat.error);
			Debug.Log("Receive statistics: " + stat.text);

			if (callback != null) {
				if (string.IsNullOrEmpty(stat.error))
					callback(stat.text);
				else
					callback(stat.error);
			}
		}
		else
		{
			// Re-yields each step of the shared enumerable so that it runs inside this coroutine.
			foreach(var item in SocialNetworkDefaultApi.CallPHPCommonEnumerable(connector, PHPCallbackScript, methodName, postParams, callback))
				yield return item;
		}
	}

	/// <summary>
	/// eventKey and excludeIds are not passed on, so the bridge InvitePrompt call alone decides
	/// what is shown.
	/// </summary>
	public void InviteFriends(string eventKey, List<string> excludeIds, inviteFriendsDelegate callback)
	{
		Screen.fullScreen = false;  //fix for Kongregate requestAlert, which not appear while game window is fullScreen;
		StartCoroutine(InviteFriendsEnumerator(callback));
	}

	public IEnumerator InviteFriendsEnumerator(inviteFriendsDelegate callback)
	{
		SocialNetworkConnection connection = connector.SNCall("InvitePrompt", null);

		while (!connection.complete)
		{
			yield return new WaitForSeconds(0.1f);
		}

		// The callback always receives null, whatever the prompt's response.
		if (callback != null)
			callback(null);
	}

	public void AppRequestFriends(string eventKey, List<string> excludeIds, string title, string message, appRequestFriendsDelegate callback)
	{
	}		
	public void OpenAppRequestsPrompt(string messageType, string eventKey, List<string> snIds, string title, string message, string eventData, string uniqueTrackingTag, openAppRequestsPromptDelegate callback)
	{
		Screen.fullScreen = false; //fix for Kongregate requestAlert, which not appear while game window is fullScreen;
		StartCoroutine(OpenAppRequestsPromptEnumerator(messageType, eventKey, snIds, title, message, eventData, callback));
	}

	/// <summary>
	/// Nothing is sent anywhere: after one 0.1 s wait the callback reports success with an empty id
	/// list.
	/// </summary>
	private IEnumerator OpenAppRequestsPromptEnumerator(string messageType, string eventkey, List<string> snIds, string title, string message, string eventData, openAppRequestsPromptDelegate callback)
	{
		yield return new WaitForSeconds(0.1f);

		if (callback != null)
			callback (true, new List<string>());
	}

	public void DeleteAppRequest(string eventKey) {
	}

	public void PostToWall() {}
	public void Publish(SharingInfo info)
	{
		// Any other kind of sharing is ignored, and no callback fires for it.
		if (info.isSharing || info.isAchievement)
			Publish(info.EventKey, info.SocialNetworkID,
		        info.Title, info.Text, info.Description, info.Image,
		        info.Properties, info.Actions, info.StatProperties, info.SharingCallback, info.WallpostConfirmation);
	}

	public void PublishAchievement(string achievement, publishAchievementDelegate callback)
	{
	}

	public void PublishLevel(int level, publishLevelDelegate callback)
	{
		StartCoroutine(PublishLevelEnumerator(level, callback));
	}

	/// <summary>
	/// This is not an iterator itself but returns CallPHPEnumerator's iterator, which takes the
	/// shared path because level is not statistics. The lambda adds the null check on callback.
	/// </summary>
	IEnumerator PublishLevelEnumerator(int level, publishLevelDelegate callback)
	{
		var postParams = new List<PostParamPair>();
		postParams.Add(new PostParamPair("level", level.ToString()));
		return CallPHPEnumerator("level", postParams, json_result =>
		{
			if(callback != null)
				callback(json_result);
		});

	}

	public void PublishOpenGraphActivity(string type, string euid, publishOpenGraphActivityDelegate callback, bool expl = false)
	{
	}

	public void PublishScore(int score, publishScoreDelegate callback)
	{
		StartCoroutine(PublishScoreEnumerator(score, callback));
	}

	/// <summary>
	/// Works the same way as the level variant, sending a single score field.
	/// </summary>
	IEnumerator PublishScoreEnumerator(int score, publishScoreDelegate callback)
	{
		var postParams = new List<PostParamPair>();
		postParams.Add(new PostParamPair("score", score.ToString()));
		return CallPHPEnumerator("score", postParams, json_result =>
		{
			if(callback != null)
				callback(json_result);
		});
	}

	public void PublishWins(int winsCount, publishWinsDelegate callback)
	{
		StartCoroutine(PublishWinsEnumerator(winsCount, callback));
	}

	/// <summary>
	/// Works the same way as the level variant, sending a single wins field.
	/// </summary>
	IEnumerator PublishWinsEnumerator(int winsCount, publishWinsDelegate callback)
	{
		var postParams = new List<PostParamPair>();
		postParams.Add(new PostParamPair("wins", winsCount.ToString()));
		return CallPHPEnumerator("wins", postParams, json_result =>
		{
			if(callback != null)
				callback(json_result);
		});
	}

	public void GetUserData(getUserDataDelegate callback)
	{
		StartCoroutine(GetUserDataEnumerator(callback));
	}

	private IEnumerator GetUserDataEnumerator(getUserDataDelegate callback)
	{
		SocialNetworkConnection connection = connector.SNCall("GetUserId", null);
		while(!connection.complete) {
			yield return new WaitForSeconds(0.1f);
		}
		string userId = connection.response;

		// Looks up the id that the bridge returned.
		WWW wwwUser = new WWW("http://api.kongregate.com/api/user_info.json?user_id=" + userId);
		yield return wwwUser;

		// Built before parsing, so the callback always gets an object with the prefixed id even
		// when the request or parsing fails and the other fields keep their defaults.
		SocialNetworkUserData userData = new SocialNetworkUserData(_prefix + userId);
		try {
			JObject data = JObject.Parse(wwwUser.text);
			bool success = data.Value<bool>("success");
			if(success) {
				userData.first_name = userData.nickname = data.Value<string>("username");
				userData.last_name = string.Empty;
				JObject userVars = data.Value<JObject>("user_vars");
				string gender = userVars.Value<string>("gender");
				// The comparison is case-sensitive, so only exactly Female gives 1 and any other
				// value, including a missing one, gives 2.
				userData.sex = string.Equals(gender, "Female") ? 1 : 2;
				userData.online = true;
				userData.inBattle = false;
				userData.inPatrolMode = false;
				userData.photo = userVars.Value<string>("avatar_url");
				userData.app_user = true;
				userData.client_id = 0;
				userData.level = 0;
			}
		}
		catch {
			Debug.LogWarning("Error parsing User Data: " + wwwUser.text);
		}

		if(callback != null)
			callback(userData);
	}

	public void GetUserFriendsData(getUserFriendsDataDelegate callback)
	{
		StartCoroutine(GetUserFriendsEnumerator(callback));
	}

	private IEnumerator GetUserFriendsEnumerator(getUserFriendsDataDelegate callback)
	{
		SocialNetworkConnection connection = connector.SNCall("GetUserId", null);
		while(!connection.complete) {
			yield return new WaitForSeconds(0.1f);
		}

		string userId = connection.response;
		List<string> userFriendIds = new List<string>();
		// Waits for the paged id lookup to fill userFriendIds before any detail request starts.
		yield return StartCoroutine(_friendIdsEnumerator(userId, userFriendIds));

		List<SocialNetworkUserData> userFriendsData = new List<SocialNetworkUserData>();
		while (userFriendIds.Count > 0)
		{
			// Takes at most 50 ids per request, so 120 ids become requests of 50, 50 and 20, each
			// batch removed from the list before its request.
			int count = userFriendIds.Count < 50 ? userFriendIds.Count : 50;
			string friend_ids = string.Join(",", userFriendIds.GetRange(0, count).ToArray());
			Debug.Log(friend_ids);

			userFriendIds.RemoveRange(0, count);
			WWW wwwFriends = new WWW("http://api.kongregate.com/api/user_info.json?user_ids=" + friend_ids);
			yield return wwwFriends;
			// A parse failure drops only this batch, and the loop carries on with the remaining
			// ids.
			try {
				JObject data = JObject.Parse(wwwFriends.text);
				bool success = data.Value<bool>("success");
				if(success)
				{
					JArray users = data.Value<JArray>("users");
					if(users != null)
					{
						foreach(JObject user in users)
						{
							SocialNetworkUserData userData = new SocialNetworkUserData(_prefix + user.Value<string>("user_id")) {
								first_name = user.Value<string>("username"),
								last_name = string.Empty,
								photo = user["user_vars"].Value<string>("avatar_url")
							};
							userData.nickname = userData.first_name;
							try {
								// The gender is lower-cased here, and a missing gender makes
								// ToLower throw, which sets sex to 2.
								userData.sex = user["user_vars"].Value<string>("gender").ToLower().Equals("female") ? 1 : 2;
							}
							catch {
								userData.sex = 2;
							}
							userFriendsData.Add(userData);
						}
					}
				}
			}
			catch {
				Debug.LogWarning("Error parsing Friends Data: " + wwwFriends.text);
			}
		}

		if(callback != null)
			callback(userFriendsData);
	}

	public void GetUserAppFriendsId(getUserAppFriendsIdDelegate callback)
	{
		StartCoroutine(GetUserAppFriendsIdEnumerator(callback));
	}

	private IEnumerator GetUserAppFriendsIdEnumerator(getUserAppFriendsIdDelegate callback)
	{
		SocialNetworkConnection connection = connector.SNCall("GetUserId", null);
		while(!connection.complete) {
			yield return new WaitForSeconds(0.1f);
		}
		string userId = connection.response;

		List<string> userFriendIds = new List<string>();
		yield return StartCoroutine(_friendIdsEnumerator(userId, userFriendIds));
		// Only prefixes the ids, turning 123 into kg123, and makes no detail requests.
		List<string> userAppFriends = userFriendIds.Select(id => _prefix + id).ToList();

		if(callback != null)
			callback(userAppFriends);
	}

	/// <summary>Reads the ids of the user's friends into userFriendIds, page by page.</summary>
	private IEnumerator _friendIdsEnumerator(string userId, List<string> userFriendIds)
	{
		// page_num holds the last page read and num_pages the server's page count, so starting at
		// 0 and 1 forces one request for page 1.
		int page_num = 0;
		int num_pages = 1;
		while(page_num < num_pages)
		{
			// Asks for page_num + 1, so after a response reporting page 1 of 3 the next pass
			// requests page 2.
			WWW wwwUser = new WWW("http://api.kongregate.com/api/user_info.json?user_id=" + userId + "&friends=true&page_num=" + (page_num + 1).ToString());
			yield return wwwUser;
			try {
				JObject data = JObject.Parse(wwwUser.text);
				bool success = data.Value<bool>("success");
				if(success) {
					JArray friendIds = data.Value<JArray>("friend_ids");
					if(friendIds != null)
						userFriendIds.AddRange(friendIds.Values<string>());
					// Paging ends once the reported page reaches the reported count, and an
					// unsuccessful response stops it at once.
					page_num = data.Value<int>("page_num");
					num_pages = data.Value<int>("num_pages");
				}
				else
					break;
			}
			catch {
				// Logs how far paging got and stops, leaving any ids already collected in the
				// list.
				Debug.LogError("Error parsing User Friends: " + wwwUser.text +
				              "\nLast success page: " + page_num + "/" + num_pages);
				break;
			}
		}
	}

	private void _onItemContext(Loot.ItemDesc itemDesc, string theName, ref string theValue, ref bool theResult)
	{
		Common.ItemTooltipHelper.OnContextParam(itemDesc, null,null, null, theName, ref theValue, ref theResult);
	}

	/// <summary>
	/// stat_properties is not passed on, and the enumerator does not send text or snId.
	/// </summary>
	public void Publish(string eventKey, string snId,
		string title, string text, string description, string image,
		List<PublishProperty> properties, List<PublishAction> actions, List<PublishProperty> stat_properties, publishDelegate callback, bool postConfirm)
	{
		if (postConfirm)
			Screen.fullScreen = false;  //fix for Kongregate requestAlert, which not appear while game window is fullScreen;

		StartCoroutine(PublishEnumerator(eventKey, snId, title, text, description, image, properties, actions, callback));
	}

	/// <summary>
	/// Sends only eventKey, title, description, image and the first action's name, using an empty
	/// string when there are no actions. The callback gets the raw bridge response.
	/// </summary>
	private IEnumerator PublishEnumerator(string eventKey, string snId,
		                                  string title, string text, string description, string image,
		                                  List<PublishProperty> properties, List<PublishAction> actions, publishDelegate callback)
	{
		// shareURL will added on client side
		SocialNetworkConnection connection = connector.SNCall("PublishPrompt", eventKey, title, description, image, actions != null && actions.Count > 0 ? actions[0].name : string.Empty);
		while (!connection.complete)
		{
			yield return new WaitForSeconds(0.1f);
		}

		if (callback != null)
			callback(connection.response);
	}

	/// <summary>
	/// Returns true at once while the purchase result arrives later through the callback;
	/// postParams and isMobile are not used.
	/// </summary>
	public bool OpenPaymentPrompt(Loot.ItemDesc itemDesc, ulong price, int count, List<PostParamPair> postParams, bool isMobile, openPaymentPromptDelegate callback)
	{
		Screen.fullScreen = false; //fix for Kongregate requestAlert, which not appear while game window is fullScreen;
		StartCoroutine(PaymentPromptEnumerator(itemDesc, price, count, callback));
		return true;
	}

	private IEnumerator PaymentPromptEnumerator(Loot.ItemDesc itemDesc, ulong price, int count, openPaymentPromptDelegate callback)
	{
		uint item_id = itemDesc.uid;
		// The game's network client id goes to the bridge together with the item uid, price and
		// count.
		int client_id = GameCore.getNetworkClient().clientId;

		SocialNetworkConnection connection = connector.SNCall("PaymentPrompt", item_id, client_id, price, count);

		while (!connection.complete)
		{
			yield return new WaitForSeconds(0.1f);
		}

		// Reports success only when the response is exactly the string 1, and any other text
		// counts as failure.
		if (callback != null)
			callback(connection.response == "1");
	}

	public void OnApplicationQuit()
	{
		// Stops every coroutine on this component, so pending callbacks never fire.
		QuitManager.TryDo(() =>
		{
			StopAllCoroutines();
		});
	}

	public void OnTutorialEnd ()
	{
	}
	public void OnSubscriptionCompleted ()
	{
		Debug.Log ("OnSubscriptionCompleted");
	}
	public void OnSuccessPayment()
	{
		Debug.Log ("OnSuccessPayment");
	}
	#region CCG Kongregate API

	public void SendStatisticsInfo(string eventType, string messageType, List<PostParamPair> data, callPHPDelegate callback)
	{
		StartCoroutine(SendStatisticsInfoEnumerator(eventType, messageType, data, callback));
	}

	/// <summary>
	/// Inserts eventType and messageType at the front of the list, which changes a caller's list
	/// and makes it two longer. Everything is then sent through the statistics branch of
	/// CallPHPEnumerator.
	/// </summary>
	private IEnumerator SendStatisticsInfoEnumerator(string eventType, string messageType, List<PostParamPair> data, callPHPDelegate callback)
	{
		if (data == null)
			data = new List<PostParamPair>();

		data.Insert (0, new PostParamPair ("eventType", eventType));
		data.Insert (1, new PostParamPair ("messageType", messageType));
		return CallPHPEnumerator ("statistics", data, callback);
	}

	public void SendPaymentStatistics(uint itemId, ulong price, int count, string eventSuffix)
	{
		// Runs synchronously: the bridge call is issued but its connection is never awaited or
		// reported back.
		SendPaymentStatisticsEnumerator(itemId, price, count, eventSuffix);
	}
	private void SendPaymentStatisticsEnumerator(uint itemId, ulong price, int count, string eventSuffix)
	{
		// Needs a session with player data, because the player level is read from it.
		uint playerLevel = GameCore.getSession().playerData.description.level;
		connector.SNCall("SendPaymentStatistics", itemId, price, count, playerLevel, eventSuffix);
	}

	public void SendCustomEventStatisticsJS(string data)
	{
		connector.SNCall("SendStatistics", data);
	}

	#endregion

	#region InitSocialNetwork

	public void InitSocialNetwork(System.Delegate callback)
	{
		SocialNetworkDefaultApi.InitSocialNetworkCommon(callback);
	}

	#endregion

    #region Client Kontagent API
    public bool IsSupportedClientKontagentAPI()
    {
        return false;
    }
	public void SendApplicationAdded(System.Collections.Generic.Dictionary<string, string> data)
    {
        SocialNetworkDefaultApi.SendApplicationAddedCommon(data);
    }
	#endregion
}
