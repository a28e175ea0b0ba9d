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
    /// <summary>
    /// Each test has its own server, started in the constructor and stopped in Dispose.
    /// </summary>
    private readonly Process _server;

    public NetworksTests()
    {
        // the user's id stays the default (1): the native FacebookNet stand-in reads the process's own environment
        Environment.SetEnvironmentVariable("SOCIAL_USER_NAME", "Vera Webb");
        // Each friend is id:name, and "app" marks one who plays. Only Anna Smith (8) does, so the
        // bar shows her beside the user, while Boris Petrov (9) and Carla Diaz (7) are the ones to
        // invite.
        Environment.SetEnvironmentVariable("SOCIAL_FRIENDS", "8:Anna Smith:app:female,9:Boris Petrov,7:Carla Diaz");
        GameRun.Start();
        _server = Program.StartServer();
    }

    /// <summary>
    /// The network and the stored login network go back to Dalvetra and "NONE", so a later test
    /// does not start on this one's.
    /// </summary>
    public void Dispose()
    {
        GameCore.socialNetworkID = Id.SocialNetworkDalvetra;
        PlayerPrefs.SetString("login_sn", "NONE");
        GameRun.Stop(_server);
    }

    private static void Start(Id theNetwork)
    {
        // RestartApplication reads socialNetworkID again, so the network is set first.
        GameCore.socialNetworkID = theNetwork;
        GameCore.instance.RestartApplication(true);
    }

    /// <summary>Waits until the web page's stand-in has logged the text.</summary>
    private static bool PageLogged(string theText)
    {
        // The file is checked to exist before it is read, since the page may not have written it
        // yet.
        return GameRunWaits.Until(() => File.Exists(WebPage.Page.logFile) && File.ReadAllText(WebPage.Page.logFile).Contains(theText), 10);
    }

    /// <summary>The names of the friends bar's entries (the player and the friends who play).</summary>
    private static string[] BarNames()
    {
        // Only entries in the Normal state count. They are sorted by name, so the bar's own order
        // does not matter.
        return Location.instance.form.friendsPanel.FindWidgets<FriendItemWidget>()
            .Where(w => w.state == FriendItemWidget.State.Normal).Select(w => w._item.mName).OrderBy(n => n).ToArray();
    }

    /// <summary>Clicks the friends bar's invite place, if the network has one (false if not).</summary>
    private static bool ClickTheInvitePlace()
    {
        // Without an entry in the Invite state the network has no invite place, and nothing is
        // clicked.
        FriendItemWidget slot = Location.instance.form.friendsPanel.FindWidget<FriendItemWidget>(w => w.state == FriendItemWidget.State.Invite);
        if (slot != null)
        {
            GameRun.Click(slot.FindWidget("back_invite"));
        }
        return slot != null;
    }

    /// <summary>Gains a level (the server's cheat) and clicks Share on the level-up form, if it has one (false if not).</summary>
    private static bool ShareTheNewLevel()
    {
        // Gaining 100 experience is expected to open the level-up form.
        GameCore.getSession().test_ExecuteCheatCommand("exp 100");
        Assert.True(GameRunWaits.Until(() => Manager.Singleton.FindForm(LevelUpForm.TypeName) != null, 10));
        Widget share = Manager.Singleton.FindForm(LevelUpForm.TypeName).FindWidget("BR_share");
        // Share's visibility decides both whether it is clicked and what is returned.
        if (share.Visible)
        {
            GameRun.Click(share);
        }
        return share.Visible;
    }

    /// <summary>
    /// Each row gives the network, its auth script and query as the server logs them, and whether
    /// its page has the invite and share dialogs.
    /// </summary>
    [Theory]
    [InlineData(Id.SocialNetworkVKontakte, "callback.vk.php", "?viewer_id=1", true)]
    [InlineData(Id.SocialNetworkOdnoklassniki, "callback.od.php", "?logged_user_id=1", true)]
    [InlineData(Id.SocialNetworkMoiMir, "callback.mm.php", "?vid=1", true)]
    [InlineData(Id.SocialNetworkKongregate, "callback.kg.php", "?kongregate_user_id=1", true)]
    [InlineData(Id.SocialNetworkArmorGames, "callback.ag.php", "?user_id=1", false)]
    [InlineData(Id.SocialNetworkAvocado, "callback.av.php", "?uid=1", true)]
    public void AWebPagesUserPlaysOnTheMapWithTheFriendsAndDialogsOfThePage(Id theNetwork, string theScript, string theSession, bool theDialogs)
    {
        Start(theNetwork);
        Assert.True(OnTheMap());
        Assert.True(Logged("GET " + theScript + " action=auth  " + theSession));
        Assert.Contains("new player Vera Webb", ServerLog());
        // Only these three networks post the hero's level to the page at login.
        if (theNetwork == Id.SocialNetworkMoiMir || theNetwork == Id.SocialNetworkArmorGames || theNetwork == Id.SocialNetworkAvocado)
        {
            Assert.True(PageLogged("page: PublishLevel(1)")); // the hero's level, posted to the page
        }

        // the friends bar: the user and the friend who plays (the page's other friend doesn't)
        Assert.True(GameRunWaits.Until(() => BarNames().SequenceEqual(new[] { "Anna Smith", "Vera Webb" }), 10));
        CloseTheServersMessages();

        // the bar's invite place and the new level's Share open the page's dialogs (Armor Games has neither)
        Assert.Equal(theDialogs, ClickTheInvitePlace());
        Assert.Equal(theDialogs, ShareTheNewLevel());
        if (theDialogs)
        {
            Assert.True(PageLogged("page: InvitePrompt("));
            Assert.True(PageLogged("A new level!, "));
        }
    }

    [Fact]
    public void TheDefaultNetworksPageLogsThePlayerInAndTakesItsWallPosts()
    {
        // The default network logs in through Kongregate's script and query.
        Start(Id.SocialNetworkDefault);
        Assert.True(OnTheMap());
        Assert.True(Logged("GET callback.kg.php action=auth  ?kongregate_user_id=1"));
        CloseTheServersMessages();
        Assert.True(ShareTheNewLevel());
        Assert.True(PageLogged("page: PublishPrompt(, A new level!, "));
    }

    [Fact]
    public void APaymentOnTheWebPageStaysUnpaid()
    {
        Start(Id.SocialNetworkVKontakte);
        Assert.True(OnTheMap());
        CloseTheServersMessages();
        // The page leaves the payment unmade, so the hero keeps 50 crystals.
        GameCore.getItemsStoreApi().OpenPaymentPrompt(GameCore.getSession().itemsCollection.getItemDefaults(7), 100, 1, false);
        Assert.True(PageLogged("page: PaymentPrompt(7, "));
        Assert.True(GameRunWaits.Until(() => GameRun.Texts().Contains("The payment was not made."), 10));
        Assert.Contains("Crystals: 50", GameRun.Texts());
    }

    [Fact]
    public void TheGuestPlaysFromTheLoginScreenOnTheDevicesAccount()
    {
        // The guest's account is keyed by the device id, and the new player is named Player_
        // followed by that id.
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
        // No network is set here, so the login screen is shown and its Facebook button logs in.
        GameCore.instance.RestartApplication(true);
        GameRun.Frames(2);
        GameRun.Click(GameRun.Find<ButtonExWidget>(LoginForm.instance, "btnLoginFB"));
        Assert.True(GameRunWaits.Until(() => GameRun.Texts().Contains("You are logged in as Vera Webb."), 10));
        StartGame();
        Assert.True(OnTheMap());
        Assert.True(Logged("POST callback.php action=auth"));
        Assert.Contains("?access_token=1.", ServerLog());

        // the invite place lists the friends who don't play; one invited through Facebook's requests is left out then
        Assert.True(GameRunWaits.Until(() => BarNames().SequenceEqual(new[] { "Anna Smith", "Vera Webb" }), 10));
        CloseTheServersMessages();
        Assert.True(ClickTheInvitePlace());
        Assert.True(GameRunWaits.Until(() => GameRun.Texts().Contains("Carla Diaz") && GameRun.Texts().Contains("Boris Petrov"), 10));
        // Boris Petrov is friend 9, so the request goes to=9. After the stored invite event he is
        // no longer offered, while Carla Diaz still is.
        GameRun.Click(Invite50FriendsForm.SingletonForm.FindWidget<FriendListItemWidget>(w => w.FriendName == "Boris Petrov"));
        GameRun.Click(Invite50FriendsForm.SingletonForm.FindWidget("inviteButton"));
        Assert.True(Logged("POST /graph.facebook.com/me/apprequests to=9&"));
        Assert.True(Logged("onPopStoredEvents([MESSAGE_TYPE_INVITE_TO_GAME"));
        // Two frames let the invite event take effect before the invite place opens again.
        GameRun.Frames(2);
        Assert.True(ClickTheInvitePlace());
        Assert.True(GameRunWaits.Until(() => GameRun.Texts().Contains("Carla Diaz"), 10));
        Assert.DoesNotContain("Boris Petrov", GameRun.Texts());
        GameRun.Click(Invite50FriendsForm.SingletonForm.FindWidget("globalCloseBtn"));

        // the new level is shared as the game's Open Graph action, its award on the wall
        Assert.True(ShareTheNewLevel());
        // The level's object URL is sent percent-encoded inside the query.
        Assert.True(Logged("POST /graph.facebook.com/me/game:reach?level=http%3A%2F%2F127.0.0.1%3A18787%2Fog.fb.php%3Fobject%3Dlevel%26euid%3D2&method=POST&fb:explicitly_shared=true access_token=1."));
        Assert.True(GameRunWaits.Until(() => Manager.Singleton.FindForm("AwardDialog") != null, 10));
        GameRun.Click(Manager.Singleton.FindForm("AwardDialog").FindWidget("btnShare"));
        Assert.True(Logged("POST /graph.facebook.com/1/feed?access_token=1."));
    }

    [Fact]
    public void APlatformAccountJoinsTheFacebookUserThroughTheLinkingDialogs()
    {
        GameCore.instance.RestartApplication(true);
        GameRun.Frames(2);
        StartGame();
        Assert.True(OnTheMap());
        // The client id is kept to check that the joined account logs in as the same client.
        int clientId = GameCore.getNetworkClient().clientId;
        CloseTheServersMessages();
        // the friends bar's invite place: double experience for each friend who comes; Dalvetra asks to connect Facebook
        Assert.True(ClickTheInvitePlace());
        Assert.True(GameRunWaits.Until(() => GameRun.Texts().Any(t => t.StartsWith("Play with your friends: each friend who comes")), 10));
        GameRun.Click(Manager.Singleton.FindForm(InviteFriendForm.TypeName).FindWidget("yesButton"));
        Assert.True(GameRunWaits.Until(() => GameRun.Texts().Contains("Connect your Facebook account to this game?"), 10));
        GameRun.Click(Manager.Singleton.FindForm(FBActivateForm.TypeName).FindWidget("btnYes"));
        Assert.True(GameRunWaits.Until(() => GameRun.Texts().Contains("Your accounts are joined."), 10));
        Assert.True(Logged("POST callback.php action=convertsnid snid=al1"));
        GameRun.Click(Manager.Singleton.FindForm(InfoMessageForm.TypeName).FindWidget("closeButton"));
        // A second login after the join must reach the map with that same client id.
        StartGame();
        Assert.True(OnTheMap());
        Assert.Equal(clientId, GameCore.getNetworkClient().clientId);
    }
}
