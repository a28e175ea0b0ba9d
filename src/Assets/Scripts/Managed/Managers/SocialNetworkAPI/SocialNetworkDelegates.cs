using System.Collections.Generic;

// The callbacks of the social-network layer (ISocialNetworkApi, SocialNetworkApi, IItemsStoreApi). Each answers one
// request; the string ones carry the reply of the network or of the game's web callback (JSON), or the error text.

/// <summary>Reply of the web "auth" call.</summary>
public delegate void authDelegate(string jsonResult);

/// <summary>Reply of a web callback method (CallPHP).</summary>
public delegate void callPHPDelegate(string jsonResult);

/// <summary>An avatar is loaded (SocialNetworkApi.LoadAvatar): the caller's parameter and the image.</summary>
public delegate void loadAvatarDelegate(object param, Graphics.Image image);

/// <summary>Reply of a wall post.</summary>
public delegate void publishDelegate(string jsonResult);

/// <summary>Reply of publishing the player's level.</summary>
public delegate void publishLevelDelegate(string jsonResult);

/// <summary>Reply of publishing a score.</summary>
public delegate void publishScoreDelegate(string jsonResult);

/// <summary>Reply of publishing the count of wins.</summary>
public delegate void publishWinsDelegate(string jsonResult);

/// <summary>Reply of publishing an achievement.</summary>
public delegate void publishAchievementDelegate(string jsonResult);

/// <summary>Reply of publishing an Open Graph action.</summary>
public delegate void publishOpenGraphActivityDelegate(string jsonResult);

/// <summary>The player's own social-network data.</summary>
public delegate void getUserDataDelegate(SocialNetworkUserData userData);

/// <summary>The player's friends on the social network.</summary>
public delegate void getUserFriendsDataDelegate(List<SocialNetworkUserData> friends);

/// <summary>The social-network ids of the friends who play the game.</summary>
public delegate void getUserAppFriendsIdDelegate(List<string> snIds);

/// <summary>The social-network ids of the friends invited (null when the network does not tell).</summary>
public delegate void inviteFriendsDelegate(List<string> snIds);

/// <summary>The social-network ids of the friends an app request was sent to (null when it failed).</summary>
public delegate void appRequestFriendsDelegate(List<string> snIds);

/// <summary>Reply of the web "checkinvite" call about invited friends.</summary>
public delegate void checkInvitesDelegate(string jsonResult);

/// <summary>Whether the requests were sent, and to whom.</summary>
public delegate void openAppRequestsPromptDelegate(bool result, List<string> snIds);

/// <summary>Whether the payment was made.</summary>
public delegate void openPaymentPromptDelegate(bool result);
