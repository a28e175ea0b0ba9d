/*
 * Checks the program's start without a game server. Each test begins on the login screen: the
 * constructor starts the game, restarts the application and waits two frames. The tests then open
 * the license, the account dialogs and the quit prompt directly, press their buttons and check the
 * form results, the saved flags and the closed forms.
 */
using Gui;
using UnityEngine;
using Xunit;

// The program's start: loading and login screens, the EULA, the platform login, account dialogs, quitting.
public class StartupTests
{
    public StartupTests()
    {
        // No server is started here, unlike the social tests, so any authorization fails.
        GameRun.Start();
        GameCore.instance.RestartApplication(true);
        GameRun.Frames(2);
    }

    [Fact]
    public void ProgramStartsOnTheLoadingAndLoginScreens()
    {
        Assert.NotNull(Manager.Singleton.FindForm(LoadingForm.TypeName));
        Assert.NotNull(LoginForm.instance);
        Assert.Contains("Play", GameRun.Texts());
        Assert.Contains("Log in with Facebook", GameRun.Texts());
        Assert.NotNull(GameCore.getSession().itemsCollection);
    }

    [Fact]
    public void AcceptingTheEulaIsKeptAcrossStarts()
    {
        // Forcing the flag to false makes the dialog show its accept step even if an earlier run
        // accepted it.
        EulaForm.eulaRead = false;
        GameRun.Click(GameRun.Find<ButtonExWidget>(LoginForm.instance, "btnEula"));
        EulaForm eula = Manager.Singleton.FindForm(EulaForm.TypeName) as EulaForm;
        Assert.NotNull(eula);
        Assert.Contains("END-USER LICENCE AGREEMENT", GameRun.Texts());
        ButtonWidget accept = GameRun.Find<ButtonWidget>(eula, "btnClose");
        // The close button stays hidden until the checkbox is ticked.
        Assert.False(accept.Visible);

        GameRun.Click(GameRun.Find<CheckboxExWidget>(eula, "cbxAccept"));
        Assert.True(accept.Visible);
        GameRun.Click(accept);
        Assert.Null(Manager.Singleton.FindForm(EulaForm.TypeName));

        // Reloading the stored preferences checks that acceptance was saved, not only held in
        // memory.
        PlayerPrefs.Reload();
        Assert.True(EulaForm.eulaRead);
        GameCore.instance.RestartApplication(true);
        // After a restart, the dialog opens again, this time with Close only and no accept line.
        EulaForm.tryShow();
        GameRun.Frames(2);
        Assert.Contains("Close", GameRun.Texts());
        Assert.DoesNotContain("I accept the licence agreement", GameRun.Texts());
    }

    [Fact]
    public void StartGameLogsInWithThePlatformAccountAndAuthorizes()
    {
        // Clearing the name first shows that StartGame sets it from the platform account.
        Tablet.snUserName = string.Empty;
        GameRun.StartGame();
        Assert.Equal("Player", Tablet.snUserName);
        Assert.Null(LoginForm.instance);
        Assert.Equal(SocialNetworkApi.SocialNetworkId.SocialNetworkDalvetra, GameCore.getSocialNetworkApi().GetSocialNetworkId());
        // no game server here: the authorization fails as with a dead server, and the program says so
        Assert.True(GameRunWaits.Until(() => Manager.Singleton.FindForm(DisconnectDialogForm.TypeName) != null, 20));
        Assert.Contains("The game server did not let you in. Try again later.", GameRun.Texts());
    }

    [Fact]
    public void FacebookAccountDialogsAnswer()
    {
        FBSureAccountForm.FormResults? result = null;
        FBSureAccountForm sure = FBSureAccountForm.show("Bob", "7", f => result = f.FormResult);
        GameRun.Frames(2);
        GameRun.Click(GameRun.Find<ButtonWidget>(sure, "btnOk"));
        Assert.Equal(FBSureAccountForm.FormResults.Ok, result);
        Assert.Null(Manager.Singleton.FindForm(FBSureAccountForm.TypeName));

        FBSelectAccountForm.FormResults? selected = null;
        FBSelectAccountForm select = FBSelectAccountForm.show(f => selected = f.FormResult);
        GameRun.Frames(2);
        GameRun.Click(GameRun.Find<ButtonWidget>(select, "btnLocal"));
        // Choosing the local account only opens the confirmation; the result is set after Ok.
        Assert.Null(selected);
        sure = Manager.Singleton.FindForm(FBSureAccountForm.TypeName) as FBSureAccountForm;
        GameRun.Click(GameRun.Find<ButtonWidget>(sure, "btnOk"));
        Assert.Equal(FBSelectAccountForm.FormResults.Local, selected);
        Assert.Null(Manager.Singleton.FindForm(FBSelectAccountForm.TypeName));

        bool migrated = false;
        MigrationForm migration = MigrationForm.show(MigrationForm.ControlType.Select);
        migration.btnLeftCallback = () => migrated = true;
        migration.SetLeftUserData("Bob", "7");
        GameRun.Frames(2);
        GameRun.Click(migration.btnLeft);
        // The migration's left button also goes through the confirmation before its callback runs.
        GameRun.Click(GameRun.Find<ButtonWidget>(Manager.Singleton.FindForm(FBSureAccountForm.TypeName), "btnOk"));
        Assert.True(migrated);
        Assert.Null(Manager.Singleton.FindForm(MigrationForm.tMigrationSelect));

        FBActivateForm activate = FBActivateForm.show(null);
        GameRun.Frames(2);
        GameRun.Click(GameRun.Find<ButtonWidget>(activate, "btnNo"));
        Assert.Equal(FBActivateForm.FormResults.No, activate.FormResult);
        Assert.Null(Manager.Singleton.FindForm(FBActivateForm.TypeName));
    }

    [Fact]
    public void QuittingAStartedGameAsksFirst()
    {
        // The quit prompt appears only when the game is marked started; the flag is set back to
        // false at the end.
        GameCore.isGameStarted = true;
        Application.Quit();
        // Quit is held back until the player answers yes.
        Assert.False(Application.quitRequested);
        InfoMessageForm ask = Manager.Singleton.FindForm(InfoMessageForm.TypeName) as InfoMessageForm;
        Assert.NotNull(ask);
        GameRun.Frames(2);
        Assert.Contains("Do you really want to leave the game?", GameRun.Texts());
        GameRun.Click(GameRun.Find<ButtonExWidget>(ask, "yesButton"));
        Assert.True(Application.quitRequested);
        GameCore.isGameStarted = false;
    }
}
