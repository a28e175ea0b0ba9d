/*
 * Drives the clan features end to end through the GUI: each test logs in, opens the clan window
 * from the map's Clan button, clicks widgets by name, then checks the texts drawn in the last
 * frame and the lines in the server's log. The helpers build on one another: OpenClanWindow comes
 * first, CreateClan uses EditNames, and SetUp finds a member's row before a settings button is
 * pressed. Tests that need a clan the server already has use JoinIronWolves, which logs in a
 * second time. The program and server stay running across steps, so each step relies on the
 * previous one having finished.
 */
using System;
using System.Linq;
using Gui;
using UnityEngine;
using Xunit;
using static GameRun;

// The clans, from the map's Clan button, through the game-server stand-in (started as the host starts it).
public class ClanTests : ServerGameTest
{
    /// <summary>
    /// Looks a form up by its type name among the GUI manager's forms; a null result means the form
    /// is not open.
    /// </summary>
    private static Form Form(string theName)
    {
        return Manager.Singleton.FindForm(theName);
    }

    /// <summary>
    /// FindWidget is called on whatever Form returns, so the named form must already be open.
    /// </summary>
    private static void Click(string theForm, string theWidget)
    {
        GameRun.Click(Form(theForm).FindWidget(theWidget));
    }

    /// <summary>Plays, closes the server's two boxes, takes the level that clans ask and crystals, opens the clan window.</summary>
    private static void OpenClanWindow()
    {
        Login();
        // The 500 crystals cover the 100 a clan costs; the Crystals: 500 check confirms both
        // cheats have taken effect before the window is opened.
        Cheat("level 8");
        Cheat("crystals 500");
        Assert.True(Shown("Crystals: 500"));
        Click("AdventurePanel", "clanBtn");
        // Iron Wolves is a clan the server already has, so seeing it means the window has loaded.
        Assert.True(Shown("Iron Wolves"));
    }

    /// <summary>Types the names into the clan edit form and presses its button.</summary>
    private static void EditNames(string theFullName, string theShortName)
    {
        // Each field is clicked to focus it, typed into, then given two frames before the next
        // field is clicked.
        foreach (var field in new[] { Tuple.Create("fullName", theFullName), Tuple.Create("smallName", theShortName) })
        {
            Click(ClanEditForm.TypeName, field.Item1);
            Input.Type(field.Item2);
            GameRun.Frames(2);
        }
        Click(ClanEditForm.TypeName, "actionBtn");
    }

    private static void CreateClan(string theFullName, string theShortName)
    {
        Click(ClanInfoForm.TypeName, "createClan");
        EditNames(theFullName, theShortName);
        // The purchase question comes before any crystals are spent; the yes is what buys the
        // clan.
        Assert.True(Shown("Buy it for crystals?"));
        Click(InfoMessageForm.TypeName, "yesButton");
    }

    [Fact]
    public void APlayerWithoutAClanBuysOneAndTheWindowShowsIt()
    {
        OpenClanWindow();
        // The trailing space is part of the text a player without a clan sees; the same text
        // returns once a clan is gone.
        Assert.Contains("Create a clan ", GameRun.Texts());
        CreateClan("Dragon Riders", "DRG");
        Assert.True(Shown("Clan Dragon Riders"));
        Assert.True(Shown("Player"));
        string[] texts = GameRun.Texts();
        // One member is the leader alone, out of ten places.
        Assert.Contains("Members: 1/10", texts);
        Assert.Contains("Clan level 1", texts);
        // 500 crystals minus the 100 that the server log records for the clan leaves 400.
        Assert.Contains("Crystals: 400", texts);
        Assert.Contains("RES_OK: the clan \"Dragon Riders\" [DRG] x1 for 100 Crystal", ServerLog());
    }

    [Fact]
    public void ATakenNameIsRefusedByTheServerAndAnEmptyOneByTheForm()
    {
        OpenClanWindow();
        // The name differs from the existing Iron Wolves only in letter case, and the log shows
        // the server answering FullNameAlreadyExist.
        CreateClan("iron wolves", "IW");
        Assert.True(Shown("A clan of this name exists already."));
        // The refused trade task must end before the box is closed and creation is tried again;
        // five seconds are allowed.
        Assert.True(GameRunWaits.Until(() => !GameCore.getSession().hasTaskOfType<Logic.ClanEditTradeTask>(), 5)); // the refused trade ends
        Click(InfoMessageForm.TypeName, "closeButton");
        Click(ClanInfoForm.TypeName, "createClan");
        // This try leaves the short name empty, and the form's own message appears instead of a
        // purchase question.
        EditNames("Dragon Riders", string.Empty);
        Assert.True(Shown("The full name takes 3 to 18 symbols"));
        Assert.Contains("getCreateClanTradeContext(\"iron wolves\", \"IW\") => FullNameAlreadyExist", ServerLog());
        // Crystals are still 500, so neither attempt bought anything.
        Assert.Contains("Crystals: 500", GameRun.Texts());
    }

    /// <summary>Clicks a member's row in the clan window, then its setup button (again, when the list was made anew).</summary>
    private static void SetUp(string theMember)
    {
        // Each pass searches the member list again and clicks the row and the setup button if the
        // row is there, so a list rebuilt between frames only costs another pass; the wait ends
        // once the settings form is open, or fails after 20 seconds.
        Assert.True(GameRunWaits.Until(() =>
        {
            ClanInfoItemWidget row = null;
            Form(ClanInfoForm.TypeName).FindWidget("panel").ForEachChild(false, w =>
            {
                ClanInfoItemWidget item = w as ClanInfoItemWidget;
                // Non-matching children leave row unchanged, so the last matching row wins; rows
                // without a member are skipped.
                row = item != null && item.clanMember != null && item.clanMember.sHeroName == theMember ? item : row;
            });
            if (row != null)
            {
                GameRun.Click(row);
                Click(ClanInfoForm.TypeName, "setup");
            }
            return Form(ClanSettingsForm.TypeName) != null;
        }, 20));
    }

    [Fact]
    public void TheLeaderChangesTheMessageOfTheDayRenamesTheClanAndDissolvesIt()
    {
        OpenClanWindow();
        CreateClan("Dragon Riders", "DRG");
        Assert.True(Shown("Clan Dragon Riders"));
        // Creating the clan makes its chat available; the end of the test waits for that to go
        // away.
        Assert.True(GameCore.getNetworkClient().chatClient.IsClanChatAvailable()); // the clan's chat room
        Click(ClanInfoForm.TypeName, "btnChangeMessage");
        Click(ClanMessageForm.TypeName, "edit");
        Input.Type("Meet at the river");
        GameRun.Frames(2);
        Click(ClanMessageForm.TypeName, "apply");
        Assert.True(Shown("Meet at the river"));
        // SetUp on the player's own row opens the leader's settings, which offer renaming.
        SetUp("Player");
        Click(ClanSettingsForm.TypeName, "rename_owner");
        Click(ClanEditForm.TypeName, "fullName");
        // Backspace is pressed once per letter of Riders, six times, leaving "Dragon " so that
        // typing Wings gives Dragon Wings.
        for (int i = 0; i < "Riders".Length; i++)
        {
            GameRun.Press(KeyCode.Backspace);
        }
        Input.Type("Wings");
        GameRun.Frames(2);
        Click(ClanEditForm.TypeName, "actionBtn");
        Assert.True(Shown("Buy it for crystals?"));
        Click(InfoMessageForm.TypeName, "yesButton");
        Assert.True(Shown("Clan Dragon Wings"));
        // The rename also costs crystals: 400 after buying the clan, 300 after the rename.
        Assert.Contains("Crystals: 300", GameRun.Texts());
        SetUp("Player", "dismiss");
        Assert.True(Shown("Create a clan "));
        Assert.Contains("dissolveClan() => Ok: Dragon Wings is no more", ServerLog());
        Assert.True(GameRunWaits.Until(() => !GameCore.getNetworkClient().chatClient.IsClanChatAvailable(), 10));
    }

    /// <summary>The hero id of a hero that the server keeps, by his name.</summary>
    private static ulong HeroId(string theName)
    {
        // Zero means the lookup has not answered yet; the callback replaces it.
        ulong id = 0;
        // the players, then the server's own heroes (GameServer.Players.FIRST_NPC_ID)
        var ids = Enumerable.Range(1001, 20).Concat(Enumerable.Range(100001, 20)).Select(i => (uint)i).ToList();
        // A single request covers both ranges of twenty ids; the callback takes the hero whose
        // name matches, and if none does, First throws and id stays zero.
        GameCore.getSession().neighbourManager.getInfoByClientId(ids, (heroes, status) => id = heroes.First(h => h.name == theName).heroId.value);
        // The answer arrives asynchronously, so frames run for up to 20 seconds until id is set.
        Assert.True(GameRunWaits.Until(() => id != 0, 20));
        return id;
    }

    /// <summary>Opens a member's settings, presses a button there and says yes to its question.</summary>
    private static void SetUp(string theMember, string theButton)
    {
        SetUp(theMember);
        Click(ClanSettingsForm.TypeName, theButton);
        Click(InfoMessageForm.TypeName, "yesButton");
    }

    private static bool Drawn(string theImage)
    {
        // Only draw entries without text are searched, so this matches images by a name found in
        // the entry's string form.
        return PlayerLoop.LastFrame.Any(d => d.text == null && d.ToString().Contains(theImage));
    }

    [Fact]
    public void TheLeaderInvitesHeroesRanksThemExpelsOneAndHandsTheClanOver()
    {
        OpenClanWindow();
        CreateClan("Dragon Riders", "DRG");
        Assert.True(Shown("Clan Dragon Riders"));
        foreach (string hero in new[] { "Fenwick the Wanderer", "Gisela Brightwater" })
        {
            // what the friends bar's and the chat's clan buttons call
            Clans.ClanInviteManager.instance().sendInvite(HeroId(hero), hero);
            // Each invite asks for confirmation; after yes, the hero's name appears in the member
            // list.
            Assert.True(Shown("Invite " + hero + " into your clan?"));
            Click(InfoMessageForm.TypeName, "yesButton");
            Assert.True(Shown(hero));
        }
        Assert.True(Shown("Members: 3/10"));
        // makeOfficer toggles: the first press gives Fenwick the officer icon, the second takes it
        // away, and the log holds both increaseToAOfficer and decreaseToASolder.
        SetUp("Fenwick the Wanderer", "makeOfficer");
        Assert.True(GameRunWaits.Until(() => Drawn("ic_officer"), 20));
        SetUp("Fenwick the Wanderer", "makeOfficer");
        Assert.True(GameRunWaits.Until(() => !Drawn("ic_officer"), 20));
        // turnOut expels Gisela, taking the count from 3 to 2.
        SetUp("Gisela Brightwater", "turnOut");
        Assert.True(Shown("Members: 2/10"));
        SetUp("Fenwick the Wanderer", "makeLider");
        // After makeLider hands over the clan, the client's clan data is checked to list the
        // player's own hero as an officer.
        Assert.True(GameRunWaits.Until(() => GameCore.getSession().playerData.clanDescription.isOfficer(GameCore.getSession().playerData.description.heroId), 20));
        SetUp("Player");
        // As a non-leader the player's settings hide the owner's plank; turnOut_small leaves the
        // clan.
        Assert.False(Form(ClanSettingsForm.TypeName).FindWidget("plank_owner").Visible);
        Click(ClanSettingsForm.TypeName, "turnOut_small");
        Click(InfoMessageForm.TypeName, "yesButton");
        Assert.True(Shown("Create a clan "));
        string log = ServerLog();
        // Each right used in this test must appear in the server's log as a call on AILocation.
        foreach (string line in new[] { "increaseToAOfficer", "decreaseToASolder", "kickClanMember", "increaseToALeader", "leaveClan" })
        {
            Assert.Contains("AILocation." + line + "(", log);
        }
    }

    /// <summary>Buys clan points in the progress form: the drum's "more" button clicked more times, then buy and yes.</summary>
    private static void BuyPoints(int theMore)
    {
        Click(ClanProgressForm.TypeName, "btnSacrifice");
        ButtonWidget more = null;
        // The last child whose image ends in drum_more is kept; with theMore at zero it is never
        // clicked, and the aura test sees that purchase as 100 points.
        Form(BuyingClanPoints.TypeName).FindWidget("movingDrum").ForEachChild(false, w => more = ((ButtonWidget)w).ImageId.EndsWith("drum_more") ? (ButtonWidget)w : more);
        for (int i = 0; i < theMore; i++)
        {
            GameRun.Click(more);
            GameRun.Frames(10);
        }
        Click(BuyingClanPoints.TypeName, "buyBtn");
        Click(InfoMessageForm.TypeName, "yesButton");
    }

    [Fact]
    public void GivenEquipmentAndBoughtPointsRaiseTheClansLevel()
    {
        OpenClanWindow();
        CreateClan("Dragon Riders", "DRG");
        Assert.True(Shown("Clan Dragon Riders"));
        // an iron sword from the item mall, for gold, into the bag
        string context = null;
        // The mall answers with a trade context first; the buy sends it back with the price of 300
        // gold, which the map then shows as Gold: 700.
        GameCore.getSession().serverLocation.getItemMallTradeContext(3, 0, 1, (c, status) => context = c);
        Assert.True(GameRunWaits.Until(() => context != null, 20));
        GameCore.getSession().sendBuyItemInItemMall(3, context, 1, "lot_3", 300, int.MinValue);
        Assert.True(Shown("Gold: 700"));
        Click(ClanInfoForm.TypeName, "btnAddLevel");
        Form progress = Form(ClanProgressForm.TypeName);
        InventorySlotWidget sword = null;
        // The progress form lists the bag; the slot holding item 3 is the sword just bought.
        progress.FindWidget("inventoryPanel").ForEachChild(false, w => sword = (w as InventorySlotWidget).baseItemId == 3 ? (InventorySlotWidget)w : sword);
        GameRun.Click(sword);
        GameRun.Click(progress.FindWidget("sacrifice1"));
        // The sword offers 19 points toward the 1000 that level 1 shows as its target.
        Assert.True(Shown("Give for 19 points"));
        Click(ClanProgressForm.TypeName, "btnSend");
        Assert.True(Shown("19 / 1000 points"));
        // Nine extra drum clicks buy enough to reach level 2, whose target is 4000, and crystals
        // fall from 400 to 300.
        BuyPoints(9);
        Assert.True(Shown("Clan level 2"));
        Assert.True(Shown("19 / 4000 points"));
        Assert.Contains("Crystals: 300", GameRun.Texts());
        Assert.Contains("donateItems(3x1) => Ok: 1 items for 19 points", ServerLog());
    }

    [Fact]
    public void TheLeaderActivatesTheAuraWithClanPointsAndItGivesLeadership()
    {
        OpenClanWindow();
        CreateClan("Dragon Riders", "DRG");
        Assert.True(Shown("Aura +5% for 100 points"));
        // With no clan points yet, the aura button stays disabled.
        Assert.False(Form(ClanInfoForm.TypeName).FindWidget("activateAura").Enabled);
        Click(ClanInfoForm.TypeName, "btnAddLevel");
        BuyPoints(0);
        Assert.True(Shown("100 / 1000 points"));
        Click(ClanProgressForm.TypeName, "globalCloseBtn");
        // After the progress form closes, the button becomes enabled once the window sees the 100
        // points.
        Assert.True(GameRunWaits.Until(() => Form(ClanInfoForm.TypeName).FindWidget("activateAura").Enabled, 20));
        Click(ClanInfoForm.TypeName, "activateAura");
        Assert.True(Shown("Aura +5%: ") && Shown("days left"));
        // Activation spends all 100 points, and the aura's bonus appears in the hero's leadership.
        Assert.True(Shown("0 / 1000 points"));
        Assert.True(Shown("Leadership: 126"));
        Assert.Contains("activateClanAura() => Ok: licence 21 until", ServerLog());
    }

    /// <summary>
    /// At level 8 without a clan, plays again (the same player, the same server): the server's first clan with room
    /// invites him at login; he says yes and opens the clan window.
    /// </summary>
    private static void JoinIronWolves()
    {
        OpenClanWindow();
        // The program restarts to its login screen while the server process keeps running, so the
        // same player logs in again.
        GameCore.instance.RestartApplication(true);
        GameRun.Frames(2);
        StartGame();
        Assert.True(Shown("Aldric the Bold invites you into the clan", 60));
        Assert.Contains("[WOLF] Iron Wolves. Join?", GameRun.Texts());
        Click(InfoMessageForm.TypeName, "yesButton");
        // The yes is handled asynchronously; the clan button is clicked only once the player's
        // clan data is set.
        Assert.True(GameRunWaits.Until(() => GameCore.getSession().playerData.clanDescription != null, 20));
        Click("AdventurePanel", "clanBtn");
        Assert.True(Shown("Clan Iron Wolves"));
    }

    [Fact]
    public void AnInvitationOfTheServersClanIsTakenAndTheTopRanksTheClans()
    {
        JoinIronWolves();
        Assert.True(Shown("Corvin Ashford"));
        Assert.Contains("Members: 4/10", GameRun.Texts());
        Click(ClanInfoForm.TypeName, "tabTop");
        Assert.True(Shown("[LANCE]"));
        // Texts below y 200 are sorted top to bottom, so their list order gives the ranking.
        var top = PlayerLoop.LastFrame.Where(d => d.text != null && d.rect.y > 200).OrderBy(d => d.rect.y).Select(d => d.text).ToList();
        Assert.True(top.IndexOf("Iron Wolves") < top.IndexOf("Silver Lancers"));
        Assert.Contains("Rating 1450", top);
        Assert.Contains("inviteClanAnswer(1, 100003) => Ok: joined Iron Wolves", ServerLog());
    }

    [Fact]
    public void TheChallengeShowsItsPartsTheClansWinsAndRefusesAPlayerBelowItsLevel()
    {
        JoinIronWolves();
        Click(ClanInfoForm.TypeName, "tabChallenge");
        Assert.True(Shown("The clan challenge ends in 6d"));
        string[] texts = GameRun.Texts();
        foreach (string text in new[] { "Done", "Wins: 1 of 5", "Not open yet", "Win 5 duels with swordsmen in the" })
        {
            Assert.Contains(text, texts);
        }
        // The left part's results are opened, and the center part's start button is refused for
        // the player's level.
        Widget[] parts = new[] { "leftChallenge", "centerChallenge" }.Select(n => Form(ClanInfoForm.TypeName).FindWidget(n)).ToArray();
        GameRun.Click(parts[0].FindWidget("btnShowResult"));
        Assert.True(Shown("Brenna Swiftblade"));
        Assert.Contains("2 wins", GameRun.Texts());
        Click(ClanSubchallengeResultsForm.TypeName, "globalCloseBtn");
        GameRun.Click(parts[1].FindWidget("btnStartChallenge"));
        Assert.True(Shown("Your level is too low for this part of the"));
    }

    [Fact]
    public void AWonBattleOfTheChallengeCountsForTheClanInItsPart()
    {
        Login();
        // Level 10 and an army for the challenge's first part are set before the clan exists; the
        // clan window is reached directly, without OpenClanWindow.
        Cheat("level 10");
        Cheat("crystals 500");
        // an army of the Bronze part's creatures: the swordsmen of the forest's shop, a peasant and an archer
        Cheat("creature 1003 27");
        // Five stacks are sent, the last two empty; the server's onSetArmyDescription line
        // confirms the first three.
        GameCore.getSession().sendUpdateArmyStacks(new System.Collections.Generic.List<SharedTypes.StackDescription> { new SharedTypes.StackDescription(1001, 1),
            new SharedTypes.StackDescription(1002, 1), new SharedTypes.StackDescription(1003, 27), new SharedTypes.StackDescription(), new SharedTypes.StackDescription() }, true);
        Assert.True(Logged("onSetArmyDescription([1001x1,1002x1,1003x27,"));
        Click("AdventurePanel", "clanBtn");
        CreateClan("Dragon Riders", "DRG");
        Assert.True(Shown("Clan Dragon Riders"));
        Click(ClanInfoForm.TypeName, "tabChallenge");
        Assert.True(Shown("Wins: 0 of 3"));
        GameRun.Click(Form(ClanInfoForm.TypeName).FindWidget("leftChallenge").FindWidget("btnStartChallenge"));
        // Starting the left part joins the PvP pool, and the battle is fought to its end in the
        // arena.
        Assert.True(Logged("tryJoinPvPPool(1, 1) => Ok"));
        Assert.True(BattleTests.InTheArena());
        BattleTests.FightToTheEnd();
        Assert.True(LoggedMatch(@"battleFinish\(battle \d+, WinHero").Success);
        Assert.True(Logged("clan challenge: a win of Dragon Riders in the Bronze part: 1 wins, Available"));
        Assert.True(Shown("Victory!"));
        Click(BattleResultForm.mPVPFormName, "BR_closeBtn");
        Assert.True(GameRunWaits.Until(() => Form("AdventurePanel") != null, 20));
        Click("AdventurePanel", "clanBtn");
        Click(ClanInfoForm.TypeName, "tabChallenge");
        // The win counted by the server shows after the result is closed and the clan window
        // reopened.
        Assert.True(Shown("Wins: 1 of 3"));
    }

    [Fact]
    public void ASoldierHasNoneOfTheLeadersRightsAndTheServerRefusesThem()
    {
        JoinIronWolves();
        Assert.True(Shown("Corvin Ashford"));
        // The window hides or disables the leader's controls for a soldier; the server is then
        // called directly to show that it refuses the same actions.
        Form window = Form(ClanInfoForm.TypeName);
        Assert.False(window.FindWidget("btnChangeMessage").Visible);
        Assert.False(window.FindWidget("activateAura").Enabled);
        SetUp("Player");
        Assert.True(Form(ClanSettingsForm.TypeName).FindWidget("plank_small").Visible);
        Assert.False(Form(ClanSettingsForm.TypeName).FindWidget("rename").Enabled);
        AI.RAILocation server = GameCore.getSession().serverLocation;
        var answers = new System.Collections.Generic.List<int>();
        server.kickClanMember(HeroId("Corvin Ashford"), (r, s) => answers.Add(r));
        server.changeMsgOfTheDay("Mine now", (r, s) => answers.Add(r));
        server.activateClanAura((r, s) => answers.Add(r));
        server.inviteClanRequest(HeroId("Fenwick the Wanderer"), (r, s) => answers.Add(r));
        Assert.True(GameRunWaits.Until(() => answers.Count == 4, 20));
        // All four answers must be AccessDenied, compared as int because the callbacks pass a
        // plain number.
        Assert.All(answers, r => Assert.Equal((int)SharedTypes.ClanActionErrorCode.AccessDenied, r));
    }
}
