using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Loot;
using TalvaZa;

/// <summary>
/// Dalvetra API
/// </summary>
class DalvetraApi : MonoBehaviour, IItemsStoreApi, ISocialNetworkApi
{
	/// <summary>
	/// Prefix for this platform: it names the callback script and is put before platform user ids,
	/// e.g. id 12345 becomes "al12345".
	/// </summary>
	private const string _ABBR = "al";

	public bool Init() { return true; }

	public SharedTypes.MoneyType GetCurrency()
	{
		return SharedTypes.MoneyType.Crystal;
	}

	/// <summary>
	/// With the prefix "al" this gives "callback.al.php".
	/// </summary>
	public string PHPCallbackScript { get { return string.Format("callback.{0}.php",_ABBR); } }
	public bool IsSupportedExpX2() { return true; }
	public bool IsSupportedInvite() { return true; }
	public bool IsSupportedUserDefinedInvite() { return false; }
	public bool IsSupportedShare() { return true; }
	public bool IsSupportedRequest() { return true; }
	/// <summary>
	/// Every call opens the connect dialog as a side effect, even though the answer is always
	/// false.
	/// </summary>
	public bool IsSupportedDungeonInvite() { showConnectSocialNetworkDialog(); return false; }
	public bool IsSupportedClientKontagentAPI() { return true; }
	public SharedTypes.SocialNetworkOrPlatformIDs GetItemMallName()
	{
		return SharedTypes.SocialNetworkOrPlatformIDs.dalvetra;
	}
	
	public string GetIcon()
	{
		return "facebook";
	}

	public void Login(bool needRequestToken, Action onLoginSuccessCallback, Action onLoginFailedCallback)
	{
		// No platform round trip: the name is read from the native bridge and success is reported
		// at once. The failure callback is never called.
		OnLoginSuccess(null);
		if (onLoginSuccessCallback != null)
			onLoginSuccessCallback();
	}

	public void Logout()
	{
		Tablet.snUserName = string.Empty;
	}
	
	public void OnLoginSuccess(string newToken)
	{
		Tablet.snUserName = Singleton.GetUserName();
	}
	
	public void OnLoginCancel()
	{
	}

	/// <summary>
	/// Request and verification of user data.
	/// Must be called after social network API inits.
	/// </summary>
	/// <param name="callback">Callback with response string.</param>
	/// <param name="version">Game version.</param>
	/// <param name="platform">Platform.</param>
	public void Auth(string version, string platform, authDelegate callback)
	{
		var parameters = new List<PostParamPair>()
		{
			new PostParamPair("name", Singleton.GetUserName()),
			new PostParamPair("gender", Singleton.GetGender().ToString()),
			new PostParamPair("avatar", Singleton.GetAvatarUrl()),
			new PostParamPair("first_name", Singleton.GetFirstName()),
			new PostParamPair("last_name", Singleton.GetLastName()),
			new PostParamPair("version", version)
		};
		// CallPHP appends a "uid" pair, so the server gets these fields plus the raw numeric user
		// id. The callback must not be null, because the lambda calls it without a check.
		CallPHP("auth", parameters, s => callback(s));
	}

	public void InviteFriends(string eventKey, List<string> excludeIds, inviteFriendsDelegate callback)
	{
		// Full screen is left before the coroutine shows the connect dialog. No invitation is
		// sent.
		Screen.fullScreen = false;
		StartCoroutine(InviteFriendsEnumerator(callback));
	}
	
	public IEnumerator InviteFriendsEnumerator(inviteFriendsDelegate callback)
	{
		showConnectSocialNetworkDialog();
		// The callback runs about 0.1 s after the dialog opens, never in the same frame as the
		// call. It always gets an empty list.
		yield return new WaitForSeconds(0.1f);
		if (callback != null)
			callback(new List<string>());
	}

	public void CheckInvites(List<string> snIds, checkInvitesDelegate callback) { }

	/// <summary>
	/// Post message to user wall
	/// </summary>
	/// <param name='eventKey'>
	/// Event key
	/// </param>
	/// <param name='snId'>
	/// Social network ID
	/// </param>
	/// <param name='title'>
	/// Message title
	/// </param>
	/// <param name='text'>
	/// Text
	/// </param>
	/// <param name='description'>
	/// Description
	/// </param>
	/// <param name='image'>
	/// Image link
	/// </param>
	/// <param name='properties'>
	/// Message properties
	/// </param>
	/// <param name='callback'>
	/// Callback to receive result
	/// </param>
	/// <param name='postConfirm'>
	/// Sata that interface for confirmation is needed?
	/// </param>
	public void Publish(
		string eventKey, string snId, string title, string text, 
		string description, string image, 
		List<PublishProperty> properties, List<PublishAction> actions, List<PublishProperty> stat_properties,
		publishDelegate callback, bool postConfirm
	) {
		// Only posts that need confirmation leave full screen.
		if (postConfirm)
			Screen.fullScreen = false;
		StartCoroutine(PublishEnumerator(eventKey, snId, title, text, description, image, properties, actions, callback));
	}

	public void Publish(SharingInfo info)
	{
		// Info that is neither sharing nor an achievement is dropped, and its callback is never
		// called.
		if (info.isSharing || info.isAchievement)
			Publish(info.EventKey, info.SocialNetworkID, info.Title, info.Text, 
			        info.Description, info.Image, info.Properties, info.Actions, info.StatProperties, info.SharingCallback, info.WallpostConfirmation);
	}
	
	private IEnumerator PublishEnumerator(
		string eventKey, string snId, string title, string text, 
		string description, string image, 
			List<PublishProperty> properties, List<PublishAction> actions, publishDelegate callback)
	{
		showConnectSocialNetworkDialog();
		yield return new WaitForSeconds(0.1f);
		if (callback != null)
			callback("0");
	}

	public void PublishAchievement(string achievement, publishAchievementDelegate callback) { }
	public void PublishLevel(int level, publishLevelDelegate callback) { }
	public void PublishOpenGraphActivity(string type, string euid, publishOpenGraphActivityDelegate callback, bool expl = false) { }
	public void PublishScore(int score, publishScoreDelegate callback) { }
	public void PublishWins(int winsCount, publishWinsDelegate callback) { }

	/// <summary>
	/// Request friends
	/// </summary>
	/// <param name='eventKey'>
	/// Event key
	/// </param>
	/// <param name='snIdExcludes'>
	/// Social network Ids to be excluded from list
	/// </param>
	/// <param name='title'>
	/// Title of request
	/// </param>
	/// <param name='message'>
	/// Message to friend
	/// </param>
	public void AppRequestFriends(string eventKey, List<string> snIdExcludes, string title, string message, appRequestFriendsDelegate callback) { }

	public void OpenAppRequestsPrompt(string messageType, string eventKey, List<string> snIds, string title, string message, string eventData, string uniqueTrackingTag, openAppRequestsPromptDelegate callback)
	{
		StartCoroutine(OpenAppRequestsPromptEnumerator(messageType, eventKey, snIds, title, message, eventData, callback));
	}

	private IEnumerator OpenAppRequestsPromptEnumerator(string messageType, string eventkey, List<string> snIds, string title, string message, string eventData, openAppRequestsPromptDelegate callback)
	{
		showConnectSocialNetworkDialog();
		yield return new WaitForSeconds(0.1f);
		// Always reports false with no recipients.
		if (callback != null)
			callback(false, new List<string>());
	}

	public void DeleteAppRequest(string eventKey){}
	/// <summary>
	/// Takes user info from social network
	/// </summary>
	/// <param name='callback'>
	/// Callback to receive user info
	/// </param>
	public void GetUserData(getUserDataDelegate callback)
	{
		if (callback != null)
		{
			// The id gets the same prefix as friend ids, so the user and friends can be compared
			// directly.
			callback(new SocialNetworkUserData(_ABBR + Singleton.GetUserId())
			         {
				first_name = Singleton.GetFirstName(),
				last_name = Singleton.GetLastName(),
				nickname = Singleton.GetUserName(),
				sex = Singleton.GetGender(),
				photo = Singleton.GetAvatarUrl(),
				online = true,
				app_user = true
			});
		}
	}

	public void GetUserFriendsData(getUserFriendsDataDelegate callback)
	{
		// Only the first name is filled in; it holds the whole name the bridge gives for the
		// friend.
		if (callback != null)
			callback(Singleton.GetFriends().Select(f => new SocialNetworkUserData(_ABBR + f.Key) { first_name = f.Value }).ToList());
	}

	/// <summary>The platform doesn't know who plays: all the friends, the game server tells which play.</summary>
	public void GetUserAppFriendsId(getUserAppFriendsIdDelegate callback)
	{
		if (callback != null)
			callback(Singleton.GetFriends().Select(f => _ABBR + f.Key).ToList());
	}
	/// <summary>
	/// Call method on server 
	/// </summary>
	/// <param name='methodName'>
	/// Method name
	/// </param>
	/// <param name='postParams'>
	/// POST-parameters
	/// </param>
	/// <param name='callback'>
	/// Callback to receive result
	/// </param>
	public void CallPHP(string methodName, List<PostParamPair> postParams, callPHPDelegate callback)
	{
		// A list passed in is modified: a "uid" pair is appended to it on every call. Reusing one
		// list across calls piles up "uid" entries.
		if (postParams == null)
			postParams = new List<PostParamPair>();
		// Invariant culture keeps the digits the same under every locale. Unlike the user ids
		// above, this one has no prefix.
		postParams.Add(new PostParamPair("uid", Singleton.GetUserId().ToString(CultureInfo.InvariantCulture)));
		
		StartCoroutine(SocialNetworkDefaultApi.CallPHPCommonEnumerable(null, PHPCallbackScript, methodName, postParams, callback).GetEnumerator());
	}

	public void SendStatisticsInfo(string eventType, string messageType, List<PostParamPair> data, callPHPDelegate callback)
	{
		if (data == null)
			data = new List<PostParamPair>();
		// These two pairs go into the caller's list before CallPHP adds "uid" to it.
		data.Add(new PostParamPair("eventType", eventType));
		data.Add(new PostParamPair("messageType", messageType));
		CallPHP("statistics", data, callback);
	}

	public void SendPaymentStatistics(uint itemId, ulong price, int count, string eventSuffix){}

	public void SendCustomEventStatisticsJS(string data) {}

	/// <summary>
	/// Tutorial was finished.
	/// </summary>
	public void OnTutorialEnd() {	}

	public void OnSuccessPayment() {}

	public void OnSubscriptionCompleted() {}

	/// <summary>
	/// Init for net API.
	/// </summary>
	/// <param name="callback">Callback to call after initialization process end.</param>
	public void InitSocialNetwork(Delegate callback)
	{
		SocialNetworkDefaultApi.InitSocialNetworkCommon(callback);
	}

	public void SendApplicationAdded(Dictionary<string, string> data)
	{
		SocialNetworkDefaultApi.SendApplicationAddedCommon(data);
	}
	
	public string FormatPrice(int price)
	{
		// 5 gives "$ 5"; the number is not divided or rounded.
		return "$ " + price;
	}
	
	public string FormatLocalPrice(int centPrice, uint itemId)
	{
		return ItemsStoreDefault.FormatLocalPriceCommon(centPrice, itemId, false);
	}
	
	public bool OpenPaymentPrompt(ItemDesc itemDesc, ulong price, int count, List<PostParamPair> postParams, bool isMobile, openPaymentPromptDelegate callback)
	{
		// Throws KeyNotFoundException when the item has no crystal pack product.
		string productId = CrystalPacks.ItemId2ProductId[itemDesc.baseItemId];
		string accessCode = GameCore.getSession().playerData.description.clientId + "";
		// Returns true as soon as the native purchase starts; the callback is never called here.
		Singleton.Purchase(productId, accessCode);
		
		return true;
	}

	public bool IsSupportedMobilePayments()
	{
		return false;
	}

	public string FormatMobilePrice(uint itemId)
	{
		// IsSupportedMobilePayments is false, so this must not be reached.
		throw new NotSupportedException();
	}
	
	private void showConnectSocialNetworkDialog()
	{
		// Every feature this platform does not support goes through this dialog.
		Gui.FBActivateForm.show(null);
	}
}
