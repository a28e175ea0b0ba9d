using System;
using System.Collections.Generic;
using System.Linq;
using Gui;
using Logic;
using SharedTypes;
using Xunit;
using static GameRun;

// The army part of the game through the program's start and the server stand-in: the army manager, unit info,
// upgrades, the spellbook, resurrection and feeding, the booster and runes.
public class ArmyTests : ServerGameTest
{
    private const uint Peasant = 1001, Archer = 1002, Swordsman = 1003, Knight = 1004; // army_units.xml
    private const uint PlayerFood = 1000115; // Protocol.Consts.FOOD_ITEM_ID
    private const string Empty = "4294967295x0";

    private static HeroDescription Hero
    {
        get { return GameCore.getSession().playerData.description; }
    }

    private static ArmyManagerForm OpenArmy()
    {
        GameRun.Click(Manager.Singleton.FindForm("AdventurePanel").FindWidget("armyManagerBtn"));
        Assert.NotNull(ArmyManagerForm.Form);
        return ArmyManagerForm.Form;
    }

    private static Geom2d.Vector Center(Form theForm, string thePanel, string theName)
    {
        return theForm.FindWidget(thePanel).FindWidget(theName).WorldRect.Center;
    }

    [Fact]
    public void TheArmyManagerMovesStacksBetweenTheArmyTheReserveAndTheGarrisonThroughTheServer()
    {
        Login();
        Cheat("level 8"); // the garrison opens at minPvPLevel
        Assert.True(GameRunWaits.Until(() => GameRun.Texts().Contains("Leadership: 120"), 10));
        ArmyManagerForm form = OpenArmy();
        Assert.Contains("20 / 120", GameRun.Texts()); // peasants, leadership 1
        Assert.Contains("10 / 60", GameRun.Texts());  // archers, leadership 2

        GameRun.Drag(Center(form, "armyPanel", "0"), Center(form, "unitsStorePanel", "peasant"));
        Assert.True(Logged("onSetArmyDescription([" + Empty + ",1002x10," + Empty + "," + Empty + "," + Empty + "], True) => taken"));
        Assert.True(GameRunWaits.Until(() => Hero.unitsStore.getCreatureCountByCreatureId(Peasant) == 20, 10));
        Assert.DoesNotContain("20 / 120", GameRun.Texts());

        GameRun.Click(form.FindWidget("garrison_tab"));
        GameRun.Drag(Center(form, "unitsStorePanel", "peasant"), Center(form, "armyPanel", "0"));
        Assert.True(Logged("onSetArmyDescription([1001x20," + Empty + "," + Empty + "," + Empty + "," + Empty + "], False) => taken"));
        Assert.True(GameRunWaits.Until(() => Hero.garrisonArmyDescription.stacks[0].count == 20
            && Hero.unitsStore.getCreatureCountByCreatureId(Peasant) == 0, 10));
        Assert.Contains("20 / 120", GameRun.Texts());
    }

    [Fact]
    public void TheServerRefusesAnArmyBeyondTheHerosCreaturesTiersAndLeadership()
    {
        Login();
        Cheat("creature 1001 40");
        Cheat("creature 1003 5");
        Func<uint, uint, List<StackDescription>> army = (creature, count) => new List<StackDescription>
        {
            new StackDescription(creature, count), new StackDescription(Archer, 10), new StackDescription(),
            new StackDescription(), new StackDescription()
        };
        GameCore.getSession().sendUpdateArmyStacks(army(Peasant, 51), true);
        Assert.True(Logged("=> refused: stack 0 of 51 creatures 1001 needs more leadership than 50 (50 at most)"));
        Assert.True(GameRunWaits.Until(() => Hero.activeArmyDescription.stacks[0].count == 20, 10)); // the old army comes back
        GameCore.getSession().sendUpdateArmyStacks(army(Swordsman, 5), true);
        Assert.True(Logged("=> refused: stack 0 takes tier T1 at most, creature 1003 is T2"));
        GameCore.getSession().sendUpdateArmyStacks(army(Knight, 1), true);
        Assert.True(Logged("=> refused: the hero has not 1 of creature 1004 outside the other army"));

        GameCore.getSession().sendUpdateArmyStacks(army(Peasant, 50), true);
        Assert.True(Logged("onSetArmyDescription([1001x50,1002x10," + Empty + "," + Empty + "," + Empty + "], True) => taken"));
        Assert.True(GameRunWaits.Until(() => Hero.unitsStore.getCreatureCountByCreatureId(Peasant) == 10, 10));
    }

    [Fact]
    public void AStackShowsItsCreaturesInfoAndFullInfoWithParametersAndAbilityTooltips()
    {
        Login();
        ArmyManagerForm form = OpenArmy();
        Widget stack = form.FindWidget("armyPanel").FindWidget("0");
        GameRun.Click(stack);
        Assert.True(form.unitInfoWidget.Visible);
        Assert.Contains("Attack 1, defence 1, damage 1-2", GameRun.Texts()); // the peasant, army_units.xml

        Hover(stack);
        GameRun.Click(stack.FindWidget("info_button"));
        Assert.NotNull(UnitFullInfoForm.form);
        string[] texts = GameRun.Texts();
        Assert.Contains("Peasants", texts);
        Assert.Contains("Damage: 1-2", texts);
        Assert.Contains("Health: 5", texts);
        Hover(UnitFullInfoForm.form.FindWidget("abilities_panel").FirstChild.Value);
        Assert.Contains("Strikes an adjacent enemy.", GameRun.Texts());
        GameRun.Click(UnitFullInfoForm.form.FindWidget("globalCloseBtn"));
        Assert.Null(Manager.Singleton.FindForm(UnitFullInfoForm.TypeName));
    }

    [Fact]
    public void TheGeneralUpgradesAStackForCrystalsThroughTheTradePipeline()
    {
        Login();
        ArmyManagerForm form = OpenArmy();
        GameRun.Click(form.FindWidget("armyPanel").FindWidget("0")); // the peasants
        GameRun.Click(form.unitInfoWidget.FindWidget("btnUpgrade"));
        Assert.NotNull(UpgradeCreatureForm.theForm);
        Assert.Contains("Attack +1", GameRun.Texts()); // level 1 of the peasant's upgrade table (rpg_params.xml)
        Assert.Contains("10 crystals", GameRun.Texts()); // the feature price of level 1 of item 15 (mall.xml)

        GameRun.Click(UpgradeCreatureForm.theForm.instructorRightWidget.button);
        GameRun.Click(Manager.Singleton.FindForm(InfoMessageForm.TypeName).FindWidget("yesButton")); // the purchase's confirmation
        Assert.True(Logged("\"15:1:lot_15:10:1:trade-") );
        Assert.True(Logged("=> RES_OK: creature 1001 upgraded to level 1 x1 for 10 Crystal"));
        Assert.True(GameRunWaits.Until(() => Hero.listUpgradeCreatures.getCreatureUpgradeLevel(Peasant) == 1 && Hero.crystal == 40, 10));
        Assert.True(GameRunWaits.Until(() => GameRun.Texts().Contains("20 crystals") && GameRun.Texts().Contains("Attack +2"), 10)); // level 2 next

        GameRun.Click(UpgradeCreatureForm.theForm.FindWidget("globalCloseBtn"));
        Assert.Contains("Upgrades: 1 of 2", GameRun.Texts());
    }

    [Fact]
    public void UpgradesTakeTheirGoldBooksAndCrystalsOrAreRefused()
    {
        Login();
        LogicSession session = GameCore.getSession();
        UpgradeCreatureResult answer = null;
        session.serverLocation.upgradeCreatureRequest(Peasant, (r, status) => answer = r); // no book of tactics
        Assert.True(GameRunWaits.Until(() => answer != null, 10));
        Assert.False(answer.isOk);
        Assert.True(Logged("upgradeCreatureRequest(1001) => refused: level 1 needs 100 gold (the hero has 1000) and 1 books of tactics (he has 0)"));

        string context = null;
        session.serverLocation.getItemMallTradeContext(14, 0, 1, (c, status) => context = c); // a book of tactics, 30 crystals
        Assert.True(GameRunWaits.Until(() => context != null, 10));
        session.sendBuyItemInItemMall(14, context, 1, "lot_14", 30, int.MinValue);
        Assert.True(GameRunWaits.Until(() => Hero.inventory.countItems(14) == 1, 10));
        answer = null;
        session.serverLocation.upgradeCreatureRequest(Peasant, (r, status) => answer = r);
        Assert.True(GameRunWaits.Until(() => answer != null, 10));
        Assert.True(answer.isOk);
        Assert.Equal(1, answer.newUpgradeLevel);
        Assert.True(Logged("upgradeCreatureRequest(1001) => level 1 (chance 100%), 100 gold and 1 books taken"));
        Assert.True(GameRunWaits.Until(() => Hero.money == 900 && Hero.inventory.countItems(14) == 0, 10));

        context = null;
        session.serverLocation.getUnitUpgradeTradeContext(Peasant, (c, status) => context = c); // level 2: 20 crystals, 20 left
        Assert.True(GameRunWaits.Until(() => context != null, 10));
        Cheat("crystals 5");
        session.sendBuyItemInItemMall(15, context, 1, "lot_15", 20, 2);
        Assert.True(Logged("=> RES_INSUFFICIENT_CRYSTALS: creature 1001 upgraded to level 2 costs 20 Crystal, the hero has 5"));
        Assert.True(GameRunWaits.Until(() => GameRun.Texts().Contains("You don't have enough crystals. Buy crystals?"), 10));
        Assert.Equal(1u, Hero.listUpgradeCreatures.getCreatureUpgradeLevel(Peasant));
        GameRun.Click(Manager.Singleton.FindForm(InfoMessageForm.TypeName).FindWidget("noButton"));
    }

    [Fact]
    public void TheSpellbookSetsAQuickSlotAndUpgradesTheScrollsSpellOnTheServer()
    {
        Login();
        LogicSession session = GameCore.getSession();
        session.serverLocation.upgradeSpellRequest(3); // the fireball's first upgrade asks hero level 3
        Assert.True(Logged("upgradeSpellRequest(3) => refused: no upgrade of spell 3 after level 0 for 1000 gold at level 1"));
        session.serverLocation.setScrollOnHotSpellsPanel(3, 2); // a new hero has 3 quick slots
        Assert.True(Logged("setScrollOnHotSpellsPanel(3, 2) => refused: the hero has 3 slots"));
        Cheat("level 3");

        GameRun.Click(Manager.Singleton.FindForm("AdventurePanel").FindWidget("spellbookBtn"));
        Form book = SpellbookForm.Form;
        Assert.NotNull(book);
        Widget scroll = book.FindWidget("scroll_0"); // the fireball scroll of startupItems
        GameRun.Drag(scroll.WorldRect.Center, book.FindWidget("quick_0").WorldRect.Center);
        Assert.True(Logged("setScrollOnHotSpellsPanel(0, 2) => slots [2]"));

        GameRun.Click(scroll.FindWidget("upgradeBtn"));
        Assert.NotNull(UpgradeSpellForm.form);
        Assert.Contains("Cost: 200 gold", GameRun.Texts());
        GameRun.Click(UpgradeSpellForm.form.FindWidget("upgrade_btn"));
        Assert.True(Logged("upgradeSpellRequest(3) => level 1 for 200 gold"));
        Assert.True(GameRunWaits.Until(() => GameRun.Texts().Contains("Upgrade level 2") && Hero.money == 800, 10));
        Assert.Equal(1u, Hero.listUpgradeSpells.getCurrUpgradeLevel(3));
        Assert.Equal(2u, Hero.hotSpells.scrolls[0]);
    }

    /// <summary>Buys one of what the count picker (BuyingByCrystalForm) offers; crystals ask a confirmation first.</summary>
    private static void BuyInThePicker(bool theCrystals)
    {
        Func<Form> picker = () => Manager.Singleton.FindForm(BuyingByCrystalForm.TypeNameAll) ?? Manager.Singleton.FindForm(BuyingByCrystalForm.TypeName);
        Assert.True(GameRunWaits.Until(() => picker() != null, 10));
        GameRun.Click(picker().FindWidget("buyBtn"));
        if (theCrystals)
        {
            Assert.True(GameRunWaits.Until(() => Manager.Singleton.FindForm(InfoMessageForm.TypeName) != null, 10));
            GameRun.Click(Manager.Singleton.FindForm(InfoMessageForm.TypeName).FindWidget("yesButton"));
        }
    }

    [Fact]
    public void TheGraveyardsCreaturesAreResurrectedForGoldAndTheHungryFed()
    {
        Login();
        Cheat("kill 1001 5"); // as a lost battle: 5 peasants in the graveyard, and their morale lower
        ArmyManagerForm form = OpenArmy();
        GameRun.Click(form.graveyardBtn);
        GameRun.Click(form.FindWidget("unitsStorePanel").FindWidget("peasant"));
        GameRun.Click(form.unitInfoWidget.FindWidget("btnResurrect"));
        Form count = Manager.Singleton.FindForm(UnitCountForm.TypeName);
        Assert.Contains("25", GameRun.Texts()); // 5 peasants at resurrect_cost 5
        GameRun.Click(count.FindWidget("okBtn"));
        Assert.True(Logged("onResurrectCreatures([1001x5]) => resurrected into the reserve"));
        Assert.True(GameRunWaits.Until(() => Hero.unitsStore.getCreatureCountByCreatureId(Peasant) == 5 && Hero.money == 975, 10));

        GameRun.Click(form.tavernBtn);
        GameRun.Click(form.FindWidget("unitsStorePanel").FindWidget("peasant"));
        GameRun.Click(form.unitInfoWidget.FindWidget("btnFeed"));
        Form food = Manager.Singleton.FindForm(FoodsStackForm.TypeName);
        Assert.False(food.FindWidget("yes_button").Enabled);
        GameRun.Click(food.FindWidget("buy_button"));
        BuyInThePicker(false);
        Assert.True(GameRunWaits.Until(() => food.FindWidget("yes_button").Enabled, 10)); // the form follows the bag
        GameRun.Click(food.FindWidget("yes_button"));
        Assert.True(Logged("onFeedCreatures([1001x1]) => 1001 fed"));
        Assert.True(GameRunWaits.Until(() => Hero.listMoralCreatures.getCreatureMoral(Peasant, 0) == 10 && Hero.inventory.countItems(PlayerFood) == 0, 10));
        GameCore.getSession().armyManager.onFeedCreatures(new List<ArmyStoreDescription> { new ArmyStoreDescription(Peasant, 1) });
        Assert.True(Logged("onFeedCreatures([1001x1]) => 1001 refused: creature 1001 is not hungry"));
    }

    [Fact]
    public void ResurrectionAndFeedingAreRefusedWithoutTheirGoldFoodOrDead()
    {
        Login();
        LogicSession session = GameCore.getSession();
        session.armyManager.onFeedCreatures(new List<ArmyStoreDescription> { new ArmyStoreDescription(Archer, 1) });
        Assert.True(Logged("onFeedCreatures([1002x1]) => 1002 refused: the bag has not 1 food")); // neutral morale, below the maximum
        Cheat("kill 1001 15");
        session.armyManager.onResurrectCreatures(new List<ArmyStoreDescription> { new ArmyStoreDescription(Peasant, 16) });
        Assert.True(Logged("onResurrectCreatures([1001x16]) => refused: the graveyard has not 16 of creature 1001"));

        Cheat("gold 70"); // the army's peasant stack takes 15 back at 5 gold each: 75
        int answer = 0;
        session.serverLocation.resurrectCreaturesFitCurrentLeadership((r, status) => answer = r);
        Assert.True(GameRunWaits.Until(() => answer != 0, 10));
        Assert.Equal((int)Protocol.ResurrectCreaturesFitCurrentLeadership.RES_INSUFFICIENT_FUNDS, answer);
        Cheat("gold 80");
        answer = 0;
        session.serverLocation.resurrectCreaturesFitCurrentLeadership((r, status) => answer = r);
        Assert.True(GameRunWaits.Until(() => answer != 0, 10));
        Assert.Equal((int)Protocol.ResurrectCreaturesFitCurrentLeadership.RES_OK, answer);
        Assert.True(GameRunWaits.Until(() => Hero.activeArmyDescription.stacks[0].count == 20 && Hero.money == 5, 10));
    }

    [Fact]
    public void ABoostersThreeCreaturesShowInTheBoosterFormAndJoinTheReserve()
    {
        Login();
        // bought through the mall's trade pipeline: the royal shop's scroll bar jumps over the booster's row since main's new lots
        string context = null;
        GameCore.getSession().serverLocation.getItemMallTradeContext(18, 0, 1, (c, status) => context = c);
        Assert.True(GameRunWaits.Until(() => context != null, 10));
        GameCore.getSession().sendBuyItemInItemMall(18, context, 1, "lot_18", 25, int.MinValue);
        Assert.True(GameRunWaits.Until(() => Hero.inventory.countItems(18) == 1, 10));
        GameRun.Click(Manager.Singleton.FindForm("AdventurePanel").FindWidget("bagBtn"));
        Widget slot = null;
        InventoryForm.Form.ForEachChild(true, w => slot = w is InventorySlotWidget && ((InventorySlotWidget)w).baseItemId == 18 ? w : slot);
        GameRun.Click(slot);
        GameRun.Click(InventoryForm.Form.FindWidget("useBtn"));
        GameRun.Click(Manager.Singleton.FindForm(InfoMessageForm.TypeName).FindWidget("yesButton"));
        Assert.True(Logged("useInventoryItem(18) => booster opened: "));
        Assert.True(GameRunWaits.Until(() => Manager.Singleton.FindForm(BoosterForm.TypeName) != null, 10));
        Form booster = Manager.Singleton.FindForm(BoosterForm.TypeName);
        Assert.True(GameRunWaits.Until(() => booster.FindWidget("boosterFormCloseBtn2").Visible, 20)); // the three slots opened
        string[] texts = GameRun.Texts();
        Assert.Equal(3, texts.Count(t => t.StartsWith("x")));
        Assert.Contains("Buy another for 25 crystals", texts);
        long creatures = Hero.unitsStore.reserve.Sum(c => (long)c.count) + Hero.activeArmyDescription.stacks.Sum(c => (long)c.count);
        Assert.True(creatures >= 30 + 3 * 3 && Hero.inventory.countItems(18) == 0); // the 30 of the start, at least 3 swordsmen a stack
        GameRun.Click(booster.FindWidget("globalCloseBtn"));
        Assert.Null(Manager.Singleton.FindForm(BoosterForm.TypeName));
    }

    [Fact]
    public void ARuneOfTheBookGoesIntoAnAttackSlotThroughTheServer()
    {
        Login();
        GameRun.Click(Manager.Singleton.FindForm("AdventurePanel").FindWidget("spellbookBtn"));
        Form book = SpellbookForm.Form;
        GameRun.Click(book.FindWidget("runebookTabBtn"));
        Assert.Contains("Attack runes", GameRun.Texts());
        GameRun.Click(book.FindWidget("book_rune_0")); // the power rune (pos_in_book 0 of runes.xml)
        GameRun.Click(book.FindWidget("btnBuy")); // 40 crystals
        BuyInThePicker(true);
        Assert.True(GameRunWaits.Until(() => Hero.runesData.findRuneInStore(20) != null && Hero.runesData.findRuneInStore(20).count == 1, 10));
        GameRun.Click(book.FindWidget("book_rune_0"));
        GameRun.Click(book.FindWidget("attack_rune_0"));
        Form moving = Manager.Singleton.FindForm(MovingRunesForm.TypeName);
        Assert.NotNull(moving);
        Assert.Contains("In the slot: 1", GameRun.Texts());
        GameRun.Click(moving.FindWidget("okBuy"));
        Assert.True(Logged("changeActiveRuneRequest([attack 20x1,castle 4294967295x0,castle 4294967295x0], 1) => taken"));
        Assert.True(GameRunWaits.Until(() => Hero.runesData.activePanels.attackPanel[0].count == 1
            && Hero.runesData.findRuneInStore(20).count == 0, 10));
    }

    [Fact]
    public void RuneSlotsHoldOnlyTheHerosRunesAndThePowerRuneIsFreeOnce()
    {
        Login();
        LogicSession session = GameCore.getSession();
        RunesData.Panels panels = new RunesData.Panels();
        panels.attackPanel[0] = new RunesData.Item(20, 1); // the hero has no rune
        uint answer = 0;
        session.serverLocation.changeActiveRuneRequest(panels, 7, (r, status) => answer = r);
        Assert.True(GameRunWaits.Until(() => answer != 0, 10));
        Assert.Equal(7u, answer); // without the high bit: refused, the client rolls back
        Assert.True(Logged("=> refused: the hero has not 1 runes 20"));

        bool? given = null;
        session.serverLocation.givePowerRuneFirstTime((g, status) => given = g);
        Assert.True(GameRunWaits.Until(() => given == true, 10));
        Assert.True(GameRunWaits.Until(() => Hero.runesData.powerRuneItemId != null && Hero.runesData.powerRuneItemId.data == 20, 10));
        given = null;
        session.serverLocation.givePowerRuneFirstTime((g, status) => given = g);
        Assert.True(GameRunWaits.Until(() => given == false, 10));
    }

    [Fact]
    public void BeforeAMuchStrongerEnemyThePowerRuneIsOfferedTheFirstFree()
    {
        Login();
        Cheat("level 3");
        Cheat("kill 1001 19");
        Cheat("kill 1002 10"); // a peasant left against eight wolves
        ActivateAuraStrengtheningForm.iBattleCount = 3; // powerRune_freqOffer battles since the last offer
        BattleTests.OpenForestArmy(1);
        GameRun.Click(ArmyInfoForm.Form.getStartBattleButton());
        Assert.True(Shown("The enemy is three times as strong as")); // the offer of the rune of power, 40 crystals
        GameRun.Click(Manager.Singleton.FindForm(ActivateAuraStrengtheningForm.TypeName).FindWidget("activateBtn"));
        Assert.True(Logged("givePowerRuneFirstTime() => true: the power rune is active"));
        Assert.True(Logged("=> onStartBattle(battle "));
        Assert.True(BattleTests.InTheArena());
    }
}
