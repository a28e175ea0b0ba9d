using System.Linq;
using Gui;
using UnityEngine;
using Xunit;
using static GameRun;

// A new hero is led through the tutorial's first steps on the map (data/tutorials.xml); the parts he has done stay done.
public class TutorialTests : ServerGameTest
{
    public TutorialTests()
        : base("GAME_SERVER_TUTORIAL", "on")
    {
    }

    private static Form Shown(string theForm, string theText)
    {
        // The expected text is the failure message, so a timeout names the step that never showed.
        Assert.True(GameRunWaits.Until(() => Manager.Singleton.FindForm(theForm) != null && GameRun.Texts().Contains(theText), 20), theText);
        return Manager.Singleton.FindForm(theForm);
    }

    [Fact]
    public void ANewHeroIsLedThroughTheFirstStepsAndTheDoneStepsStayDone()
    {
        StartGame();
        Form welcome = Shown(TutorialBigForm.TypeName, "Welcome, hero!");
        Form map = Manager.Singleton.FindForm("AdventurePanel");
        // The mail panel stays hidden until The Forest's step.
        Assert.False(map.FindWidget("mailPanel").Visible);
        GameRun.Click(Shown(InfoMessageForm.TypeName, "Information").FindWidget("closeButton"));
        GameRun.Click(welcome.FindWidget("btnOk"));
        GameRun.Click(Shown(TutorialDescriptionForm.TypeName, "Your hero").FindWidget("ok_button"));

        // the hint lets through only the button it points at
        Shown(TutorialToolTipForm.TypeName, "Settings");
        // The hint draws an arrow texture in the last frame.
        Assert.Contains("arrow", PlayerLoop.LastFrame.Where(d => d.texture != null).Select(d => d.texture.name));
        GameRun.Click(map.FindWidget("questJournalBtn"));
        // A click on another button leaves the hint in place.
        Assert.NotNull(Manager.Singleton.FindForm(TutorialToolTipForm.TypeName));
        GameRun.Click(map.FindWidget("setting"));
        Assert.True(map.FindWidget("settingPanel").Visible);
        GameRun.Click(Shown(TutorialDescriptionForm.TypeName, "To the Forest").FindWidget("ok_button"));
        Assert.False(TutorialManager.Singleton.Started);
        // This part's end is committed to the server.
        Assert.True(Logged("CustomSettings.commit(Tutorial_Start=1)"));

        GameRun.Click(map.FindWidget("setting"));
        GameRun.Click(Location.instance.getNodeGameObject(2).widget.FindWidget("node_name"));
        // The gift's box is withheld while the tutorial runs.
        Assert.DoesNotContain("You received a gift from Royal Courier.", GameRun.Texts());
        GameRun.Click(Shown(TutorialDescriptionForm.TypeName, "The Forest").FindWidget("ok_button"));
        Assert.True(map.FindWidget("mailPanel").Visible);
        // the mail's news waits for the tutorial's end
        GameRun.Click(Shown(InfoMessageForm.TypeName, "You received a gift from Royal Courier.").FindWidget("closeButton"));

        // the friend of the tutorial battle: kept by the server, in the hero's next description
        GameCore.getSession().serverLocation.setTutorialFriendData("Ann", "Lee", "http://127.0.0.1:9/ann.png", 1);
        Assert.True(GameRunWaits.Until(() => GameCore.getSession().playerData.description.tutorialFriendData.isInit, 10));

        // the same hero again: the server gives back the flags of the parts done
        Assert.True(Logged("Tutorial_FinalPart=1"));
        GameCore.instance.RestartApplication(true);
        GameRun.Frames(2);
        StartGame();
        Assert.True(GameRunWaits.Until(() => Location.instance != null && Manager.Singleton.FindForm("AdventurePanel") != null, 20));
        // Twenty frames give the tutorial a chance to show before its absence is checked.
        GameRun.Frames(20);
        Assert.Null(Manager.Singleton.FindForm(TutorialBigForm.TypeName));
        Assert.True(Manager.Singleton.FindForm("AdventurePanel").FindWidget("mailPanel").Visible);

        // the end award's Share asks to connect Facebook, then the army's hint shows: the box is answered first
        FBActivateForm.show(null);
        TutorialManager.Singleton.Show(TutorialPart.Quest_Army);
        Shown(TutorialToolTipForm.TypeName, "Your army");
        GameRun.Click(Manager.Singleton.FindForm(FBActivateForm.TypeName).FindWidget("btnNo"));
        Assert.Null(Manager.Singleton.FindForm(FBActivateForm.TypeName));
        GameRun.Click(Manager.Singleton.FindForm("AdventurePanel").FindWidget("armyManagerBtn"));
        Assert.True(GameRunWaits.Until(() => Manager.Singleton.FindForm(ArmyManagerForm.TypeName) != null, 10));
    }
}
