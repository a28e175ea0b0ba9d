/*
 * Gives a guest identity tied to the device in place of a social-network account. Login reports
 * success to Tablet at once, and the user profile is built from Tablet.deviceUniqueId. Invites,
 * requests and publishes show a connect prompt, wait 0.1 s in a coroutine and then hand their
 * callback an empty result. Authentication goes to the server "auth" method, and a captcha loop
 * keeps phpsessid, captcha_instanse, frmCapcha and callback across replies until a non-captcha
 * reply clears them. WinNative polls native login and logout calls and cuts the access token out
 * of the returned string, while the Android wrapper members return constants or do nothing.
 */
using Gui;
using Loot;
using System;
using System.Collections;
using System.Collections.Generic;
using TextManager = Common.TextManager;
using UnityEngine;
using Common;
using Common.Logger;
using Newtonsoft.Json.Linq;

public class SocialNetworkGuestApi : MonoBehaviour, IItemsStoreApi, ISocialNetworkApi
{
	/// <summary>
	/// Joined into the server script name by PHPCallbackScript, giving "callback.ga.php".
	/// </summary>
	private string _prefix = "ga";

    /// <summary>
    /// Login stores these two callbacks, and OnLoginSuccess or OnLoginCancel fires the matching one
    /// once and then sets it to null.
    /// </summary>
    Action eventOnLoginSuccessOnce;
    Action eventOnLoginCancelOnce;

	private static readonly Logger _log = Logger.get(typeof(SocialNetworkGuestApi));
    /// <summary>
    /// Used as the script name when CallPHPEnumerator hands calls to
    /// SocialNetworkDefaultApi.CallPHPCommonEnumerable.
    /// </summary>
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

    public SharedTypes.MoneyType GetCurrency()
    {
        return SharedTypes.MoneyType.Crystal;
    }

    public SharedTypes.SocialNetworkOrPlatformIDs GetItemMallName()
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

    /// <summary>
    /// Querying this opens the connect dialog each time as a side effect, even though the answer is
    /// always false.
    /// </summary>
    public bool IsSupportedDungeonInvite()
    {
        showConnectSocialNetworkDialog();
        return false;
    }

    /// <summary>
    /// On mobile, price is taken as cents: 1234 gives "$12.34", and 5 gives "$0.05" because the
    /// remainder is padded with "00". Elsewhere the raw number is followed by an inline icon tag.
    /// </summary>
    public string FormatPrice(int price)
    {
        if (Tablet.isMobile)
            return "$" + (price / 100).ToString() + "." + (price % 100).ToString("00");

        return price.ToString() + " <image=textures/interface/common/icons/real_30x30>";
    }

    public string FormatLocalPrice(int centPrice, uint itemId)
    {
        return ItemsStoreDefault.FormatLocalPriceCommon(centPrice, itemId, false);
    }

    public bool IsSupportedMobilePayments()
    {
        return false;
    }

    /// <summary>
    /// Throws every time; callers are expected to check IsSupportedMobilePayments first, and it
    /// returns false.
    /// </summary>
    public string FormatMobilePrice(uint itemId)
    {
        throw new System.NotImplementedException();
    }

    /// <summary>
    /// needRequestToken only appears in the log. The callbacks are stored before the Tablet success
    /// handler is called with a null token, so a later OnLoginSuccess or OnLoginCancel finds them
    /// set.
    /// </summary>
    public void Login(bool needRequestToken, Action onLoginSuccessCallback, Action onLoginFailedCallback)
    {
		_log.Info( "--> SocialNetworkGuestApi.Login( needRequestToken = " + ((needRequestToken)? "true" : "false") + ")");

        eventOnLoginCancelOnce = onLoginFailedCallback;
        eventOnLoginSuccessOnce = onLoginSuccessCallback;

        Tablet.instance._SNFBCB_OnLoginSuccess(null);
    }

    /// <summary>
    /// Clears the user name, then either cancels the login shown on the active login form or
    /// restarts the whole application.
    /// </summary>
    public void Logout()
    {
        Tablet.snUserName = string.Empty;
        if(Gui.LoginForm.isActiveForm)
		    Tablet.instance._SNFBCB_OnLoginCancel();
        else
            GameCore.instance.RestartApplication("YES");
    }

	/// <summary>
	/// The token is only checked for emptiness so the log can show "null" or "&lt;hidden&gt;"; the
	/// success callback runs at most once per Login.
	/// </summary>
	public void OnLoginSuccess( string newToken)
	{
		_log.Info( "\n[FACEBOOK]: -> GuestAPI.OnLoginSuccess: token='"+((string.IsNullOrEmpty(newToken))?"null":"<hidden>")+"'");    	
        if(eventOnLoginSuccessOnce != null)
        {
            eventOnLoginSuccessOnce();
            // Clearing after the call means a second OnLoginSuccess without a new Login does
            // nothing.
            eventOnLoginSuccessOnce = null;
        }
	}

	public void OnLoginCancel()
	{
		_log.Info( "\n[FACEBOOK]: -> GuestAPI.OnLoginCancel");
        if (eventOnLoginCancelOnce != null)
        {
            eventOnLoginCancelOnce();
            eventOnLoginCancelOnce = null;
        }
	}

    /// <summary>
    /// Set by the public Auth so that ReAuth, which the captcha form calls with only post data, can
    /// resend with the same authDelegate. It is cleared when a non-captcha reply closes the form.
    /// </summary>
    authDelegate callback;
    /// <summary>
    /// Adds the session value from the last captcha reply as "kbl_secure", plus every property of
    /// the saved "instance" object whose string value is not empty. The data then goes to the
    /// private Auth. Example: instance {"a":"1","b":""} adds only the pair a=1.
    /// </summary>
    private void ReAuth(List<PostParamPair> data)
    {
        if(!string.IsNullOrEmpty(phpsessid))
            data.Add( new PostParamPair( "kbl_secure", phpsessid ) );

        if (captcha_instanse != null)
        {
            foreach (var token in captcha_instanse)
            {
                // Value<String>() turns each JSON token into a string; empty or null results are
                // skipped so blank fields are never posted.
                string value = token.Value.Value<String>();
                if (!string.IsNullOrEmpty(value))
                    data.Add(new PostParamPair(token.Key, value));
            }
        }

        Auth(data, callback);
    }

    /// <summary>
    /// Captcha state shared by OnAuthCallback and ReAuth: the open form, the session value and the
    /// extra fields from the last captcha reply.
    /// </summary>
    CaptchaForm frmCapcha;
    string phpsessid;
    JObject captcha_instanse;

    /// <summary>
    /// Remembers the callback for captcha retries and starts a first request with no extra fields;
    /// version and platform are not passed on.
    /// </summary>
    public void Auth(string version, string platform, authDelegate callback)
    {
        this.callback = callback;
		Auth( null, callback );
	}
	
	/// <summary>
	/// Copies the caller's pairs into a new list so their list is left unchanged, then appends the
	/// device id. The request goes through GameCore's social network API, with the callback
	/// captured in the reply lambda.
	/// </summary>
	void Auth(List<PostParamPair> data, authDelegate callback)
	{
		List<PostParamPair> _data = new List<PostParamPair>();

        if (data != null)
            _data.AddRange(data);

		_data.Add( new PostParamPair( "deviceUniqueIdentifier", Tablet.deviceUniqueId ) );
		
		SocialNetworkApi sn_api = GameCore.getSocialNetworkApi();
		
		sn_api.CallPHP( "auth", _data, (jsonResult) => {
			OnAuthCallback(jsonResult, callback);
		});
	}

	/// <summary>
	/// A reply counts as a captcha reply only when the raw text contains both "error" and
	/// "captcha"; any other reply is passed to the callback as it is. An error value other than
	/// "captcha_needed" or "captcha_wrong" matches no branch, so nothing is shown and the callback
	/// is not called.
	/// </summary>
	public void OnAuthCallback(string jsonResult, authDelegate callback)
	{
        if (jsonResult.Contains("error") && jsonResult.Contains("captcha"))
        {
            try
            {
                JObject json = JObject.Parse(jsonResult);
                if(json != null)
                {
                    var jerror = json.Property("error");
                    var jurl = json.Property("captcha_url");
                    var jsecure = json.Property("kbl_secure");
                    var jinstance = json.Property("instance");

                    // All four fields are required; if any is missing the user gets an error
                    // dialog, and pressing its button restarts the application.
                    if(jerror != null && jurl != null && jsecure != null && jinstance != null)
                    {
                        string sError = (string)jerror.Value;
                        phpsessid = (string)jsecure.Value;
                        // The cast throws if "instance" is not a JSON object, and the catch below
                        // turns that into the "not downloaded" dialog with a restart.
                        captcha_instanse = (JObject)jinstance.Value;

                        if (sError.Equals("captcha_needed"))
                        {
                            // ReAuth is the form's submit handler, so the user's answer comes back
                            // through ReAuth and Auth to this method again.
                            frmCapcha = CaptchaForm.show((string)jurl.Value, this.ReAuth);
                        }
                        else if (sError.Equals("captcha_wrong"))
                        {
                            // A wrong answer reloads the image in the open form, if there is one,
                            // and adds an OK-only notice; the form stays open for another try.
                            if (frmCapcha != null)
                            {
                                frmCapcha.updateCaptcha((string)jurl.Value);
                            }
                            InfoMessageForm frmInfoWindow = InfoMessageForm.show();
                            frmInfoWindow.init(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess, null);
                            frmInfoWindow.setTitle(new object[] { "MT_CaptchaWrongCaption" });
                            frmInfoWindow.setText(new object[] { "MT_CaptchaWrongText" });
                        }
                    }
                    else
                    {
                        Debug.LogError("Not enough parameters for captcha");
                        InfoMessageForm frmError = InfoMessageForm.show();
                        frmError.init(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess, 
                            (button) => { GameCore.instance.RestartApplication("YES"); }
                        , null);
                        frmError.setTitle(new object[] { "MT_CaptchaNotEnoughParamCaption" });
                        frmError.setText(new object[] { "MT_CaptchaNotEnoughParamText" });
                    }
                }
            }
            catch (Exception e)
            {
                // Reached when parsing or a field cast fails; the only way out of the dialog is an
                // application restart.
                Debug.LogError("Can't convert answer to JSON\n"+ e.Message + "\n" + e.StackTrace);
                InfoMessageForm frmError = InfoMessageForm.show();
                frmError.init(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess,
                    (button) => { GameCore.instance.RestartApplication("YES");  }
                , null);
                frmError.setTitle(new object[] { "MT_CaptchaNotDownloadedCaption" });
                frmError.setText(new object[] { "MT_CaptchaNotDownloadedText" });
            }
        }
        else
        {
            // Captcha state is reset only when a form was open, so the stored callback survives
            // plain replies that never went through a captcha.
            if (frmCapcha != null)
            {
                frmCapcha.close();
                frmCapcha = null;
                this.callback = null;
                this.phpsessid = null;
                this.captcha_instanse = null;
            }
            // Uses the parameter, not the field, so each request answers the callback it was
            // started with.
            if (callback != null)
                callback(jsonResult);
        }
	}
	
	// 3. Call PHP method.
	public void CallPHP( string methodName, List<PostParamPair> postParams, callPHPDelegate callback )
	{
        // When Tablet.instance is null the network check is skipped. When it reports no network,
        // the disconnect dialog is shown and the callback is never called.
        if (Tablet.instance != null && !Tablet.instance.ExistNetwork)
        {
            GameCore.ShowDisconnectDialog(false, "MT_Template", TextManager.Singleton.ParseAndFormat("MT_ConnectionAuthNoInternet"));
            return;
        }

        // Runs as a coroutine on this MonoBehaviour, so OnApplicationQuit's StopAllCoroutines can
        // stop it.
        StartCoroutine(CallPHPEnumerator(methodName, postParams, callback));
	}
	
	IEnumerator CallPHPEnumerator(string methodName, List<PostParamPair> postParams, callPHPDelegate callback)
	{
		// Passes each item yielded by the shared enumerable back to Unity so it runs as this
		// component's coroutine; the first argument is null.
		foreach (var item in SocialNetworkDefaultApi.CallPHPCommonEnumerable(null, PHPCallbackScript, methodName, postParams, callback) )
			yield return item;
	}

	public void CheckInvites(List<string> snIds, checkInvitesDelegate callback)
	{
	}

	/// <summary>
	/// Leaves full screen before showing the connect dialog; eventKey and excludeIds are not used.
	/// </summary>
	public void InviteFriends( string eventKey, List<string> excludeIds, inviteFriendsDelegate callback )
	{
		UnityEngine.Screen.fullScreen = false;
		StartCoroutine( InviteFriendsEnumerator(callback));
	}

	public IEnumerator InviteFriendsEnumerator(inviteFriendsDelegate callback)
	{
        showConnectSocialNetworkDialog();

		// The short wait delivers the empty result asynchronously, as a real network reply would
		// be.
		yield return new WaitForSeconds(0.1f);

		// Fake (empty) response
		if(callback != null)
		    callback(new List<string>());
		
	}

	public void AppRequestFriends(string eventKey, List<string> excludeIds, string title, string message, appRequestFriendsDelegate callback)
	{
	}

	/// <summary>
	/// Every argument except uniqueTrackingTag is passed to the coroutine, which shows the connect
	/// dialog and reports false with an empty list.
	/// </summary>
	public void OpenAppRequestsPrompt( string messageType, string eventKey, List<string> snIds, string title, string message, string eventData, string uniqueTrackingTag, openAppRequestsPromptDelegate callback )
	{
		StartCoroutine( OpenAppRequestsPromptEnumerator(messageType, eventKey, snIds, title, message, eventData, callback) );
	}
		
	IEnumerator OpenAppRequestsPromptEnumerator( string messageType, string eventkey, List<string> snIds, string title, string message, string eventData, openAppRequestsPromptDelegate callback)
	{
        showConnectSocialNetworkDialog();

        yield return new WaitForSeconds(0.1f);

        // Fake (empty) response
        if(callback != null)
            callback(false, new List<string>());
	}

	public void DeleteAppRequest(string eventKey)
	{
	}

	public void PostToWall()
	{
    }

    /// <summary>
    /// The three flags are checked separately, so one SharingInfo can trigger both kinds of
    /// publishing. With isExplicit and isImplicit both set, PublishOpenGraphActivity is called
    /// twice with the same arguments.
    /// </summary>
    public void Publish(SharingInfo info)
    {
        if (info.isSharing || info.isAchievement)
        {
            Publish(info.EventKey, info.SocialNetworkID, info.Title, info.Text, info.Description, info.Image,
                info.Properties, info.Actions, info.StatProperties, info.SharingCallback, info.WallpostConfirmation);
        }

        if (info.isExplicit)
        {
            PublishOpenGraphActivity(info.OpenGraphType, info.OpenGraphEventUID, info.OpenGraphCallback);
        }

        if (info.isImplicit)
        {
            PublishOpenGraphActivity(info.OpenGraphType, info.OpenGraphEventUID, info.OpenGraphCallback);
        }
    }

	public void PublishAchievement( string achievement, publishAchievementDelegate callback )
	{
	}

	public void PublishLevel( int level, publishLevelDelegate callback )
	{
	}

	public void PublishOpenGraphActivity( string type, string euid, publishOpenGraphActivityDelegate callback, bool expl=false )
	{
    }
	
	public void PublishScore( int score, publishScoreDelegate callback )
	{
    }

	public void PublishWins( int winsCount, publishWinsDelegate callback )
	{
    }

	// 12. Get data
	//
    public void GetUserData(getUserDataDelegate callback)
    {
		StartCoroutine( GetUserDataEnumerator(callback) );
    }

    /// <summary>
    /// Gives the same result as GetOldSNID: "ga" followed by the device unique id when the flag is
    /// true, otherwise the bare id.
    /// </summary>
    public static string GetNewSNID(bool needPrefixGA)
    {
        return GetOldSNID(needPrefixGA);
    }

    public static string GetOldSNID(bool needPrefixGA)
    {
        return (needPrefixGA ? "ga" : string.Empty) + Tablet.deviceUniqueId;
    }

    /// <summary>
    /// Builds the profile after 0.1 s: id "ga" plus the device id, first name "Player_" plus the
    /// device id, sex 2, level and client id 0, online, and marked as an app user.
    /// </summary>
    IEnumerator GetUserDataEnumerator(getUserDataDelegate callback)
	{
        yield return new WaitForSeconds(0.1f);

        string snUID = GetNewSNID(true);

        SocialNetworkUserData userData = new SocialNetworkUserData(snUID);

        userData.first_name = "Player_" + Tablet.deviceUniqueId;

        userData.last_name  = string.Empty;
        userData.sex        = 2;
        userData.photo      = string.Empty;
        userData.online     = true;
        userData.inBattle   = false;
        userData.inPatrolMode = false;
        userData.app_user   = true;
        userData.client_id  = 0;
        userData.level      = 0;

        if (callback != null)
            callback(userData);
	}

	/// <summary>
	/// After 0.1 s the callback receives an empty friend list.
	/// </summary>
	public void GetUserFriendsData(getUserFriendsDataDelegate callback)
	{
		StartCoroutine( GetUserFriendsEnumerator(callback));
	}

	private IEnumerator GetUserFriendsEnumerator(getUserFriendsDataDelegate callback)
	{
		yield return new WaitForSeconds(0.1f);

        if (callback != null)
            callback( new List<SocialNetworkUserData>() ); // Fake empty list.
	}
	

	/// <summary>
	/// After 0.1 s the callback receives an empty list of app friend ids.
	/// </summary>
	public void GetUserAppFriendsId(getUserAppFriendsIdDelegate callback)
	{
		StartCoroutine( GetUserAppFriendsIdEnumerator(callback) );
	}
	
	private IEnumerator GetUserAppFriendsIdEnumerator(getUserAppFriendsIdDelegate callback)
	{
		yield return new WaitForSeconds(0.1f);

        if (callback != null)
            callback(new List<string>());
	}

	/// <summary>
	/// A post that needs confirmation leaves full screen first; stat_properties and postConfirm are
	/// not passed to the coroutine.
	/// </summary>
	public void Publish( string eventKey, string snId, string title, string text, string description, string image,
							List<PublishProperty> properties, List<PublishAction> actions, List<PublishProperty> stat_properties, publishDelegate callback, bool postConfirm)
	{
        if(postConfirm)
            UnityEngine.Screen.fullScreen = false;

		StartCoroutine( PublishEnumerator(eventKey, snId, title, text, description, image, properties, actions, callback) );
	}
	
    /// <summary>
    /// Shows the connect dialog, waits 0.1 s and then reports "0" to the callback.
    /// </summary>
    private IEnumerator PublishEnumerator( string eventKey, string snId, string title, string text, string description, string image, List<PublishProperty> properties, List<PublishAction> actions, publishDelegate callback)
	{
        showConnectSocialNetworkDialog();

		yield return new WaitForSeconds(0.1f);

        //Fake answer with snID
        if (callback != null)
            callback("0");
	}

	/// <summary>
	/// Returns true without opening anything and without calling the callback.
	/// </summary>
	public bool OpenPaymentPrompt( ItemDesc itemDesc, UInt64 price, int count, List<PostParamPair> postParams, bool isMobile, openPaymentPromptDelegate callback )
	{
        return true;
	}

	/// <summary>
	/// Stops this component's pending coroutines when the application quits, so delayed callbacks
	/// do not fire afterwards; the stop is done through QuitManager.TryDo.
	/// </summary>
	public void OnApplicationQuit()
	{
        QuitManager.TryDo(() =>
        {
            StopAllCoroutines();
        });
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

    /// <summary>
    /// Sends only events whose type is "goal", in any letter case; for any other type nothing is
    /// sent and the callback is not called.
    /// </summary>
    public void SendStatisticsInfo(
		string eventType, 
		string messageType, 
		List<PostParamPair> data,  
		callPHPDelegate callback)
    {
        if(!string.IsNullOrEmpty(eventType) && eventType.Equals("goal", StringComparison.OrdinalIgnoreCase))
        {
            // Copies the caller's pairs, then appends the event type, message type, statistics
            // user id and device id before posting to "statistics".
            List<PostParamPair> _data = new List<PostParamPair>();
            if (data != null)
                _data.AddRange(data);
		
		    _data.Add( new PostParamPair( "eventType", eventType) );
		    _data.Add( new PostParamPair( "messageType", messageType ) );
		    _data.Add( new PostParamPair( "user", Common.Statistics.Statistics.SocialNetworkUserId) );
		    _data.Add( new PostParamPair( "deviceUniqueIdentifier", Tablet.deviceUniqueId) );
		
		    SocialNetworkApi sn_api = GameCore.getSocialNetworkApi();
    		
            sn_api.CallPHP("statistics", _data, (jsonResult) =>
            {
                if (callback != null)
                    callback(jsonResult);
            });
        }
    }

    public void SendPaymentStatistics(uint itemId, ulong price, int count, string eventSuffix)
    {
    }

    public void SendCustomEventStatisticsJS(string data)
    {
    }

    /// <summary>
    /// Shared by the invite, request, publish and dungeon-invite paths to ask the guest to connect
    /// a real social account.
    /// </summary>
    private void showConnectSocialNetworkDialog()
    {
        FBActivateForm.show(null);
    }

    /// <summary>
    /// Hands initialisation to the shared default implementation with the callback unchanged.
    /// </summary>
    public void InitSocialNetwork(Delegate callback)
    {
        SocialNetworkDefaultApi.InitSocialNetworkCommon(callback);
    }

    public bool IsSupportedClientKontagentAPI()
    {
        return false;
    }

    #region CallBacks

    /// <summary>
    /// Forwards the data unchanged to the shared default handler.
    /// </summary>
    public void SendApplicationAdded(Dictionary<string, string> data)
    {
        SocialNetworkDefaultApi.SendApplicationAddedCommon(data);
    }
    #endregion
}


#region Script/Steamworks/WinNative

/// <summary>
/// Declares entry points in a native DLL and wraps the login and logout calls in coroutines that
/// wait for the native side to finish.
/// </summary>
public static class WinNative
{
    [System.Runtime.InteropServices.DllImport("FacebookNet.dll")]
    public static extern void showLogin(String appId);

    [System.Runtime.InteropServices.DllImport("FacebookNet.dll")]
    public static extern void showLogout(String appId, String token);

    [System.Runtime.InteropServices.DllImport("FacebookNet.dll")]
    public static extern bool isDone();

    [System.Runtime.InteropServices.DllImport("FacebookNet.dll")]
    public static extern String getToken();

    [System.Runtime.InteropServices.DllImport("FacebookNet.dll")]
    public static extern void unauthorizationToken(String token);

    [System.Runtime.InteropServices.DllImport("FacebookNet.dll")]
    public static extern void closeLogin();

    /// <summary>
    /// Returns the text between "access_token=" and "&amp;expires_in=". Example:
    /// "x#access_token=abc&amp;expires_in=3600" finds the start at 2, moves it to 15, finds the end
    /// at 18 and returns "abc". A missing end marker or an end before the token gives null, and an
    /// empty token gives "".
    /// </summary>
    private static String _getTokenFromResponse(String response)
    {
        Int32 startPosition = response.IndexOf("access_token=");

        Int32 finishPosition = response.IndexOf("&expires_in=");

        // The end marker must come at or after the first character of the token, so Substring
        // never gets a negative length.
        if (startPosition < 0 || finishPosition < startPosition + "access_token=".Length)
            return null;

        startPosition += "access_token=".Length;

        return response.Substring(startPosition, finishPosition - startPosition);
    }

    #region input parameters

    /// <summary>
    /// Read from the game config each time it is used.
    /// </summary>
    public static String appId
    {
        get
        {
            return GameCore.instance.GameConfig.fbAppID;
        }
    }

    #endregion

    #region ShowLogin/Logout
    
    /// <summary>
    /// Both dialog methods return the enumerator for the caller to run as a coroutine; the native
    /// call happens only when it is first advanced.
    /// </summary>
    public static System.Collections.IEnumerator showLogoutDialog(String tokenToRemove)
    {
        return _invokeExternalMethod( () => {
            _log.Debug("invoke external showLogout");
            showLogout(appId, tokenToRemove);
        } );
    }

    public static System.Collections.IEnumerator showLoginDialog()
    {
        return _invokeExternalMethod( () => {
            _log.Debug("invoke external showLogin");
            showLogin(appId);
        } );
    }

    /// <summary>
    /// Shows the waiting form and starts the native action, then polls isDone every 0.1 s. It then
    /// reads the response, closes the native window and hides the waiting form. A null or empty
    /// response, or one with no token in it, counts as a cancel; otherwise the token is passed to
    /// Tablet's success handler.
    /// </summary>
    private static System.Collections.IEnumerator _invokeExternalMethod(Action action)
    {
        _log.Debug("_invokeExternalMethod");
        WaitingForm.Activate();

        action();

        // There is no timeout: the loop keeps polling for as long as isDone returns false.
        while (!isDone())
            yield return new WaitForSeconds(0.1f);

        string responseUrl = getToken();

        closeLogin();
        WaitingForm.Deactivate();

        if (String.IsNullOrEmpty(responseUrl) || String.IsNullOrEmpty(_getTokenFromResponse(responseUrl)))
            Tablet.instance._SNFBCB_OnLoginCancel();
        else
        {
            _log.Debug("login response received");
            Tablet.instance._SNFBCB_OnLoginSuccess(_getTokenFromResponse(responseUrl));
        }
    }

    #endregion

    /// <summary>
    /// Static field, so it is set before any static method first runs, even though it is declared
    /// after the methods that use it.
    /// </summary>
    private static readonly Logger _log = Logger.get(typeof(WinNative));
}

public class SteamApi : MonoBehaviour
{
}

public class Steamworks : MonoBehaviour
{
}

#endregion

#region Scripts/Android/AndroidJavaWrapper
/// <summary>
/// Groups Android-side wrappers as nested classes of static members; in this build they return
/// constants, null or defaults, or have empty bodies.
/// </summary>
public class AndroidJavaWrapper
{
    static AndroidJavaWrapper()
    {
    }

    public class Facebook
    {
        public static void Login()
    {
    }

        public static void Logout()
        {
        }

        /// <summary>
        /// Always returns -1.
        /// </summary>
        private static int Action(string action)
        {
            return -1;
        }

        public static void Request(string fbUids, string title, string message, string data )
        {
        }

        public static string getRequestUrl()
        {
            return string.Empty;
        }
    }

	public class ParseSDK
    {
        static ParseSDK()
        {
        }

        public static void setLogEnabled(bool isEnable)
    {
    }

    /// <summary>
    /// The shorter subscribe overloads fill in null args and notifyServer true, then all call the
    /// four-argument version, which has an empty body.
    /// </summary>
    public static void subscribe()
    {
            subscribe(null, true);
    }

    public static void subscribe(bool notifyServer)
    {
            subscribe(null, notifyServer);
        }

        public static void subscribe(Dictionary<string, object> args)
    {
            subscribe(args, true);
        }

        public static void subscribe(Dictionary<string, object> args, bool notifyServer)
        {
        }

        public static void unsubscribe()
    {
    }

        public static void updateInstallation(Dictionary<string, object> args)
    {
    }

    /// <summary>
    /// Calls the three-argument version with null locArgs.
    /// </summary>
    public static void startDelayedPush(string localizeKey, int time)
    {
            startDelayedPush(localizeKey, null, time);
    }

        public static void startDelayedPush(string localizeKey, List<object> locArgs, int time)
    {
    }

    public static void cancelAll()
    {
    }

    /// <summary>
    /// Both activation checks always return false.
    /// </summary>
    public static bool hasActivatedByRemoteNotification()
    {
            bool result = false;
        return result;
    }

    public static bool hasActivatedByLocalNotification()
    {
            bool result = false;
        return result;
    }
    }

	public class Tools
	{
        /// <summary>
        /// Never assigned here; getIMEI and getMD5IMEI return null without reading it.
        /// </summary>
        private static string IMEI = null;

        public static string GetMemoryInfo()
		{
            return null;
		}

        public static string[] GetGoogleAccounts()
		{
            return null;
		}

        public static string getMD5IMEI()
        {
            return null;
        }

        public static string getIMEI()
        {
            return null;
        }
    }

	public class BundlesManagerInternal
	{
        public static void UnPack()
        {
        }

        public static void ShowProgress()
        {
        }
    }

	public class Network
	{
        public static void Monitor(bool monitor)
		{
		}

        public static void SetGameObjectCallback(GameObject gameObject)
        {
        }

        public static void OverrideNetworkStateCallback(string methodName)
		{
		}		
		
        public static void OverrideHostAndPort(string Host, int Port)
		{
        }
    }

	public class GameApp
    {
        public static void Quit()
        {
        }

        public static void ShowNoNetworkMessageBox(string message, string closeButtonText)
        {
        }
    }

    public class FlurrySDK
	{
    /// <summary>
    /// The SDK init and release coroutines yield once and end.
    /// </summary>
    public static System.Collections.IEnumerator Init(string apiKey)
    {
        yield return null;
    }
        
	public static System.Collections.IEnumerator Release()
    {
        yield return null;
    }
    }

    public class GoogleAnalyticsSDK
	{
        #region Static methods
        public static System.Collections.IEnumerator Init()
        {
            yield return null;
        }

        public static System.Collections.IEnumerator Release()
        {
            yield return null;
        }

        /// <summary>
        /// Yields once, then maps the enums to names. Only Stage and Login, StartTutorial and
        /// EndTutorial have cases; Shop, Count and Price leave their string as "".
        /// </summary>
        public static System.Collections.IEnumerator sendEvent(EventCategory category, EventAction action, string label, long value)
        {
            yield return null;

            string categoryString = "";
            string actionString = "";

            switch (category)
            {
                case EventCategory.Stage:
                    {
                        categoryString = "Stage";
                        break;
                    }
            }

            switch (action)
            {
                case EventAction.Login:
                    {
                        actionString = "Login";
                        break;
                    }
                case EventAction.StartTutorial:
                    {
                        actionString = "StartTutorial";
                        break;
                    }
                case EventAction.EndTutorial:
                    {
                        actionString = "EndTutorial";
                        break;
                    }
                default:
                    break;
            }
        }
        #endregion

        #region data types

        public enum EventCategory
        {
            Stage,
            Shop
        }

        public enum EventAction
        {
            Login,
            StartTutorial,
            EndTutorial,
            Count,
            Price
        }
        #endregion
    }
	
	public class ChartBoostSDK
	{
		static ChartBoostSDK()
        {
        }

		public static void Init(string appId, string appSign)
		{
        }

        public static void Start()
        {
        }

        public static void Stop()
        {
        }
    }

    /// <summary>
    /// Keeps progress-bar state in static members: show fills Message and sets Visible, and hide
    /// clears only Visible.
    /// </summary>
    public static class NativeProgressBar
    {
        /// <summary>
        /// Starts with an empty message and the bar hidden.
        /// </summary>
        static NativeProgressBar()
        {
            _message = string.Empty;
            Visible = false;
        }

        public static string Message
        {
            get
            {
                return _message;
            }
        }

        public static bool Visible
        {
            get; set;
        }

        /// <summary>
        /// Uses the localized "LF_LoadText" only when the text manager has that key; otherwise the
        /// message is empty but the bar is still shown.
        /// </summary>
        public static void show()
        {
            if (canShowMessage())
            {
                _message = Common.TextManager.Singleton.GetText("LF_LoadText");
            }
            else
            {
                _message = string.Empty;
            }
            
            Visible = true;
        }

        public static void hide()
        {
            Visible = false;
        }

        public static bool canShowMessage()
        {
            // Tells whether the "LF_LoadText" key exists, so show never asks for missing text.
            return Common.TextManager.Singleton.IsText("LF_LoadText");
        }

        private static string _message;
    }

    public class AppsFlyerSDK
    {
        public static System.Collections.IEnumerator Init(string appID)
        {
            yield return null;
        }

        public static System.Collections.IEnumerator SendEvent(string appID, string eventName, string value)
        {
            yield return null;
        }
    }

    public class GoogleBilling
    {
        public static void setGameObjectName(string gameObjectName)
        {
		}

        public static void setBillingSupportedCallback(bool billingSupportedCallback)
        {
        }

        public static void setInventoryReceivedCallback(bool inventoryReceivedCallback)
        {
        }

        public static void setPurchaseFinishedCallback(bool purchaseFinishedCallback)
        {
        }

        public static void setConsumingFinishedCallback(bool consumingFinishedCallback)
        {
        }

        public static void setConsumingFinishedArrayCallback(bool consumingFinishedArrayCallback)
        {
        }

        public static void enableLogging(bool isEnable)
        {
        }

        public static void checkBillingSupported()
        {
        }

        public static void queryInventory()
        {
        }

        public static void launchPurchaseFlow(string sku, string developerPayload)
        {
        }

        public static void consumePurchase(string token)
        {
        }

        public static void consumePurchaseArray(string tokens)
        {
        }

        static GoogleBilling()
        {
        }
    }
}

public class ChartBoostAndroidManager : MonoBehaviour
{}

#endregion

namespace Tablets.Billing.GooglePlay
{
    /// <summary>
    /// Holds two strings, check and signature, for each order in the response types below.
    /// </summary>
    public class Order
    {
        public string check;
        public string signature;
    }

    /// <summary>
    /// InventoryResponse and ConsumingArrayResponse have the same fields: a status code and a list
    /// of orders.
    /// </summary>
    public class InventoryResponse
    {
        public int statusCode;
        public List<Order> orders;
    }

    public class ConsumingArrayResponse
    {
        public int statusCode;
        public List<Order> orders;
    }

    /// <summary>
    /// ConsumingResponse and PurchaseResponse have the same fields: a status code and one order.
    /// </summary>
    public class ConsumingResponse
    {
        public int statusCode;
        public Order order;
    }

    public class PurchaseResponse
    {
        public int statusCode;
        public Order order;
    }
}
