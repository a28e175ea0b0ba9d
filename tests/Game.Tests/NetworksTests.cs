using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Gui;
using UnityEngine;
using Xunit;
using static GameRun;
using Id = SocialNetworkApi.SocialNetworkId;

// The social networks: each one's login through the program's start (the setting social_network, as GameCore reads
// it), with the web page's stand-in, the networks' web APIs and the game-server stand-in.
public class NetworksTests : IDisposable
{
    private readonly Process _server;

    public NetworksTests()
    {
        // the user's id stays the default (1): the native FacebookNet stand-in reads the process's own environment
        Environment.SetEnvironmentVariable("SOCIAL_USER_NAME", "Vera Webb");
        Environment.SetEnvironmentVariable("SOCIAL_FRIENDS", "8:Anna Smith:app:female,9:Boris Petrov");
        GameRun.Start();
        _server = Program.StartServer();
    }

    public void Dispose()
    {
        GameCore.socialNetworkID = Id.SocialNetworkDalvetra;
        PlayerPrefs.SetString("login_sn", "NONE");
        GameRun.Stop(_server);
    }

    private static void Start(Id theNetwork)
    {
        GameCore.socialNetworkID = theNetwork;
        GameCore.instance.RestartApplication(true);
    }

    /// <summary>Waits until the web page's stand-in has logged the text.</summary>
    private static bool PageLogged(string theText)
    {
        return GameRunWaits.Until(() => File.Exists(WebPage.Page.logFile) && File.ReadAllText(WebPage.Page.logFile).Contains(theText), 10);
    }

    /// <summary>
    /// The friends bar's data, once it holds the user and the two friends (asked again while the map's friends bar has
    /// its own request under way).
    /// </summary>
    private static List<FriendsBarItem> FriendsBarItems()
    {
        List<FriendsBarItem> items = null;
        Assert.True(GameRunWaits.Until(() =>
        {
            if (items == null)
            {
                GameCore.getFriendsBarCache().RequestFriends(x => items = x);
            }
            return items != null && items.Count == 3;
        }, 10));
        return items;
    }

    [Theory]
    [InlineData(Id.SocialNetworkVKontakte, "callback.vk.php", "?viewer_id=1", "vk")]
    [InlineData(Id.SocialNetworkOdnoklassniki, "callback.od.php", "?logged_user_id=1", "od")]
    [InlineData(Id.SocialNetworkMoiMir, "callback.mm.php", "?vid=1", "mm")]
    [InlineData(Id.SocialNetworkKongregate, "callback.kg.php", "?kongregate_user_id=1", "kg")]
    [InlineData(Id.SocialNetworkArmorGames, "callback.ag.php", "?user_id=1", "ag")]
    [InlineData(Id.SocialNetworkAvocado, "callback.av.php", "?uid=1", "av")]
    public void AWebPagesUserPlaysOnTheMapWithTheFriendsAndDialogsOfThePage(Id theNetwork, string theScript, string theSession, string thePrefix)
    {
        Start(theNetwork);
        Assert.True(OnTheMap());
        Assert.True(Logged("GET " + theScript + " action=auth  " + theSession));
        Assert.Contains("new player Vera Webb", ServerLog());

        // the friends bar's data: the user and the friends that the page gives, those who play with their heroes
        List<FriendsBarItem> items = FriendsBarItems();
        Assert.Equal(new[] { thePrefix + "1", thePrefix + "8", thePrefix + "9" }, items.Select(i => i.mSocNetId));
        Assert.Equal(new[] { FriendsBarItem.ItemStatus.User, FriendsBarItem.ItemStatus.AppUser, FriendsBarItem.ItemStatus.Invite },
            items.Select(i => i.mStatus));
        Assert.Contains("Vera Webb", items[0].mName);
        Assert.Contains("Boris", items[2].mName);

        // an invite and a wall post go to the page
        GameCore.getSession().inviteFriends(false);
        Assert.True(PageLogged("page: InvitePrompt("));
        GameCore.getSocialNetworkApi().Publish(new SharingInfo { SharingType = SharingInfo.Type.Sharing, EventKey = "e1", Title = "A post" });
        Assert.True(PageLogged("page: PublishPrompt(e1, "));
    }

    [Fact]
    public void TheDefaultNetworksPageLogsThePlayerInAndTakesItsWallPosts()
    {
        Start(Id.SocialNetworkDefault);
        Assert.True(OnTheMap());
        Assert.True(Logged("GET callback.kg.php action=auth  ?kongregate_user_id=1"));
        GameCore.getSocialNetworkApi().Publish(new SharingInfo { SharingType = SharingInfo.Type.Sharing, EventKey = "e2", Title = "A post" });
        Assert.True(PageLogged("page: PublishPrompt(e2, A post"));
    }

    [Fact]
    public void APaymentOnTheWebPageStaysUnpaid()
    {
        Start(Id.SocialNetworkVKontakte);
        Assert.True(OnTheMap());
        CloseTheServersMessages();
        GameCore.getItemsStoreApi().OpenPaymentPrompt(GameCore.getSession().itemsCollection.getItemDefaults(7), 100, 1, false);
        Assert.True(PageLogged("page: PaymentPrompt(7, "));
        Assert.True(GameRunWaits.Until(() => GameRun.Texts().Contains("The payment was not made."), 10));
        Assert.Contains("Crystals: 50", GameRun.Texts());
    }

    [Fact]
    public void TheGuestPlaysFromTheLoginScreenOnTheDevicesAccount()
    {
        GameCore.socialNetworkID = Id.SocialNetworkGuest;
        GameCore.instance.RestartApplication(true);
        GameRun.Frames(2);
        StartGame();
        Assert.True(OnTheMap());
        Assert.True(Logged("POST callback.ga.php action=auth deviceUniqueIdentifier=" + SystemInfo.deviceUniqueIdentifier));
        Assert.Contains("new player Player_" + SystemInfo.deviceUniqueIdentifier, ServerLog());
    }

    [Fact]
    public void TheFacebookUserLogsInFromTheLoginScreenWithFriendsRequestsAndWallPosts()
    {
        GameCore.instance.RestartApplication(true);
        GameRun.Frames(2);
        GameRun.Click(GameRun.Find<ButtonExWidget>(LoginForm.instance, "btnLoginFB"));
        Assert.True(GameRunWaits.Until(() => GameRun.Texts().Contains("You are logged in as Vera Webb."), 10));
        StartGame();
        Assert.True(OnTheMap());
        Assert.True(Logged("POST callback.php action=auth"));
        Assert.Contains("?access_token=1.", ServerLog());

        List<FriendsBarItem> items = FriendsBarItems();
        Assert.Equal(new[] { "fb1", "fb8", "fb9" }, items.Select(i => i.mSocNetId));

        List<string> sentTo = null;
        GameCore.getSocialNetworkApi().OpenAppRequestsPrompt("Invite", null, new List<string> { "fb9", "fb5" }, "t", "m", null, "u",
            (done, users) => sentTo = users);
        Assert.True(GameRunWaits.Until(() => sentTo != null, 10));
        Assert.Equal(new[] { "9" }, sentTo);
        GameCore.getSocialNetworkApi().Publish(new SharingInfo { SharingType = SharingInfo.Type.Sharing, EventKey = "e3", Title = "A post", Image = "awards/level.png" });
        Assert.True(Logged("POST /graph.facebook.com/1/feed?access_token=1."));
    }

    [Fact]
    public void APlatformAccountJoinsTheFacebookUserThroughTheLinkingDialogs()
    {
        GameCore.instance.RestartApplication(true);
        GameRun.Frames(2);
        StartGame();
        Assert.True(OnTheMap());
        int clientId = GameCore.getNetworkClient().clientId;
        CloseTheServersMessages();
        GameCore.getSession().inviteFriends(false);
        Assert.True(GameRunWaits.Until(() => GameRun.Texts().Contains("Connect your Facebook account to this game?"), 10));
        GameRun.Click(Manager.Singleton.FindForm(FBActivateForm.TypeName).FindWidget("btnYes"));
        Assert.True(GameRunWaits.Until(() => GameRun.Texts().Contains("Your accounts are joined."), 10));
        Assert.True(Logged("POST callback.php action=convertsnid snid=al1"));
        GameRun.Click(Manager.Singleton.FindForm(InfoMessageForm.TypeName).FindWidget("closeButton"));
        StartGame();
        Assert.True(OnTheMap());
        Assert.Equal(clientId, GameCore.getNetworkClient().clientId);
    }
}
