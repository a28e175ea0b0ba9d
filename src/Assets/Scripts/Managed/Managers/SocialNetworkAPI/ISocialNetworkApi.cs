/*
 * Describes the contract each social network or platform fulfils. Many operations report through a
 * delegate parameter instead of a return value; Init, the getters and the IsSupported flags answer
 * directly. Login takes two plain Actions, one per outcome.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// One social network or platform (Facebook, VKontakte, Odnoklassniki, Kongregate, MoiMir, Armor Games, Avocado,
/// Dalvetra, guest, or SocialNetworkDefaultApi when none is chosen). The implementations are components of the
/// scene's SocialNetworkAPI object; SocialNetworkApi selects one and forwards to it.
/// </summary>
public interface ISocialNetworkApi
{
    bool Init();
    SharedTypes.MoneyType GetCurrency();
    SharedTypes.SocialNetworkOrPlatformIDs GetItemMallName();
    string GetIcon();

    bool IsSupportedExpX2();
    bool IsSupportedInvite();
    bool IsSupportedUserDefinedInvite();
    bool IsSupportedShare();
    bool IsSupportedRequest();
    bool IsSupportedDungeonInvite();
    bool IsSupportedClientKontagentAPI();

    /// <summary>
    /// The callback is an untyped Delegate, so the compiler does not check its signature; the
    /// implementation must invoke it with matching arguments.
    /// </summary>
    void InitSocialNetwork(Delegate callback);
    void Login(bool needRequestToken, Action onLoginSuccessCallback, Action onLoginFailedCallback);
    void Logout();
    /// <summary>
    /// Entry points for the native login result; Tablet hands the SDK callbacks to
    /// SocialNetworkApi, which forwards them here.
    /// </summary>
    void OnLoginSuccess(string newToken);
    void OnLoginCancel();
    void Auth(string version, string platform, authDelegate callback);
    /// <summary>
    /// The PostParamPair values may be changed in place before sending.
    /// </summary>
    void CallPHP(string methodName, List<PostParamPair> postParams, callPHPDelegate callback);

    void InviteFriends(string eventKey, List<string> excludeIds, inviteFriendsDelegate callback);
    void CheckInvites(List<string> snIds, checkInvitesDelegate callback);
    void AppRequestFriends(string eventKey, List<string> excludeIds, string title, string message, appRequestFriendsDelegate callback);
    void OpenAppRequestsPrompt(string messageType, string eventKey, List<string> snIds, string title, string message,
        string eventData, string uniqueTrackingTag, openAppRequestsPromptDelegate callback);
    void DeleteAppRequest(string eventKey);

    /// <summary>
    /// This overload takes its callbacks inside SharingInfo (SharingCallback, OpenGraphCallback)
    /// and reads the fields its SharingType needs. The next overload takes them as arguments.
    /// </summary>
    void Publish(SharingInfo info);
    void Publish(string eventKey, string snId, string title, string text, string description, string image,
        List<PublishProperty> properties, List<PublishAction> actions, List<PublishProperty> stat_properties,
        publishDelegate callback, bool postConfirm);
    void PublishAchievement(string achievement, publishAchievementDelegate callback);
    void PublishLevel(int level, publishLevelDelegate callback);
    void PublishOpenGraphActivity(string type, string euid, publishOpenGraphActivityDelegate callback, bool expl = false);
    void PublishScore(int score, publishScoreDelegate callback);
    void PublishWins(int winsCount, publishWinsDelegate callback);

    void GetUserData(getUserDataDelegate callback);
    void GetUserFriendsData(getUserFriendsDataDelegate callback);
    void GetUserAppFriendsId(getUserAppFriendsIdDelegate callback);

    void OnTutorialEnd();
    void OnSubscriptionCompleted();
    void OnSuccessPayment();
    /// <summary>
    /// Statistics reuse callPHPDelegate for their reply.
    /// </summary>
    void SendStatisticsInfo(string eventType, string messageType, List<PostParamPair> data, callPHPDelegate callback);
    void SendApplicationAdded(Dictionary<string, string> data);
}
