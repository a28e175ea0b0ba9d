/*
 * Runs the shop and offer flows against the game server through ServerGameTest. OfferTest holds
 * the shared steps: reaching the hero bar, logging in past the daily reward, using an item from
 * the bag, buying one lot for crystals, and buying for real money. Each test class that needs a
 * server event passes a variable name and value to the base constructor. Tests check the drawn
 * texts, the server's log lines, and the hero's money and bag in the session.
 */
using System.Linq;
using Gui;
using Xunit;
using static GameRun;

// The minishops, the goods for real money, licences, offers, lottery boxes, packs, the daily reward and Steam DLCs,
// through the program's start and the server stand-in.
public abstract class OfferTest : ServerGameTest
{
    /// <summary>
    /// The name and value go on to ServerGameTest. Both default to null, as for the classes here
    /// that declare no constructor.
    /// </summary>
    protected OfferTest(string theVariable = null, string theValue = null)
        : base(theVariable, theValue)
    {
    }

    protected static Widget HeroBar(string theButton)
    {
        // Finds a button by name inside the adventure panel's hero info bar.
        return Manager.Singleton.FindForm("AdventurePanel").FindWidget("hero_info_bar").FindWidget(theButton);
    }

    /// <summary>Logs in, takes the daily reward that the server sends, and closes the first login's messages.</summary>
    protected static void LoginTakingTheDailyReward()
    {
        StartGame();
        Assert.True(OnTheMap());
        // The daily reward form must appear before its close button can be clicked. The other
        // first-login messages are closed after it.
        Assert.True(GameRunWaits.Until(() => Manager.Singleton.FindForm(DailyRewardForm.TypeName) != null, 10));
        Click(Manager.Singleton.FindForm(DailyRewardForm.TypeName).FindWidget("closeBtn2"));
        CloseTheServersMessages();
    }

    /// <summary>Opens the bag, selects the item's slot, clicks Use and says yes.</summary>
    protected static void UseFromTheBag(uint theItemId)
    {
        Click(Manager.Singleton.FindForm("AdventurePanel").FindWidget("bagBtn"));
        InventorySlotWidget slot = null;
        // ForEachChild visits the inventory form's widgets. The lambda keeps the last slot whose
        // baseItemId matches and otherwise keeps what slot already held. When no slot holds the
        // item, slot stays null.
        InventoryForm.Form.ForEachChild(true, w => slot = (w as InventorySlotWidget)?.baseItemId == theItemId ? (InventorySlotWidget)w : slot);
        Click(slot);
        Click(InventoryForm.Form.FindWidget("useBtn"));
        // The message box that follows confirms the use.
        Click(Manager.Singleton.FindForm(InfoMessageForm.TypeName).FindWidget("yesButton"));
    }

    /// <summary>Buys one of the goods that the count form offers, and says yes to paying in crystals.</summary>
    protected static void BuyOne()
    {
        // The count form must be the focused form before its buy button is clicked.
        Assert.True(GameRunWaits.Until(() => Manager.Singleton.GetFocusForm() is BuyingByCrystalForm, 10));
        Click(Manager.Singleton.GetFocusForm().FindWidget("buyBtn"));
        Assert.True(GameRunWaits.Until(() => Manager.Singleton.FindForm(InfoMessageForm.TypeName) != null, 10));
        Click(Manager.Singleton.FindForm(InfoMessageForm.TypeName).FindWidget("yesButton"));
    }

    /// <summary>
    /// Clicks a button that buys for real money: the platform's bridge (its lines on the console) leaves the product
    /// unpaid, and the hero's crystals stay as they were.
    /// </summary>
    protected static void BuyUnpaid(Widget theButton, string theProduct)
    {
        // The crystals before the click, compared after it.
        long crystals = GameCore.getSession().playerData.description.GetMoney(SharedTypes.MoneyType.Crystal);
        System.IO.TextWriter old = System.Console.Out;
        System.IO.StringWriter lines = new System.IO.StringWriter();
        // Console output goes to lines during the click so the bridge's report can be searched.
        // The finally block restores the old writer even when the click throws.
        System.Console.SetOut(lines);
        try
        {
            Click(theButton);
            // Forty frames give the bridge time to print its report.
            Frames(40);
        }
        finally
        {
            System.Console.SetOut(old);
        }
        Assert.Contains("purchase of " + theProduct + " not completed: unpaid", lines.ToString());
        Assert.Equal(crystals, GameCore.getSession().playerData.description.GetMoney(SharedTypes.MoneyType.Crystal));
        // The server must never have received a real-money purchase.
        Assert.DoesNotContain("MESSAGE_TYPE_PURCHASE_FOR_REAL_MONEY", ServerLog());
    }

}

public class OfferTests : OfferTest
{
    [Fact]
    public void TheGoldMinishopSellsGoldForCrystals()
    {
        Login();
        Click(HeroBar("add_money_button"));
        Form shop = Manager.Singleton.FindForm(GameMoneyMinishopForm.TypeName);
        Assert.NotNull(shop);
        // The buy costs 10 crystals: the form shows 50 crystals before it and 40 after.
        Assert.True(Shown("You have 1 000 gold and 50 crystals"));
        Assert.Contains("+1500 gold", Texts());
        Click(shop.FindWidget("buyItemButton"));
        BuyOne();
        Assert.True(Logged("MALL_INTERACTION, \"40:1:lot_40:10:-2147483648:"));
        Assert.True(Shown("You have 1 500 gold and 40 crystals"));
        Assert.Contains("Gold: 1 500", Texts());
    }

    [Fact]
    public void CrystalsForRealMoneyGoToThePlatformsBillingAndStayUnpaid()
    {
        Login();
        Click(HeroBar("add_crystals_button"));
        Form shop = Manager.Singleton.FindForm(CrystalMinishopForm.TypeName);
        Assert.NotNull(shop);
        Assert.True(Shown("You have 50 crystals"));
        Assert.Contains("$4.99", Texts());
        // The product id is the one the bridge reports as unpaid.
        BuyUnpaid(shop.FindWidget("Buy"), "com.fenbenix.kingsbounty.20gem");
        Assert.Contains("Crystals: 50", Texts());
    }
}

public class RedBrilliantTests : OfferTest
{
    public RedBrilliantTests()
        : base("GAME_SERVER_OFFER_EVENTS", "red_brilliant:2")
    {
    }

    [Fact]
    public void TheRedBrilliantOffersItsPacksUntilItLeaves()
    {
        Login();
        // The event keeps the red brilliant for 2 hours, so its timer reads 01:59 shortly after
        // login.
        Assert.True(Logged("event red_brilliant: the red brilliant stays 2 h"));
        Assert.True(GameRunWaits.Until(() => Texts().Any(t => t.StartsWith("01:59:")), 10));
        Click(Manager.Singleton.FindForm("AdventurePanel").FindWidget("actors_panel").FindWidget("actorButton"));
        Form offer = Manager.Singleton.FindForm(RedBrilliantForm.TypeName);
        Assert.NotNull(offer);
        Assert.Contains("100 and 100 more", Texts());
        Assert.Contains("$9.99", Texts());
        // The first child of the offer's button panel buys the pack for real money.
        BuyUnpaid(offer.FindWidget("buttonPanel").FirstChild.Value, "com.fenbenix.kingsbounty.20and20gem");
    }
}

public class TacticBookMinishopTests : OfferTest
{
    [Fact]
    public void TheUpgradeWithoutBooksOpensTheTacticBookMinishop()
    {
        Login();
        Click(Manager.Singleton.FindForm("AdventurePanel").FindWidget("armyManagerBtn"));
        Click(ArmyManagerForm.Form.FindWidget("armyPanel").FindWidget("0")); // the peasants
        // The peasants' upgrade opens the upgrade form. Its left instructor needs a tactic book
        // the hero lacks, so clicking it opens the minishop.
        Click(ArmyManagerForm.Form.unitInfoWidget.FindWidget("btnUpgrade"));
        Click(UpgradeCreatureForm.theForm.instructorLeftWidget.button); // the captain: gold and a book of tactics
        Form shop = Manager.Singleton.FindForm(TacticBookMinishopForm.TypeName);
        Assert.NotNull(shop);
        Assert.True(Shown("Tactic book"));
        Click(shop.FindWidget("buyItemButton"));
        BuyOne();
        Assert.True(Logged("MALL_INTERACTION, \"14:1:lot_14:30:"));
        // Crystals fall from 50 to 20 once the book is bought.
        Assert.True(GameRunWaits.Until(() => GameCore.getSession().playerData.description.GetMoney(SharedTypes.MoneyType.Crystal) == 20, 10));
        Assert.True(GameRunWaits.Until(() => Texts().Contains("You have 1"), 10)); // the book in the bag
    }
}

public class LicenseMinishopTests : OfferTest
{
    [Fact]
    public void ThePatrolsBuyOpensTheLicenceMinishopAndTheUsedLicenceShowsItsTimeLeft()
    {
        Login();
        Click(Manager.Singleton.FindForm("AdventurePanel").FindWidget("patrolBtn"));
        Form patrol = Manager.Singleton.FindForm(PatrolModeStartForm.TypeName);
        Click(patrol.FindWidget("license_pathfinder_add_btn"));
        Form shop = Manager.Singleton.FindForm(LicenseMinishopForm.TypeName);
        Assert.NotNull(shop);
        Assert.True(Shown("Pathfinder's licence"));
        Click(shop.FindWidget("buyItemButton"));
        BuyOne();
        Assert.True(Logged("MALL_INTERACTION, \"45:1:lot_45:40:"));
        // After the purchase, a message offers to use the licence at once. Saying yes uses it on
        // the server.
        Assert.True(Shown("You got Pathfinder's licence. Use it now?"));
        Click(Manager.Singleton.FindForm(InfoMessageForm.TypeName).FindWidget("yesButton"));
        Assert.True(Logged("useInventoryItem(45) => licence 524289"));
        Click(shop.FindWidget("globalCloseBtn"));
        // The time text reads "none" until the licence is active. After that it shows hours and
        // minutes.
        Assert.True(GameRunWaits.Until(() => ((RichTextWidget)patrol.FindWidget("time_pathfinder_txt")).Text != "none", 10));
        Assert.Matches(@"^\d+ h \d+ min$", ((RichTextWidget)patrol.FindWidget("time_pathfinder_txt")).Text);
        // the active licence's icon in the hero bar
        Assert.Contains(UnityEngine.PlayerLoop.LastFrame, d => d.ToString().StartsWith("image license_pathfinder_pic at"));
    }
}

public class PremiumLicenseTests : OfferTest
{
    [Fact]
    public void TheAuraBoughtInItsShopShowsOnTheBarWithItsTimeLeft()
    {
        Login();
        Widget bar = Manager.Singleton.FindForm("AdventurePanel").FindWidget("premium_license_bar");
        // Before any purchase, the premium bar shows that no aura is active.
        Assert.True(Shown("No royal aura"));
        Click(bar.FindWidget("shop_button"));
        Form shop = Manager.Singleton.FindForm(PremiumLicenseShopForm.TypeName);
        Assert.NotNull(shop);
        Assert.True(Shown("Gold from battles +"));
        Click(shop.FindWidget("buy_button_bronze"));
        BuyOne();
        Assert.True(Logged("MALL_INTERACTION, \"4:1:lot_4:50:"));
        Assert.True(Shown("You got Bronze premium. Use it now?"));
        Click(Manager.Singleton.FindForm(InfoMessageForm.TypeName).FindWidget("yesButton"));
        Assert.True(Logged("useInventoryItem(4) => licence 786433"));
        Click(shop.FindWidget("globalCloseBtn"));
        Assert.True(Shown("Royal aura"));
        Assert.DoesNotContain("No royal aura", Texts());
        // The aura's time left is shown in days and hours, where the licence showed hours and
        // minutes.
        Assert.Matches(@"^\d+ d \d+ h$", ((RichTextWidget)bar.FindWidget("timer_label")).Text); // the time left
    }
}

public class DailyRewardTests : OfferTest
{
    public DailyRewardTests()
        : base("GAME_SERVER_OFFER_EVENTS", "daily_reward:3")
    {
    }

    [Fact]
    public void TheFirstLoginOfTheThirdDayInARowGivesThatDaysReward()
    {
        StartGame();
        Assert.True(OnTheMap());
        // With daily_reward:3 the server treats this login as the third day in a row. The log line
        // lists that day's gold and item.
        Assert.True(Logged("daily reward of day 3: 300 gold, item 43 x1"));
        Assert.True(Shown("Your reward for playing today: 300 gold"));
        Form form = Manager.Singleton.FindForm(DailyRewardForm.TypeName);
        // The form marks the third day's reward.
        Assert.True(form.FindWidget("reward_select_3").Visible);
        Assert.Contains("and Adventurer's pack x1", Texts());
        Click(form.FindWidget("closeBtn2"));
        Assert.Null(Manager.Singleton.FindForm(DailyRewardForm.TypeName));
        CloseTheServersMessages();
        // The reward's 300 gold is added to the starting 1 000, giving 1 300.
        Assert.Contains("Gold: 1 300", Texts());
    }

    [Fact]
    public void ThePackOfTheDailyRewardOpensFromTheBagAndShowsWhatItHeld()
    {
        LoginTakingTheDailyReward();
        UseFromTheBag(43);
        // Opening item 43 puts three of item 1 and one of item 14 in the bag, and the form names
        // them.
        Assert.True(Logged("useInventoryItem(43) => used, Item 1 x3, Item 14 x1"));
        Assert.True(Shown("You opened Adventurer's pack"));
        Assert.Contains("Healing potion x3", Texts());
        Assert.Contains("Tactic book x1", Texts());
        // The pack opens in PackOpen's small mode, and its form is found by the name GetTypeName
        // returns for that mode.
        Click(Manager.Singleton.FindForm(PackOpen.GetTypeName(PackOpen.Mode.Small)).FindWidget("btnApply"));
        Assert.Null(Manager.Singleton.FindForm(PackOpen.GetTypeName(PackOpen.Mode.Small)));
    }
}

public class SpecialOfferTests : OfferTest
{
    [Fact]
    public void TheSalesEventOpensTheSpecialOfferWhichSellsItsLot()
    {
        Login();
        // The predicate accepts any TextEventActorWidget, so this waits for the first event actor
        // to appear in the actors panel.
        Assert.True(GameRunWaits.Until(() => Location.instance.form.actorsPanel.FindWidget<TextEventActorWidget>(w => true) != null, 10));
        Click(Location.instance.form.actorsPanel.FindWidget<TextEventActorWidget>(w => true).FindWidget("actorButton"));
        // the form shows itself when its picture has loaded (or failed to)
        Assert.True(GameRunWaits.Until(() => Manager.Singleton.FindForm(TextEventForm.TypeName) != null && Manager.Singleton.FindForm(TextEventForm.TypeName).Visible, 10));
        Assert.True(Logged("GET /events/sale.png -> 200 image/png")); // its blank placeholder
        Click(Manager.Singleton.FindForm(TextEventForm.TypeName).FindWidget("actionBtn"));
        Assert.True(GameRunWaits.Until(() => Manager.Singleton.FindForm(SpecialOfferForm.TypeName) != null, 10));
        Form offer = Manager.Singleton.FindForm(SpecialOfferForm.TypeName);
        Assert.True(Shown("Special offer: Adventurer's pack"));
        Assert.Contains("Buy 1", Texts());
        // The special offer's buy goes straight to the yes of the message box, without the count
        // form.
        Click(offer.FindWidget("buyBtn"));
        Assert.True(GameRunWaits.Until(() => Manager.Singleton.FindForm(InfoMessageForm.TypeName) != null, 10));
        Click(Manager.Singleton.FindForm(InfoMessageForm.TypeName).FindWidget("yesButton"));
        Assert.True(Logged("MALL_INTERACTION, \"43:1:lot_43:20:"));
        // Crystals fall from 50 to 30.
        Assert.True(Shown("Crystals: 30"));
        Assert.Null(Manager.Singleton.FindForm(SpecialOfferForm.TypeName));
    }
}

public class AdvertisementTests : OfferTest
{
    public AdvertisementTests()
        : base("GAME_SERVER_OFFER_EVENTS", "advertisement:1")
    {
    }

    [Fact]
    public void TheAdvertisementShowsTheSpecialOfferOrTheGoldAuraToAHeroWithoutAura()
    {
        StartGame();
        Assert.True(OnTheMap());
        Assert.True(Logged("event advertisement: the purchase dialog"));
        // The advertisement may open either form. The wait accepts both, and the next line picks
        // the text to expect from the one that opened.
        Assert.True(GameRunWaits.Until(() => Manager.Singleton.FindForm(SpecialOfferForm.TypeName) != null
            || Manager.Singleton.FindForm(PremiumLicenseShopSpecialForm.TypeName) != null, 10));
        Assert.True(Shown(Manager.Singleton.FindForm(SpecialOfferForm.TypeName) != null ? "Special offer: Adventurer's pack" : "The gold aura for "));
    }
}

public class LotteryBoxTests : OfferTest
{
    public LotteryBoxTests()
        : base("GAME_SERVER_OFFER_EVENTS", "daily_reward:2")
    {
    }

    [Fact]
    public void TheLuckyBoxOfTheDailyRewardDrawsThreePrizesIntoTheBag()
    {
        LoginTakingTheDailyReward();
        UseFromTheBag(44);
        // Groups 1, 3 and 5 capture the drawn item ids, and groups 2, 4 and 6 their counts.
        System.Text.RegularExpressions.Match drawn = LoggedMatch(@"useInventoryItem\(44\) => lottery box opened: (\d+)x(\d+), (\d+)x(\d+), (\d+)x(\d+)");
        Assert.True(drawn.Success);
        Assert.True(GameRunWaits.Until(() => Manager.Singleton.FindForm(LotteryBoxForm.TypeName) != null, 10));
        Form box = Manager.Singleton.FindForm(LotteryBoxForm.TypeName);
        Assert.True(Shown("Lucky box"));
        Assert.True(GameRunWaits.Until(() => box.FindWidget("buyBtn").Visible, 10)); // the three slots open in turn
        Assert.True(Shown("Buy another one"));
        foreach (int i in new[] { 1, 3, 5 })
        {
            // Each drawn item's name is translated through the text manager before it is searched
            // for among the drawn texts.
            string name = GameCore.getSession().itemsCollection.getItemDefaults(uint.Parse(drawn.Groups[i].Value)).name;
            Assert.Contains(Common.TextManager.Singleton.GetText(name), Texts());
            // The bag must hold at least the drawn count, since it may have held some of that item
            // already.
            Assert.True(GameCore.getSession().playerData.description.inventory.countItems(uint.Parse(drawn.Groups[i].Value)) >= ulong.Parse(drawn.Groups[i + 1].Value));
        }
        // Opening the box uses it up.
        Assert.Equal(0ul, GameCore.getSession().playerData.description.inventory.countItems(44));
        Click(box.FindWidget("globalCloseBtn"));
        Assert.Null(Manager.Singleton.FindForm(LotteryBoxForm.TypeName));
    }
}

public class RoyalSupportTests : OfferTest
{
    public RoyalSupportTests()
        : base("GAME_SERVER_OFFER_EVENTS", "royal_support:1002:12:1005:4")
    {
    }

    [Fact]
    public void TheRoyalSupportShowsTheCreaturesThatJoinedTheHero()
    {
        StartGame();
        Assert.True(OnTheMap());
        // The event's value lists creature ids with counts, which the log line repeats as 1002 x12
        // and 1005 x4.
        Assert.True(Logged("event royal_support: 1002 x12, 1005 x4"));
        Assert.True(GameRunWaits.Until(() => Manager.Singleton.FindForm(RoyalSupportForm.TypeName) != null, 10));
        Assert.True(Shown("Archers x12"));
        Assert.Contains("Wolves", Texts());
        SharedTypes.HeroDescription hero = GameCore.getSession().playerData.description;
        Assert.True(GameRunWaits.Until(() => hero.activeArmyDescription.stacks[1].count == 22
            && hero.unitsStore.getCreatureCountByCreatureId(1005) == 4, 10)); // archers 10 + 12, wolves into the reserve
        Click(Manager.Singleton.FindForm(RoyalSupportForm.TypeName).FindWidget("royalSupportFormCloseBtn2"));
        Assert.Null(Manager.Singleton.FindForm(RoyalSupportForm.TypeName));
    }
}

public class SteamDlcTests : OfferTest
{
    public SteamDlcTests()
        : base("GAME_SERVER_OFFER_EVENTS", "steam_dlc:knights_pack")
    {
    }

    [Fact]
    public void AnOwnedDlcShowsTheItemsItPutInTheBag()
    {
        StartGame();
        Assert.True(OnTheMap());
        // The knights_pack event puts the DLC's items in the bag, listed by item id and count in
        // the log line.
        Assert.True(Logged("event steam_dlc: knights_pack activated, 3 x1, 1 x5"));
        Assert.True(GameRunWaits.Until(() => Manager.Singleton.FindForm(SteamDlcForm.TypeName) != null, 10));
        Assert.True(Shown("Healing potion"));
        Assert.Contains("Iron sword", Texts());
        Click(Manager.Singleton.FindForm(SteamDlcForm.TypeName).FindWidget("okBtn"));
        Assert.Null(Manager.Singleton.FindForm(SteamDlcForm.TypeName));
        // Item 1 goes from the 3 held at start, plus the DLC's 5, to 8.
        Assert.True(GameRunWaits.Until(() => GameCore.getSession().playerData.description.inventory.countItems(1) == 8, 10)); // 3 of the start
    }
}
