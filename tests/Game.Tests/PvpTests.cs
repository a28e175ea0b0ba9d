/*
 * Plays battles end to end against a local game server, through the client's forms and session.
 * Each test logs in, or first restarts the server with environment settings, then drives buttons
 * and cheats and checks both the server's log lines and the texts drawn. The static helpers wrap
 * the form manager, waiting clicks, the duel army and fleeing. Play and the tests with settings
 * replace the base class's server with _otherServer, which Dispose stops. LastScreen reads a
 * second game host's printed screen when two clients play on the same server.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Gui;
using SharedTypes;
using Xunit;
using static GameRun;

// The battles between heroes and the other battles through the program's start and the server stand-in: the rated
// duel, the raid, the PvE challenge ladder, dungeons with friends, the patrol and battle invites.
public class PvpTests : ServerGameTest
{
    /// <summary>
    /// Unit type ids, as sent in StackDescription and as printed in the server log as id x count.
    /// </summary>
    private const uint Peasant = 1001, Archer = 1002, Swordsman = 1003, Knight = 1004; // data/army_units.xml

    /// <summary>
    /// Returns null when no form of that alias is open; the helpers call it again on each poll
    /// rather than keeping a form.
    /// </summary>
    private static Form Form(string theAlias)
    {
        return Manager.Singleton.FindForm(theAlias);
    }

    private static void Click(string theForm, string theWidget)
    {
        // Waits until the form is open and the widget exists and is enabled, so a click made right
        // after a screen change doesn't fall on an absent or disabled button; the failure message
        // names form.widget.
        Assert.True(GameRunWaits.Until(() => Form(theForm) != null && Form(theForm).FindWidget(theWidget) != null && Form(theForm).FindWidget(theWidget).Enabled, 10), theForm + "." + theWidget);
        GameRun.Click(Form(theForm).FindWidget(theWidget));
    }

    /// <summary>Logs in, closes the server's two first messages, and makes the hero of that level.</summary>
    private static void Login(int theLevel)
    {
        GameRun.Login();
        // Sent right after login, so the hero has that level before the test's first action.
        Cheat("level " + theLevel);
    }

    /// <summary>A duel's army: the peasants and archers of a new hero and 10 swordsmen in the third stack.</summary>
    private static void ThreeStacks()
    {
        // The cheat gives the 10 swordsmen that the third stack then takes; the last two of the
        // five slots are sent empty.
        Cheat("creature 1003 10");
        GameCore.getSession().sendUpdateArmyStacks(new List<StackDescription> { new StackDescription(Peasant, 20),
            new StackDescription(Archer, 10), new StackDescription(Swordsman, 10), new StackDescription(), new StackDescription() }, true);
        // The server's answer is awaited, so the next step starts with this army set.
        Assert.True(Logged("onSetArmyDescription([1001x20,1002x10,1003x10,"));
    }

    /// <summary>Flees from the battle under way and closes its result (which shows theResult too).</summary>
    private static void Flee(string theResult = "You fled")
    {
        // Fleeing is possible only on the hero's own turn, with no blocker covering the arena.
        Assert.True(GameRunWaits.Until(() => GameRun.Texts().Contains("Your turn") && Form(BlockerForm.TypeName) == null, 30));
        Click(ArenaForm.TypeName, "run");
        Click(InfoMessageForm.TypeName, "yesButton");
        // Both texts are awaited: the result always says You fled and may add theResult, such as a
        // rating change.
        Assert.True(Shown("You fled", 20));
        Assert.True(Shown(theResult));
        Click(BattleResultForm.mPVPFormName, "BR_closeBtn");
        Assert.True(GameRunWaits.Until(() => Form("AdventurePanel") != null, 20));
    }

    [Fact]
    public void ARatedDuelMatchesAServersHeroAndItsEndMovesTheRatings()
    {
        Login(8);
        ThreeStacks();
        Click("AdventurePanel", "duelBtn");
        // A new hero starts at 1200; after the fled duel below it is 1184 and the opponent's is
        // 1216, 16 each way.
        Assert.True(Shown("Rating: 1200"));
        Assert.True(GameRunWaits.Until(() => Form(ArmySelectorForm.TypeName).FindWidget("rating_table").FirstChild != null, 10));
        Click(ArmySelectorForm.TypeName, "startBtn");
        Assert.True(Shown("Seeking an opponent"));
        // These are the same request and arguments that the next test sends directly with
        // uint.MaxValue.
        Assert.True(Logged("tryJoinPvPPool(4294967295, 0) => Ok"));
        Assert.True(Logged("rated battle against "));
        Flee("Rating: 1184 (-16)");

        Click("AdventurePanel", "duelBtn");
        Assert.True(Shown("Rating: 1184"));
        Assert.Contains("Losses: 1", GameRun.Texts());
        Assert.True(Shown("1216")); // the opponent's rating in the table
        // without the army inspector's licence its button opens the licence's shop
        Click(ArmySelectorForm.TypeName, "licBtn");
        Assert.NotNull(Form(LicenseMinishopForm.TypeName));
        // The licence's shop counts as open once the last frame has drawn the licence's image.
        Assert.True(GameRunWaits.Until(() => UnityEngine.PlayerLoop.LastFrame.Any(d => d.ToString().StartsWith("image license_army_inspector at")), 5));
    }

    [Fact]
    public void TheRatedPoolRefusesASmallArmyAndACancelledRequestStartsNoBattle()
    {
        Login(8);
        // Sent straight to the session without ThreeStacks, so the new hero's army is refused as
        // too small.
        GameCore.getSession().tryJoinPvPPool(uint.MaxValue, ClanPvPChallenge.Subchallenge.IndexNumber.Unknown);
        Assert.True(Logged("tryJoinPvPPool(4294967295, 0) => Error_ArmyTooSmall"));
        Click(InfoMessageForm.TypeName, "closeButton");

        ThreeStacks();
        Click("AdventurePanel", "duelBtn");
        Click(ArmySelectorForm.TypeName, "startBtn");
        Click(SeekingRatedMatchForm.TypeName, "seekRatedMatchBtn");
        // The seek button in the seeking window leaves the pool again, and the server ends the
        // request with PlayerLeftPvPPool.
        Assert.True(Logged("leavePvPPool() => onStartBattleFailed(PlayerLeftPvPPool): the hero left the pool"));
        Assert.True(Shown("You left the queue of the duels."));
        // No battle start may follow within the wait of 5, and the session no longer waits for
        // one.
        Assert.False(Logged("onStartBattle(", 5));
        Assert.False(GameCore.getSession().waitingForStartBattle);
    }

    [Fact]
    public void ARaidShowsACastlesGuardAnotherOneForCrystalsAndAttacksIt()
    {
        Login(8);
        Click("AdventurePanel", "raidBtn");
        Assert.True(Shown("Fenwick the Wanderer"));
        Assert.True(Logged("getApvpOpponent() => Fenwick the Wanderer#100001 level 9 rating 1200 guarded by [1001x43,1002x21,1003x8,"));
        Click(GarrisonArmyInfoForm.TypeName, "repick_button");
        Click(InfoMessageForm.TypeName, "yesButton");
        // Another opponent costs 10 crystals, which leaves 40 in this account.
        Assert.True(Logged("=> RES_OK: another raid opponent x1 for 10 Crystal"));
        Assert.True(Shown("Gisela Brightwater"));
        Assert.True(Shown("Crystals: 40"));
        int guards = 0; // the new guard's stacks are drawn once
        // Counts the enemy-army widgets in the whole tree; a count of one means the first guard's
        // widget was replaced rather than kept next to the new one.
        Form(GarrisonArmyInfoForm.TypeName).ForEachChild(true, w => guards += w is ArmyEnemyInfoWidget ? 1 : 0);
        Assert.Equal(1, guards);

        Click(GarrisonArmyInfoForm.TypeName, "btnStartBattle");
        Assert.True(Logged("startApvpBattleRequest(100002, True) => true"));
        Assert.True(Logged("onStartBattle(battle 1, countdown False): raid on the castle of Gisela Brightwater#100002"));
        Assert.True(Logged("vs Gisela Brightwater RIGHT [201:1001x40@"));
        Assert.True(Shown("Your turn", 30));
        // The raid's window closes when the battle starts.
        Assert.Null(Form(GarrisonArmyInfoForm.TypeName));
        Assert.Contains("Rating 1200", GameRun.Texts()); // the heroes' ratings in the arena
    }

    /// <summary>How many images of that name the last frame drew.</summary>
    private static int Drawn(string theImage)
    {
        // Counts the draws of the last frame whose texture has that name; draws without a texture
        // are skipped.
        return UnityEngine.PlayerLoop.LastFrame.Count(d => d.texture != null && d.texture.name == theImage);
    }

    [Fact]
    public void ARaidedCastlesTowersStandAsPawnsAndShootAndItsWallIsTheGuardsBuff()
    {
        Login(8);
        // Knights go into the fifth slot, leaving the third and fourth empty, which the server
        // logs as 4294967295x0.
        Cheat("creature 1004 8");
        GameCore.getSession().sendUpdateArmyStacks(new List<StackDescription> { new StackDescription(Peasant, 20),
            new StackDescription(Archer, 10), new StackDescription(), new StackDescription(), new StackDescription(Knight, 8) }, true);
        Assert.True(Logged("onSetArmyDescription([1001x20,1002x10,4294967295x0,4294967295x0,1004x8], True) => taken"));
        Click("AdventurePanel", "raidBtn");
        Click(GarrisonArmyInfoForm.TypeName, "btnStartBattle");

        // the castle's two towers stand on the free corners of the guard's edge (battle.xml's castle: health 40 and
        // the wall's 15), each with its bar; the wall shows in the guard's bonuses
        Assert.True(Logged("vs  NEUTRAL [2147483710:1007x1@62,2147483656:1007x1@8]"));
        Assert.True(Shown("Your turn", 30));
        Arena arena = GameCore.getSession().arena;
        // 55 is the castle's health of 40 plus the wall's 15, on each of the two pawns.
        Assert.Equal(2, arena.bl.stackContainer.findAll(us => us.isPawn && us.currHealth == 55).Count);
        Assert.True(GameRunWaits.Until(() => Drawn("pawn_health") == 2, 10));
        // The wall is drawn once, as the guard's bonus.
        Assert.Equal(1, Drawn("heroitem_shield_01"));

        // the right button held over a tower shows its tooltip
        Units.UnitStackBase tower = arena.bl.stackContainer.getStackById(0x80000000u | 62);
        UnityEngine.Vector3 p = arena.arenaCamera.WorldToScreenPoint(tower.cell.clientPos);
        // The right button is held while the mouse moves from the corner onto the tower, so the
        // move counts as a hover with the button down.
        UnityEngine.Input.SetKey(UnityEngine.KeyCode.Mouse1, true);
        UnityEngine.Input.SetMouse(0, 0);
        GameRun.Frames(1);
        // Screen points count y from the bottom, so y is flipped to get the mouse position.
        UnityEngine.Input.SetMouse(p.x, UnityEngine.Screen.height - p.y);
        Assert.True(Shown("Castle tower (neutral)"));
        Assert.Contains("Health 55 / 55, range 6", GameRun.Texts());
        UnityEngine.Input.SetKey(UnityEngine.KeyCode.Mouse1, false);

        // the archers and peasants defend, the knights come within the upper tower's range: it shoots at them
        GameRun.Click(arena.arenaForm.FindWidget("shield"));
        // The test waits until stack 1 moves and can take orders before defending it too.
        Assert.True(GameRunWaits.Until(() => arena.bl.roundSystem.currMover.stack.id == 1 && arena.selectedUnit.canInteraction, 20));
        GameRun.Click(arena.arenaForm.FindWidget("shield"));
        Assert.True(GameRunWaits.Until(() => arena.bl.roundSystem.currMover.stack.id == 3 && arena.selectedUnit.canInteraction, 20));
        // The knights, stack 3, move to column 3, row 4, which is within the upper tower's range.
        Program.ClickCell(3, 4);
        Assert.True(Logged("-> skipTurn(2147483656): the server's stack has nothing to do"));
        Assert.True(Logged("stack 2147483710 uses 2 'shoot': stack 3 "));
        Assert.True(Logged("-> nextStep(round 2, turn 9, stack 2, queue [2,202,1,201,203,3,2147483656,2147483710])"));
    }

    [Fact]
    public void AnotherRaidOpponentIsRefusedWithoutTheCrystals()
    {
        Login(8);
        // 5 crystals are fewer than the 10 that another opponent costs.
        Cheat("crystals 5");
        Click("AdventurePanel", "raidBtn");
        Click(GarrisonArmyInfoForm.TypeName, "repick_button");
        Click(InfoMessageForm.TypeName, "yesButton");
        // The client refuses before asking the server, so no mall interaction reaches the server's
        // log.
        Click("AskBuyMoneyForm", "noButton"); // "not enough crystals"
        Assert.DoesNotContain("MALL_INTERACTION", GameRun.ServerLog());

        // the server refuses it too, when asked
        string context = null;
        // The trade context is fetched from the server and the purchase is sent directly, past the
        // client's check.
        GameCore.getSession().serverLocation.getRePickApvpOpponentTradeContext((c, status) => context = c.tradeContext);
        Assert.True(GameRunWaits.Until(() => context != null, 10));
        GameCore.getSession().sendBuyItemInItemMall(60, context, 1, "lot_60", 10, 0);
        Assert.True(Logged("=> RES_INSUFFICIENT_CRYSTALS"));
        // The opponent stays the first one.
        Assert.True(Shown("Fenwick the Wanderer"));
    }

    [Fact]
    public void APveChallengesWonWaveTakesTheLadder()
    {
        Login(8);
        ThreeStacks();
        // Clicking node 2's name walks the hero there.
        GameRun.Click(Location.instance.getNodeGameObject(2).widget.FindWidget("node_name"));
        ArmyNodeWidget wolves = null; // the Forest's wolves are the challenge's army
        // The wolves' widget is the sub-node with army id 1; the wait also needs the server's
        // arrival log.
        Assert.True(GameRunWaits.Until(() => (wolves = Location.instance.getSubNodes(null).Select(s => s.widget).OfType<ArmyNodeWidget>()
            .FirstOrDefault(w => w.data.armyId == 1)) != null && Logged("setPlayerNodeId(2, false): arrived", 0), 20));
        Geom2d.Rect r = wolves.getArmyButton().WorldRect; // the goblins' button covers its left
        // The pointer sits 8 pixels in from the button's lower-right corner, clear of the goblins'
        // button; it is moved a frame before the press and released a frame after, to make one
        // click.
        UnityEngine.Input.SetMouse(r.X + r.Width - 8, r.Y + r.Height - 8);
        GameRun.Frames(1);
        UnityEngine.Input.SetKey(UnityEngine.KeyCode.Mouse0, true);
        GameRun.Frames(1);
        UnityEngine.Input.SetKey(UnityEngine.KeyCode.Mouse0, false);
        // A question about inviting friends may show; if it appears within the wait of 3, it is
        // declined.
        if (GameRunWaits.Until(() => Form(InfoMessageForm.TypeName) != null, 3))
        {
            GameRun.Click(Form(InfoMessageForm.TypeName).FindWidget("noButton")); // no friends invited
        }
        Click(ArmyInfoForm.TypeName, "btnLeader");
        Assert.True(Shown("Challenge of the levels 1 to 20"));
        Click(PVEChallenegeForm.TypeName, "startBtn");

        // each turn of the hero strikes the wolves
        for (int turn = 0; turn < 12 && !Logged("battleFinish", 0); turn++)
        {
            // Waits for the battle's end or for a turn of one of the hero's stacks (ids below 100)
            // that can act; the result isn't asserted, so a slow turn only costs one pass.
            GameRunWaits.Until(() => Logged("battleFinish", 0) || GameRun.Texts().Contains("Your turn") && Form(BlockerForm.TypeName) == null
                && GameCore.getSession().arena.bl.roundSystem.currMover.stack.id < 100 && GameCore.getSession().arena.selectedUnit.canInteraction, 20);
            // After the battle the arena can be gone, and the target is then null.
            Units.UnitStackBase target = GameCore.getSession().arena == null ? null : GameCore.getSession().arena.bl.stackContainer.getStackById(101);
            if (!Logged("battleFinish", 0) && target != null)
            {
                // Cell ids run row by row over 9 columns; cell 62, for example, is column 8, row
                // 6.
                Program.ClickCell(target.cell.id % 9, target.cell.id / 9);
            }
        }
        Assert.True(Logged("PvE challenge 1: won, wave 1 in a row; -> updatePveChallengeLadderInfo(1, [Player 1/1], True) to 1 online"));
        Click(BattleResultForm.mFormName, "BR_closeBtn");
        // The ladder's top holds this player once the result is closed and the map is back.
        Assert.True(GameRunWaits.Until(() => Location.instance != null && GameCore.getSession().pveLadders[1].top.Count == 1, 20));
        Assert.Equal(1, GameCore.getSession().playerData.description.listPveChallengesStat.findData(1).maxWinWave);
    }

    private System.Diagnostics.Process _otherServer;

    public override void Dispose()
    {
        // The base class stops its own server; a server started by Play or by a test with settings
        // is stopped here too.
        base.Dispose();
        if (_otherServer != null)
        {
            GameRun.Stop(_otherServer);
        }
    }

    /// <summary>Starts the server again with what another player does (GAME_SERVER_PLAYER_EVENTS), logs in and waits for the invite.</summary>
    private void Play(string theEvents)
    {
        // The base class's server is stopped first, so that the new one with the events takes its
        // place.
        GameRun.Stop(server);
        _otherServer = GameRun.StartWithServer("GAME_SERVER_PLAYER_EVENTS", theEvents);
        StartGame();
        Assert.True(OnTheMap());
        // the server's first messages come before and after the invite
        Assert.True(GameRunWaits.Until(() =>
        {
            if (Form(InfoMessageForm.TypeName) != null)
            {
                GameRun.Click(Form(InfoMessageForm.TypeName).FindWidget("closeButton"));
            }
            return Form(InviteRequestForm.TypeName) != null;
        }, 30));
    }

    [Fact]
    public void AnAcceptedBattleInviteStartsAFriendlyBattle()
    {
        Play("battle_invite:Aldric");
        Assert.True(Shown("Aldric challenges you to a friendly battle."));
        Click(InviteRequestForm.TypeName, "yes_button");
        Assert.True(Logged("-> onStartBattle(battle 1, countdown False): friendly battle against Aldric#"));
        CloseMessages();
        Flee();
    }

    [Fact]
    public void ATakenBackChallengeDropsItsQueuedQuestionsWithTheShownOne()
    {
        Play("battle_invite:Aldric;battle_invite:Aldric");
        Protocol.ObjectId aldric = ((InviteRequestForm)Form(InviteRequestForm.TypeName)).heroId;
        GameCore.getSession().onBattleInviteRequestCanceled(aldric, ZENRAVIAClient.UnityClient.BattleStartErrorCodes.OpponentCanceledHisBattleRequest);
        Assert.True(GameRunWaits.Until(() => Form(InviteRequestForm.TypeName) == null, 10));
        Assert.False(GameRunWaits.Until(() => Form(InviteRequestForm.TypeName) != null, 3));
    }

    [Fact]
    public void ADeclinedInviteStartsNoBattleAndAnOfflinePlayerIsNotInvited()
    {
        Play("battle_invite:Aldric");
        Click(InviteRequestForm.TypeName, "no_button");
        Assert.True(Logged("BATTLE_INVITE_RESPONSE, \"N\", 1) => the answer to Aldric#"));
        GameCore.getSession().serverLocation.tryStartBattleWithPlayer(new Protocol.ObjectId(1003)); // Aldric is not in the game
        Assert.True(Logged("tryStartBattleWithPlayer(1003) => onBattleInviteRequestCanceled(OpponentIsOffline)"));
        Assert.False(Logged("onStartBattle(", 3));
    }

    /// <summary>What the second host's screen shows after a few more frames (it runs frames only for its commands).</summary>
    private static string LastScreen(System.Diagnostics.Process theHost, System.Text.StringBuilder theOutput)
    {
        int before;
        lock (theOutput)
        {
            // Only output printed after this point is searched, so an older screen can't be
            // returned.
            before = theOutput.Length;
        }
        // The host runs 10 frames, then prints its screen between a '--- screen' line and a '---'
        // line.
        theHost.StandardInput.WriteLine("wait 10\nscreen");
        string screen = null;
        Assert.True(GameRunWaits.Until(() =>
        {
            lock (theOutput)
            {
                // The builder is read under its lock, because the host's output is appended to it
                // while this polls.
                string printed = theOutput.ToString().Substring(before);
                int at = printed.IndexOf("--- screen", System.StringComparison.Ordinal);
                int end = at < 0 ? -1 : printed.IndexOf("\n---\n", at, System.StringComparison.Ordinal);
                // The screen runs from its header up to the closing line; it is null until both
                // are printed.
                screen = end > 0 ? printed.Substring(at, end - at) : null;
            }
            return screen != null;
        }, 20));
        return screen;
    }

    [Fact]
    public void TheWaitingWindowsCancelTakesTheChallengeBackAndClosesTheOthersQuestion()
    {
        GameRun.Stop(server);
        // The events make Aldric chat a line, and that chat line carries his duel button.
        _otherServer = GameRun.StartWithServer("GAME_SERVER_PLAYER_EVENTS", "chat:Aldric:Hello");
        GameRun.Login();
        // Aldric plays in a second host on the same server
        System.Text.StringBuilder output = new System.Text.StringBuilder();
        // The second host logs in as Aldric with id 1003 on the same server, and its printed lines
        // go to output.
        System.Diagnostics.Process aldric = GameRun.SecondHost("Aldric", "1003", output);
        try
        {
            Assert.True(Logged("[Aldric#1003] <- getChatClient => the chat client", 60));
            // the chat line's duel button challenges him: the waiting window, his question
            ChatWidget chat = Location.instance.form.chatWidget;
            GameRun.Click(chat.FindWidget("tab3"));
            ChatMessageWidget line = chat.FindWidget<ChatMessageWidget>(w => w.ChatItem.Nick == "Aldric");
            // The duel button shows only while the line is hovered.
            Hover(line.FindWidget("mouseHunter"));
            GameRun.Click(line.FindWidget("duelButton"));
            Assert.True(Shown("Your challenge is sent: waiting for the answer..."));
            Assert.True(Logged("[Aldric#1003] -> onBattleInviteRequest(Player#1002, 1)"));
            // Each poll asks the host for a fresh screen.
            Assert.True(GameRunWaits.Until(() => LastScreen(aldric, output).Contains("Player challenges you to a friendly battle."), 20));
            // a challenge of another (refused: nobody is 1004) takes the first back, and his question closes
            GameCore.getSession().serverLocation.tryStartBattleWithPlayer(new Protocol.ObjectId(1004));
            Assert.True(Logged("tryStartBattleWithPlayer(1004) => onBattleInviteRequestCanceled(OpponentIsOffline)"));
            Assert.True(GameRunWaits.Until(() => !LastScreen(aldric, output).Contains("challenges you"), 20));
            Hover(line.FindWidget("mouseHunter"));
            GameRun.Click(line.FindWidget("duelButton"));
            Assert.True(Logged("[Aldric#1003] -> onBattleInviteRequest(Player#1002, 2)"));
            Assert.True(GameRunWaits.Until(() =>
            {
                // the message of the gift that he got at the entering comes first
                string screen = LastScreen(aldric, output);
                if (screen.Contains("You received a gift"))
                {
                    // This click is sent on every poll for as long as the gift message is shown.
                    aldric.StandardInput.WriteLine("click 640 532");
                }
                return screen.Contains("Player challenges you to a friendly battle.");
            }, 20));

            Click(WaitingPvPBattleForm.TypeName, "cancelButton");
            Assert.True(Logged("clientCancelsPvPBattleRequest() => onStartBattleFailed(ImCanceledMyBattleRequest): the invite to Aldric#1003 taken back"));
            Assert.True(Logged("[Aldric#1003] -> onBattleInviteRequestCanceled(Player#1002, OpponentCanceledHisBattleRequest)"));
            Assert.True(Shown("You took back your challenge."));
            Assert.Null(Form(WaitingPvPBattleForm.TypeName));
            Assert.True(GameRunWaits.Until(() => !LastScreen(aldric, output).Contains("challenges you"), 20));
            Assert.False(GameRunWaits.Until(() => LastScreen(aldric, output).Contains("challenges you"), 5));
        }
        finally
        {
            // Killed in finally, so the host doesn't outlive a failed test.
            aldric.Kill();
            aldric.WaitForExit();
        }
    }

    [Fact]
    public void APatrolFightsTheMapsArmiesAndItsEndBringsTheRewards()
    {
        GameRun.Stop(server);
        // The server is restarted with GAME_SERVER_PATROL_SECONDS at 10, so the patrol's battles
        // come within the test's waits.
        _otherServer = GameRun.StartWithServer("GAME_SERVER_PATROL_SECONDS", "10");
        GameRun.Login();
        Click("AdventurePanel", "patrolBtn");
        Assert.True(Shown("1 hour"));
        // The first length button, shown as 1 hour, is picked through its inner button.
        GameRun.Click(((PatrolSelectButtonWidget)Form(PatrolModeStartForm.TypeName).FindWidget("start_btn1")).button);
        Click(PatrolModeStartForm.TypeName, "startButton");
        Click(InfoMessageForm.TypeName, "yesButton");
        Assert.True(Logged("patrolStartRequest(OneHour) => Ok: "));
        Assert.True(Shown("The army set out on patrol"));
        Assert.True(Shown("Battles: 2, won: ", 30));
        Click(PatrolModeProcessForm.TypeName, "cancelButton");
        Match end = LoggedMatch(@"patrolCloseRequest\(\) => Ok: finished, (\d+) gold");
        Assert.True(end.Success);
        Assert.True(Shown("Your army is back from patrol."));
        // The hero's gold is its 1000 plus the gold the closing log reports; 250 gold, for
        // example, would give 1250.
        Assert.True(GameRunWaits.Until(() => GameCore.getSession().playerData.description.money == 1000 + long.Parse(end.Groups[1].Value), 10));
    }

    [Fact]
    public void APatrolOfSixHoursNeedsTheLicenceAndAnOpenPatrolRefusesAnother()
    {
        GameRun.Login();
        AI.RAILocation location = GameCore.getSession().serverLocation;
        location.patrolStartRequest((byte)PatrolModeLength.SixHours, (r, s) => { });
        // A new hero lacks the licence, so six hours is refused.
        Assert.True(Logged("patrolStartRequest(SixHours) => IncorrectPatrolLength"));
        location.patrolStartRequest((byte)PatrolModeLength.OneHour, (r, s) => { });
        Assert.True(Logged("patrolStartRequest(OneHour) => Ok"));
        location.patrolStartRequest((byte)PatrolModeLength.ThreeHours, (r, s) => { });
        // While the one-hour patrol is open, another is refused.
        Assert.True(Logged("patrolStartRequest(ThreeHours) => PatrolNotClose"));
        location.patrolCloseRequest((r, s) => { });
        // Closing it at once aborts it with no reward.
        Assert.True(Logged("patrolCloseRequest() => Ok: aborted, 0 gold, 0 experience"));
    }
}
