/*
 * Opens the map's settings menu and works each switch: music and sound mute, friendship request
 * rejection, and full screen by hotkey. After each switch it checks the effect and, after
 * reloading PlayerPrefs, that the value was kept. Dispose puts sound, music and the window size
 * back, because prefs outlive the test.
 */
using System.Linq;
using Audio;
using Gui;
using UnityEngine;
using Xunit;
using static GameRun;

// The "..." button's settings on the map: each switch changes what it names and is kept in the player's prefs.
public class SettingsTests : ServerGameTest
{
    /// <summary>
    /// Runs the base teardown first, then clears both mutes and restores a 1280 × 800 window, since
    /// the test leaves the sound muted and the window at 1024 × 768 in the kept prefs.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
        GameSettings.SetBoolOption(GameSettings.Options.MUSIC_MUTE, false);
        GameSettings.SetBoolOption(GameSettings.Options.SOUND_MUTE, false);
        Screen.SetResolution(1280, 800, false);
    }

    private static bool Kept(string theKey, int theValue)
    {
        // Reloading reads the prefs back from storage, so a value only set in memory doesn't pass;
        // a missing key reads as -1, which matches no expected value.
        PlayerPrefs.Reload();
        return PlayerPrefs.GetInt(theKey, -1) == theValue;
    }

    [Fact]
    public void EachSwitchChangesWhatItNamesAndIsKept()
    {
        Login();
        Form map = Manager.Singleton.FindForm("AdventurePanel");
        GameRun.Click(map.FindWidget("setting"));
        Assert.Contains("Friendship requests", GameRun.Texts());
        Assert.True(MusicManager.Singleton.IsPlaying);

        GameRun.Click(map.FindWidget("music_menu_item"));
        Assert.True(MusicManager.Singleton.Mute);
        Assert.True(Kept("MUSIC_MUTE", 1));
        GameRun.Press(KeyCode.M);
        Assert.False(MusicManager.Singleton.Mute);

        Widget sound = map.FindWidget("sound_menu_item");
        GameRun.Click(sound);
        Assert.True(Kept("SOUND_MUTE", 1));
        // Moving the mouse away for a frame and then over the switch makes the hover start anew;
        // the 12 frames let its hint appear.
        Input.SetMouse(0, 0);
        GameRun.Frames(1);
        Input.SetMouse(sound.WorldRect.X + 4, sound.WorldRect.Y + 4);
        GameRun.Frames(12);
        Assert.Contains("Sounds are off: turn them on (H)", GameRun.Texts());
        // the switch shows what the server does: a new hero's requests are welcome
        CheckboxWidget requests = (CheckboxWidget)map.FindWidget("friend_request_menu_item");
        Assert.False(requests.Checked);
        GameRun.Click(requests);
        Assert.True(Logged("setAutoRejectFrienshipRequests(True)"));
        // locked until the server's answer (the hero's description) comes
        Assert.True(GameRunWaits.Until(() => requests.Enabled && requests.Checked, 10));
        GameRun.Click(requests);
        Assert.True(Logged("setAutoRejectFrienshipRequests(False)"));

        GameRun.Click(map.FindWidget("setting"));
        Assert.DoesNotContain("Friendship requests", GameRun.Texts());
        // With the sound muted, the button-click audio source is muted too.
        Assert.Contains(Resources.FindObjectsOfTypeAll(typeof(AudioSource)).Cast<AudioSource>(), s => s.clip.name == "button_click" && s.mute);

        GameRun.Press(KeyCode.F);
        Assert.True(Screen.fullScreen);
        GameRun.Press(KeyCode.F);
        // A second F leaves full screen for a 1024 × 768 window, kept in prefs as not full screen
        // with width 1024.
        Assert.Equal(new[] { 1024, 768, 0 }, new[] { Screen.width, Screen.height, Screen.fullScreen ? 1 : 0 });
        Assert.True(Kept("FULL_SCREEN", 0) && Kept("Screenmanager Resolution Width", 1024));
        // in the window the map's buttons and bars are on the screen, and they answer
        GameRun.Frames(2);
        GameRun.Click(map.FindWidget("setting"));
        Assert.Contains("Friendship requests", GameRun.Texts());
        foreach (string name in new[] { "settingPanel", "premiumShopBtn", "clanBtn", "duelBtn", "patrolBtn", "raidBtn", "mailBtn",
            "bagBtn", "armyManagerBtn", "spellbookBtn", "questJournalBtn", "workshopBtn", "FriendsPanel" })
        {
            Geom2d.Rect r = map.FindWidget(name).WorldRect;
            // Every map button and bar must lie entirely inside the 1024 × 768 window.
            Assert.True(r.X >= 0 && r.Y >= 0 && r.X + r.Width <= 1024 && r.Y + r.Height <= 768, name + " at " + r);
        }
    }
}
