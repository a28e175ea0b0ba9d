/*
 * Routes every social-network feature the game uses (login, auth, invites, publishing, app
 * requests, user data, server calls, statistics) to one active ISocialNetworkApi component on the
 * SocialNetworkAPI scene object. InitSocialNetworkId must run first: it picks the active
 * implementation by id and caches a default one. Each wrapper then forwards to the active
 * implementation. When no active one is set, some wrappers fall back to the default and others do
 * nothing. Avatar downloads run as coroutines and share a static cache keyed by the requested url.
 * Statistics calls are merged into name/value pair lists and sent to Kontagent.Singleton, with a
 * JSON-like "data" field filled in from session and platform values.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;

using UnityEngine;
using Common.Logger;
using Newtonsoft.Json.Linq;

using Common.Statistics;
using Common.Statistics.Standalone;
using Gui;
using BoosterCreature = Gui.BoosterForm.BoosterCreature;
using LotteryBoxItem = Gui.LotteryBoxForm.LotteryBoxItem;

/// <summary>
/// this is a main wrapper singleton for all social network api used by the game
/// all other social network apis should be attached to SocialNetworkAPI object
/// </summary>
public class SocialNetworkApi : MonoBehaviour
{
    /// <summary>
    /// One logger shared by every instance. Used for missing-component errors, avatar download
    /// traces and statistics traces.
    /// </summary>
    private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof (SocialNetworkApi));
    /**
     * SocialNetworkAPI - object in scene, holding ISocialNetworkAPI implementations
     */
    public GameObject SocialNetworkAPI;

    /**
     * id for our wrapper, it shows which ISocialNetworkAPI use
     * SocialNetworkDefault - not defined, use default engine methods
     */
    private SocialNetworkId activeSocialNetworkId = SocialNetworkId.SocialNetworkDefault;

    /// <summary>
    /// Set only by InitSocialNetworkId. Null until a non-default id is chosen, and again whenever
    /// the chosen id has no matching component. A null value makes most wrappers do nothing or fall
    /// back to defaultSocialNetworkApi.
    /// </summary>
    public ISocialNetworkApi activeSocialNetworkApi = null;
    /// <summary>
    /// Fetched lazily on the first InitSocialNetworkId call and never replaced afterwards. It
    /// serves as the fallback for the wrappers that use the ternary or ?? pattern.
    /// </summary>
    private ISocialNetworkApi defaultSocialNetworkApi = null;

    /// <summary>
    /// Set Inviting options
    /// </summary>
    public bool PostToWallWithConfirmation = true;

    public string UserCurrencyTitle = "USD";
    public string UserCurrencyCode = "USD";
    public float USDExchangeInverseRate;
    public int UserCurrencyOffset = 1;

    /// <summary>
    /// The numeric values follow declaration order starting at 0. SocialNetworksNumber is placed
    /// after the real networks, so it holds their count.
    /// </summary>
    public enum SocialNetworkId: int
    {
        SocialNetworkDefault = 0
    ,	SocialNetworkFacebook
    ,	SocialNetworkVKontakte
    ,	SocialNetworkOdnoklassniki
    ,	SocialNetworkKongregate
    ,	SocialNetworkMoiMir
    ,	SocialNetworkArmorGames
    ,	SocialNetworkGuest
    ,	SocialNetworkAvocado
    ,	SocialNetworkGameCenter
    ,	SocialNetworkSteam
    ,	SocialNetworkFacebookCanvas
    ,	SocialNetworkDalvetra

    ,	SocialNetworksNumber
    };

    /// <summary>
    /// Static, so the avatar cache is shared by every SocialNetworkApi instance and outlives scene
    /// reloads. Keys are the url as passed to LoadAvatar, after null is turned into an empty
    /// string. Nothing in this class removes entries.
    /// </summary>
    static Dictionary<string, Graphics.Image> vAllocatedTextures = new Dictionary<string, Graphics.Image>();

    public bool isGameCenter
    {
        get
        {
            return SocialNetworkId.SocialNetworkGameCenter == activeSocialNetworkId;
        }
    }

    public bool isSupportOG
    {
        get
        {
            // Both Facebook ids count here because GetSocialNetworkApi maps both of them to the
            // same FacebookApi component.
            return activeSocialNetworkId == SocialNetworkId.SocialNetworkFacebook || activeSocialNetworkId == SocialNetworkId.SocialNetworkFacebookCanvas;
        }
    }

    public bool isGuest
    {
        get
        {
            return SocialNetworkId.SocialNetworkGuest == activeSocialNetworkId;
        }
    }

    public static string GetPlatformDetail()
    {
        // Reads a stored string preference. If the key was never written, PlayerPrefs returns an
        // empty string. That value is sent as "platformdetail" with every server call and
        // statistics event.
        return PlayerPrefs.GetString("_platformDetail");
    }

    public static string GetPlatform()
    {
        return "dalvetra";
    }

    public static string GetSteamClientOS ()
    {
        return "win";
    }

    public static string GetDevice()
    {
        // The enum value is sent as its integer text. SendCustomEventStatisticsJS later parses
        // that number back to show the enum name.
        var res = SharedTypes.DEVICE_TYPE.DEVICE_TYPE_WEBPLAYER;

        return Convert.ToInt32(res).ToString();
    }

    /// <summary>
    /// setting specific social network api dll
    /// </summary>
    public void InitSocialNetworkId(SocialNetworkId id, bool publishConfirmaion)
    {
        // The default implementation is resolved once. If the component is missing, the error is
        // logged and the field stays null, so every later call retries the lookup.
        if (defaultSocialNetworkApi == null)
        {
            defaultSocialNetworkApi = SocialNetworkAPI.GetComponent<SocialNetworkDefaultApi>();

            if (defaultSocialNetworkApi == null)
                _log.Error("SocialNetworkDefault is Missing");
        }

        // The active implementation is looked up again only when the id changes. Repeating the
        // same id keeps the current component and only updates the confirmation flag. Because the
        // field starts as SocialNetworkDefault, passing Default first leaves
        // activeSocialNetworkApi null.
        if (activeSocialNetworkId != id)
        {
            activeSocialNetworkId = id;
            activeSocialNetworkApi = GetSocialNetworkApi(activeSocialNetworkId);

            if (activeSocialNetworkApi == null)
                _log.Error("SocialNetwork is Missing");
        }

        // Assigned on every call, whether or not the id changed. Both Publish overload paths pass
        // this flag along.
        PostToWallWithConfirmation = publishConfirmaion;
    }

    public SocialNetworkId GetSocialNetworkId()
    {
        return activeSocialNetworkId;
    }

    public bool Inited()
    {
        // True after any non-default id has been set, even if no component was found for that id.
        return activeSocialNetworkId != SocialNetworkId.SocialNetworkDefault;
    }

    ISocialNetworkApi GetSocialNetworkApi(SocialNetworkId id)
    {
        // Maps an id to a component on the SocialNetworkAPI object. GameCenter, Steam,
        // SocialNetworksNumber and any undeclared value fall to default and return null, just as
        // SocialNetworkDefault does. GetComponent also returns null when the object lacks that
        // component.
        switch (id)
        {
        case SocialNetworkId.SocialNetworkDefault:
        {
            _log.Info("\n[FACEBOOK]: SocialNetworkApi.GetSocialNetworkApi: result = NULL");
            return null;
        }
        case SocialNetworkId.SocialNetworkFacebook:
        {
            return SocialNetworkAPI.GetComponent<FacebookApi>();
        }
        case SocialNetworkId.SocialNetworkFacebookCanvas:
        {
            return SocialNetworkAPI.GetComponent<FacebookApi>();
        }
        case SocialNetworkId.SocialNetworkVKontakte:
        {
            return SocialNetworkAPI.GetComponent<VKontakteApi>();
        }
        case SocialNetworkId.SocialNetworkOdnoklassniki:
        {
            return SocialNetworkAPI.GetComponent<OdnoklassnikiApi>();
        }
        case SocialNetworkId.SocialNetworkKongregate:
        {
            return SocialNetworkAPI.GetComponent<KongregateApi>();
        }
        case SocialNetworkId.SocialNetworkMoiMir:
        {
            return SocialNetworkAPI.GetComponent<MoiMirApi>();
        }
        case SocialNetworkId.SocialNetworkArmorGames:
        {
            return SocialNetworkAPI.GetComponent<ArmorGamesApi>();
        }
        case SocialNetworkId.SocialNetworkAvocado:
        {
            return SocialNetworkAPI.GetComponent<AvocadoApi>();
        }
        case SocialNetworkId.SocialNetworkGuest:
        {
            return SocialNetworkAPI.GetComponent<SocialNetworkGuestApi>();
        }
        case SocialNetworkId.SocialNetworkDalvetra:
        {
            return SocialNetworkAPI.GetComponent<DalvetraApi>();
        }
        default:
            return null;
        }
    }

    /// <summary>
    /// wrapper for activeSocialNetworkApi.Init or default (no social network) implementation
    /// </summary>
    public bool Init()
    {
        // Falls back to the default implementation when no network is active. The wrappers below
        // that use the same ternary pattern behave the same way.
        return activeSocialNetworkApi == null ? defaultSocialNetworkApi.Init() : activeSocialNetworkApi.Init();
    }

    /// <summary>
    /// wrapper for activeSocialNetworkApi.GetCurrency or default (no social network) implementation
    /// </summary>
    public SharedTypes.MoneyType GetCurrency()
    {
        return activeSocialNetworkApi == null ? defaultSocialNetworkApi.GetCurrency() : activeSocialNetworkApi.GetCurrency();
    }

    /// <summary>
    /// wrapper for activeSocialNetworkApi.GetItemMallName or default (no social network) implementation
    /// </summary>
    public SharedTypes.SocialNetworkOrPlatformIDs GetItemMallType()
    {
        return activeSocialNetworkApi == null ? defaultSocialNetworkApi.GetItemMallName() : activeSocialNetworkApi.GetItemMallName();
    }

    /// <summary>
    /// wrapper for activeSocialNetworkApi.GetIcon or default (no social network) implementation
    /// </summary>
    /// <returns>social network game icon</returns>
    public string GetIcon()
    {
        return activeSocialNetworkApi == null ? defaultSocialNetworkApi.GetIcon() : activeSocialNetworkApi.GetIcon();
    }
    
    /// <summary>
    /// default implementation or activeSocialNetworkApi.IsSupportedExpX2 
    /// </summary>
    public bool IsSupportedExpX2()
    {
        return activeSocialNetworkApi == null ? defaultSocialNetworkApi.IsSupportedExpX2() : activeSocialNetworkApi.IsSupportedExpX2();
    }

    /// <summary>
    /// default implementation or activeSocialNetworkApi.IsSupportedInvite 
    /// </summary>
    public bool IsSupportedInvite()
    {
        return activeSocialNetworkApi == null ? defaultSocialNetworkApi.IsSupportedInvite() : activeSocialNetworkApi.IsSupportedInvite();
    }

    /// <summary>
    /// default implementation or activeSocialNetworkApi.IsSupportedUserDefinedInvite 
    /// </summary>
    public bool IsSupportedUserDefinedInvite()
    {
        return activeSocialNetworkApi == null ? defaultSocialNetworkApi.IsSupportedUserDefinedInvite() : activeSocialNetworkApi.IsSupportedUserDefinedInvite();
    }

    /// <summary>
    /// default implementation or activeSocialNetworkApi.IsSupportedShare
    /// </summary>
    public bool IsSupportedShare()
    {
        return activeSocialNetworkApi == null ? defaultSocialNetworkApi.IsSupportedShare() : activeSocialNetworkApi.IsSupportedShare();
    }

    /// <summary>
    /// default implementation or activeSocialNetworkApi.IsSupportedRequest
    /// </summary>
    public bool IsSupportedRequest()
    {
        return activeSocialNetworkApi == null ? defaultSocialNetworkApi.IsSupportedRequest() : activeSocialNetworkApi.IsSupportedRequest();
    }

    /// <summary>
    /// default implementation or activeSocialNetworkApi.IsSupportedDungeonInvite
    /// </summary>
    public bool IsSupportedDungeonInvite()
    {
        return activeSocialNetworkApi == null ? defaultSocialNetworkApi.IsSupportedDungeonInvite() : activeSocialNetworkApi.IsSupportedDungeonInvite();
    }

    public bool isNetworkAviable
    {
        get{
            // Reads the network state from Tablet every time it is called, so Login and Auth
            // always see the current value.
            return Tablet.isNetworkAviable;
        } 
    }

    /// <summary>
    /// wrapper for activeSocialNetworkApi.Login or default (no social network) implementation
    /// </summary>
    public void Login(bool needRequestToken, System.Action onLoginSuccessCallback, System.Action onLoginFailedCallback) 
    {
        // This checks GameCore.socialNetworkID, not this instance's active id. Guests skip the
        // connectivity check so they can log in offline. Everyone else gets the failure callback
        // at once when offline.
        if (GameCore.socialNetworkID != SocialNetworkId.SocialNetworkGuest) 
        {
            if (!isNetworkAviable) 
            {
                if (onLoginFailedCallback != null)
                    onLoginFailedCallback();
                return;
            }
        }

        // With no active implementation, Login returns without calling either callback.
        if (activeSocialNetworkApi != null)
            activeSocialNetworkApi.Login (needRequestToken, onLoginSuccessCallback, onLoginFailedCallback);
    }

    /// <summary>
    /// wrapper for activeSocialNetworkApi.Logout or default (no social network) implementation
    /// </summary>
    public void Logout()
    {
        if (activeSocialNetworkApi != null)
            activeSocialNetworkApi.Logout();
    }

    /// <summary>
    /// wrapper for activeSocialNetworkApi.OnLoginSuccess or default (no social network) implementation
    /// </summary>
    public void OnLoginSuccess(string newToken) {
        if (activeSocialNetworkApi != null) {
            activeSocialNetworkApi.OnLoginSuccess(newToken);
        }
    }

    /// <summary>
    /// wrapper for activeSocialNetworkApi.OnLoginCancel or default (no social network) implementation
    /// </summary>
    public void OnLoginCancel() {
        if (activeSocialNetworkApi != null)
            activeSocialNetworkApi.OnLoginCancel();
    }
    //---------------------------------------------------------------

    /// <summary>
    /// wrapper for activeSocialNetworkApi.Auth or default (no social network) implementation
    /// </summary>
    public void Auth(string version, string platform, authDelegate callback)
    {
        // When offline, Auth returns without showing the spinner and without calling the callback,
        // so callers get no signal at all.
        if (!isNetworkAviable) 
        {
            return;
        }

        // The spinner is shown before delegating, so the implementation's auth flow is responsible
        // for hiding it.
        Tablet.ShowSpinText("IBMS_CALLPHP_AUTH");

        (activeSocialNetworkApi ?? defaultSocialNetworkApi).Auth (version, platform, callback);
    }

    /// <summary>
    /// wrapper for activeSocialNetworkApi.Auth or default (no social network) implementation
    /// </summary>
    public void Auth(string version, authDelegate callback) {
        // The two-argument form passes a null platform through to the active or default
        // implementation.
        Auth (version, null, callback);
    }

    /// <summary>
    /// wrapper for activeSocialNetworkApi.InviteFriends or default (no social network) implementation
    /// </summary>
    public void InviteFriends(string eventKey = null, List<string> snIdExcludes = null, inviteFriendsDelegate callback = null)
    {
        // Unlike Auth, invites have no default fallback. Nothing happens, and the callback never
        // runs, when no network is active.
        if (activeSocialNetworkApi != null)
            activeSocialNetworkApi.InviteFriends (eventKey, snIdExcludes, callback);
    }

    /// <summary>
    /// wrapper for activeSocialNetworkApi.CheckInvites or default (no social network) implementation
    /// </summary>
    public void CheckInvites(List<string> snIds, checkInvitesDelegate callback)
    {
        if (activeSocialNetworkApi != null)
            activeSocialNetworkApi.CheckInvites (snIds, callback);
    }

    /// <summary>
    /// Chains two calls. It runs the invite dialog, then checks the returned ids with CheckInvites
    /// on the same implementation. A null id list means the dialog gave no ids, and the callback
    /// then receives null directly.
    /// </summary>
    public void CheckInviteFriends(string eventKey, List<string> snIdExcludes, checkInvitesDelegate callback)
    {
        if (activeSocialNetworkApi != null)
        {
            activeSocialNetworkApi.InviteFriends(eventKey, snIdExcludes,
            delegate(List<string> snIds)
            {
                if (snIds != null)
                {
                    activeSocialNetworkApi.CheckInvites(snIds, callback);
                }
                else if (callback != null)
                {
                    callback(null);
                }
            });
        }
    }

    /// <summary>
    /// wrapper for activeSocialNetworkApi.Publish or default (no social network) implementation
    /// </summary>
    [Obsolete("Use Publish(SharingInfo info)")]
    public void Publish(string eventKey, string snId, string title, string text, string description, string image,
        List<PublishProperty> properties, List<PublishAction> actions, List<PublishProperty> stat_properties, publishDelegate callback)
    {
        // Uses the active implementation, otherwise the default one. Both receive the current
        // PostToWallWithConfirmation value.
        if (activeSocialNetworkApi != null)
        {
            activeSocialNetworkApi.Publish(eventKey, snId, title, text, description, image, properties, actions, 
                stat_properties, callback, PostToWallWithConfirmation);
        }
        else
        {
            defaultSocialNetworkApi.Publish(eventKey, snId, title, text, description, image, properties, actions, 
                stat_properties, callback, PostToWallWithConfirmation);
        }
    }

    /// <summary>
    /// wrapper for activeSocialNetworkApi.Publish or default (no social network) implementation
    /// </summary>
    public void Publish(SharingInfo info)
    {
        // Only achievements are prepared. A positive giftId then delays publishing until the
        // server returns a share reward link.
        if (info.isAchievement)
        {
            info.PrepareAchievement();

            if (info.AchievementData.giftId > 0)
            {
                var session = GameCore.getSession();
                if (session != null)
                {
                    var location = session.serverLocation;
                    if (location != null)
                    {
                        // The callback publishes whatever result and status it receives. The link
                        // result is not read here. If the session or its serverLocation is null,
                        // the achievement is never published and nothing is logged.
                        session.serverLocation.getShareRewardLinkId(info.AchievementData.giftId,
                            delegate(string result, int status)
                            {
                                if (activeSocialNetworkApi != null)
                                {
                                    activeSocialNetworkApi.Publish(info);
                                }
                                else
                                {
                                    defaultSocialNetworkApi.Publish(info);
                                }
                            });
                    }
                }
            }
            else
            {
                // Achievements without a gift are published right after PrepareAchievement, with
                // no server round trip.
                if (activeSocialNetworkApi != null)
                {
                    activeSocialNetworkApi.Publish(info);
                }
                else
                {
                    defaultSocialNetworkApi.Publish(info);
                }
            }
        }
        else
        {
            // Non-achievement sharing goes straight to the active implementation, or to the
            // default one when none is active.
            if (activeSocialNetworkApi != null)
            {
                activeSocialNetworkApi.Publish(info);
            }
            else
            {
                defaultSocialNetworkApi.Publish(info);
            }
        }
    }

    /// <summary>
    /// wrapper for activeSocialNetworkApi.PublishAchievement or default (no social network) implementation
    /// </summary>
    public void PublishAchievement(string achievement, publishAchievementDelegate callback)
    {
        // Achievement, level, score and wins publishing are ignored when no network is active.
        // There is no default fallback for these.
        if (activeSocialNetworkApi != null)
            activeSocialNetworkApi.PublishAchievement(achievement, callback);
    }

    /// <summary>
    /// wrapper for activeSocialNetworkApi.PublishLevel or default (no social network) implementation
    /// </summary>
    public void PublishLevel(int level, publishLevelDelegate callback = null)
    {
        if (activeSocialNetworkApi != null)
            activeSocialNetworkApi.PublishLevel(level, callback);
    }

    /// <summary>
    /// Always passes false as the last argument, whatever PostToWallWithConfirmation holds.
    /// </summary>
    public void _PublishOpenGraphActivity(string type, string euid, publishOpenGraphActivityDelegate callback)
    {
        if (activeSocialNetworkApi != null)
            activeSocialNetworkApi.PublishOpenGraphActivity(type, euid, callback, false);
    }

    /// <summary>
    /// wrapper for activeSocialNetworkApi.PublishScore or default (no social network) implementation
    /// </summary>
    public void PublishScore(int score, publishScoreDelegate callback = null)
    {
        if (activeSocialNetworkApi != null)
            activeSocialNetworkApi.PublishScore(score, callback);
    }

    /// <summary>
    /// wrapper for activeSocialNetworkApi.PublishwWins or default (no social network) implementation
    /// </summary>
    public void PublishWins(int winsCount, publishWinsDelegate callback = null)
    {
        if (activeSocialNetworkApi != null)
            activeSocialNetworkApi.PublishWins(winsCount, callback);
    }

    /// <summary>
    /// wrapper for activeSocialNetworkApi.AppRequestFriends or default (no social network) implementation
    /// </summary>
    public bool AppRequestFriends(string eventKey, List<string> excludeIds, string title, string message, appRequestFriendsDelegate callback)
    {
        // The return value tells the caller whether a network handled the request. False means
        // nothing was shown and the callback will not run.
        if (activeSocialNetworkApi != null)
        {
            activeSocialNetworkApi.AppRequestFriends (eventKey, excludeIds, title, message, callback);
            return true;
        }
        return false;
    }

    /// <summary>
    /// wrapper for activeSocialNetworkApi.OpenAppRequestsPrompt or default (no social network) implementation
    /// </summary>
    public bool OpenAppRequestsPrompt(string messageType, string eventKey, List<string> snIds, string title, string message,
        string eventData, string uniqueTrackingTag, openAppRequestsPromptDelegate callback)
    {
        // Unlike AppRequestFriends, this falls back to the default implementation, so it returns
        // true either way.
        if (activeSocialNetworkApi != null)
        {
            activeSocialNetworkApi.OpenAppRequestsPrompt(messageType, eventKey, snIds, title, message, eventData, uniqueTrackingTag, callback);
            return true;
        }
        defaultSocialNetworkApi.OpenAppRequestsPrompt(messageType, eventKey, snIds, title, message, eventData, uniqueTrackingTag, callback);
        return true;
    }

    public bool OpenAppRequestsPrompt(string messageType, string eventKey, string snId, string title, string message,
        string uniqueTrackingTag, openAppRequestsPromptDelegate callback)
    {
        // Wraps one recipient in a list and passes null eventData to the list overload.
        var snIds = new List<string>();
        snIds.Add(snId);
        return OpenAppRequestsPrompt(messageType, eventKey, snIds, title, message, null, uniqueTrackingTag, callback);
    }

    /// <summary>
    /// wrapper for activeSocialNetworkApi.DeleteAppRequest or default (no social network) implementation
    /// </summary>
    public bool DeleteAppRequest(string eventKey)
    {
        // Returns false, and deletes nothing, when no network is active.
        if (activeSocialNetworkApi != null)
        {
            activeSocialNetworkApi.DeleteAppRequest (eventKey);
            return true;
        }
        return false;
    }
    /// <summary>
    /// wrapper for activeSocialNetworkApi.GetUserData or default (no social network) implementation
    /// </summary>
    public void GetUserData(getUserDataDelegate callback)
    {
        // The user data, friends data and app friend id lookups do nothing without an active
        // network, and their callbacks never run.
        if (activeSocialNetworkApi != null)
            activeSocialNetworkApi.GetUserData(callback);
    }
    /// <summary>
    /// wrapper for activeSocialNetworkApi.GetUserFriendsData or default (no social network) implementation
    /// </summary>
    public void GetUserFriendsData(getUserFriendsDataDelegate callback)
    {
        if (activeSocialNetworkApi != null)
            activeSocialNetworkApi.GetUserFriendsData(callback);
    }
    /// <summary>
    /// wrapper for activeSocialNetworkApi.GetUserAppFriendsId or default (no social network) implementation
    /// </summary>
    public void GetUserAppFriendsId(getUserAppFriendsIdDelegate callback)
    {
        if (activeSocialNetworkApi != null)
            activeSocialNetworkApi.GetUserAppFriendsId(callback);
    }

    /// <summary>
    /// Upsert by exact, case-sensitive key. The first pair with that key gets the new value,
    /// otherwise a new pair is appended. For example, [("platform","x")] with ("platform","y")
    /// becomes [("platform","y")], and adding ("vers","5") makes a second entry.
    /// </summary>
    void SetParameter (ref List<PostParamPair> postParams, string name, string value)
    {
        var pair = postParams.Find (delegate(PostParamPair postParam) {
            return postParam.key == name;
        }
        );
        if (pair != null) 
        {
            pair.value = value;
        } 
        else 
        {
            postParams.Add (new PostParamPair (name, value));
        }
    }

    /// <summary>
    /// Adds or overwrites the standard client fields on every server call: platformdetail,
    /// platform, device, protocol version and numeric version. Values the caller supplied under
    /// these keys are replaced. A null list becomes a new list, and the ref parameter hands it back
    /// to the caller.
    /// </summary>
    protected void UpdatePostParams (ref List<PostParamPair> postParams)
    {
        if (postParams == null)
            postParams = new List<PostParamPair> ();

        string platformDetail = SocialNetworkApi.GetPlatformDetail();
        SetParameter (ref postParams, "platformdetail", platformDetail);
        string platform = SocialNetworkApi.GetPlatform ();
        SetParameter (ref postParams, "platform", platform);
        if (platform == "steam") 
        {
            SetParameter (ref postParams, "steam_client_os", SocialNetworkApi.GetSteamClientOS ());
        }
        SetParameter (ref postParams, "device", SocialNetworkApi.GetDevice ());
        SetParameter (ref postParams, "version", VersionNumber.getProtocolVersionString());
        SetParameter (ref postParams, "vers", VersionNumber.getVersionInt().ToString());


    }

    /// <summary>
    /// wrapper for activeSocialNetworkApi.CallSteamPHP  implementation
    /// </summary>
    public void CallSteamPHP(
        string methodName,  //name of PHP method
        List<PostParamPair> postParams, //list of POST params
        callPHPDelegate callback //callback, used when append's a response
        )
    {
        // Looks up the Steam implementation directly, whatever the active id is. Parameters are
        // merged before the call.
        var steamApi = GetSocialNetworkApi(SocialNetworkId.SocialNetworkSteam);

        UpdatePostParams (ref postParams);
        steamApi.CallPHP (methodName, postParams, callback);
    }

    /// <summary>
    /// wrapper for activeSocialNetworkApi.CallPhp  implementation
    /// </summary>
    public void CallPHP(
        string methodName,  //name of PHP method
        List<PostParamPair> postParams, //list of POST params
        callPHPDelegate callback //callback, used when append's a response
    )
    {
        // The standard parameters are merged only when there is an active network. Otherwise the
        // call is dropped with a logged error, and the callback is never invoked.
        if (activeSocialNetworkApi != null) 
        {
            UpdatePostParams (ref postParams);
            activeSocialNetworkApi.CallPHP (methodName, postParams, callback);
        }
        else
        {
            _log.Error("SocialNetworkApi.CallPHP: ISNApi == NULL!");
        }
    }

    /// <summary>
    /// LoadAvatarFromSteam
    /// </summary>
    Graphics.Image LoadAvatarFromSteam(string url)
    {
        Graphics.Image image = null;
        return image;
    }

    /// <summary>
    /// LoadAvatarFromGameCenter
    /// </summary>
    Graphics.Image LoadAvatarFromGameCenter(string url)
    {
        Graphics.Image image = null;
        return image;
    }

    /// <summary>
    /// Coroutine behind LoadAvatar. The url selects one of three ways to load the image; anything
    /// else ends with the default face. Every outcome, success or fallback, is cached under the
    /// original url in cacheKey, not under any rewritten url. The callback is then called with the
    /// caller's param.
    /// </summary>
    IEnumerator LoadAvatarEnumerator(string url, int sex, loadAvatarDelegate callback, bool usePadding, object param)
    {
        Graphics.Image image = null;
        // The key is captured before any rewriting, so later cache lookups with the same input url
        // hit the cached image.
        string cacheKey = url;
        if (!string.IsNullOrEmpty(url))
        {
            if (url.StartsWith("http://") || url.StartsWith("https://"))
            {
                bool _isFBWebplayer = false;
                if (url.Contains("cdn") && url.Contains(".kongregate.com/assets/")) {
                    //fix for Converting from KONGBAR to MPSGTs
                    url = "http://api" + url.Substring(url.IndexOf(".kongregate.com/assets/"));
                    url = url.Replace("/28x28/", "/140x140/");
                } else if (url.Contains("graph.facebook.com") && !url.Contains("?redirect")) {
                    // With redirect=false, the Graph endpoint returns JSON holding the picture url
                    // instead of the image. _isFBWebplayer marks that a second download is needed.
                    url += "?redirect=false";
                    _isFBWebplayer = true;
                }

                _log.Info("Start download avatar " + url);
                WWW www = new WWW (url);
                // Yielding a WWW suspends the coroutine until the download finishes.
                yield return www;
                // A transport error, or a body whose text starts with "GIF89", falls back to the
                // default face instead of decoding the response.
                if ((!string.IsNullOrEmpty(www.error)) || (www.text.StartsWith("GIF89")))
                {
                    image = _getFace(sex);
                }
                else
                {
                    if (_isFBWebplayer) {
                        var facebook_response = JObject.Parse(www.text);

                        if (facebook_response != null) {
                            var facebook_data = facebook_response["data"];
                            if (facebook_data != null) {
                                url = facebook_data.Value<string>("url");

                                if (!string.IsNullOrEmpty(url)) {
                                    _log.Info("New FB Avatar url" + url);
                                    www = new WWW (url);
                                    yield return www;
                                }
                            }
                        }
                    }
                    Texture2D tex = www.texture;

                    if (usePadding)
                    {
                        _log.Info("avatar " + url + " usePadding");
                        image = _addPadding(tex);
                        Destroy(tex);
                    }
                    else
                    {
                        _log.Info("avatar " + url + " image = new Graphics.Image(www.texture);");
                        image = new Graphics.Image(www.texture);
                    }
                }
            }
            else if (url.StartsWith("steam://"))
            {
                if (activeSocialNetworkId == SocialNetworkId.SocialNetworkSteam)
                {
                    image = LoadAvatarFromSteam(url);
                }
            }
            else if (url.StartsWith("gamecenter://"))
            {
                if (activeSocialNetworkId == SocialNetworkId.SocialNetworkGameCenter)
                {
                    image = LoadAvatarFromGameCenter(url);
                }
            }
        }
        // Empty urls, unknown schemes and empty results all end here and get the padded default
        // face for the given sex.
        if (image == null)
        {
            _log.Info("avatar " + url + " image==null, use default");
            image = _getFace(sex);
        }
        // The indexer overwrites any existing entry. If two LoadAvatar calls for the same url
        // start before either finishes, both download, and the later result replaces the earlier
        // one.
        vAllocatedTextures[cacheKey] = image;
        if (callback != null)
            callback(param, image);
    }

    Graphics.Image _getFace(int sex)
    {
        // A sex value of 1 selects the female face, and any other value selects the male face. The
        // resource texture is padded, so the fallback has the same power-of-two layout as padded
        // downloads.
        Graphics.Image image = _addPadding((Gui.ResourceManager.Singleton.GetImage("textures/faces_avatars/face_" + (sex == 1 ? "female" : "male")).Texture as Texture2D));
        return image;
    }

    public Graphics.Image GetDefaultAvatar(int sex)
    {
        return _getFace(sex);
    }

    public void LoadAvatar(string url, int sex, loadAvatarDelegate callback, bool usePadding, object param = null)
    {
        // Null is treated as the empty string, so null and "" share one cache entry that holds a
        // default face.
        if(url == null) url = string.Empty;

        // On a cache hit, the callback runs synchronously before LoadAvatar returns. On a miss, it
        // runs later from the coroutine. Callers must handle both timings.
        if (vAllocatedTextures.ContainsKey(url))
        {
            Graphics.Image texture = vAllocatedTextures[url];
            if (callback != null) callback(param, texture);
        }
        else
        {
            StartCoroutine(LoadAvatarEnumerator(url, sex, callback, usePadding, param));
        }
    }

    void OnApplicationQuit()
    {
        // Stops any running avatar downloads when the application quits. The stop is passed
        // through QuitManager.TryDo.
        QuitManager.TryDo(() => StopAllCoroutines());
    }

    //---------------------------------------------------
    public void OnTutorialEnd()
    {
        // Tutorial end, subscription completion and successful payment are only reported to an
        // active network. With none active, they are dropped silently.
        if (activeSocialNetworkApi != null)
            activeSocialNetworkApi.OnTutorialEnd();
    }

    //---------------------------------------------------
    public void SubscriptionCompleted()
    {
        if (activeSocialNetworkApi != null)
            activeSocialNetworkApi.OnSubscriptionCompleted();
    }

    //---------------------------------------------------
    public void OnSuccessPayment()
    {
        if (activeSocialNetworkApi != null)
            activeSocialNetworkApi.OnSuccessPayment();
    }

    public void SendStatisticsInfo(string eventType, string messageType, List<PostParamPair> data, callPHPDelegate callback)
    {
        _log.Info("SendStatisticsInfo: eventType[{0}], messageType[{1}]", eventType, messageType);

        // The event type is lowercased, so "InviteSent" and "invitesent" both match. Only
        // invitesent and inviteresponse are handled here. Every other event type goes to the
        // active implementation.
        switch(eventType.ToLower())
        {
            case "invitesent":
            {
                // For gift invites, the recipient list comes from the "recipient" key, matched
                // case-sensitively, while "uniquetag" is matched ignoring case. st1 is sent as the
                // messageType text exactly as passed, for example "gift".
                if(messageType.Equals("gift", StringComparison.OrdinalIgnoreCase))
                {
                    PostParamPair pair;

                    pair = data.Find(x => x.key == "recipient");
                    if (pair != null)
                    {
                        string recipients = pair.value;
                        pair = data.Find(x => (x.key.Equals("uniquetag", StringComparison.OrdinalIgnoreCase)));
                        string uniquetag = pair != null ? pair.value : null;
                        // A missing or empty recipient value sends nothing. A missing uniquetag is
                        // still sent, as a null "u" value.
                        if (!string.IsNullOrEmpty(recipients))
                            Kontagent.Singleton.InviteSent(recipients, new List<PostParamPair>
                            {
                                new PostParamPair("st1", messageType),
                                new PostParamPair("u", uniquetag)
                            });
                    }
                }
                else if (messageType.Equals("dungeon", StringComparison.OrdinalIgnoreCase))
                {
                    PostParamPair pair;

                    // Dungeon invites read recipients from "users" and copy st2 and st3 when
                    // present. st1 is always the literal "Dungeon".
                    pair = data.Find(x => x.key == "users");
                    if (pair != null)
                    {
                        string recipients = pair.value;
                        pair = data.Find(x => (x.key.Equals("uniquetag", StringComparison.OrdinalIgnoreCase)));
                        string uniquetag = pair != null ? pair.value : null;
                        pair = data.Find(x => x.key == "st2");
                        string st2 = pair != null ? pair.value : null;
                        pair = data.Find(x => x.key == "st3");
                        string st3 = pair != null ? pair.value : null;

                        if (!string.IsNullOrEmpty(recipients))
                            Kontagent.Singleton.InviteSent(recipients, new List<PostParamPair>
                            {
                                new PostParamPair("st1", "Dungeon"),
                                new PostParamPair("st2", st2),
                                new PostParamPair("st3", st3),
                                new PostParamPair("u", uniquetag)
                            });
                    }
                }
            }
            break;

            case "inviteresponse":
            {
                // Gift responses are keyed by the unique tag alone, and st1 is always the literal
                // "Gift". This differs from invitesent, which echoes the messageType.
                if(messageType.Equals("gift", StringComparison.OrdinalIgnoreCase))
                {
                    PostParamPair pair;

                    pair = data.Find(x => (x.key.Equals("uniquetag", StringComparison.OrdinalIgnoreCase)));
                    if (pair != null)
                    {
                        string uniquetag = pair.value;
                        if (!string.IsNullOrEmpty(uniquetag))
                            Kontagent.Singleton.InviteResponse(uniquetag, new List<PostParamPair>
                            {
                                new PostParamPair("st1", "Gift")
                            });
                    }
                }
                else if (messageType.Equals("dungeon", StringComparison.OrdinalIgnoreCase))
                {
                    PostParamPair pair;

                    // Dungeon responses send nothing when the unique tag is missing or empty. st2
                    // and st3 may be sent as null.
                    pair = data.Find(x => (x.key.Equals("uniquetag", StringComparison.OrdinalIgnoreCase)));
                    if (pair != null)
                    {
                        string uniquetag = pair.value;
                        pair = data.Find(x => x.key == "st2");
                        string st2 = pair != null ? pair.value : null;
                        pair = data.Find(x => x.key == "st3");
                        string st3 = pair != null ? pair.value : null;
                        
                        if (!string.IsNullOrEmpty(uniquetag))
                            Kontagent.Singleton.InviteResponse(uniquetag, new List<PostParamPair>
                            {
                                new PostParamPair("st1", "Dungeon"),
                                new PostParamPair("st2", st2),
                                new PostParamPair("st3", st3)
                            });
                    }
                }
            }
            break;

            default:
                // Delegated event types reach the active implementation with the caller's
                // callback. Without one, the event is only logged, and the callback never runs.
                if(activeSocialNetworkApi != null)
                {
                    activeSocialNetworkApi.SendStatisticsInfo(eventType, messageType, data, callback);
                }
                else
                {
                    _log.Error("activeSocialNetworkApi is null");
                }
            break;
        }
    }

    /// <summary>
    /// SendPaymentStatistics - отправляет информацию о покупке item'а
    /// </summary>
    /// <param name="itemId">id item'а</param>
    /// <param name="price">цена item'а</param>
    /// <param name="count">количество куплянного item'а</param>
    public void SendPaymentStatistics(uint itemId, ulong price, int count)
    {
        // Uses an empty suffix, so the events are named plain "BuyPrice" and "BuyCount".
        SendPaymentStatistics(itemId, price, count, String.Empty);
    }

    /// <summary>
    /// SendPaymentStatistics - отправляет информацию о покупке item'а
    /// </summary>
    /// <param name="itemId">id item'а</param>
    /// <param name="price">цена item'а</param>
    /// <param name="count">количество куплянного item'а</param>
    /// <param name="eventSuffix">дополнительный префикс</param>
    public void SendPaymentStatistics(uint itemId, ulong price, int count, string eventSuffix)
    {
        Debug.Log(string.Format("SendPaymentStatistics: itemID[{0}], price[{1}], count[{2}], suffix[{3}]", itemId, price, count, eventSuffix));

        // With no session, nothing is sent and nothing is logged.
        Logic.LogicSession session = GameCore.getSession();
        if (session != null)
        {
            Loot.ItemDesc itemDefaults = session.itemsCollection.getItemDefaults(itemId);
            // The lot data lookup also uses the player's level and last payment time, so the same
            // item can resolve to different lot data for different players. Null means there is no
            // lot for this item, and that is logged as an error.
            var data = session.playerData.itemsForCredits.getLotDataByItemId(itemId, session.playerData.description.level, session.playerData.description.payLastUnixTime);
            if (data != null)
            {
                string itemNameForStatistics = Common.Statistics.Statistics.getItemNameForStatistics(itemId, itemDefaults, data);

                // Two events are sent with the same item name, subtypes and level. The first has
                // the event suffix plus "BuyPrice" and carries the price. The second has the
                // suffix plus "BuyCount" and carries the count. For example, suffix "Gift", price
                // 30 and count 2 give GiftBuyPrice=30 and GiftBuyCount=2.
                SendCustomEventStatisticsJS(
                    itemNameForStatistics, 
                    eventSuffix + "BuyPrice",
                    data.st2, 
                    data.st3,
                    price.ToString(), 
                    session.playerData.description.level.ToString());
                SendCustomEventStatisticsJS(
                    itemNameForStatistics, 
                    eventSuffix + "BuyCount",
                    data.st2, 
                    data.st3,
                    count.ToString(), 
                    session.playerData.description.level.ToString());
            }
            else
            {
                _log.Error("SendPaymentStatistics: trying to buy illegal item [" + itemId + "].");
            }
        }
    }

    /// <summary>
    /// alias for LogicPurchaseManager.statPayment to track item's inventory
    /// </summary>
    public void SendLotteryBoxStatistics<T>(uint boxItemId, List<T> innerItems, List<PostParamPair> dataSubfields)
    {
        // Sends one "ItemBox" event for an opened box. The payload is built by hand as a JSON-like
        // string listing the caller's subfields and the names of the inner items. Nothing is sent
        // without a session.
        Logic.LogicSession session = GameCore.getSession();
        if (session != null)
        {
            Loot.ItemDesc itemDefaults = session.itemsCollection.getItemDefaults(boxItemId);

            // The event name is chosen in three steps, and each later step overrides the earlier
            // one when present. First the box id as text, then the item's statName, then a
            // non-empty st1 from the lot data.
            string outputEventName = String.Format("{0}", boxItemId);
            if (itemDefaults != null)
                outputEventName = itemDefaults.statName;

            // another attempt to override with server default values
            var data = session.playerData.itemsForCredits.getLotDataByItemId(boxItemId, session.playerData.description.level, session.playerData.description.payLastUnixTime);
            if (data != null && !String.IsNullOrEmpty(data.st1))
                outputEventName = data.st1;

            // convert PostParamPair list to string
            StringBuilder data_value = new StringBuilder("{");
            // Each subfield is appended as "key":"value" with no escaping. For example, one pair
            // ("src","shop") gives {"src":"shop" so far.
            if (dataSubfields != null && dataSubfields.Count > 0)
            {
                foreach (var pair in dataSubfields)
                    data_value.AppendFormat("\"{0}\":\"{1}\"", pair.key, pair.value);
            }

            // append items
            if (innerItems != null && innerItems.Count > 0)
            {
                bool isFirstProcessing = true;
                // A comma goes before "items" only when something follows the opening brace. With
                // no subfields, the payload starts {"items":[.
                data_value.AppendFormat("{0}\"items\":[", data_value.Length > 1 ? "," : String.Empty);
                // Each item must be a BoosterCreature or a LotteryBoxItem. Any other type, or
                // null, throws after part of the string is built, and then no event is sent.
                foreach(object item in innerItems)
                {
                    string eventName = "[unknown_item]";

                    if(item is BoosterCreature)
                    {
                        BoosterCreature cr = (BoosterCreature)item;
                        // The name starts as the creature id. The unit description's name replaces
                        // it, and a non-empty st1 from the creature's matching lot replaces that
                        // in turn.
                        eventName = cr.creatureId.ToString();

                        var desc = DataStructs.ArmyUnit.getDescByCreatureId(cr.creatureId);
                        if (desc != null)
                            eventName = desc.name;

                        var id = session.playerData.itemsForCredits.getCreatureCorrespondedItemForClients(cr.creatureId, session.playerData.description.level, session.playerData.description.payLastUnixTime);
                        if (id != null && !String.IsNullOrEmpty(id.st1))
                            eventName = id.st1;
                    }
                    else if(item is LotteryBoxItem)
                    {
                        LotteryBoxItem li = (LotteryBoxItem)item;
                        // The name starts as the item id, and a non-empty st1 from that item's lot
                        // data replaces it.
                        eventName = li.itemId.ToString();

                        // another attempt to override with server default values
                        var id = session.playerData.itemsForCredits.getLotDataByItemId(li.itemId, session.playerData.description.level, session.playerData.description.payLastUnixTime);
                        if (id != null && !String.IsNullOrEmpty(id.st1))
                            eventName = id.st1;
                    }
                    else
                    {
                        throw new NotImplementedException("SendLotteryBoxStatistics doesn't work yet with ["+(item != null ? item.GetType().ToString() : "null")+"]");
                    }

                    // The first item gets no leading comma. For example, items named A and B give
                    // "A","B", and the finished payload reads {"src":"shop","items":["A","B"]}.
                    data_value.AppendFormat("{0}\"{1}\"", isFirstProcessing ? String.Empty : ",", eventName);
                    isFirstProcessing = false;
                }
                data_value.Append("]");
            }
            data_value.Append("}");

            // The value is always "1", one box per event. st2 and st3 come from the box's lot
            // data, or are empty when there is none.
            SendCustomEventStatisticsJS(
                outputEventName,
                "ItemBox",
                data != null ? data.st2 : String.Empty,
                data != null ? data.st3 : String.Empty,
                "1",
                session.playerData.description.level.ToString(),
                data_value.ToString());
        }
    }

    /// <summary>
    /// SendCustomEventStatisticsJS - отправка информации со всеми параметрами
    /// </summary>
    /// <param name="eventName">тип события</param>
    /// <param name="optional">дополнительные параметры</param>
    public void SendCustomEventStatisticsJS(string eventName, List<PostParamPair> optional)
    {
        ISocialNetworkApi api = (activeSocialNetworkApi != null) ? (activeSocialNetworkApi) : (defaultSocialNetworkApi);

        // adding 'data' field - string with json subblock, for generic data processing
        // it should contain 'clientId','platformdetail','platform','device'
        var session = GameCore.getSession();
        // Without a session, the list is passed to Kontagent.Singleton unchanged, and it may still
        // be null.
        if (session != null)
        {
            if (optional == null)
                optional = new List<PostParamPair>();

            // Removes the first "data" entry so that exactly one rebuilt entry is added back at
            // the end of the list. Any later duplicates keep their place.
            var dataField = optional.Find(x => x.key == "data");
            optional.Remove(dataField);

            // modify or create data field
            string device = GetDevice();
            string platformdetail = GetPlatformDetail();
            string platform = GetPlatform();

            // Turns the numeric device string into the DEVICE_TYPE name. If parsing fails, the
            // exception is swallowed and the original text is kept.
            if (!String.IsNullOrEmpty(device))
            {
                try
                {
                    int device_id = int.Parse(device);
                    var dev = (SharedTypes.DEVICE_TYPE)device_id;
                    device = dev.ToString();
                }
                catch { }
            }

            // resample data field if it does not exist
            if (dataField == null || String.IsNullOrEmpty(dataField.value) || dataField.value.Length < 3)
            {
                dataField = new PostParamPair("data", string.Format("{{\"clientId\":{0},\"platformdetail\":\"{1}\",\"platform\":\"{2}\",\"device\":\"{3}\"}}",
                    session.playerData.description.clientId, platformdetail, platform, device));
            }
            // append to data field missing fields
            else
            {
                // Each missing key is inserted just before the value's last character, which the
                // code treats as the closing brace. For example, {"a":1} becomes
                // {"a":1,"clientId":42}. The checks are plain substring searches, so any
                // occurrence of a key name, anywhere in the value, counts as present.
                if (!dataField.value.Contains("clientId"))
                    dataField.value = dataField.value.Insert(dataField.value.Length - 1, String.Format(",\"clientId\":{0}", session.playerData.description.clientId));
                if (!dataField.value.Contains("platformdetail"))
                    dataField.value = dataField.value.Insert(dataField.value.Length - 1, String.Format(",\"platformdetail\":\"{0}\"", platformdetail));
                if (!dataField.value.Contains("platform"))
                    dataField.value = dataField.value.Insert(dataField.value.Length - 1, String.Format(",\"platform\":\"{0}\"", platform));
                if (!dataField.value.Contains("device"))
                    dataField.value = dataField.value.Insert(dataField.value.Length - 1, String.Format(",\"device\":\"{0}\"", device));
            }

            optional.Add(dataField);
        }

        Kontagent.Singleton.CustomEvent(eventName, optional);
    }

    /// <summary>
    /// SendCustomEventStatisticsJS - отправка информации
    /// </summary>
    /// <param name="eventName">тип события</param>
    /// <param name="subtype1">тип покупки</param>
    /// <param name="subtype2">id покупки</param>
    /// <param name="subtype3">дополнительный уровень скачки</param>
    /// <param name="value">значение (количество)</param>
	public void SendCustomEventStatisticsJS(string eventName, string subtype1 = null, 
	                                        	 		string subtype2 = null, string subtype3 = null, string value = null)
    {
        Logic.LogicSession session = GameCore.getSession();
        // The level is null when there is no session or no player description. The 7-argument
        // overload then leaves out the "level" pair.
        string levelStr = session == null || session.playerData.description == null ? null : session.playerData.description.level.ToString();
        SendCustomEventStatisticsJS(eventName, subtype1, subtype2, subtype3, value, levelStr);
    }

    /// <summary>
    /// SendCustomEventStatisticsJS - отправка информации
    /// </summary>
    /// <param name="eventName">тип события</param>
    /// <param name="subtype1">тип покупки</param>
    /// <param name="subtype2">id покупки</param>
    /// <param name="subtype3">дополнительный уровень скачки</param>
    /// <param name="value">значение (количество)</param>
    /// <param name="level">текущий уровень игрока</param>
    public void SendCustomEventStatisticsJS(string eventName, string subtype1, 
                                        	 		string subtype2, string subtype3, string value, string level)
    {
        // Passes null as data. The list overload then builds the data field from session values.
        SendCustomEventStatisticsJS(eventName, subtype1, subtype2, subtype3, value, level, null);
    }

    /// <summary>
    /// SendCustomEventStatisticsJS - отправка информации
    /// </summary>
    /// <param name="eventName">тип события</param>
    /// <param name="subtype1">тип покупки</param>
    /// <param name="subtype2">id покупки</param>
    /// <param name="subtype3">дополнительный уровень скачки</param>
    /// <param name="value">значение (количество)</param>
    /// <param name="level">текущий уровень игрока</param>
    /// <param name="data">JSON like string with other data values</param>
    public void SendCustomEventStatisticsJS(string eventName, string subtype1, 
                                        	 		string subtype2, string subtype3, string value, string level, 
                                        	 		string data)
    {
        // An empty or null event name throws instead of sending. This check covers all three
        // string overloads, since they all end here.
        if (!String.IsNullOrEmpty(eventName))
        {
            // Only non-empty arguments become pairs, so receivers see a missing key rather than an
            // empty one. For example, subtype1="ItemBox" with value "1" gives two pairs.
            var optional = new List<PostParamPair>();
            if (!String.IsNullOrEmpty(subtype1))
                optional.Add(new PostParamPair("subtype1", subtype1));
            if (!String.IsNullOrEmpty(subtype2))
                optional.Add(new PostParamPair("subtype2", subtype2));
            if (!String.IsNullOrEmpty(subtype3))
                optional.Add(new PostParamPair("subtype3", subtype3));
            if (!String.IsNullOrEmpty(value))
                optional.Add(new PostParamPair("value", value));
            if (!String.IsNullOrEmpty(level))
                optional.Add(new PostParamPair("level", level));
            if (!String.IsNullOrEmpty(data))
                optional.Add(new PostParamPair("data", data));

            SendCustomEventStatisticsJS(eventName, optional);
        }
        else
        {
            throw new ArgumentNullException("eventName", "SendCustomEventStatisticsJS: Event name could not be Null!");
        }
    }

    /// <summary>
    /// Rounds up to the next power of two by copying the highest set bit into every lower bit, then
    /// adding one. For example, 100 becomes 99, then 127, then 128. An exact power such as 64
    /// becomes 63, then 63, then 64, so it stays the same. An input of 0 becomes -1, then all ones,
    /// then 0.
    /// </summary>
    int _nextPow2(int x)
    {
        x--;
        x |= x >> 1; // handle 2 bit numbers
        x |= x >> 2; // handle 4 bit numbers
        x |= x >> 4; // handle 8 bit numbers
        x |= x >> 8; // handle 16 bit numbers
        x |= x >> 16; // handle 32 bit numbers
        x++;
        return x;
    }

    /// <summary>
    /// Copies the texture into a power-of-two ARGB32 canvas without mipmaps, placing it at pixel
    /// origin (0,0). The Image Rect covers only the original area, with its y offset set to the
    /// canvas height minus the source height. For example, a 100x50 source gives a 128x64 canvas
    /// and Rect(0, 14, 100, 50).
    /// </summary>
    Graphics.Image _addPadding(Texture2D texture)
    {
        if (texture != null)
        {
            int w = _nextPow2(texture.width);
            int h = _nextPow2(texture.height);
            var pixels = texture.GetPixels(0);
            var newTexture = new Texture2D(w, h, TextureFormat.ARGB32, false);
            newTexture.SetPixels(0, 0, texture.width, texture.height, pixels);
            newTexture.Apply();
            Graphics.Image image = new Graphics.Image(newTexture)
            {Rect = new Geom2d.Rect(0, newTexture.height - texture.height, texture.width, texture.height)}
            ;
            return image;
        }
        // A null texture gives an empty Image, not null. Avatar callbacks therefore still receive
        // an object.
        return new Graphics.Image();
    }

    public void InitSocialNetwork(Delegate callback) 
    {
        // Tries the active implementation, then the default one. When neither exists, the call is
        // dropped, and the callback is never invoked.
        if (activeSocialNetworkApi != null) {
            activeSocialNetworkApi.InitSocialNetwork (callback);
        } else if (defaultSocialNetworkApi != null) {
            defaultSocialNetworkApi.InitSocialNetwork (callback);
        }
    }

    public bool IsSupportedClientKontagentAPI() {
        // Returns false, rather than throwing, when neither implementation exists.
        var api = (activeSocialNetworkApi != null) ? (activeSocialNetworkApi) : (defaultSocialNetworkApi);
        
        return (api != null) ? (api.IsSupportedClientKontagentAPI()) : (false);
    }

    public void SendApplicationAdded(Dictionary<string, string> data)
    {
        // Sent to the active implementation, or else the default one. Nothing happens when both
        // are null.
        ISocialNetworkApi api = (activeSocialNetworkApi != null) ? (activeSocialNetworkApi) : (defaultSocialNetworkApi);
        if (api != null) {
            api.SendApplicationAdded(data);
        }
    }
}
