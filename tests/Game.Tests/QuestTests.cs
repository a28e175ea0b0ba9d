/*
 * Drives the whole client against the game server the tests start, through clicks and cheat
 * commands, then checks what the screen shows, what the server log records and what the session's
 * player data holds. Each test logs in first. Helpers press widgets of the focused form, open the
 * elder's dialog from the actors panel and walk between map nodes. Walking waits on both the
 * client and the server log, because the two move at different speeds. One test swaps the regular
 * server for one started with an events file and stops it again in a finally block.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Gui;
using Logic;
using UnityEngine;
using Xunit;
using static GameRun;

// Quests and the actors who give them, text events, level-ups with their awards, valor medals and locked nodes, from
// the program's start through the game-server stand-in (started as the host starts it).
public class QuestTests : ServerGameTest
{
    /// <summary>
    /// Read from GameCore on every access rather than kept, so each check sees whatever session is
    /// current at that moment.
    /// </summary>
    private static LogicSession Session
    {
        get { return GameCore.getSession(); }
    }

    /// <summary>Clicks a widget of the topmost form.</summary>
    private static void Press(string theWidget)
    {
        // Only the focused form is searched, so a widget of the same name on a form underneath is
        // never pressed; a missing widget fails the test with the type name of the form that was
        // on top.
        Widget widget = Manager.Singleton.GetFocusForm().FindWidget(theWidget);
        Assert.True(widget != null, "no " + theWidget + " on " + Manager.Singleton.GetFocusForm().GetTypeName());
        GameRun.Click(widget);
    }

    private static void TalkToTheElder()
    {
        ActorsPanelWidget panel = Location.instance.form.actorsPanel;
        // Waits for the slot of actor id 1 to exist, then lets 30 more frames run before clicking;
        // the slot is looked up again for the click rather than reused from the wait.
        Assert.True(GameRunWaits.Until(() => panel.findSlotByActorId(1) != null, 10));
        GameRun.Frames(30);
        GameRun.Click(panel.findSlotByActorId(1).actorWidget.actorButton);
    }

    /// <summary>Walks to a neighbour node; the frames run faster than the server's clock, so its arrival is awaited too.</summary>
    private static void WalkTo(uint theNode)
    {
        string arrived = "setPlayerNodeId(" + theNode + ", false): arrived";
        // Arrivals are counted rather than merely searched for, because the log may already hold
        // an arrival at the same node from earlier (walking back to node 1 after the forest, for
        // example); only a count above the one taken before the click proves this walk ended.
        Func<int> arrivals = () => ServerLog().Split('\n').Count(l => l.Contains(arrived));
        int before = arrivals();
        GameRun.Click(Location.instance.getNodeGameObject(theNode).widget.FindWidget("node_name"));
        // Passes only when the server logged a new arrival and the client both stands on the node
        // and has stopped moving.
        Assert.True(GameRunWaits.Until(() => arrivals() > before && Location.instance.currentNode.uid == theNode && !Location.instance.isMoving, 20));
    }

    [Fact]
    public void TheElderOffersHisQuestsAndTakingOneAddsIt()
    {
        Login();
        TalkToTheElder();
        Assert.True(Shown("Wolves roam the Forest"));
        // answer2 declines: the refusal is logged and quest 1 never becomes active, so the elder
        // offers the same quest again.
        Press("answer2");
        Assert.True(Logged("quest 1 turned down"));
        Assert.Null(Session.playerData.getActiveQuestDesc(1));
        TalkToTheElder();
        Assert.True(Shown("Wolves roam the Forest"));
        Press("answer1");
        // Taking a quest goes through the server, so its appearance in the player data is awaited;
        // afterwards the elder has moved on to his next offer.
        Assert.True(GameRunWaits.Until(() => Session.playerData.getActiveQuestDesc(1) != null, 10));
        TalkToTheElder();
        Assert.True(Shown("Nobody has come back from the Forest"));
    }

    [Fact]
    public void TheJournalFollowsAQuestFromItsCountersToTheHistory()
    {
        Login();
        // Takes both of the elder's offers in turn, so the journal lists two active quests.
        foreach (string offer in new[] { "Wolves roam", "Nobody has come back" })
        {
            TalkToTheElder();
            Assert.True(Shown(offer));
            Press("answer1");
        }
        GameRun.Click(Location.instance.form.FindWidget("questJournalBtn"));
        Assert.True(Shown("Beat the wolves: 0 / 1"));
        ListViewWidget list = QuestJournalForm.Form.FindWidget("questList") as ListViewWidget;
        // The list's last item is the second quest taken, whose counter is for walking to the
        // Forest.
        GameRun.Click(list.GetItemsList().Last.Value);
        Assert.True(Shown("Walk to the Forest: 0 / 1"));
        Press("globalCloseBtn");

        // Reaching node 2 completes the walking quest alone; the wolves quest still waits for its
        // battle.
        WalkTo(2);
        Assert.True(GameRunWaits.Until(() => Session.playerData.getActiveQuestDesc(2).isComplete, 10));
        Assert.False(Session.playerData.getActiveQuestDesc(1).isComplete);
        WalkTo(1);
        TalkToTheElder();
        Assert.True(Shown("Well done! Here is your reward."));
        Press("answer1");
        Assert.True(Shown("Quest \"Scout the Forest\" completed."));
        // Turning the quest in brings up the level-up and then its award, and each form is closed
        // before the next one is checked.
        foreach (string reward in new[] { "You reached level 2!", "A new level!" })
        {
            Assert.True(Shown(reward));
            Press("globalCloseBtn");
        }
        Assert.True(Shown("Gold: 1 050"));
        GameRun.Click(Location.instance.form.FindWidget("questJournalBtn"));
        // A finished quest is still listed, now as history.
        GameRun.Click((QuestJournalForm.Form.FindWidget("questList") as ListViewWidget).GetItemsList().Last.Value);
        Assert.True(Shown("Finished."));
    }

    [Fact]
    public void ATextEventShowsItsActorAndTimeUntilItEnds()
    {
        string events = Path.Combine(Application.persistentDataPath, "events.xml");
        // The event lasts 25 seconds and asks for its time to be shown; the regular server is
        // stopped before one reading this file is started.
        File.WriteAllText(events, "<events><event id=\"7\" type=\"Tournament\" button=\"Ok\" seconds=\"25\" show_time=\"true\" /></events>");
        GameRun.Stop(server);
        Process eventsServer = GameRun.StartWithServer("GAME_SERVER_EVENTS", events);
        try
        {
            Login();
            Func<TextEventActorWidget> actor = () => Location.instance.form.actorsPanel.FindWidget<TextEventActorWidget>(w => true);
            // A text holding " min " and ending in " s" is the countdown, proving the actor
            // appeared with its timer.
            Assert.True(GameRunWaits.Until(() => actor() != null && GameRun.Texts().Any(t => t.EndsWith(" s") && t.Contains(" min ")), 10));
            GameRun.Frames(30);
            GameRun.Click(actor().FindWidget("actorButton"));
            Assert.True(GameRunWaits.Until(() => Manager.Singleton.FindForm(TextEventForm.TypeName) != null, 10));
            Assert.True(Shown("OK"));
            // Pressing the action button closes the form at once, without waiting on the server.
            Press("actionBtn");
            Assert.Null(Manager.Singleton.FindForm(TextEventForm.TypeName));
            // The longer wait leaves room for the event's 25 seconds to run out, after which its
            // actor leaves the panel.
            Assert.True(GameRunWaits.Until(() => actor() == null, 40));
        }
        finally
        {
            GameRun.Stop(eventsServer);
        }
    }

    [Fact]
    public void ExperienceCrossingLevelsShowsTheLevelUpAndTheAwardsThatTheDataLists()
    {
        Login();
        // 99 experience stays below the 100 that level 2 needs, so after 20 frames no level-up
        // form may be open.
        Cheat("exp 99");
        Assert.True(Logged("\"exp 99\") => exp set"));
        GameRun.Frames(20);
        Assert.Null(Manager.Singleton.FindForm(LevelUpForm.TypeName));
        // 300 crosses two levels at once, yet one level-up form names the reached level 3 with its
        // leadership bonus, followed by the award form.
        Cheat("exp 300");
        Assert.True(Shown("You reached level 3!"));
        Assert.Contains("Leadership +20", GameRun.Texts());
        Press("globalCloseBtn");
        Assert.True(Shown("A new level!"));
        // its picture, from the web server
        Assert.True(GameRunWaits.Until(() => PlayerLoop.LastFrame.Any(d => d.ToString().Contains("/itemmall/awards/award_302.png at")), 10));
        Press("globalCloseBtn");
        Assert.True(Shown("Level 3"));
        // Exactly one achievement message reaches the server for the double level jump.
        Assert.Single(ServerLog().Split('\n'), l => l.Contains("MESSAGE_TYPE_ACHIEVEMENT"));
    }

    [Fact]
    public void WonBattlesMoveTheQuestsCountersAndEarnTheNodesValorMedalOnce()
    {
        Login();
        TalkToTheElder();
        Assert.True(Shown("Wolves roam the Forest"));
        Press("answer1");
        // The log of the third win shows the arguments are node and army; this first win on node 2
        // completes the wolves quest and counts one valor victory there without a medal form.
        Cheat("win 2 1");
        Assert.True(GameRunWaits.Until(() => Session.playerData.getActiveQuestDesc(1) != null && Session.playerData.getActiveQuestDesc(1).isComplete, 10));
        Assert.True(GameRunWaits.Until(() => Session.playerData.getValorNodeVictoriesInfo(1, 2).count == 1, 10));
        Assert.Null(Manager.Singleton.FindForm("ValorMedalFormSmall"));
        // The second win shows the battle result; sharing it takes 100 gold and two swordsmen,
        // raising the gold from 1 000 to 1 100.
        Cheat("win 2 2");
        Assert.True(Shown("You receive 100 gold and the creatures you choose."));
        Assert.Contains("Forest", GameRun.Texts());
        Press("BR_share");
        Assert.True(Logged("=> 100 gold and creature 1003 x2"));
        Assert.True(Shown("Gold: 1 100"));
        // the swordsmen, whom the army has no stack of, wait in the reserve
        Assert.True(GameRunWaits.Until(() => Session.playerData.description.unitsStore.getCreatureCountByCreatureId(1003) == 2, 10));
        Cheat("win 2 0");
        Assert.True(Logged("battle won on node 2 against army 0"));
        GameRun.Frames(20);
        Assert.True(Session.playerData.isValorNode(1, 2));
        // After the third win node 2 of location 1 is a valor node, and the medal reward is logged
        // just once.
        Assert.Single(ServerLog().Split('\n'), l => l.Contains("onSetValorMedalReward"));
    }

    [Fact]
    public void ALockedNodeShowsItsKeysPriceAndItsKeyOpensTheWay()
    {
        Login();
        Widget river = Location.instance.getNodeGameObject(3).widget.FindWidget("node_name");
        Assert.NotNull(Location.instance.getNodeDisabledState(3));
        Cheat("gold 100");
        Assert.True(Shown("Gold: 100"));
        GameRun.Click(river);
        Assert.True(Shown("River is closed. Bring 3 friends into the game,"));
        Assert.Contains("Buy the key: 500", GameRun.Texts());
        Press("buyBtn");
        Assert.True(Shown("Key of the River ford: You don't have enough"));
        Press("noButton");
        Press("globalCloseBtn");
        // Asking the server directly, past the closed dialog, is refused as locked, and the node
        // stays locked.
        Session.serverLocation.tryToMoveToVertex(3);
        Assert.True(Logged("moveOnGraphError(NodeLocked)"));
        Assert.NotNull(Location.instance.getNodeDisabledState(3));

        Cheat("gold 1000");
        Assert.True(Shown("Gold: 1 000"));
        GameRun.Click(river);
        Assert.True(Shown("Buy the key: 500"));
        Press("buyBtn");
        // With 1 000 gold the 500 key is affordable; buying it unlocks the node, leaves 500 gold
        // and raises no message, and then the walk to node 3 succeeds.
        Assert.True(GameRunWaits.Until(() => Location.instance.getNodeDisabledState(3) == null, 10));
        Assert.True(Shown("Gold: 500"));
        Assert.Null(Manager.Singleton.FindForm(InfoMessageForm.TypeName));
        WalkTo(3);
    }
}
