using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using Gui;
using UnityEngine;
using Xunit;
using static GameRun;

// Friends, invites, gifts, mail, chat and the server's stored events: from login through the server stand-in, whose
// settings (GAME_SERVER_PLAYER_EVENTS) name what the other players do.
public class SocialTests : IDisposable
{
    // the Dalvetra bridge reads its settings from the process environment
    [DllImport("libc")]
    internal static extern int setenv(string theName, string theValue, int theOverwrite);

    /// <summary>
    /// Set by Play and stopped in Dispose; a test that never calls Play leaves it null when Dispose
    /// passes it to GameRun.Stop.
    /// </summary>
    private Process _server;

    public void Dispose()
    {
        // The server goes first, then the platform settings return to no friends and the default
        // user "Player" with id "1", matching Login's default arguments.
        GameRun.Stop(_server);
        setenv("DALVETRA_FRIENDS", string.Empty, 1);
        setenv("DALVETRA_USER_NAME", "Player", 1);
        setenv("DALVETRA_USER_ID", "1", 1);
    }

    /// <summary>Starts the server with the other players' events, logs in and closes the message boxes: their texts.</summary>
    private string Play(string theEvents)
    {
        // Each event is separated by ';' and its fields by ':', for example
        // castle_attack:Aldric:won:100.
        _server = GameRun.StartWithServer("GAME_SERVER_PLAYER_EVENTS", theEvents);
        return Login();
    }

    /// <summary>Logs in (as the Dalvetra user of that name) and closes the message boxes: their texts.</summary>
    internal static string Login(string theUser = "Player", string theUserId = "1")
    {
        // These must be set before RestartApplication, since the bridge reads its user from the
        // environment when the game restarts.
        setenv("DALVETRA_USER_NAME", theUser, 1);
        setenv("DALVETRA_USER_ID", theUserId, 1);
        GameCore.instance.RestartApplication(true);
        GameRun.Frames(2);
        // Taken before StartGame so the wait below can tell a fresh entry from older ones in the
        // same server log, which matters when Login runs twice in one test.
        int entered = Entered();
        StartGame();
        // on the map, the server's events sent (after the chat), the player in the friends bar
        Assert.True(GameRunWaits.Until(() => Location.instance != null && Location.instance.form != null
            && Entered() > entered && GameRun.Texts().Contains(theUser), 20));
        return CloseMessages();
    }

    private static int Entered()
    {
        // Splitting on the marker yields one more piece than there are occurrences (an empty log
        // gives 1, two entries give 3). Only increases are compared, so that offset cancels out.
        return ServerLog().Split(new[] { "<- getChatClient =>" }, StringSplitOptions.None).Length;
    }

    private static void Click(Widget theWidget, string theChild)
    {
        GameRun.Click(theWidget.FindWidget(theChild));
    }

    private static string MailCounter()
    {
        // The counter is read as text, so tests compare it with strings such as "5".
        return ((RichTextWidget)Location.instance.form.FindWidget("messagesCount")).Text;
    }

    [Fact]
    public void MailListsEachKindOfMessageAndItsButtonsDoWhatTheySay()
    {
        // Four events are given, yet five messages are awaited: the Royal Courier gift checked
        // below is not among them.
        Play("friend_request:Aldric;castle_attack:Aldric:won:100;collection:Brenna:10;dungeon_request:Brenna");
        Assert.True(GameRunWaits.Until(() => MailCounter() == "5", 10));
        Click(Location.instance.form, "mailBtn");
        Assert.True(Shown("Aldric wants to be your friend."));
        string[] texts = GameRun.Texts();
        Assert.Contains("Aldric attacked your castle and won. Gold:", texts);
        Assert.Contains("Royal Courier sent you a gift: Healing potion.", texts);
        Assert.Contains(texts, t => t.StartsWith("Brenna sent you"));

        // Aldric's id in the server log is 1003 and Brenna's is 1004.
        Click(MailForm.Form.FindWidget<FriendshipMessageWidget>(), "acceptButton");
        Assert.True(Logged("acceptFriendRequest(1003) => 1"));
        Click(MailForm.Form.FindWidget<CollectionMessageWidget>(), "sendButton");
        Assert.True(Logged("sendGiftToPlayer(1004) => AllOk"));
        Click(MailForm.Form.FindWidget<DungeonMessageWidget>(), "acceptButton");
        // Only a prefix is matched, so the rest of the arguments are not checked.
        Assert.True(Logged("acceptDungeonRequest(1004, "));
        // The castle attack group's accept clears that group, which the next assertion checks
        // through its text.
        Click(MailForm.Form.FindWidget<MailGroupTitleWidget>(), "acceptButton");
        Assert.DoesNotContain("Aldric attacked your castle and won. Gold:", GameRun.Texts());

        Click(MailForm.Form, "closeBtn2");
        Assert.Null(MailForm.Form);
        // Of the five messages, one remains after the four actions above.
        Assert.Equal("1", MailCounter());
    }
    private static FriendItemWidget FriendInBar(string theName)
    {
        FriendItemWidget found = null;
        // The search result is stored inside the lambda so the widget found on the last poll is
        // returned. Because the result of Until is ignored, the method returns null if nothing
        // matches in time.
        GameRunWaits.Until(() => (found = Location.instance.form.friendsPanel.FindWidget<FriendItemWidget>(
            w => w.Visible && w._item != null && w._item.mName == theName)) != null, 10);
        return found;
    }

    [Fact]
    public void GiftsFromAnyoneAreAcceptedIntoTheBagAndAFriendGetsOneADay()
    {
        Play("gift:Brenna;friend_request:Aldric");
        // Two events give three messages here.
        Assert.True(GameRunWaits.Until(() => MailCounter() == "3", 10));
        Click(Location.instance.form, "mailBtn");
        // Brenna is not a friend: the server gives her name
        Assert.True(Shown("Brenna sent you a gift:"));
        Click(MailForm.Form.FindWidget<GiftMessageWidget>(), "acceptButton");
        Assert.True(Logged("=> 1 gift(s) put in the bag"));
        // Only a visible group title whose accept button is shown and whose title starts with
        // "Gifts" is chosen, so the whole gift group is accepted at once.
        Click(MailForm.Form.FindWidget<MailGroupTitleWidget>(w => w.Visible && w.acceptButonVisible && ((RichTextWidget)w.FindWidget("title")).Text.StartsWith("Gifts")), "acceptButton");
        Assert.True(Logged("acceptGiftFromPlayer(18446744073709551615, 4294967295) => 1 gift(s) put in the bag"));
        // Accepting Aldric's request is what makes him appear in the friends bar below.
        Click(MailForm.Form.FindWidget<FriendshipMessageWidget>(), "acceptButton");
        Click(MailForm.Form, "closeBtn2");

        FriendItemWidget aldric = FriendInBar("Aldric");
        Hover(aldric);
        Click(aldric, "btn_right");
        Assert.True(Logged("sendGiftToPlayer(1004) => AllOk"));
        // After one gift, the item is marked hasGift and its gift button is disabled.
        Assert.True(GameRunWaits.Until(() => aldric.hasGift && !aldric.FindWidget("btn_right").Enabled, 10));
    }
    [Fact]
    public void FriendsBarShowsPlatformAndGameFriendsPagesAndRemovesAFriend()
    {
        // Ann..Eve play (the events make them players of the server), Nobody doesn't
        setenv("DALVETRA_FRIENDS", "1003:Ann,1004:Bob,1005:Cid,1006:Dan,1007:Eve,9:Nobody", 1);
        // With five platform friends already numbered 1003 to 1007, Aldric becomes 1008 here, as
        // the removal log below shows.
        Play("gift:Ann;gift:Bob;gift:Cid;gift:Dan;gift:Eve;friend_request:Aldric");
        Assert.True(GameRunWaits.Until(() => MailCounter() == "7", 10));
        Click(Location.instance.form, "mailBtn");
        Click(MailForm.Form.FindWidget<FriendshipMessageWidget>(), "acceptButton");
        Click(MailForm.Form, "closeBtn2");

        FriendsWidget bar = Location.instance.form.friendsPanel;
        // The two frames after this wait let the bar redraw with Aldric before items are counted.
        Assert.True(GameRunWaits.Until(() => GameCore.getFriendsBarCache().IsFriend(1008), 10));
        GameRun.Frames(2);
        // Three items in the Normal state are the bar's three places.
        Assert.Equal(3, bar.FindWidgets<FriendItemWidget>().Count(w => w.state == FriendItemWidget.State.Normal));
        string[] texts = GameRun.Texts();
        Assert.Contains("Player", texts);
        Assert.Contains("Level 1", texts);
        Assert.Contains("Level 1, away", texts);
        Assert.DoesNotContain("Nobody", texts);
        // seven friends (the player first), three places: the arrows page
        Click(bar, "right_5");
        // After right_5 the first page is gone; three single steps left bring the player back.
        Assert.DoesNotContain("Player", GameRun.Texts());
        Click(bar, "left_1");
        Click(bar, "left_1");
        Click(bar, "left_1");
        Assert.Contains("Player", GameRun.Texts());
        while (!GameRun.Texts().Contains("Aldric"))
        {
            Click(bar, "right_1");
        }

        FriendItemWidget aldric = FriendInBar("Aldric");
        Hover(aldric);
        Click(aldric, "btn_remove");
        // Removal asks for confirmation; the server call is logged only after yes.
        GameRun.Click(Manager.Singleton.FindForm(InfoMessageForm.TypeName).FindWidget("yesButton"));
        Assert.True(Logged("removeInGameFriend(1008) => 1"));
        Assert.True(GameRunWaits.Until(() => !GameRun.Texts().Contains("Aldric"), 10));
    }
    private static void Type(string theText)
    {
        // One frame lets the typed text reach the field before Return sends it.
        Input.Type(theText);
        GameRun.Frames(1);
        GameRun.Press(KeyCode.Return);
    }

    [Fact]
    public void ChatShowsTheServersLinesInTheirChannelsOpensAPrivateOneAndAGameMasterMutes()
    {
        Play("chat:Aldric:Hello all;private_chat:Brenna:Psst");
        ChatWidget chat = Location.instance.form.chatWidget;
        // tab10 holds Brenna's private line and tab3 Aldric's public one.
        Click(chat, "tab10");
        Assert.True(Shown("Brenna: Psst"));
        Click(chat, "tab3");
        Assert.True(Shown("Aldric: Hello all"));

        // a typed line shows here; a typed command goes to the server
        chat.SetFocus();
        Type("hi there");
        Assert.True(Shown("hi there"));
        Type("/gm 10");
        Assert.True(Logged("test_ExecuteCheatCommand(\"/gm 10\") => gm level set"));
        // A command is sent to the server but is not echoed as a chat line.
        Assert.DoesNotContain("/gm 10", GameRun.Texts());

        ChatMessageWidget line = chat.FindWidget<ChatMessageWidget>(w => w.ChatItem.Nick == "Aldric");
        // Hovering over the line's mouseHunter comes before clicking its buttons, here and again
        // below.
        Hover(line.FindWidget("mouseHunter"));
        Click(line, "privateMessageButton");
        // Aldric is away, so the server refuses the private chat and a message box says so.
        Assert.True(Logged("requestChatWithPlayer(1003) => PCE_CANT_CONNECT_TO_PLAYER"));
        Assert.True(Shown("This player is away: no private chat."));
        GameRun.Click(Manager.Singleton.FindForm(InfoMessageForm.TypeName).FindWidget("closeButton"));

        Hover(line.FindWidget("mouseHunter"));
        Click(line, "setBanChatButton");
        Form ban = Manager.Singleton.FindForm(BanChatForm.TypeName);
        GameRun.Click(ban.FindWidget("edit_time"));
        Input.Type("1h");
        GameRun.Frames(2);
        Click(ban, "applyButton");
        GameRun.Click(Manager.Singleton.FindForm(InfoMessageForm.TypeName).FindWidget("yesButton"));
        // The typed "1h" reaches the server as 3600, and the form marks the id as banned.
        Assert.True(Logged("changeGag(1003, \"Aldric\", True, 3600) => muted"));
        Assert.True(BanChatForm.isBanned(1003));
    }
    [Fact]
    public void StoredEventsReachTheScreenAndWaitForAnAbsentPlayer()
    {
        // Play returns the texts of the boxes closed after login.
        string boxes = Play("popup:The castle gates close at dusk;castle_attack:Aldric:lost;gift:Aldric;friend_request:Brenna");
        Assert.Contains("The castle gates close at dusk", boxes);
        Assert.Contains("You received a gift from Royal Courier.", boxes);
        Assert.Contains("You received a gift from Royal Courier.", boxes);
        Assert.True(Shown("Aldric sent you a gift."));
        Assert.True(Shown("Brenna wants to be your friend."));

        // refused while Brenna is away: she reads it when she comes
        Click(Location.instance.form, "mailBtn");
        Click(MailForm.Form.FindWidget<FriendshipMessageWidget>(), "rejectButton");
        Assert.True(Logged("rejectFriendRequest(1004) => 1"));
        // Logging in as Brenna (1004) replaces the environment user; Dispose restores it.
        Login("Brenna", "1004");
        Assert.True(Shown("Player refused your friendship."));
        Click(Location.instance.form, "mailBtn");
        Assert.True(Shown("Player refused your friendship."));
        // After the refusal, Player does not appear in Brenna's friends bar.
        Assert.DoesNotContain(Location.instance.form.friendsPanel.FindWidgets<FriendItemWidget>(), w => w._item != null && w._item.mName == "Player");
    }

    [Fact]
    public void PlatformFriendsWhoPlayOpenTheNodeThatFriendsLock()
    {
        // three platform friends who play (the events make them players), none a friend in the game: the River opens
        setenv("DALVETRA_FRIENDS", "1003:Ann,1004:Bob,1005:Cid", 1);
        Play("gift:Ann;gift:Bob;gift:Cid");
        // The three playing platform friends are reported as the friends count.
        Assert.True(Logged("sendMessage(SET_FRIENDS_COUNT, 3) => kept"));
        // The pattern requires an empty closed list and an open list that reaches 65539 after any
        // digits and commas.
        Assert.True(LoggedMatch(@"setHeroNodesActivity\(closed \[\], open \[[\d,]*65539").Success);
    }

    [Fact]
    public void AutoRejectTurnsTheNextRequestsAway()
    {
        Play("friend_request:Aldric");
        Assert.True(GameRunWaits.Until(() => MailCounter() == "2", 10));
        // the switch, once turned to welcome requests, now turns them away
        GameSettings.SetBoolOption(GameSettings.Options.FRIEND_REQUEST, false);
        Click(Location.instance.form, "setting");
        Click(Location.instance.form, "friend_request_menu_item");
        Assert.True(Logged("setAutoRejectFrienshipRequests(True) => kept"));
        Click(Location.instance.form, "mailBtn");
        Click(MailForm.Form.FindWidget<MailGroupTitleWidget>(w => w.Visible && w.acceptButonVisible), "acceptButton");
        Assert.True(Logged("rejectAllFriendRequest() => 1"));

        // A second login replays Aldric's request, which the server refuses; only one message is
        // left in the counter.
        Login();
        Assert.True(Logged("friendship request of Aldric#1003 to Player#1002: refused by his auto-reject"));
        Assert.Equal("1", MailCounter());
    }
}
