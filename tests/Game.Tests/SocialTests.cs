using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Gui;
using UnityEngine;
using Xunit;

// Friends, invites, gifts, mail, chat and the server's stored events: from login through the server stand-in, whose
// settings (GAME_SERVER_EVENTS) name what the other players do.
public class SocialTests : IDisposable
{
    // the Dalvetra bridge reads its settings from the process environment
    [DllImport("libc")]
    private static extern int setenv(string theName, string theValue, int theOverwrite);

    private Process _server;

    public SocialTests()
    {
        GameRun.Start();
        GameCore.instance.RestartApplication(true);
        GameRun.Frames(2);
    }

    public void Dispose()
    {
        GameCore.instance.RestartApplication(true);
        _server.Kill();
        _server.WaitForExit();
        Environment.SetEnvironmentVariable("GAME_SERVER_EVENTS", null);
        setenv("DALVETRA_FRIENDS", string.Empty, 1);
    }

    /// <summary>Starts the server with the other players' events, logs in and closes the message boxes.</summary>
    private void Play(string theEvents)
    {
        Environment.SetEnvironmentVariable("GAME_SERVER_EVENTS", theEvents);
        _server = Program.StartServer();
        Login();
    }

    private static void Login()
    {
        GameRun.Click(GameRun.Find<ButtonExWidget>(LoginForm.instance, "btnStartGame"));
        Assert.True(GameRunWaits.Until(() => Location.instance != null && Location.instance.form != null && Logged("getChatClient =>"), 20));
        while (GameRunWaits.Until(() => Manager.Singleton.FindForm(InfoMessageForm.TypeName) != null, 2))
        {
            GameRun.Click(Manager.Singleton.FindForm(InfoMessageForm.TypeName).FindWidget("closeButton"));
        }
    }

    private static string ServerLog()
    {
        using (FileStream f = new FileStream(Path.Combine(Application.persistentDataPath, "server.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        using (StreamReader r = new StreamReader(f))
        {
            return r.ReadToEnd();
        }
    }

    private static bool Logged(string theText)
    {
        return GameRunWaits.Until(() => ServerLog().Contains(theText), 10);
    }

    private static bool Shown(string theText)
    {
        return GameRunWaits.Until(() => GameRun.Texts().Any(t => t.Contains(theText)), 10);
    }

    private static void Click(Widget theWidget, string theChild)
    {
        GameRun.Click(theWidget.FindWidget(theChild));
    }

    private static string MailCounter()
    {
        return ((RichTextWidget)Location.instance.form.FindWidget("messagesCount")).Text;
    }

    [Fact]
    public void MailListsEachKindOfMessageAndItsButtonsDoWhatTheySay()
    {
        Play("friend_request:Aldric;castle_attack:Aldric:won:100;collection:Brenna:10");
        Assert.True(GameRunWaits.Until(() => MailCounter() == "4", 10));
        Click(Location.instance.form, "mailBtn");
        Assert.True(Shown("Aldric wants to be your friend."));
        string[] texts = GameRun.Texts();
        Assert.Contains("Aldric attacked your castle and won. Gold:", texts);
        Assert.Contains("Royal Courier sent you a gift:", texts);
        Assert.Contains(texts, t => t.StartsWith("Brenna sent you"));

        Click(MailForm.Form.FindWidget<FriendshipMessageWidget>(), "acceptButton");
        Assert.True(Logged("acceptFriendRequest(1003) => 1"));
        Click(MailForm.Form.FindWidget<CollectionMessageWidget>(), "sendButton");
        Assert.True(Logged("sendGiftToPlayer(1004) => AllOk"));
        Click(MailForm.Form.FindWidget<MailGroupTitleWidget>(), "acceptButton");
        Assert.DoesNotContain("Aldric attacked your castle and won. Gold:", GameRun.Texts());

        Click(MailForm.Form, "closeBtn2");
        Assert.Null(MailForm.Form);
        Assert.Equal("1", MailCounter());
    }
    private static void Hover(Widget theWidget)
    {
        Geom2d.Rect r = theWidget.WorldRect;
        Input.SetMouse(r.X + r.Width / 2, r.Y + r.Height / 2);
        GameRun.Frames(3);
    }

    private static FriendItemWidget FriendInBar(string theName)
    {
        FriendItemWidget found = null;
        GameRunWaits.Until(() => (found = Location.instance.form.friendsPanel.FindWidget<FriendItemWidget>(
            w => w.Visible && w._item != null && w._item.mName == theName)) != null, 10);
        return found;
    }

    [Fact]
    public void GiftsFromAnyoneAreAcceptedIntoTheBagAndAFriendGetsOneADay()
    {
        Play("gift:Brenna;friend_request:Aldric");
        Click(Location.instance.form, "mailBtn");
        // Brenna is not a friend: the server gives her name
        Assert.True(Shown("Brenna sent you a gift:"));
        Click(MailForm.Form.FindWidget<GiftMessageWidget>(), "acceptButton");
        Assert.True(Logged("=> 1 gift(s) put in the bag"));
        Click(MailForm.Form.FindWidget<MailGroupTitleWidget>(w => w.Visible && w.acceptButonVisible && ((RichTextWidget)w.FindWidget("title")).Text.StartsWith("Gifts")), "acceptButton");
        Assert.True(Logged("acceptGiftFromPlayer(18446744073709551615, 4294967295) => 1 gift(s) put in the bag"));
        Click(MailForm.Form.FindWidget<FriendshipMessageWidget>(), "acceptButton");
        Click(MailForm.Form, "closeBtn2");

        FriendItemWidget aldric = FriendInBar("Aldric");
        Hover(aldric);
        Click(aldric, "btn_right");
        Assert.True(Logged("sendGiftToPlayer(1004) => AllOk"));
        Assert.True(GameRunWaits.Until(() => aldric.hasGift && !aldric.FindWidget("btn_right").Enabled, 10));
    }
    [Fact]
    public void FriendsBarShowsPlatformAndGameFriendsPagesAndRemovesAFriend()
    {
        // Ann..Eve play (the events make them players of the server), Nobody doesn't
        setenv("DALVETRA_FRIENDS", "1003:Ann,1004:Bob,1005:Cid,1006:Dan,1007:Eve,9:Nobody", 1);
        Play("gift:Ann;gift:Bob;gift:Cid;gift:Dan;gift:Eve;friend_request:Aldric");
        Click(Location.instance.form, "mailBtn");
        Click(MailForm.Form.FindWidget<FriendshipMessageWidget>(), "acceptButton");
        Click(MailForm.Form, "closeBtn2");

        FriendsWidget bar = Location.instance.form.friendsPanel;
        Assert.True(GameRunWaits.Until(() => bar.FindWidgets<FriendItemWidget>().Count(w => w.state == FriendItemWidget.State.Normal) == 5, 10));
        string[] texts = GameRun.Texts();
        Assert.Contains("Player", texts);
        Assert.Contains("Level 1", texts);
        Assert.Contains("Level 1,", texts);
        Assert.DoesNotContain("Nobody", texts);
        // seven friends (the player first), five places: the arrows page
        Click(bar, "right_5");
        Assert.DoesNotContain("Player", GameRun.Texts());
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
        GameRun.Click(Manager.Singleton.FindForm(InfoMessageForm.TypeName).FindWidget("yesButton"));
        Assert.True(Logged("removeInGameFriend(1008) => 1"));
        Assert.True(GameRunWaits.Until(() => !GameRun.Texts().Contains("Aldric"), 10));
    }
    private static void Type(string theText)
    {
        Input.Type(theText);
        GameRun.Frames(1);
        GameRun.Press(KeyCode.Return);
    }

    [Fact]
    public void ChatShowsTheServersLinesInTheirChannelsOpensAPrivateOneAndAGameMasterMutes()
    {
        Play("chat:Aldric:Hello all;private_chat:Brenna:Psst");
        ChatWidget chat = Location.instance.form.chatWidget;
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
        Assert.DoesNotContain("/gm 10", GameRun.Texts());

        ChatMessageWidget line = chat.FindWidget<ChatMessageWidget>(w => w.ChatItem.Nick == "Aldric");
        Hover(line.FindWidget("mouseHunter"));
        Click(line, "privateMessageButton");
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
        Assert.True(Logged("changeGag(1003, \"Aldric\", True, 3600) => muted"));
        Assert.True(BanChatForm.isBanned(1003));
    }
}
