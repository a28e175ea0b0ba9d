using System.Collections.Generic;
using System.Linq;
using Gui;
using SharedTypes;
using UnityEngine;
using Xunit;
using static GameRun;

// Dungeons with friends: the cave's guardians (a dungeon army of the map) ask a crew of two helpers before their
// battle: friends who answer the hero's call, or helpers hired for crystals. Aldric (another player) calls the hero.
public class DungeonTests : ServerGameTest
{
    /// <summary>
    /// The server starts with a call for help from Aldric among its player events.
    /// </summary>
    public DungeonTests()
        : base("GAME_SERVER_PLAYER_EVENTS", "dungeon_request:Aldric")
    {
    }

    /// <summary>
    /// The user is set back to Player, id 1, after the server stops, because the first test logs in
    /// as Aldric.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
        SocialTests.setenv("DALVETRA_USER_NAME", "Player", 1);
        SocialTests.setenv("DALVETRA_USER_ID", "1", 1);
    }

    [Fact]
    public void AFriendsCallForHelpAnsweredInTheMailPutsTheHeroInHisCrew()
    {
        Login();
        GameRun.Click(Location.instance.form.FindWidget("mailBtn"));
        Assert.True(Shown("Aldric calls you to help against Cave"));
        GameRun.Click(MailForm.Form.FindWidget<DungeonMessageWidget>().FindWidget("acceptButton"));
        // The request's second number varies between runs, hence the pattern.
        Assert.True(LoggedMatch(@"acceptDungeonRequest\(1003, \d+\) => True").Success);
        // Aldric is offline, so the server keeps the acceptance for his next login.
        Assert.True(Logged("Aldric#1003 is offline: MESSAGE_TYPE_DUNGEON_ACCEPT(HeroDungeonRequest) kept for him"));
        Assert.True(Shown("No calls for help"));

        // Aldric comes into the game: the hero is one of his crew
        SocialTests.Login("Aldric", "1003");
        // Dungeon army 4 of node 5 now has 1 of its 2 helpers.
        Assert.True(Logged("[Aldric#1003] -> OnSetDungeons([5:4 1/2]"));
        GameRun.Click(Location.instance.form.FindWidget("mailBtn"));
        Assert.True(Shown("Player came to help against Cave guardians at"));
        Assert.DoesNotContain("Aldric calls you to help against Cave", GameRun.Texts());
    }

    [Fact]
    public void ADungeonIsFoughtOnceItsCrewIsHiredAndItsWinIsTheDungeonDone()
    {
        Login();
        // an army stronger than the guardians: swordsmen and knights of the reserve in the stacks of their tiers
        Cheat("level 5");
        // The cheats put the creatures in the reserve before the stacks below take them.
        Cheat("creature 1003 18");
        Cheat("creature 1004 6");
        // The empty description keeps the fourth slot empty, so 1004x6 lands in the fifth.
        GameCore.getSession().sendUpdateArmyStacks(new List<StackDescription> { new StackDescription(1001, 20),
            new StackDescription(1002, 10), new StackDescription(1003, 18), new StackDescription(), new StackDescription(1004, 6) }, true);
        // The logged list ends with 1004x6 only if the whole list was taken.
        Assert.True(Logged("1004x6], True) => taken"));
        // The nodes are walked in order, and each arrival and stop is awaited before the next
        // click.
        foreach (uint node in new uint[] { 2, 4, 5 })
        {
            if (node == 4)
            {
                // the map is dragged to show the ruins and the cave, beyond the forest
                GameRun.Drag(new Geom2d.Vector(700, 400), new Geom2d.Vector(500, 300));
                GameRun.Frames(20);
            }
            GameRun.Click(Location.instance.getNodeGameObject(node).widget.FindWidget("node_name"));
            Assert.True(Logged("setPlayerNodeId(" + node + ", false): arrived"));
            Assert.True(GameRunWaits.Until(() => !Location.instance.isMoving, 5));
        }
        ArmyNodeWidget army = null;
        // The lambda stores the dungeon's army widget; the wait ends when one exists or after 10
        // s.
        Assert.True(GameRunWaits.Until(() => (army = Location.instance.getSubNodes(s => s.info.isDungeon).Select(s => s.widget)
            .OfType<ArmyNodeWidget>().FirstOrDefault()) != null, 10));
        // the server refuses the battle without its crew
        GameCore.getSession().sendStartBattleWithArmy(army.data.armyDesc.army.armySessionId, true, false);
        Assert.True(Logged("=> onStartBattleFailed(DungeonArmyNotEnoughFriends)"));
        // The next attempt must wait until the session stops waiting for the refused start.
        Assert.True(GameRunWaits.Until(() => !GameCore.getSession().waitingForStartBattle, 5));
        CloseMessages();

        GameRun.Click(army.getArmyButton());
        Assert.True(GameRunWaits.Until(() => ArmyInfoForm.Form != null, 5));
        BattleTests.AnswerMessages();
        GameRun.Click(ArmyInfoForm.Form.getStartBattleButton());
        Assert.True(Shown("Helpers: 0 of 2"));
        GameRun.Click(Manager.Singleton.FindForm(DungeonFriendsForm.TypeName).FindWidget("buyBtn"));
        Assert.True(Shown("Buy it for crystals?"));
        GameRun.Click(Manager.Singleton.FindForm(InfoMessageForm.TypeName).FindWidget("yesButton"));
        // 2 helpers cost 50 crystals in all.
        Assert.True(Logged("RES_OK: helpers for dungeon army 4 of node 5 x2 for 50 Crystal"));
        Assert.True(Shown("Helpers: 2 of 2"));
        Assert.True(Shown("Attack"));

        // The friends form is closed so the start button of the army form can be clicked.
        GameRun.Click(Manager.Singleton.FindForm(DungeonFriendsForm.TypeName).FindWidget("globalCloseBtn"));
        GameRun.Click(ArmyInfoForm.Form.getStartBattleButton());
        BattleTests.AnswerMessages();
        Assert.True(Logged("=> onStartBattle(battle 1 against army 4 of node 5)"));
        Assert.True(BattleTests.InTheArena());

        BattleTests.FightToTheEnd();
        Assert.True(LoggedMatch(@"battleFinish\(battle 1, WinHero, round \d+, exp \d+, gold \d+, items \[12x1\]\)").Success);
        Assert.True(Logged("-> onPopStoredEvents([MESSAGE_TYPE_DUNGEON_COMPLETE(HeroDungeonSimpleInfo)])"));
        // The dungeon's count drops to 0/2 before the battle's finish is logged.
        Assert.True(LoggedMatch(@"OnSetDungeons\(\[5:4 0/2\], 0 friends called\)\s+\S+ \S+ -> battleFinish").Success);
        Assert.True(Shown("Victory!"));
        // the client's dungeon is done: no helpers left in it
        Logic.DungeonManager dungeons = GameCore.getSession().playerData.dungeonManager;
        // Either the dungeon is gone from the client or it has no accepted helpers; both count as
        // done.
        Assert.True(GameRunWaits.Until(() => dungeons.getDungeonInfo(5, 4) == null || dungeons.getDungeonInfo(5, 4).getAcceptedRequests() == 0, 10));
    }
}
