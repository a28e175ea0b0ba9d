using System.Linq;
using Gui;
using UnityEngine;
using Xunit;
using static GameRun;

// Dungeons with friends: the cave's guardians (a dungeon army of the map) ask a crew of two helpers before their
// battle: friends who answer the hero's call, or helpers hired for crystals.
public class DungeonTests : ServerGameTest
{
    [Fact]
    public void ADungeonBattleStartsOnceItsCrewIsHired()
    {
        Login();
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
        Assert.True(GameRunWaits.Until(() => (army = Location.instance.getSubNodes(s => s.info.isDungeon).Select(s => s.widget)
            .OfType<ArmyNodeWidget>().FirstOrDefault()) != null, 10));
        // the server refuses the battle without its crew
        GameCore.getSession().sendStartBattleWithArmy(army.data.armyDesc.army.armySessionId, true, false);
        Assert.True(Logged("=> onStartBattleFailed(DungeonArmyNotEnoughFriends)"));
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
        Assert.True(Logged("RES_OK: helpers for dungeon army 4 of node 5 x2 for 50 Crystal"));
        Assert.True(Shown("Helpers: 2 of 2"));
        Assert.True(Shown("Attack"));

        GameRun.Click(Manager.Singleton.FindForm(DungeonFriendsForm.TypeName).FindWidget("globalCloseBtn"));
        GameRun.Click(ArmyInfoForm.Form.getStartBattleButton());
        BattleTests.AnswerMessages();
        Assert.True(Logged("=> onStartBattle(battle 1 against army 4 of node 5)"));
        Assert.True(BattleTests.InTheArena());
    }
}
