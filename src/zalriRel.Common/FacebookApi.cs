/*
 * Connects the game to Facebook in three ways: it forwards named commands through a
 * SocialNetworkConnector, posts forms to the game's callback.php and og.fb.php scripts, and calls
 * the Facebook Graph API directly with the stored access token. Most public entry points start a
 * coroutine that issues a request, polls or yields until it completes, then hands the parsed
 * result to the caller's delegate. The static _token is shared by every Graph request and by the
 * static ExternalCall reply. The login callbacks set it and OnLoginCancel clears it, so Graph
 * requests made before a login has stored a token go out with an empty or null token. GetUserData
 * records the user's own id, which wall posts to "me" then use, and GetUserFriendsData fills the
 * static friend lists that GetUserAppFriendsId reports.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Loot;
using Common;
using Common.Logger;
using Common.Statistics.Standalone;
using SharedTypes;

/// <summary>
/// Unity component that implements both the item-store and social-network interfaces. Coroutines it
/// starts with its own StartCoroutine stop with it, while the login dialog and GraphWoker requests
/// are started on GameCore.instance instead.
/// </summary>
public class FacebookApi : MonoBehaviour, IItemsStoreApi, ISocialNetworkApi
{
    /// <summary>
    /// Receives the demographic pairs built by TrackUserInfo: "b" for birth year, "g" for a gender
    /// letter and "f" for the friend count.
    /// </summary>
    public delegate void TrackUserInfoCallback(List<PostParamPair> data);

    /// <summary>
    /// Bridge for every fb_ command that returns a SocialNetworkConnection: SNCall takes the
    /// command name and an argument array, and callers poll the connection's complete flag before
    /// reading its response.
    /// </summary>
    public SocialNetworkConnector connector;
    private static readonly Logger _log = Logger.get(typeof(FacebookApi));
    /// <summary>
    /// Static, so it is shared by all instances and readable from the static ExternalCall and
    /// TrackUserInfo. OnLoginChange and OnLoginSuccess set it, and OnLoginCancel sets it to null.
    /// </summary>
    private static string _token = string.Empty;
    /// <summary>
    /// The user's own numeric id without the "fb" prefix, filled by GetUserDataEnumerator;
    /// PublishEnumerator uses it in place of "me" once it is known.
    /// </summary>
    private static string _snUserSNID = string.Empty;

    /// <summary>
    /// Single pending wall-post callback. A second Publish before the first completes replaces it,
    /// and only OnReceivePostResult clears it.
    /// </summary>
    private publishDelegate _onPublishCallback;
    /// <summary>
    /// Statistics pairs built by PublishEnumerator and sent by OnReceivePostResult after an
    /// accepted post.
    /// </summary>
    private List<PostParamPair> statisticsPostData;

	public string token 
	{
		get{ return _token; }
	}

    /// <summary>
    /// Script name handed to the shared PHP path in CallPHPEnumerator's fallback branch; the
    /// dedicated fb_Get* builders write the same name inline.
    /// </summary>
    public string PHPCallbackScript
    {
        get
        {
            return "callback.php";
        }
    }
    // -------------------------------- COMMANDS ---------------------------------

    SocialNetworkConnection fb_InviteFriends(string uids, string data)
    {
        // uids is a comma-joined list of bare numeric ids to exclude; data is the event key or an
        // empty string.
        return this.connector.SNCall("InviteFriends", new object[] { uids, data });
    }

    SocialNetworkConnection fb_AppRequestFriends(string uids, string title, string message, string data)
    {
        return this.connector.SNCall("AppRequestFriends", new object[] { uids, title, message, data });
    }

    SocialNetworkConnection fb_OpenAppRequestsPrompt(string messageType, string uids, string title, string message, string data, string eventData, string uniqueTrackingTag)
    {
        return this.connector.SNCall("OpenAppRequestsPrompt", new object[] { messageType, uids, title, message, data, eventData, uniqueTrackingTag });
    }

	/// <summary>
	/// properties, actions and stat_properties arrive here as already-serialized strings and are
	/// forwarded in the order shown.
	/// </summary>
	SocialNetworkConnection fb_Publish(
	        string eventKey, 
	        string snId, 
	        string title, 
	        string text, 
	        string description, 
	        string image, 
	        string properties,
	        string actions,
        string stat_properties)
	{
        return this.connector.SNCall("PostToWallAsPublish", 
		    new object[] { eventKey, snId, title, text, description, image, properties, actions, stat_properties});
	}

    SocialNetworkConnection fb_PublishLevel(string level)
    {
        return this.connector.SNCall("PublishLevel", new object[] { level });
    }

    /// <summary>
    /// Posts the given pairs as form fields to the game's og.fb.php script; the random rnd value
    /// makes each URL distinct even for identical requests.
    /// </summary>
    WWW fb_GetOpenGraphData(List<PostParamPair> postParams)
    {
        string url = GameCore.gameCanvas + "og.fb.php?query=1&rnd=" + UnityEngine.Random.value;
        WWWForm form = new WWWForm();
        foreach (PostParamPair package in postParams)
        {
            form.AddField(package.key, package.value);
        }
        return new WWW(url, form);
    }

    /// <summary>
    /// Same form posting as fb_GetOpenGraphData, but to an absolute URL the caller has built; the
    /// Open Graph coroutine uses it for the direct Graph action post.
    /// </summary>
    WWW fb_GetDirectOpenGraph(string url, List<PostParamPair> postParams)
    {
        WWWForm form = new WWWForm();
        foreach (PostParamPair package in postParams)
        {
            form.AddField(package.key, package.value);
        }
        return new WWW(url, form);
    }

    SocialNetworkConnection fb_OpenPaymentPrompt(string order_info)
    {
        return this.connector.SNCall("OpenPaymentPrompt", new object[] { order_info });
    }

    SocialNetworkConnection fb_GetUserInfo(string fields)
    {
        // The comma list is split into one string[] argument, e.g. "id,name" is sent as
        // ["id","name"].
        return this.connector.SNCall("GetUserInfo", new object[] { fields.Split(',') });
    }

    SocialNetworkConnection fb_GetUserFriendsInfo(string fields)
    {
        return this.connector.SNCall("GetUserFriendsInfo", new object[] { fields.Split(',') });
    }

    SocialNetworkConnection fb_GetSessionDescription()
    {
        return this.connector.SNCall("GetSessionDescription", null);
    }

    /// <summary>
    /// session is appended directly after callback.php and followed by "&amp;action=achievement",
    /// so it has to open the query string, in the "?access_token=..." form that ExternalCall places
    /// in its GetSessionDescription reply.
    /// </summary>
    WWW fb_GetAchievement(string session, List<PostParamPair> postParams)
    {
        WWWForm form = new WWWForm();
        foreach (PostParamPair package in postParams)
        {
            form.AddField(package.key, package.value);
        }
        return new WWW(GameCore.gameCanvas + "callback.php" + session + "&action=achievement&rnd=" + UnityEngine.Random.value, form);
    }

    WWW fb_GetAuth(string session, List<PostParamPair> postParams)
    {
        string url = GameCore.gameCanvas + "callback.php" + session + "&action=auth&rnd=" + UnityEngine.Random.value;

        // Logs only the script URL and leaves out the session string, which carries the access
        // token.
        _log.Info("\n[FACEBOOK]: GetAuthURL: {0}", GameCore.gameCanvas + "callback.php");
        

        WWWForm form = new WWWForm();
        foreach (PostParamPair package in postParams)
        {
            form.AddField(package.key, package.value);
        }
        return new WWW(url, form);
    }

    /// <summary>
    /// Same construction as fb_GetAchievement, with action=checkinvite.
    /// </summary>
    WWW fb_GetCheckInvite(string session, List<PostParamPair> postParams)
    {
        WWWForm form = new WWWForm();
        foreach (PostParamPair package in postParams)
        {
            form.AddField(package.key, package.value);
        }
        return new WWW(GameCore.gameCanvas + "callback.php" + session + "&action=checkinvite&rnd=" + UnityEngine.Random.value, form);
    }

    /// <summary>
    /// Same construction, with action=delete_request.
    /// </summary>
    WWW fb_GetDeleteRequest(string session, List<PostParamPair> postParams)
    {
        WWWForm form = new WWWForm();
        foreach (PostParamPair package in postParams)
        {
            form.AddField(package.key, package.value);
        }
        return new WWW(GameCore.gameCanvas + "callback.php" + session + "&action=delete_request&rnd=" + UnityEngine.Random.value, form);
    }

    WWW fb_GetPublish(string session, List<PostParamPair> postParams)
    {
        WWWForm form = new WWWForm();
        foreach (PostParamPair package in postParams)
        {
            form.AddField(package.key, package.value);
        }
        return new WWW(GameCore.gameCanvas + "callback.php" + session + "&action=publish&rnd=" + UnityEngine.Random.value, form);
    }

    WWW fb_GetBuy(string session, List<PostParamPair> postParams)
    {
        WWWForm form = new WWWForm();
        foreach (PostParamPair package in postParams)
        {
            form.AddField(package.key, package.value);
        }
        return new WWW(GameCore.gameCanvas + "callback.php" + session + "&action=buy&rnd=" + UnityEngine.Random.value, form);
    }

    WWW fb_GetScore(string session, List<PostParamPair> postParams)
    {
        WWWForm form = new WWWForm();
        foreach (PostParamPair package in postParams)
        {
            form.AddField(package.key, package.value);
        }
        return new WWW(GameCore.gameCanvas + "callback.php" + session + "&action=score&rnd=" + UnityEngine.Random.value, form);
    }

    /// <summary>
    /// General form of the builders above, with the action name supplied by the caller.
    /// </summary>
    WWW fb_GetPHP(string method, string session, List<PostParamPair> postParams)
    {
        WWWForm form = new WWWForm();
        foreach (PostParamPair package in postParams)
        {
            form.AddField(package.key, package.value);
        }
        return new WWW(GameCore.gameCanvas + "callback.php" + session + "&action=" + method + "&rnd=" + UnityEngine.Random.value, form);
    }

    SocialNetworkConnection fb_OnTutorialEnd()
    {
        return this.connector.SNCall("OnTutorialEnd", null);
    }

    SocialNetworkConnection fb_OnSubscriptionCompleted()
    {
        return this.connector.SNCall("ReceivedSubscriptionCompleted", null);
    }

    SocialNetworkConnection fb_OnSuccessPayment()
    {
        return this.connector.SNCall("OnSuccessPayment", null);
    }

    /// <summary>
    /// The numbers are passed unchanged as objects; heroLevel comes from the player's current level
    /// in SendPaymentStatisticsEnumerator.
    /// </summary>
    SocialNetworkConnection fb_SendPaymentStatistics(uint itemId, ulong price, int count, uint heroLevel, string eventSuffix)
    {
        return connector.SNCall("SendPaymentStatistics", new object[] { itemId, price, count, heroLevel, eventSuffix });
    }
    // -------------------------------- COMMANDS ---------------------------------

    public bool Init()
    {
        return true;
    }

    public MoneyType GetCurrency()
    {
        return MoneyType.Crystal;
    }

    public SocialNetworkOrPlatformIDs GetItemMallName()
    {
        return SocialNetworkOrPlatformIDs.facebook;
    }

    public string GetIcon()
    {
        return "facebook";
    }

    /// <summary>
    /// The capability answers in this group are constants: expanded XP, invites, user-defined
    /// invites, sharing, requests and dungeon invites all report supported, while mobile payments
    /// and client-side statistics report unsupported.
    /// </summary>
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

    public string FormatPrice(int price)
    {
        // price is in cents. On mobile it becomes dollars with two decimals, e.g. 1299 gives
        // "$12.99" and 5 gives "$0.05". Elsewhere the raw number is followed by a currency icon
        // tag, e.g. "1299 <image=...>".
        return Tablet.isMobile ? 
            ("$" + (price / 100) + "." + (price % 100).ToString("00")) :
            (price + " <image=textures/interface/common/icons/real_30x30>");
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
        return ItemsStoreDefault.FormatMobilePriceCommon(itemId);
    }

    /// <summary>
    /// Stores the two callbacks as one-shot handlers and opens the native login dialog on
    /// GameCore.instance. OnLoginSuccess or OnLoginCancel later fires one of them and clears it.
    /// Calling Login again before either arrives replaces the stored handlers.
    /// </summary>
    public void Login(bool needRequestToken, Action onLoginSuccessCallback, Action onLoginFailedCallback)
    {
        _log.Info("--> FacebookAPI.Login( needRequestToken = {0})", needRequestToken ? "true" : "false");

        eventOnLoginCancelOnce = onLoginFailedCallback;
        eventOnLoginSuccessOnce = onLoginSuccessCallback;
        GameCore.instance.StartCoroutine(WinNative.showLoginDialog());
    }

    private bool _isWaitLogout = false;

    /// <summary>
    /// _isWaitLogout is set before OnLoginCancel runs, so the cancel path treats this as an
    /// explicit logout rather than a cancelled login.
    /// </summary>
    public void Logout()
    {
        _isWaitLogout = true;
        OSXNative.SNBF_Logout();
        OnLoginCancel();
    }

	/// <summary>
	/// Updates only the in-memory token; unlike OnLoginSuccess, it neither saves the preference nor
	/// fires a handler.
	/// </summary>
	public void OnLoginChange( string newToken )
	{
		_token = newToken;
	}

    bool _isLogin = false;
    /// <summary>
    /// Saves the token under the "fb_token" preference so it survives restarts, then fires and
    /// clears the one-shot success handler.
    /// </summary>
    public void OnLoginSuccess(string newToken)
    {
        _log.Info("\n[FACEBOOK]:  -> FacebookAPI.OnLoginSuccess");
        _isLogin = true;

		_token = newToken;
		PlayerPrefs.SetString( "fb_token", _token );
		PlayerPrefs.Save();

		if( eventOnLoginSuccessOnce != null )
	    {
            eventOnLoginSuccessOnce();
            eventOnLoginSuccessOnce = null;
		}
	}

    System.Action eventOnLoginSuccessOnce = null;
    System.Action eventOnLoginCancelOnce = null;

    /// <summary>
    /// Always clears the stored token, the preference and the user name. After an explicit Logout
    /// it also logs out the Android side. It then fires the cancel handler if the login form is
    /// showing, and restarts the application otherwise. After a plain cancel it only fires the
    /// handler. The handler is set to null after firing, so it runs at most once.
    /// </summary>
    public void OnLoginCancel()
    {
        _log.Info("\n[FACEBOOK]: -> FacebookAPI.OnLoginCancel");
        PlayerPrefs.SetString( "fb_token", string.Empty );
        PlayerPrefs.Save();
	    Tablet.snUserName = string.Empty;
        _isLogin = false;
	    _token = null;

	    if( this._isWaitLogout )
	    {
	        this._isWaitLogout = false;
	        AndroidJavaWrapper.Facebook.Logout();
	        if (Gui.LoginForm.isActiveForm)
	        {
	            if (eventOnLoginCancelOnce != null)
	            {
	                eventOnLoginCancelOnce();
	                eventOnLoginCancelOnce = null;
	            }
	        }
	        else
	        {
	            _isLogin = false;
	            GameCore.instance.RestartApplication("YES");
	        }
		}
		else if( eventOnLoginCancelOnce != null )
	    {
            eventOnLoginCancelOnce();
            eventOnLoginCancelOnce = null;
		}
	}

    /// <summary>
    /// Static reply to a call arriving from outside. Only "FBCall" requests get a JSON {id, value}
    /// reply; any other call name returns the plain string "1". Within FBCall,
    /// GetSessionDescription gets "?access_token=&lt;token&gt;", OpenAppRequestsPrompt gets "1",
    /// and any other call gets "ignore". For callid 7 and an OpenAppRequestsPrompt call, the result
    /// is {"id":7,"value":"1"}.
    /// </summary>
    public static string ExternalCall(string callFuncName, string caller, string callname, object[] args, long callid)
    {
        string response = "1";
        if (callFuncName == "FBCall")
        {
            if (callname == "GetSessionDescription")
            {
                response = getFBResponse(callid, "?access_token=" + _token);
            }
            else if (callname == "OpenAppRequestsPrompt")
            {
                response = getFBResponse(callid, response);
            }
            else
            {
                response = getFBResponse(callid, "ignore");
            }
        }
        return response;
    }

    private static string getFBResponse(long callid, string response)
    {
        return JsonConvert.SerializeObject(new { id = callid, value = FBSerialise(response) });
    }

    /// <summary>
    /// Strings pass through unchanged, and every caller here passes a string. Arrays yield their
    /// type name through ToString, other objects yield a fixed message, and null yields the
    /// "Unknown" text.
    /// </summary>
    private static string FBSerialise(object thing)
    {
        if (thing is Array)
        {
            return (thing as Array).ToString();
        }
        else if (thing is String)
        {
            return thing as String;
        }
        else if (thing is object)
        {
            return "Object returns not supported";
        }
        else
        {
            return "Unknown 'thing' " + thing;
        }
    }

    /// <summary>
    /// Goes through the shared social-network API's CallPHP with action "auth" and no post data,
    /// and forwards the raw JSON reply only when a callback was given.
    /// </summary>
    public void Auth(string version, string platform, authDelegate callback)
    {
        SocialNetworkApi sn_api = GameCore.getSocialNetworkApi();
        sn_api.CallPHP("auth",
            null,
            delegate(string jsonResult)
            {
                if (callback != null)
                {
                    callback(jsonResult);
                }
            }
        );

    }

    /// <summary>
    /// Leaves full-screen mode before the invite dialog starts; the coroutine does the id
    /// conversion and the waiting.
    /// </summary>
    public void InviteFriends(string eventKey, List<string> snIdExcludes, inviteFriendsDelegate callback)
    {
        Screen.fullScreen = false;

        StartCoroutine(InviteFriendsEnumerator(eventKey, snIdExcludes, callback));
    }

    /// <summary>
    /// Only exclude ids with the "fb" prefix are kept, and they are sent bare: "fb123" becomes
    /// "123", while "x9" is dropped. The connection is polled every 0.1 seconds. Its response must
    /// be a JSON array of ids, which are returned re-prefixed, so "123" gives "fb123". A response
    /// that does not parse as a JSON array gives the callback null instead of a list.
    /// </summary>
    IEnumerator InviteFriendsEnumerator(string eventKey, List<string> snIdExcludes, inviteFriendsDelegate callback)
    {
        List<string> idExcludes = new List<string>();
        if (snIdExcludes != null)
        {
            foreach (string snId in snIdExcludes)
            {
                if (snId.StartsWith("fb"))
                    idExcludes.Add(snId.Substring(2));
            }
        }
        // A null or empty event key is sent as empty text.
        string data = (string.IsNullOrEmpty(eventKey)) ? string.Empty : eventKey;

        SocialNetworkConnection session = fb_InviteFriends(String.Join(",", idExcludes.ToArray()), data);
        while (!session.complete)
        {
            yield return new WaitForSeconds(0.1f);
        }

        _log.Warn(session.response);

        List<string> snIds = null;
        try
        {
            snIds = JArray.Parse(session.response).Select(id => "fb" + id).ToList();
        }
        catch
        {
            snIds = null;
        }

        if (callback != null)
        {
            callback(snIds);
        }
    }

    /// <summary>
    /// Sends the player's client id and the bare friend ids to the server's checkinvite action. The
    /// "fb" prefix is stripped and other ids are dropped, and the reply JSON reaches the callback
    /// unparsed.
    /// </summary>
    public void CheckInvites(List<string> snIds, checkInvitesDelegate callback)
    {
        List<string> idInvites = new List<string>();
        if (snIds != null)
        {
            foreach (string snId in snIds)
            {
                if (snId.StartsWith("fb"))
                    idInvites.Add(snId.Substring(2));
            }
        }

        List<PostParamPair> postParams = new List<PostParamPair>()
		{
			new PostParamPair("client_id", GameCore.getSession().playerData.description.clientId.ToString()),
			new PostParamPair("uids", String.Join(",", idInvites.ToArray()))
		};
        SocialNetworkApi sn_api = GameCore.getSocialNetworkApi();
        sn_api.CallPHP("checkinvite",
                    postParams, 
                    delegate(string jsonResult)
                    {
                        if (callback != null)
                        {
                            callback(jsonResult);
                        }
                    }
        );

    }

    public void AppRequestFriends(string eventKey, List<string> excludeIds, string title, string message, appRequestFriendsDelegate callback)
    {
        Screen.fullScreen = false;

        StartCoroutine(AppRequestFriendsEnumerator(eventKey, excludeIds, title, message, callback));
    }

    /// <summary>
    /// Same prefix stripping, 0.1-second polling and re-prefixing as InviteFriendsEnumerator, with
    /// title and message passed through to the request dialog.
    /// </summary>
    IEnumerator AppRequestFriendsEnumerator(string eventKey, List<string> snIdExcludes, string title, string message, appRequestFriendsDelegate callback)
    {
        List<string> idExcludes = new List<string>();
        if (snIdExcludes != null)
        {
            foreach (string snId in snIdExcludes)
            {
                if (snId.StartsWith("fb"))
                    idExcludes.Add(snId.Substring(2));
            }
        }
        string data = (string.IsNullOrEmpty(eventKey)) ? string.Empty : eventKey;

        SocialNetworkConnection session = fb_AppRequestFriends(String.Join(",", idExcludes.ToArray()), title, message, data);
        while (!session.complete)
        {
            yield return new WaitForSeconds(0.1f);
        }

        List<string> snIds = null;
        try
        {
            snIds = JArray.Parse(session.response).Select(id => "fb" + id).ToList();
        }
        catch
        {
            snIds = null;
        }

        if (callback != null)
        {
            callback(snIds);
        }
    }

    /// <summary>
    /// Static slot holding the latest prompt callback, so the static FacebookRequestsCallback can
    /// report a reply that arrives from outside. Each new prompt overwrites it, and nothing clears
    /// it.
    /// </summary>
    static openAppRequestsPromptDelegate openAppRequestsPromptEnumeratorCallback = null;

    public void OpenAppRequestsPrompt(string messageType, string eventKey, List<string> snIds, string title, string message, string eventData, string uniqueTrackingTag, openAppRequestsPromptDelegate callback)
    {
        Screen.fullScreen = false;

        StartCoroutine(OpenAppRequestsPromptEnumerator(messageType, eventKey, snIds, title, message, eventData, uniqueTrackingTag, callback));
    }

    IEnumerator OpenAppRequestsPromptEnumerator(string messageType, string eventKey, List<string> snIds, string title, string message, string eventData, string uniqueTrackingTag,
        openAppRequestsPromptDelegate callback)
    {
        // Waits one frame, so the callback slot is filled on the next frame and not during the
        // OpenAppRequestsPrompt call.
        yield return null;

        openAppRequestsPromptEnumeratorCallback = callback;

        _log.Info("\n[FACEBOOK]: iFacebook.OpenAppRequestsPromptEnumerator");

        // Capacity follows the input count. Only "fb"-prefixed ids survive; they are stripped of
        // the prefix and joined by commas for the "to" field.
        List<string> uids = new List<string>(snIds != null ? snIds.Count : 0);
        if (snIds != null)
        {
            foreach (string snId in snIds)
            {
                if (snId.StartsWith("fb"))
                    uids.Add(snId.Substring(2));
            }
        }
        string fbUids = String.Join(",", uids.ToArray());
        string data = string.IsNullOrEmpty(eventKey) ? string.Empty : eventKey;

        SocialNetworkApi sn_api = GameCore.getSocialNetworkApi();
        // If no social-network API exists, or the active one is not a FacebookApi, no request is
        // made and this path never calls the callback.
        if(sn_api!=null)
        {
            FacebookApi fb = sn_api.activeSocialNetworkApi as FacebookApi;
            if(fb!=null)
            {
                var parameters = new Dictionary<string, string>()
                    {
                        {"to", fbUids},
                        {"title", title},
                        {"message", message},
                        {"data", data},
                        {"app_id", GameCore.instance.GameConfig.fbAppID},
                        {"access_token",fb.token}
                    };

                // GraphWoker posts these fields to the Graph "me/apprequests" endpoint and skips
                // any null value, such as a missing title. Success means a body was received and
                // it is not "0". The body is then split on commas, e.g. "11,12" gives ["11","12"].
                new GraphWoker(GraphWoker.Method.Post, "apprequests", parameters, (GraphWoker result) =>
                    {
                        bool success = result.Results != null && !result.Results.Equals("0");
                        List<string> fbuids = null;
                        if (success)
                            fbuids = new List<string>(result.Results.Split(','));
                        callback(success, fbuids);
                    }
                );
            }
        }
    }

    /// <summary>
    /// Reports a JSON request result to the stored prompt callback, and does nothing if no prompt
    /// has stored one. Success needs "success" equal to 1 and a non-empty comma list in "fbUIDs".
    /// Success with an empty list becomes a failure carrying the reply's "error_code", or "-1" when
    /// that is absent. An empty result reports failure at once. Error dialogs come after the
    /// callback: code "110" shows the missing-cookie message and any other code shows the generic
    /// request error. A reply with success 0 reports failure without a dialog.
    /// </summary>
    public static void FacebookRequestsCallback(string result)
    {
		_log.Info("\n[FACEBOOK]:  <<< REQUEST_RESPONSE = {0}", result);
        if (openAppRequestsPromptEnumeratorCallback != null)
        {
            string errorCode = null;

            if (!string.IsNullOrEmpty(result))
            {
                bool success = false;
                List<string> fbuids = null;
                try
                {
                    JObject json_data = JObject.Parse(result);
                    if (json_data.Property("success") != null)
                    {
                        success = json_data.Value<int>("success") == 1;
                        if (success)
                        {
                            string fbUids = json_data.Value<string>("fbUIDs");
                            if (!string.IsNullOrEmpty(fbUids))
                                fbuids = new List<string>(fbUids.Split(','));
                            else
                            {
                                success = false;
                                errorCode = json_data.Value<string>("error_code") ?? "-1";
                            }
                        }
                    }
                }
                catch (System.Exception err)
                {
					_log.Error(err.Message);
					_log.Error(err.StackTrace);
                }
                            
                openAppRequestsPromptEnumeratorCallback(success, fbuids);
            }
            else
                openAppRequestsPromptEnumeratorCallback(false, null);

            if (!string.IsNullOrEmpty(errorCode))
            {
                switch (errorCode)
                {
                    case "110":
                        DataTools.ShowErrorMessageDialog(StatusCodeDef.FBREQ_MISSING_COOKIE);
                        break;
                    default:
                        DataTools.ShowErrorMessageDialog(StatusCodeDef.FBREQ_ERROR);
                        break;
                }
            }
        }
    }

    public void DeleteAppRequest(string eventKey)
    {
        StartCoroutine(DeleteAppRequestEnumerator(eventKey));
    }

    /// <summary>
    /// Not an iterator itself: it builds the post data at once and returns CallPHPEnumerator's
    /// enumerator, which StartCoroutine then runs. The delete_request branch passes no result to
    /// any callback.
    /// </summary>
    IEnumerator DeleteAppRequestEnumerator(string eventKey)
    {
        List<PostParamPair> postParams = new List<PostParamPair>();
        postParams.Add(new PostParamPair("eventkey", eventKey));
        return CallPHPEnumerator("delete_request", postParams, null);
    }

    public void Publish(
        string eventKey,
        string snId,
        string title,
        string text,
        string description,
        string image,
        List<PublishProperty> properties,
        List<PublishAction> actions,
        List<PublishProperty> stat_properties,
        publishDelegate callback,
        bool postConfirm)
    {
        // Only a post that needs confirmation leaves full-screen mode; the wall post itself runs
        // in PublishEnumerator.
        if (postConfirm)
            Screen.fullScreen = false;

        StartCoroutine(PublishEnumerator(eventKey, snId, title, text, description, image, properties, actions, stat_properties, callback));
    }

    public void Publish(SharingInfo info)
    {
        // The three checks are independent, so one SharingInfo can trigger a wall post, an
        // explicit Open Graph action and an implicit one together. The explicit and implicit
        // actions share the same type, event id and callback and differ only in the
        // explicitly-shared flag.
        if (info.isSharing || info.isAchievement)
        {
            Publish(info.EventKey,
                    info.SocialNetworkID,
                    info.Title,
                    info.Text,
                    info.Description,
                    info.Image,
                    info.Properties,
                    info.Actions,
                    info.StatProperties,
                    info.SharingCallback,
                    info.WallpostConfirmation);
        }

        if (info.isExplicit)
        {
            PublishOpenGraphActivity(info.OpenGraphType, info.OpenGraphEventUID, info.OpenGraphCallback, true);
        }

        if (info.isImplicit)
        {
            PublishOpenGraphActivity(info.OpenGraphType, info.OpenGraphEventUID, info.OpenGraphCallback, false);
        }
    }

    /// <summary>
    /// Fills in defaults, builds the post form and posts it to the Graph feed of the target user.
    /// On an accepted response it hands the body to OnReceivePostResult. The defaults are empty
    /// property lists and a single "WS_AskWallpostAction" action when no actions are given.
    /// </summary>
    IEnumerator PublishEnumerator(string eventKey, string snId, string title, string text, string description, string image, List<PublishProperty> properties, List<PublishAction> actions, List<PublishProperty> stat_properties,
        publishDelegate callback)
    {
        if(properties == null)
        {
            properties = new List<PublishProperty>();
        }

        if(stat_properties == null)
        {
            stat_properties = new List<PublishProperty>();
        }
		
		if(actions == null || actions.Count == 0) {
			actions = new List<PublishAction>{
				new PublishAction("WS_AskWallpostAction")
			};
		}

		// The image name and the escaped event key go into the link used by the post and by every
		// property and action; kt_track is always escaped empty text.
		string link = GameCore.instance.GameConfig.fbWebCanvas + "?award=" + image + "&eventkey=" + WWW.EscapeURL(eventKey) + "&kt_track=" + WWW.EscapeURL(string.Empty);

        string imageLink = image;
        // image must contain ".png": otherwise LastIndexOf returns -1 and Insert throws
        // ArgumentOutOfRangeException.
        imageLink = imageLink.Insert(imageLink.LastIndexOf(".png"), string.Empty);

        _log.Debug("ImageLink for postdata {0}", imageLink.ToString());

        // Rebuilt on every publish: st1 is always "Achievement", and st2 and st3 are copied from
        // stat_properties only when entries with those names exist.
        statisticsPostData = new List<PostParamPair>();
        statisticsPostData.Add(new PostParamPair("st1", "Achievement"));

        if (stat_properties != null && stat_properties.Count > 0)
        {
            PublishProperty euid = stat_properties.Find(x => x.name == "st2");
            if (euid != null)
            {
                statisticsPostData.Add(new PostParamPair("st2", euid.text));
            }
            euid = stat_properties.Find(x => x.name == "st3");
            if (euid != null)
            {
                statisticsPostData.Add(new PostParamPair("st3", euid.text));
            }
        }

		WWWForm form = new WWWForm();
		form.AddField("name", title);
		form.AddField("caption", text);
		form.AddField("description", description);
		form.AddField("link", link);
		form.AddField("source", GameCore.instance.GameConfig.fbImgCanvas + imageLink );
		// Privacy is sent as a JSON string that makes the post visible to everyone.
		form.AddField ("privacy", "{\"value\": \"EVERYONE\"}");

        _log.Debug("ImageLink for postdata source {0}", GameCore.instance.GameConfig.fbImgCanvas + imageLink);


		JObject propertiesJson = new JObject();
		JArray actionsJson = new JArray();

		// Each property becomes a keyed object that carries the shared link, e.g. property
		// level/"10" gives {"level":{"text":"10","href":link}}. A repeated name keeps its last
		// text. Actions become an array of {name, link} entries.
		if(properties != null && properties.Count > 0)
		{
			foreach(PublishProperty p in properties)
			{
				propertiesJson[p.name] = new JObject() { {"text", p.text}, {"href", link} };
			}
		}
		
		if(actions != null && actions.Count > 0)
		{
			for(int i = 0 ; i < actions.Count; i ++)
			{
				PublishAction p = actions[i];
				actionsJson.Add(new JObject { { "name", p.name }, { "link", link } });
			}
		}

        // Serialized without indentation, because the form carries these as single string fields.
        string propertiesStr = propertiesJson.ToString(Newtonsoft.Json.Formatting.None);
        string actionsStr = actionsJson.ToString(Newtonsoft.Json.Formatting.None);
		
		form.AddField ("properties", propertiesStr);
		form.AddField ("actions", actionsStr );
		
		// A non-empty snId loses its first two characters, e.g. "fb555" posts to "555". An empty
		// one means "me", which becomes the stored own id once GetUserData has run.
		snId = string.IsNullOrEmpty(snId) ? "me" : snId.Substring(2);
        if (snId == "me" && !string.IsNullOrEmpty(_snUserSNID))
			snId = _snUserSNID;
		string url = "https://graph.facebook.com/" + snId + "/feed?access_token=" + _token;

        // Stored before the request so that OnReceivePostResult, which receives only the body, can
        // still reach the caller.
        _onPublishCallback = callback;

        OSXNative.LogStr("Send wallpost graph request ...");
        WWW r = new WWW(url, form);
        // Polls isDone every 0.05 seconds rather than yielding the WWW object itself.
        while (!r.isDone)
        {
            yield return new WaitForSeconds(0.05f);
        }
        _log.Debug("Publish Response {0}", r.text);

        OSXNative.LogStr("########### PostToWall request: ###########\n URI = " + "https://graph.facebook.com/" + snId + "/feed"
		                 + "\n * eventKey:" + eventKey 
		                 + "\n * snId:" + snId 
		                 + "\n * title:" + title 
		                 + "\n * text:" + text 
		                 + "\n * descriptoin:" + description 
		                 + "\n * link:" + link 
		                 + "\n * image:" + imageLink
		                 + "\nFB_RESPONCE: " + r.text
		                 + "\nFB_ERROR: " + r.error);

        StatusCodeDef statusCode;
        // The result is delivered only when the response passes DataTools.CheckFBPostResponce.
        // Otherwise the callback is not called and stays stored until a later accepted post.
        if (DataTools.CheckFBPostResponce(r, out statusCode,true))
        {
            OnReceivePostResult(r.text);
        }

    }

    /// <summary>
    /// Sends the statistics pairs from the last publish and ignores any exception;
    /// statisticsPostData is reset only if that send completed. The stored publish callback then
    /// receives the raw body and is cleared, so it fires once.
    /// </summary>
    public void OnReceivePostResult(string result)
    {
        try
        {
            Kontagent.Singleton.StreamPost(string.Empty, statisticsPostData);
            statisticsPostData = null;
        }
        catch
        {
            
        }

        if (_onPublishCallback != null)
        {
            _onPublishCallback(result);
        }
        _onPublishCallback = null;


    }

    public void PublishAchievement(string achievement, publishAchievementDelegate callback)
    {
        StartCoroutine(PublishAchievementEnumerator(achievement, callback));
    }

    /// <summary>
    /// Returns CallPHPEnumerator's enumerator directly. On the achievement branch the callback gets
    /// the reply text, or the error text if the request failed.
    /// </summary>
    IEnumerator PublishAchievementEnumerator(string achievement, publishAchievementDelegate callback)
    {
        List<PostParamPair> postParams = new List<PostParamPair>();
        postParams.Add(new PostParamPair("achievement", achievement));
        return CallPHPEnumerator("achievement", postParams, delegate(string jsonResult)
            {
                if (callback != null)
                {
                    callback(jsonResult);
                }
            }
        );
    }

    public void PublishLevel(int level, publishLevelDelegate callback)
    {
        StartCoroutine(PublishLevelEnumerator(level, callback));
    }

    /// <summary>
    /// With no callback the loop ends at once, so the command is sent without waiting. With a
    /// callback, the connection is polled every 0.1 seconds and its response is passed on.
    /// </summary>
    IEnumerator PublishLevelEnumerator(int level, publishLevelDelegate callback)
    {
        SocialNetworkConnection session = fb_PublishLevel(level.ToString());
        while ((callback != null) && !(session.complete))
        {
            yield return new WaitForSeconds(0.1f);
        }
        if (callback != null)
        {
            callback(session.response);
        }
    }

    public void PublishOpenGraphActivity(string type, string euid, publishOpenGraphActivityDelegate callback, bool expl = false)
    {
        StartCoroutine(publishOpenGraphActivityEnumerator(type, euid, callback, expl));
    }

    /// <summary>
    /// Waits a frame, then does nothing if type is null. Otherwise it asks og.fb.php for the
    /// action, sending the explicitly-shared flag as lowercase "true" or "false" plus the cached
    /// long-lived token if there is one. When the reply's response object has code_action "send",
    /// it posts the action straight to the Graph API with the long-lived token. Any other
    /// code_action is only logged.
    /// </summary>
    IEnumerator publishOpenGraphActivityEnumerator(string type, string euid, publishOpenGraphActivityDelegate callback, bool expl = false) 
    {
        _log.Info("publish OpenGraph start {0} {1}", type, euid);
        yield return null;

        string _euid = string.Empty;
        string code_url = string.Empty;

		_euid = euid;

		_log.Info ("publish OpenGraph more {0} {1}", type, _euid);
        if (type != null) 
        {
			List<PostParamPair> postParams = new List<PostParamPair>()
			{
				new PostParamPair("type", type.ToString()),
				new PostParamPair("euid", _euid.ToString()),
                new PostParamPair("access_token", _token.ToString()),
                new PostParamPair("fb:explicitly_shared", expl.ToString().ToLower())
            };
            if (!string.IsNullOrEmpty(longlivetoken))
            {
                postParams.Add(new  PostParamPair("longlivetoken", longlivetoken.ToString()));
            }
            WWW ogData = fb_GetOpenGraphData(postParams);
			_log.Info("Get OpenGraphData");
            yield return ogData;
            if(null != ogData && !string.IsNullOrEmpty(ogData.text)) {
                _log.Info("Receive OpenGraphData: {0}", ogData.text);
                JObject jsonData = JObject.Parse(ogData.text);
                JObject response = jsonData["response"] as JObject;
                if(response != null) {
                    code_url = response.Value<string>("code_url");
                    // Keeps the first long-lived token received. Later calls send it to og.fb.php
                    // and use it for the direct post, and later replies do not replace it.
                    if (string.IsNullOrEmpty(longlivetoken))
                    {
                        longlivetoken = response.Value<string>("longlivetoken");
                    }

				    string code_action = response.Value<string>("code_action");
                    if (code_action == "send")
                    {
                        _log.Info("publish OpenGraph code_url from game server {0}", code_url);

                        string urlw = string.Format("https://graph.facebook.com/me/{0}:{1}={2}&method=POST{3}",
                                                response.Value<string>("app"), response.Value<string>("type"), code_url,
                                                expl ? "&fb:explicitly_shared=true" : string.Empty);
                        WWW ogDataw = fb_GetDirectOpenGraph(urlw,
                                                           new List<PostParamPair>()
                                                               {
                                                                   {new PostParamPair("access_token", longlivetoken)}
                                                               });
                        yield return ogDataw;
                    }
                    else
                    { 
                        _log.Info("publish OpenGraph from clients app cancel");
                    }
                }
				else
				{
					_log.Info ("publish OpenGraph json_data not found");
				}
            }
			else
			{
				_log.Info ("publish OpenGraph og_data not found");
			}
        }
    }

    public void PublishScore(int score, publishScoreDelegate callback)
    {
        StartCoroutine(PublishScoreEnumerator(score, callback));
    }

    /// <summary>
    /// Returns CallPHPEnumerator's enumerator with the score as text; the callback receives the
    /// reply, or the error text if the request failed.
    /// </summary>
    IEnumerator PublishScoreEnumerator(int score, publishScoreDelegate callback)
    {
        List<PostParamPair> postParams = new List<PostParamPair>();
        postParams.Add(new PostParamPair("score", score.ToString()));
        return CallPHPEnumerator("score", postParams, delegate(string jsonResult)
            {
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
    /// The "wins" action has no branch of its own in CallPHPEnumerator, so it goes through the
    /// shared PHP path.
    /// </summary>
    IEnumerator PublishWinsEnumerator(int winsCount, publishWinsDelegate callback)
    {
        List<PostParamPair> postParams = new List<PostParamPair>();
        postParams.Add(new PostParamPair("wins", winsCount.ToString()));
        return CallPHPEnumerator("wins", postParams, delegate (string jsonResult)
            {
                if (callback != null)
                {
                    callback(jsonResult);
                }
            }
        );
    }

    /// <summary>
    /// Each named branch first fetches the session description through the connector and waits for
    /// it. It then posts the form to callback.php with that session and the matching action.
    /// achievement and score pass the error text to the callback when the request failed.
    /// checkinvite, publish and buy always pass the reply text, and delete_request calls no
    /// callback. Any other method name goes to SocialNetworkDefaultApi's common path with the
    /// PHPCallbackScript name.
    /// </summary>
    IEnumerator CallPHPEnumerator(string methodName, List<PostParamPair> postParams, callPHPDelegate callback)
    {
        _log.Info("CallPHPEnumerator started {0}", methodName);

        if (methodName == "achievement")
        {
            SocialNetworkConnection session = fb_GetSessionDescription();
            while (!session.complete)
            {
                yield return new WaitForSeconds(0.05f);
            }
            WWW achievement = fb_GetAchievement(session.response, postParams);
            _log.Warn("Send Achievement");
            yield return achievement;
            _log.Warn("Error Achievement: {0}", achievement.error);
            _log.Warn("Receive Achievement: {0}", achievement.text);

            if (callback!=null)
            {
                if (string.IsNullOrEmpty(achievement.error))
                    callback(achievement.text);
                else
                    callback(achievement.error);
            }
        }
        else if (methodName.Equals("checkinvite"))
        {
            SocialNetworkConnection session = fb_GetSessionDescription();
            while (!session.complete)
            {
                yield return new WaitForSeconds(0.1f);
            }
            WWW checkInvite = fb_GetCheckInvite(session.response, postParams);
            _log.Warn("Send Check Invite");
            yield return checkInvite;
            _log.Warn("Receive Check Invite: {0}", checkInvite.text);
            if (callback != null)
            {
                callback(checkInvite.text);
            }
        }
        else if (methodName.Equals("delete_request"))
        {
            SocialNetworkConnection session = fb_GetSessionDescription();
            while (!session.complete)
            {
                yield return new WaitForSeconds(0.05f);
            }
            WWW delete_request = fb_GetDeleteRequest(session.response, postParams);
            _log.Warn("Send Delete Request");
            yield return delete_request;
            _log.Warn("Error Delete Request: {0}", delete_request.error);
            _log.Warn("Receive Delete Request: {0}", delete_request.text);
        }
        else if (methodName.Equals("publish"))
        {
            SocialNetworkConnection session = fb_GetSessionDescription();
            while (!session.complete)
            {
                yield return new WaitForSeconds(0.1f);
            }
            WWW publish = fb_GetPublish(session.response, postParams);
            _log.Warn("Send Publish");
            yield return publish;
            _log.Warn("Receive Publish: {0}", publish.text);
            if (callback != null)
            {
                callback(publish.text);
            }
        }
        else if (methodName.Equals("buy"))
        {
            SocialNetworkConnection session = fb_GetSessionDescription();
            while (!session.complete)
            {
                yield return new WaitForSeconds(0.1f);
            }
            WWW buy = fb_GetBuy(session.response, postParams);
            _log.Warn("Send Buy");
            yield return buy;
            _log.Warn("Receive Buy: {0}", buy.text);
            _log.Warn("Error Buy: {0}", buy.error);
            if (callback != null)
            {
                callback(buy.text);
            }
        }
        else if (methodName == "score")
        {
            SocialNetworkConnection session = fb_GetSessionDescription();
            while (!session.complete)
            {
                yield return new WaitForSeconds(0.05f);
            }
            WWW score = fb_GetScore(session.response, postParams);
            _log.Warn("Send Score");
            yield return score;
            _log.Warn("Error Score: {0}", score.error);
            _log.Warn("Receive Score: {0}", score.text);

            if (callback!=null)
            {
                if (string.IsNullOrEmpty(score.error))
                    callback(score.text);
                else
                    callback(score.error);
            }
        }
        else
        {
            // Yielding each item lets this coroutine wait on every step of the shared enumerable
            // as if those steps were its own.
            IEnumerable phpCommon = SocialNetworkDefaultApi.CallPHPCommonEnumerable(connector, PHPCallbackScript, methodName, postParams, callback);
            foreach (var item in phpCommon)
                yield return item;
        }
    }

    /// <summary>
    /// Builds order_info JSON holding the item's id, localized name, description with its
    /// placeholders filled, icon URL, canvas URL and client id. It then opens the payment prompt
    /// and reports true only when the response is exactly "1".
    /// </summary>
    IEnumerator OpenPaymentPromptEnumerator(ItemDesc itemDesc, ulong price, int count, List<PostParamPair> postParams, bool isMobile, openPaymentPromptDelegate callback)
    {
        string itemName = TextManager.Singleton.ParseAndFormat(itemDesc.textDescription,
            delegate(string theName, ref string theValue, ref bool theResult)
            {
                _onItemContext(itemDesc, theName, ref theValue, ref theResult);
            }
        );

        string order_info = JsonConvert.SerializeObject(
            new
            {
                item_id = itemDesc.uid,
                item_name = TextManager.Singleton.GetText(itemDesc.name),
                item_desc = itemName,
                item_image = GameCore.gameCanvas + "itemmall/" + itemDesc.icon,
                canvas_url = GameCore.gameCanvas,
                client_id = GameCore.getNetworkClient().clientId
            }
        );

        SocialNetworkConnection session = fb_OpenPaymentPrompt(order_info);
        while (!session.complete)
        {
            yield return new WaitForSeconds(0.05f);
        }
        if (callback != null)
        {
            callback(session.response.Equals("1"));
        }
    }

    /// <summary>
    /// Maps the item's base id to a store product id through CrystalPacks.ItemId2ProductId, and
    /// passes that id with the player's client id to TalvaZa.Singleton.Purchase. It returns true
    /// straight away and does not call the callback.
    /// </summary>
    public bool OpenPaymentPrompt(ItemDesc itemDesc, ulong price, int count, List<PostParamPair> postParams, bool isMobile, openPaymentPromptDelegate callback)
    {
        string productId = CrystalPacks.ItemId2ProductId[itemDesc.baseItemId];
        string id = GameCore.getSession().playerData.description.clientId.ToString();
        TalvaZa.Singleton.Purchase(productId, id);

        return true;
    }

    /// <summary>
    /// Resolves one named placeholder in the item description through ItemTooltipHelper, with no
    /// extra context objects.
    /// </summary>
    private void _onItemContext(ItemDesc itemDesc, string theName, ref string theValue, ref bool theResult)
    {
        ItemTooltipHelper.OnContextParam(itemDesc, null, null, null, theName, ref theValue, ref theResult);
    }

    /// <summary>
    /// Requests the user's own profile from the Graph API one frame after starting. A transport
    /// error, an empty body, or an "error" object in the reply triggers a logout. A body that is
    /// not JSON is only logged, and the coroutine stops. The callback runs only if a user record
    /// was built; fields that fail to read after that are left unset.
    /// </summary>
    IEnumerator GetUserDataEnumerator(getUserDataDelegate callback)
    {
        yield return null;
        WWW r = new WWW("https://graph.facebook.com/me?fields=id,first_name,last_name,gender,picture&access_token=" + _token);
        yield return r;

        if (!string.IsNullOrEmpty(r.error) || string.IsNullOrEmpty(r.text))
        {
            _log.Error("\n[ALBERIX_ERROR]: --> Error facebook data request: {0}", r.error);
            _log.Info("\n[FACEBOOK]: --> GetUserEnumerator: responce: {0}", r.text);
            Logout();
            yield break;
        }

        string response = r.text;
        JObject data;
        try
        {
            data = JObject.Parse(response);
        }
        catch (System.Exception ex)
        {
            _log.Error("\n[ALBERIX_ERROR]: --> Facebook response is are not JSON: {0}", ex.Message);
            yield break;
        }

        if( data.Property( "error" ) != null )
        {
            JObject errData = data.Value<JObject>("error");
            string errorText = errData.Value<string>("message") ?? "Unknown facebook error.";

            _log.Error("\n[ALBERIX_ERROR]: --> Facebook response error: '{0}' -> LOGOUT\n", errorText);

            Logout();
            yield break;
        }

        SocialNetworkUserData userData = null;
        try
        {
            userData = new SocialNetworkUserData("fb" +  data["id"]);
        }
        catch (System.Exception ex)
        {
            _log.Error("\n[ALBERIX_ERROR]: Invalid data my_uid, ex={0}", ex.Message);
			Logout ();
        }

        if (userData != null)
        {
			// Stored bare, without the "fb" prefix, for later use as the wall-post target.
			_snUserSNID = data.Value<string> ("id") ?? string.Empty;

			userData.online = true;
            userData.inBattle = false;
            userData.inPatrolMode = false;
            userData.app_user = true;
            userData.client_id = 0;
            userData.level = 0;
            try
            {
                userData.first_name = (string)data["first_name"];
                userData.last_name = (string)data["last_name"];
                // Only "female" maps to 1; any other value maps to 2. A missing gender throws
                // here, so photo is also left unset.
                userData.sex = ((string)data["gender"]).Equals("female") ? 1 : 2;
                userData.photo = (string)data["picture"]["data"]["url"];
            } catch (System.Exception ex)
            {
                _log.Error("\n[ALBERIX_ERROR]: Invalid data my_uid, ex={0}", ex.Message);
            }
        }
        
        if (callback != null && userData != null)
        {
            callback(userData);
        }
    }

    public void OnReceiveUserData( string response )
    {

    }

    public void GetUserData(getUserDataDelegate callback)
    {
        StartCoroutine(GetUserDataEnumerator(callback));
    }

	/// <summary>
	/// Filled only by GetUserFriendsDataEnumerator; both lists hold the sn_uid of each friend
	/// record built there.
	/// </summary>
	static List<string> userListID = new List<string>();
	static List<string> userInAppListID = new List<string>();

    /// <summary>
    /// Clears both static id lists before the request, so they reflect only the latest fetch. The
    /// FQL query returns each friend's name, sex, square picture and whether they use the app. An
    /// unreadable reply gives an empty list, which is still passed to the callback. App users' ids
    /// also go into userInAppListID.
    /// </summary>
    IEnumerator GetUserFriendsDataEnumerator(getUserFriendsDataDelegate callback)
    {
        yield return null;

        _log.Info("\n[FACEBOOK]: iFacebook.GetUserFriendsDataEnumerator();");

		userListID.Clear ();
		userInAppListID.Clear ();

        WWW r = new WWW("https://graph.facebook.com/fql?q=SELECT+uid,first_name,last_name,sex,pic_square,is_app_user+FROM+user+WHERE+uid+IN+(SELECT+uid2+FROM+friend+WHERE+uid1+=+me())&access_token=" + _token);

        while (!r.isDone)
        {
            yield return new WaitForSeconds(0.05f);
        }

        string response = r.text;
        JArray data = null;
        try
        {
            JObject jdata = JObject.Parse(response);
            data = jdata.Value<JArray>("data");
        }
        catch (System.Exception ex)
        {
            _log.Error("\n[ALBERIX_ERROR]: --> Facebook friends response is not valid: {0}", ex.Message);
        }
        if (data == null)
            data = new JArray();

        List<SocialNetworkUserData> users = new List<SocialNetworkUserData>(data.Count);
        foreach (JObject jo in data)
        {
            // Ids are prefixed, e.g. uid 42 becomes "fb42".
            string uid = jo["uid"].ToString();
            SocialNetworkUserData userData = new SocialNetworkUserData("fb" + uid);

            userData.first_name = jo.Value<string>("first_name");
            userData.last_name = jo.Value<string>("last_name");
            // Same mapping as for the user's own profile: "female" gives 1 and anything else gives
            // 2.
            userData.sex = jo.Value<string>("sex").Equals("female") ? 1 : 2;
            userData.photo = jo.Value<string>("pic_square");
            userData.app_user = jo.Value<bool>("is_app_user");
			if (userData.app_user)
			{
				userInAppListID.Add(userData.sn_uid);
			}
			userListID.Add(userData.sn_uid);
            users.Add(userData);
        }
        
        if (callback != null)
        {
            callback(users);
        }
    }

    public void GetUserFriendsData(getUserFriendsDataDelegate callback)
    {
        StartCoroutine(GetUserFriendsDataEnumerator(callback));
    }

	/// <summary>
	/// Reports the app-user list from the last friends fetch after a short delay; the list is empty
	/// if no fetch has run. The caller receives the live static list, which the next friends fetch
	/// clears and refills.
	/// </summary>
	IEnumerator FriendsGetAppUsersEnumerator(getUserAppFriendsIdDelegate callback)
	{
		yield return new WaitForSeconds(0.05f);
		if (callback != null)
		{
            callback(userInAppListID);
        }
	}

	public void GetUserAppFriendsId(getUserAppFriendsIdDelegate callback)
	{
		StartCoroutine(FriendsGetAppUsersEnumerator(callback));
	}

    /// <summary>
    /// When a Tablet instance exists and reports no network, a disconnect dialog is shown and the
    /// callback is never called. Without a Tablet instance the request goes ahead.
    /// </summary>
    public void CallPHP(string methodName, List<PostParamPair> postParams, callPHPDelegate callback)
    {
        if (Tablet.instance != null && !Tablet.instance.ExistNetwork)
        {
            GameCore.ShowDisconnectDialog(false, 
                                          new object[] {"MT_Template", TextManager.Singleton.ParseAndFormat("MT_ConnectionAuthNoInternet")});
            return;
        }

        StartCoroutine(CallPHPEnumerator(methodName, postParams, callback));
    }

    /// <summary>
    /// StopAllCoroutines stops only coroutines started on this component. Those started on
    /// GameCore.instance, such as the login dialog and GraphWoker requests, keep running.
    /// </summary>
    public void OnApplicationQuit()
    {
        QuitManager.TryDo(() => 
            {
                StopAllCoroutines();
            }
        );
    }

    public void OnTutorialEnd()
    {
        StartCoroutine(OnTutorialEndEnumerator());
    }

    /// <summary>
    /// Sends the command and finishes one frame later without waiting for the connection to
    /// complete.
    /// </summary>
    IEnumerator OnTutorialEndEnumerator()
    {
        fb_OnTutorialEnd();
        yield return null;
    }

    /// <summary>
    /// Polls every half second until the connection completes; the response is not read.
    /// </summary>
    public IEnumerator OnSubscriptionCompletedEnumerator()
    {
        SocialNetworkConnection session = fb_OnSubscriptionCompleted();
        while (!session.complete)
        {
            yield return new WaitForSeconds(0.5f);
        }
    }

    public void OnSubscriptionCompleted()
    {
        StartCoroutine(OnSubscriptionCompletedEnumerator());
    }

    public IEnumerator OnSuccessPaymentEnumerator()
    {
        SocialNetworkConnection session = fb_OnSuccessPayment();
        while (!session.complete)
        {
            yield return new WaitForSeconds(0.5f);
        }
    }

    public void OnSuccessPayment()
    {
        StartCoroutine(OnSuccessPaymentEnumerator());
    }

    /// <summary>
    /// Only events whose type is "goal", in any letter case, are sent; all others return without
    /// calling the callback. The caller's pairs come first, followed by eventType and messageType,
    /// and the request goes through the shared API's "statistics" action.
    /// </summary>
    public void SendStatisticsInfo(string eventType, string messageType, List<PostParamPair> data, callPHPDelegate callback)
    {
        if (string.IsNullOrEmpty(eventType) || !eventType.Equals("goal", StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        _log.Info("SendStatisticsInfo with {0} {1}", eventType, messageType);

        List<PostParamPair> postParams = new List<PostParamPair>();
        if (data != null)
        {
            postParams.AddRange(data);
        }

        postParams.Add(new PostParamPair("eventType", eventType));
        postParams.Add(new PostParamPair("messageType", messageType));

        SocialNetworkApi sn_api = GameCore.getSocialNetworkApi();
        sn_api.CallPHP("statistics",
                    postParams, 
                    delegate (string jsonResult)
                    {
                        if (callback != null)
                        {
                            callback(jsonResult);
                        }
                    }
        );
    }

    public void SendPaymentStatistics(uint itemId, ulong price, int count, string eventSuffix)
    {
        SendPaymentStatisticsEnumerator(itemId, price, count, eventSuffix);
    }

    /// <summary>
    /// Runs synchronously despite its name: it reads the current player level and sends it with the
    /// payment numbers.
    /// </summary>
    private void SendPaymentStatisticsEnumerator(uint itemId, ulong price, int count, string eventSuffix)
    {
        uint level = GameCore.getSession().playerData.description.level;
        fb_SendPaymentStatistics(itemId, price, count, level, eventSuffix);
    }

    //custom statistics
    public void SendCustomEventStatisticsJS(string data)
    {
        // data is passed as the single argument, and the returned connection is not kept.
        this.connector.SNCall("SendStatistics", new object[] {data});
    }
    /// <summary>
    /// Static coroutine that reads the user's birthday, sex and friend count with FQL and the
    /// static token. The birth year is the text after the last '/', e.g. "03/14/1990" gives "1990";
    /// a date without '/' is used whole. sex maps "male" to "m", "female" to "f" and anything else
    /// to "u". A request or parse error ends the coroutine without calling the callback. Otherwise
    /// "b" and "g" are added only when known, and "f" is always added.
    /// </summary>
    public static IEnumerator TrackUserInfo(TrackUserInfoCallback callback)
    {
        yield return null;

        WWW www = new WWW("https://graph.facebook.com/fql?q=SELECT+birthday_date,+sex,+friend_count+FROM+user+WHERE+uid+=+me()&access_token=" + _token);

        yield return www;

        string birthyear = null;
        string gender = null;
        int friends_count = 0;

        if (string.IsNullOrEmpty(www.error))
        {
            try
            {
                JObject jo = JObject.Parse(www.text);
                if (jo.Property("data") != null)
                {
                    JArray arr = jo.Value<JArray>("data");
                    // An empty data array leaves all three values at their defaults, so only "f"
                    // with 0 is reported.
                    if (arr.Count != 0)
                    {
                        jo = arr[0].Value<JObject>();

                        if (jo != null)
                        {
                            string birthday = jo.Value<string>("birthday_date");
                            if (!string.IsNullOrEmpty(birthday))
                            {
                                birthyear = birthday.Substring(birthday.LastIndexOf('/') + 1);
                            }

                            string sex = jo.Value<string>("sex");
                            if (!string.IsNullOrEmpty(sex))
                            {
                                gender = sex.Equals("male") ? "m" : sex.Equals("female") ? "f" : "u";
                            }

                            friends_count = jo.Value<int>("friend_count");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error("Error while parsing json: \n {0}", e.Message);
                _log.Error("Stack trace: \n {0}", e.StackTrace);
                yield break;
            }
        }
        else
        {
            _log.Error("Error while ge user info: {0}", www.error);
            yield break;
        }

        List<PostParamPair> data = new List<PostParamPair>();
        if (!string.IsNullOrEmpty(birthyear))
        {
            data.Add(new PostParamPair("b", birthyear));
        }
        if (!string.IsNullOrEmpty(gender))
        {
            data.Add(new PostParamPair("g", gender));
        }
        data.Add(new PostParamPair("f", friends_count.ToString()));

        if (callback != null)
        {
            callback(data);
        }
    }

    public void InitSocialNetwork(Delegate callback)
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

    /// <summary>
    /// Long-lived token cached from og.fb.php; it stays empty until the first Open Graph reply
    /// supplies one.
    /// </summary>
    private string longlivetoken = string.Empty;


    public class GraphWoker
    {
        public enum Method
        {
            Post,
            Get
        }

        /// <summary>
        /// Means success, not just completion: it stays false after a failed request, and Results
        /// then stays null.
        /// </summary>
        public bool isDone
        {
            get; private set;
        }
        public string Results
        {
            get; private set;
        }
        protected System.Action<GraphWoker> _callback;
        protected string _url = "https://graph.facebook.com/me/";
        protected string _action = "apprequests";

        public GraphWoker(Method method,string action, IDictionary parameters, System.Action<GraphWoker> callback)
        {
            _callback = callback;
            _action = action;

            switch (method)
            {
                case Method.Get:
                    _get(parameters);
                    break;
                case Method.Post:
                    _post(parameters);
                    break;
                default:
                    _log.Error("method not support");
                    break;
            }
           
        }

        private static readonly Logger _log = Logger.get(typeof(GraphWoker));

        /// <summary>
        /// Every non-null key with a non-null value becomes a form field of its ToString text.
        /// </summary>
        protected void _post(IDictionary parameters)
        {
            WWWForm form = new WWWForm();
            StringBuilder url = new StringBuilder(_url);
            url.Append(_action);
            foreach (var key in parameters.Keys)
            {
                if (key == null || parameters[key] == null)
                    continue;
                form.AddField(key.ToString(), parameters[key].ToString());
            }
            GameCore.instance.StartCoroutine(_postWoker(url.ToString(), form));
        }
        /// <summary>
        /// Builds the query by hand: the first pair follows the '?', each later pair is preceded by
        /// '&amp;', and values are inserted as their ToString text with no escaping. For {to: "1",
        /// title: "t"} and action "apprequests", the URL is ".../me/apprequests?to=1&amp;title=t";
        /// pair order follows the dictionary's enumeration.
        /// </summary>
        protected void _get(IDictionary parameters)
        {
            StringBuilder url = new StringBuilder(_url);
            url.Append(_action);
            url.Append("?");
            foreach (var key in parameters.Keys)
            {
                if (key == null || parameters[key] == null)
                    continue;
                if (url[url.Length - 1] != '?')
                    url.Append("&");
                url.Append(string.Format("{0}={1}", key, parameters[key]));
            }
            GameCore.instance.StartCoroutine(_getWoker(url.ToString()));
        }

        /// <summary>
        /// The callback runs inside the using block, before the WWW is disposed, and receives the
        /// worker with isDone and Results already set.
        /// </summary>
        private IEnumerator _getWoker(string url)
        {
            using (WWW www = new WWW(url))
            {
                while (!www.isDone)
                {
                    yield return www;
                }
                if (www.error != null)
                {
                    isDone = false;
                    _log.Error("GraphWoker url: \n {0} \n Error: {1}", url, www.error);
                }
                else
                {
                    isDone = true;
                    Results = www.text;
                    _log.Debug("GraphWoker url: \n {0} \n Result: {1}", url, www.text ??"null");
                }
                if (_callback != null)
                    _callback(this);
            }
            yield return null;
        }

        /// <summary>
        /// Same completion handling as _getWoker, for a form POST.
        /// </summary>
        private IEnumerator _postWoker(string url, WWWForm form)
        {
            using (WWW www = new WWW(url, form))
            {
                while (!www.isDone)
                {
                    yield return www;
                }
                if (www.error != null)
                {
                    isDone = false;
                    _log.Error("GraphWoker url: \n {0} \n Error: {1}", url, www.error);
                }
                else
                {
                    isDone = true;
                    Results = www.text;
                    _log.Debug("GraphWoker url: \n {0} \n Result: {1}", url, www.text);
                }
                if (_callback != null)
                    _callback(this);
            }
            yield return null;
        }
    }
}
