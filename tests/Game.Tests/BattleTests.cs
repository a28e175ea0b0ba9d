using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using Battle1;
using BattleClientProtocol;
using Gui;
using UnityEngine;
using Units;
using Xunit;
using static GameRun;

// A battle with an army of the map, through the game-server stand-in (started as the host starts it): the node's
// army and the start, the turns on the arena by the battle rules, the result and the way back to the map.
public class BattleTests : ServerGameTest
{
    /// <summary>Answers the message boxes: yes to the warning before a battle, no (or OK) to the others.</summary>
    internal static void AnswerMessages()
    {
        while (GameRunWaits.Until(() => Manager.Singleton.FindForm(InfoMessageForm.TypeName) != null, 2))
        {
            Form box = Manager.Singleton.FindForm(InfoMessageForm.TypeName);
            string name = GameRun.Texts().Any(t => t.Contains("lost heart")) ? "yesButton" : box.FindWidget("noButton").Visible ? "noButton" : "closeButton";
            GameRun.Click(box.FindWidget(name));
        }
    }

    /// <summary>Walks to the forest and opens one of its armies (1: the wolves, 2: the goblins).</summary>
    internal static void OpenForestArmy(uint theArmyId)
    {
        GameRun.Click(Location.instance.getNodeGameObject(2).widget.FindWidget("node_name"));
        Assert.True(GameRunWaits.Until(() => Location.instance.currentNode.uid == 2 && !Location.instance.isMoving, 20));
        ArmyNodeWidget army = null;
        Assert.True(GameRunWaits.Until(() => (army = Location.instance.getSubNodes(null).Select(s => s.widget).OfType<ArmyNodeWidget>()
            .FirstOrDefault(w => w.data.armyId == theArmyId)) != null, 10));
        // the two armies overlap: the wolves' button shows at its lower right, the goblins' at its upper left
        Geom2d.Rect r = army.getArmyButton().WorldRect;
        Input.SetMouse(theArmyId == 1 ? r.X + r.Width - 8 : r.X + 8, theArmyId == 1 ? r.Y + r.Height - 8 : r.Y + 8);
        GameRun.Frames(1);
        Input.SetKey(KeyCode.Mouse0, true);
        GameRun.Frames(1);
        Input.SetKey(KeyCode.Mouse0, false);
        GameRun.Frames(4);
        Assert.True(GameRunWaits.Until(() => ArmyInfoForm.Form != null, 5));
        AnswerMessages();
    }

    private static void Attack()
    {
        GameRun.Click(ArmyInfoForm.Form.getStartBattleButton());
        AnswerMessages();
        Assert.True(InTheArena());
    }

    /// <summary>Waits for the camera's flight over the arena, which blocks the mouse, until the hero's turn has come.</summary>
    internal static bool InTheArena()
    {
        return GameRunWaits.Until(() => GameCore.getSession().arena != null && GameRun.Texts().Contains("Your turn")
            && Manager.Singleton.FindForm(BlockerForm.TypeName) == null, 30);
    }

    /// <summary>Each stack of the hero whose turn it is strikes the nearest enemy (or waits while it is out of its reach), to the battle's end.</summary>
    internal static void FightToTheEnd()
    {
        Arena arena = GameCore.getSession().arena;
        for (int turn = 0; turn < 40 && !Logged("battleFinish", 0); turn++)
        {
            GameRunWaits.Until(() => Logged("battleFinish", 0) || GameRun.Texts().Contains("Your turn")
                && arena.bl.roundSystem.currMover.stack.id < 100 && arena.selectedUnit.canInteraction, 20);
            UnitStackBase mover = arena.bl.roundSystem.currMover.stack;
            UnitStackBase target = arena.bl.stackContainer.findAll(s => s.id > 100 && !s.isDead)
                .OrderBy(s => arena.bl.arenaBoardBase.getDistance(mover.cell, s.cell)).FirstOrDefault();
            if (Logged("battleFinish", 0) || target == null)
            {
                break;
            }
            if (mover.id > 100)
            {
                continue;
            }
            int steps = Count("nextStep(");
            // above the cell's middle: a moved attack comes from the side of the cell that is clicked
            Vector3 at = arena.arenaCamera.WorldToScreenPoint(target.cell.clientPos);
            Geom2d.Vector point = new Geom2d.Vector((int)at.x, (int)(Screen.height - at.y) - 15);
            Input.SetMouse(0, 0);
            GameRun.Frames(1);
            GameRun.Drag(point, point);
            // out of its reach: it waits to the end of the round, or defends when it has waited already
            foreach (string button in new[] { "skip", "shield" })
            {
                if (!GameRunWaits.Until(() => Count("nextStep(") > steps || Logged("battleFinish", 0), 3))
                {
                    GameRun.Click(arena.arenaForm.FindWidget(button));
                }
            }
        }
    }

    private static int Count(string theText)
    {
        return ServerLog().Split(new[] { theText }, StringSplitOptions.None).Length;
    }

    private static Arena Arena
    {
        get { return GameCore.getSession().arena; }
    }

    private static UnitStackBase Stack(uint theId)
    {
        return Arena.bl.stackContainer.getStackById(theId);
    }

    /// <summary>The cell of a stack as the host's cell command names it (column, row).</summary>
    private static void ClickStack(uint theId)
    {
        int cell = Stack(theId).cell.id;
        Program.ClickCell(cell % 9, cell / 9);
    }

    private static DamageCalc.Result Forecast(uint theSource, uint theAbility, uint theTarget)
    {
        UnitStackBase source = Stack(theSource);
        return DamageCalc.compute(source.unitBase.getAbilityById(theAbility), source, Stack(theTarget), 1f, Arena.bl);
    }

    [Fact]
    public void ANodesArmyShowsItsStacksAndAttackingItLoadsTheArena()
    {
        Login();
        OpenForestArmy(1);
        Assert.Contains("Wolves", GameRun.Texts());
        Assert.Contains(PlayerLoop.LastFrame, d => d.ToString().StartsWith("image wolf at"));
        Assert.Contains("Attack", GameRun.Texts());
        Attack();
        Assert.True(LoggedMatch(@"onStartBattle\(battle 1 against army 1 of node 2\)").Success);
        Assert.True(LoggedMatch(@"startBattleMode\(round 1").Success);
        Assert.Equal(new[] { "Player", "Wolves" }, Arena.bl.armyOwnerContainer.players.Select(p => p.getName())
            .Concat(Arena.bl.armyOwnerContainer.mobs.Select(m => Common.TextManager.Singleton.GetText(m.getName()))).ToArray());
        Assert.Equal(8u, Stack(101).currCount);
    }

    [Fact]
    public void TheTurnsOfTheBattleFollowTheRules()
    {
        Login();
        OpenForestArmy(1);
        Attack();
        // the archers' turn: a shot at the wolves, its damage as the battle's rules forecast it
        Assert.Equal(2u, Arena.bl.roundSystem.currMover.stack.id);
        DamageCalc.Result shot = Forecast(2, 2, 101);
        ClickStack(101);
        Match hit = LoggedMatch(@"stack 2 uses 2 'shoot': stack 101 -(\d+) health, 8 -> (\d+)");
        Assert.True(hit.Success);
        Assert.InRange(ulong.Parse(hit.Groups[1].Value), shot.damageMin, shot.damageMax);
        Assert.True(GameRunWaits.Until(() => Stack(101).currCount == uint.Parse(hit.Groups[2].Value)
            && Arena.bl.roundSystem.currMover.stack.id == 1, 10));

        // the peasants may walk 4 cells: a longer walk is refused and the turn stays theirs
        GameCore.getNetworkClient().battleClient.battleConnector.actionMove(new ActionMove(1, new List<int> { 27, 36, 37, 38, 39, 40 }), false);
        Assert.True(LoggedMatch(@"actionMove\(stack 1 path 27>36>37>38>39>40\) => refused: the path is 5 cells, the stack moves 4").Success);

        // a walk and a hit: the wolves that are left strike back
        ClickStack(101);
        Match melee = LoggedMatch(@"stack 1 uses 1 'melee_attack': stack 101 -\d+ health, \d+ -> (\d+)");
        Match counter = LoggedMatch(@"stack 101 uses 6 'counterattack': stack 1 -(\d+) health");
        Assert.True(melee.Success && counter.Success);
        Assert.True(GameRunWaits.Until(() => Stack(101).currCount == uint.Parse(melee.Groups[1].Value), 10));
        DamageCalc.Result back = Forecast(101, 6, 1);
        Assert.InRange(ulong.Parse(counter.Groups[1].Value), back.damageMin, back.damageMax);
    }

    [Fact]
    public void TheHeroCastsSpellsHasNoAutoBattleWithoutItsLicenceAndFlees()
    {
        ulong friend;
        // two friends (other players' requests, as the server's settings name them, accepted) lend a spell each
        GameRun.Stop(this.server);
        Process server = GameRun.StartWithServer("GAME_SERVER_PLAYER_EVENTS", "friend_request:Aldric;friend_request:Bryn");
        try
        {
            StartGame();
            Assert.True(GameRunWaits.Until(() => Location.instance != null && GameCore.getSession().playerData.description.friendshipRequests.Count == 2, 20));
            AI.RAILocation location = GameCore.getSession().serverLocation;
            friend = GameCore.getSession().playerData.description.friendshipRequests[0].fromPlayer;
            ulong other = GameCore.getSession().playerData.description.friendshipRequests[1].fromPlayer;
            location.acceptFriendRequest((uint)friend, (theResult, theStatus) => { });
            location.acceptFriendRequest((uint)other, (theResult, theStatus) => { });
            Assert.True(LoggedMatch(@"acceptFriendRequest\(" + friend + @"\) => 1").Success && LoggedMatch(@"acceptFriendRequest\(" + other + @"\) => 1").Success);
            AnswerMessages();
            // the new hero's fireball scroll on the panel of hot spells, as the spellbook puts it there
            GameCore.getSession().playerData.description.setHotSpell(2, 0);
            location.setScrollOnHotSpellsPanel(0, 2);
            Assert.True(LoggedMatch(@"setScrollOnHotSpellsPanel\(0, 2\)").Success);
            CastAndFlee(friend);
        }
        finally
        {
            GameRun.Stop(server);
        }
    }

    private static void CastAndFlee(ulong theFriend)
    {
        OpenForestArmy(2);
        Attack();
        RPG.AbilityBase fireball = RPG.AbilityBase.getAbilityById(3);
        DamageCalc.Result forecast = DamageCalc.compute(fireball, Stack(2), Stack(101), 1f, Arena.bl);
        SpellbookQuickScrollWidget scroll = Arena.arenaForm.hotScrollPanel.FindWidget("quickScroll0") as SpellbookQuickScrollWidget;
        Assert.True(scroll.Visible && scroll.scrollsCount == 1);
        GameRun.Click(scroll);
        Assert.Equal(3u, Arena.abilityProcessor.activeAbility.id);
        ClickStack(101);
        Match hit = LoggedMatch(@"stack 2 uses 3 'fireball': stack 101 -(\d+) health, 12 -> (\d+)");
        Assert.True(LoggedMatch(@"actionUseSpell\(scroll 2 on stack 101\) => done").Success && hit.Success);
        Assert.InRange(ulong.Parse(hit.Groups[1].Value), forecast.damageMin, forecast.damageMax);
        // the turn goes on, the scroll no longer chosen (the archers' shot is): a second scroll is refused
        Assert.True(GameRunWaits.Until(() => Arena.bl.roundSystem.currMover.stack.id == 2 && Arena.selectedUnit.canInteraction
            && Arena.abilityProcessor.activeAbility.id == 2, 10));
        BattleClientProtocol.ActionUseSpell again = new BattleClientProtocol.ActionUseSpell(Arena.currPlayer.objectId, 101, 2);
        GameCore.getNetworkClient().battleClient.battleConnector.actionUseSpell(again, false);
        Assert.True(LoggedMatch(@"actionUseSpell\(scroll 2 on stack 101\) => refused: (the hero has no scroll 2|a spell was cast in this turn already)").Success);
        // the friend's spell, chosen on the friends bar after another friend's, is cast at the wolves
        Assert.True(Shown("Friends: 2"));
        List<Widget> spells = new List<Widget>();
        Arena.arenaForm.friendsPanel.ForEachChild(true, w => { if (w.Name == "spell_button" && w.Visible) spells.Add(w); });
        GameRun.Click(spells[1]);
        GameRun.Click(spells[0]);
        Assert.Equal(new Protocol.ObjectId(theFriend), Arena.friendSpellManager.getSelectHeroId());
        Assert.True(Arena.abilityProcessor.isActivateFriendSpeel && Arena.abilityProcessor.activeAbility.id == 3);
        ClickStack(101);
        Assert.True(LoggedMatch(@"actionUseFriendSpell\(spell 3 of hero " + theFriend + @" on stack 101\) => done").Success);
        Assert.Equal(2, Regex.Matches(ServerLog(), "stack 2 uses 3 'fireball'").Count);
        Assert.True(GameRunWaits.Until(() => Arena.selectedUnit.canInteraction && GameRun.Texts().Contains("Friends: 1"), 10));

        // the key A asks for auto battle: without the licence the client says so; the server too refuses it
        GameRun.Press(KeyCode.A);
        Assert.True(GameRunWaits.Until(() => GameRun.Texts().Contains("Auto battle needs its licence."), 5));
        GameRun.Click(Manager.Singleton.FindForm(InfoMessageForm.TypeName).FindWidget("closeButton"));
        bool autoBattle = true;
        GameCore.getNetworkClient().battleClient.battleConnector.autoBattleSwithRequest(true, (theState, theStatus) => autoBattle = theState);
        Assert.True(LoggedMatch(@"autoBattleSwithRequest\(True\) => false: the hero has no auto battle licence").Success);
        Assert.True(GameRunWaits.Until(() => !autoBattle, 5));

        // Defend ends the archers' turn, their defence raised until their next turn
        GameRun.Click(Arena.arenaForm.FindWidget("shield"));
        Assert.True(Logged("stack 2 uses 7 'defence'"));
        Assert.True(GameRunWaits.Until(() => Arena.bl.roundSystem.currMover.stack.id == 1 && Arena.selectedUnit.canInteraction, 10));

        // fleeing is losing
        GameRun.Click(Arena.arenaForm.FindWidget("run"));
        Assert.True(GameRunWaits.Until(() => Manager.Singleton.FindForm(InfoMessageForm.TypeName) != null, 5));
        GameRun.Click(Manager.Singleton.FindForm(InfoMessageForm.TypeName).FindWidget("yesButton"));
        Assert.True(LoggedMatch(@"battleFinish\(battle 1, EscapeHero, round 1, exp 0, gold 0").Success);
        Assert.True(GameRunWaits.Until(() => GameRun.Texts().Contains("You fled"), 15));
    }

    [Fact]
    public void TheLastStacksDeathEndsTheBattleWithItsResultAndTheWoundedAreTreated()
    {
        Login();
        OpenForestArmy(2);
        Attack();
        // the archers wait to the end of the round; then each turn of the hero strikes the goblins
        GameRun.Click(Arena.arenaForm.FindWidget("skip"));
        Assert.True(LoggedMatch(@"postponementStepRequest\(stack 2\) => done").Success);
        for (int turn = 0; turn < 8 && !Regex.IsMatch(ServerLog(), "battleFinish"); turn++)
        {
            if (!GameRunWaits.Until(() => Regex.IsMatch(ServerLog(), "battleFinish") || Arena.bl.roundSystem.currMover.stack.id < 100 && Arena.selectedUnit.canInteraction, 10)) break;
            if (!Regex.IsMatch(ServerLog(), "battleFinish")) ClickStack(101);
        }
        // the goblins' last creature falls to the peasants' counterattack
        Assert.True(LoggedMatch(@"stack 1 uses 6 'counterattack': stack 101 -\d+ health, \d+ -> 0 dead").Success);
        Assert.True(LoggedMatch(@"battleFinish\(battle 1, WinHero, round 2, exp 2, gold 12, items \[10x3\]\)").Success);
        Assert.True(GameRunWaits.Until(() => GameRun.Texts().Contains("Victory!"), 15));
        string[] result = GameRun.Texts();
        Assert.Contains("Experience: +2", result);
        Assert.Contains("Gold: +12", result);
        Assert.Contains(PlayerLoop.LastFrame, d => d.ToString().StartsWith("image rune_shard at"));

        // one peasant fell: he is in treatment, bought back for resurrect_cost * dieCostResurrectCoeff gold
        Form form = Manager.Singleton.FindForm(BattleResultForm.mFormName);
        ButtonWidget buyout = form.FindWidget("BR_hero_dead").FindWidgets<ButtonWidget>().Single();
        GameRun.Click(buyout);
        Assert.True(GameRunWaits.Until(() => GameRun.Texts().Contains("How many to resurrect?"), 5));
        Assert.Contains("250", GameRun.Texts());
        GameRun.Click(Manager.Singleton.FindForm(UnitCountForm.TypeName).FindWidget("okBtn"));
        Assert.True(LoggedMatch(@"restoreCreatureRequest\(1001x1\) => 1: treated for 250 gold").Success);

        GameRun.Click(form.FindWidget("BR_closeBtn"));
        Assert.True(GameRunWaits.Until(() => Location.instance != null && GameRun.Texts().Contains("Experience 2 / 100"), 20));
        Assert.Contains("Gold: 762", GameRun.Texts());
        Assert.Equal(20u, GameCore.getSession().playerData.description.activeArmyDescription.stacks.Find(s => s.creature_id == 1001).count);
        Assert.True(LoggedMatch(@"onSetNodeArmies\(1, \[2:1#1, 2:2#4 cooldown").Success);
    }

    [Fact]
    public void ABeatenArmysAttackNowBringsItBackDrawnOnce()
    {
        Login();
        OpenForestArmy(1);
        Attack();
        FightToTheEnd();
        Assert.True(LoggedMatch(@"battleFinish\(battle 1, WinHero").Success);
        Assert.True(GameRunWaits.Until(() => Manager.Singleton.FindForm(BattleResultForm.mFormName) != null, 15));
        GameRun.Click(Manager.Singleton.FindForm(BattleResultForm.mFormName).FindWidget("BR_closeBtn"));
        Assert.True(GameRunWaits.Until(() => Location.instance != null && !Location.instance.isMoving, 20));

        // beaten, the wolves stand again after their cooldown, or at once for crystals
        OpenForestArmy(1);
        Assert.True(Shown("Attack now: 25 "));
        GameRun.Click(ArmyInfoForm.Form.FindWidget("btnBuyBattle"));
        Assert.True(Shown("Buy it for crystals?"));
        GameRun.Click(Manager.Singleton.FindForm(InfoMessageForm.TypeName).FindWidget("yesButton"));
        Assert.True(Logged("RES_OK: cooldown reset of army 1 of node 2 x1 for 25 Crystal"));
        Assert.True(GameRunWaits.Until(() => GameRun.Texts().Contains("Attack"), 10));
        Assert.Single(PlayerLoop.LastFrame, d => d.ToString().StartsWith("image wolf at"));
    }
}
