/*
 * Opens the debug panel and then each debug form through its open_ button, exercises its controls
 * and checks the texts drawn, the music state or a drawn texture, then presses the same button to
 * close it; closing the panel closes any forms still open.
 */
using System.Linq;
using Audio;
using Gui;
using UnityEngine;
using Xunit;

// The debug forms: the debug panel opens each of them (as the host's "form" command opens the panel), and each answers its controls.
public class DebugFormsTests
{
    public DebugFormsTests()
    {
        // Start boots the program only on its first call; later test instances just run three
        // frames.
        GameRun.Start();
    }

    private static Form Toggle(Form thePanel, string theType)
    {
        // The open_ button toggles its form, so the lookup after the click returns the form once
        // it is opened, or null once it is closed.
        GameRun.Click(thePanel.FindWidget("open_" + theType));
        return Manager.Singleton.FindForm(theType);
    }

    private static void Type(Form theForm, string theEdit, string theText)
    {
        GameRun.Click(theForm.FindWidget(theEdit));
        Input.Type(theText);
        // One frame lets the typed text reach the edit.
        GameRun.Frames(1);
    }

    [Fact]
    public void ThePanelOpensEachDebugFormAndItsControlsAnswer()
    {
        Form panel = Manager.Singleton.ActivateForm(TestPanel.TypeName);
        GameRun.Frames(2);

        Form audio = Toggle(panel, TestAudioForm.TypeName);
        Type(audio, "music_edit", "music0");
        GameRun.Click(audio.FindWidget("play_music_button"));
        Assert.True(MusicManager.Singleton.IsPlaying);
        Assert.Contains("music \"music0\" is playing", GameRun.Texts());
        GameRun.Click(audio.FindWidget("stop_music_button"));
        Assert.False(MusicManager.Singleton.IsPlaying);
        Type(audio, "sound_edit", "no_such_sound");
        GameRun.Click(audio.FindWidget("play_sound_button"));
        Assert.Contains("no sound \"no_such_sound\"", GameRun.Texts());
        // A second press closes the audio form, so the lookup finds nothing.
        Assert.Null(Toggle(panel, TestAudioForm.TypeName));

        Form list = Toggle(panel, TestListViewForm.TypeName);
        GameRun.Click(list.FindWidget("add_button"));
        Assert.Contains("item 5", GameRun.Texts());
        Assert.Contains("6", GameRun.Texts());
        Toggle(panel, TestListViewForm.TypeName);

        Form chat = Toggle(panel, TestChatForm.TypeName);
        Type(chat, "edit", "hello");
        GameRun.Press(KeyCode.Return);
        GameRun.Frames(25);
        Assert.Contains("You said: hello", GameRun.Texts());
        Toggle(panel, TestChatForm.TypeName);

        Form rows = Toggle(panel, TestPanelForm.TypeName);
        GameRun.Click(rows.FindWidget("add_button"));
        Assert.Contains("row 5", GameRun.Texts());
        Toggle(panel, TestPanelForm.TypeName);

        Form particles = Toggle(panel, TestParticleEmitterForm.TypeName);
        GameRun.Click(particles.FindWidget("start_button"));
        Assert.Contains("cannot start \"prefabs/gui_effects/fx_upgrade_suc\"", GameRun.Texts());

        Form crowns = Toggle(panel, RollCrownForm_test.TypeName);
        GameRun.Click(crowns.FindWidget("btn_create"));
        GameRun.Click(crowns.FindWidget("btn_right"));
        // Up to ten seconds are allowed for the crown_upgraded texture to be drawn.
        Assert.True(GameRunWaits.Until(() => PlayerLoop.LastFrame.Any(d => d.texture != null && d.texture.name == "crown_upgraded"), 10));

        GameRun.Click(panel.FindWidget("close_button"));
        // The particle form was never toggled shut; closing the panel removes it too.
        Assert.Null(Manager.Singleton.FindForm(TestParticleEmitterForm.TypeName));
        Assert.Null(Manager.Singleton.FindForm(TestPanel.TypeName));
    }
}
