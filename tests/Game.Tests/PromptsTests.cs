/*
 * Drives each prompt through the running game in one test: the raid help page lays out and closes,
 * the blocker swallows a panel's clicks until it is closed, the app-rating prompt closes itself
 * after some frames, the rate prompt's never button is stored, and a failed captcha picture sends
 * the game back to login. Each step opens the form the way its caller does and checks the shown
 * texts or the forms the manager holds.
 */
using System.Linq;
using Gui;
using UnityEngine;
using Xunit;

// The help pages, rating prompts, captcha and input blocker, each opened as its caller opens it.
public class PromptsTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets a freshly started game.
    /// </summary>
    public PromptsTests()
    {
        GameRun.Start();
    }

    [Fact]
    public void EachPromptOpensAsItsCallerOpensItAndAnswers()
    {
        HelpRaidForm help = HelpRaidForm.Show();
        GameRun.Frames(3);
        Widget text1 = help.FindWidget("text1"), text2 = help.FindWidget("text2");
        Assert.Contains("Raids", GameRun.Texts());
        // text1 must be taller than one line of 24, and text2 must start at or below text1's
        // bottom, so the two texts don't overlap.
        Assert.True(text1.Height > 24 && text2.Y >= text1.Y + text1.Height);
        GameRun.Click(help.FindWidget("globalCloseBtn"));
        Assert.Null(Manager.Singleton.FindForm(HelpRaidForm.TypeName));

        Form panel = Manager.Singleton.ActivateForm(TestPanel.TypeName);
        BlockerForm.Show();
        GameRun.Frames(2);
        GameRun.Click(panel.FindWidget("close_button"));
        // The panel stays open because the blocker took the click.
        Assert.NotNull(Manager.Singleton.FindForm(TestPanel.TypeName));
        BlockerForm.Close();
        GameRun.Click(panel.FindWidget("close_button"));
        Assert.Null(Manager.Singleton.FindForm(TestPanel.TypeName));

        AvocadoAppRatingForm.showFor(1);
        GameRun.Frames(2);
        Assert.Contains("Do you like the game? Rate it in the store!", GameRun.Texts());
        // With no click, the prompt closes itself within these further frames.
        GameRun.Frames(22);
        Assert.Null(Manager.Singleton.FindForm(AvocadoAppRatingForm.TypeName));

        Form rate = Manager.Singleton.ActivateForm(RateusMessageForm.TypeName);
        GameRun.Frames(2);
        GameRun.Click(rate.FindWidget("neverButton"));
        Assert.Equal(RateusMessageForm.RateStatus.SET_NEVER, RateusMessageForm.rateStatus);
        Assert.Equal("true", PlayerPrefs.GetString("rate_setnever"));

        // the guest login's auth answer asks for a captcha whose picture can't be had: the game starts again
        Object.FindObjectOfType<SocialNetworkGuestApi>().OnAuthCallback(
            "{\"error\":\"captcha_needed\",\"captcha_url\":\"http://127.0.0.1:9/captcha.png\",\"kbl_secure\":\"s\",\"instance\":{}}", null);
        Assert.True(GameRunWaits.Until(() => GameRun.Texts().Contains("No picture"), 10));
        Assert.Contains("Type the letters of the picture:", GameRun.Texts());
        GameRun.Click(Manager.Singleton.FindForm(InfoMessageForm.TypeName).FindWidget("closeButton"));
        Assert.True(GameRunWaits.Until(() => LoginForm.instance != null && Manager.Singleton.FindForm(CaptchaForm.TypeName) == null, 10));
    }
}
