using System;
using System.Linq;
using Gui;
using Xunit;

// The minishops, the goods for real money, licences, offers, lottery boxes, packs, the daily reward and Steam DLCs,
// through the program's start and the server stand-in.
public static class Offers
{
    /// <summary>Logs in and closes the two message boxes that the server sends at the first login.</summary>
    public static void LoginToTheMap()
    {
        GameRun.Click(GameRun.Find<ButtonExWidget>(LoginForm.instance, "btnStartGame"));
        Assert.True(GameRunWaits.Until(() => Location.instance != null && Manager.Singleton.FindForm("AdventurePanel") != null
            && GameRun.Texts().Contains("Leadership: 50"), 20));
        foreach (string message in new[] { "Welcome to the realm!", "You received a gift from Royal Courier" })
        {
            Assert.True(Shown(message));
            GameRun.Click(Manager.Singleton.FindForm(InfoMessageForm.TypeName).FindWidget("closeButton"));
        }
    }

    public static bool Shown(string theText)
    {
        return GameRunWaits.Until(() => GameRun.Texts().Any(t => t.Contains(theText)), 20);
    }

    public static bool Logged(string theText)
    {
        return GameRunWaits.Until(() => GameRun.ServerLog().Contains(theText), 10);
    }

    public static Widget HeroBar(string theButton)
    {
        return Manager.Singleton.FindForm("AdventurePanel").FindWidget("hero_info_bar").FindWidget(theButton);
    }

    /// <summary>Buys one of the goods that the count form offers, and says yes to paying in crystals.</summary>
    public static void BuyOne()
    {
        Assert.True(GameRunWaits.Until(() => Manager.Singleton.FindForm(BuyingByCrystalForm.TypeNameAll) != null, 10));
        GameRun.Click(Manager.Singleton.FindForm(BuyingByCrystalForm.TypeNameAll).FindWidget("buyBtn"));
        Assert.True(GameRunWaits.Until(() => Manager.Singleton.FindForm(InfoMessageForm.TypeName) != null, 10));
        GameRun.Click(Manager.Singleton.FindForm(InfoMessageForm.TypeName).FindWidget("yesButton"));
    }

    /// <summary>Runs the action while the console's lines are kept (the native bridge logs through Debug), gives them.</summary>
    public static string Console(Action theAction)
    {
        System.IO.TextWriter old = System.Console.Out;
        System.IO.StringWriter lines = new System.IO.StringWriter();
        System.Console.SetOut(lines);
        try
        {
            theAction();
        }
        finally
        {
            System.Console.SetOut(old);
        }
        return lines.ToString();
    }
}

public class OfferTests : ServerGameTest
{
    [Fact]
    public void TheGoldMinishopSellsGoldForCrystals()
    {
        Offers.LoginToTheMap();
        GameRun.Click(Offers.HeroBar("add_money_button"));
        Form shop = Manager.Singleton.FindForm(GameMoneyMinishopForm.TypeName);
        Assert.NotNull(shop);
        Assert.True(Offers.Shown("You have 1 000 gold and 50 crystals"));
        Assert.Contains("+1500 gold", GameRun.Texts());
        GameRun.Click(shop.FindWidget("buyItemButton"));
        Offers.BuyOne();
        Assert.True(Offers.Logged("MALL_INTERACTION, \"40:1:lot_40:10:-2147483648:"));
        Assert.True(Offers.Shown("You have 1 500 gold and 40 crystals"));
        Assert.Contains("Gold: 1 500", GameRun.Texts());
    }

    [Fact]
    public void CrystalsForRealMoneyGoToThePlatformsBillingAndStayUnpaid()
    {
        Offers.LoginToTheMap();
        GameRun.Click(Offers.HeroBar("add_crystals_button"));
        Form shop = Manager.Singleton.FindForm(CrystalMinishopForm.TypeName);
        Assert.NotNull(shop);
        Assert.True(Offers.Shown("You have 50 crystals"));
        Assert.Contains("$4.99", GameRun.Texts());
        string bridge = Offers.Console(() =>
        {
            GameRun.Click(shop.FindWidget("Buy"));
            GameRun.Frames(40);
        });
        Assert.Contains("purchase of com.fenbenix.kingsbounty.20gem not completed: unpaid", bridge);
        Assert.Equal(50, GameCore.getSession().playerData.description.GetMoney(SharedTypes.MoneyType.Crystal));
        Assert.Contains("Crystals: 50", GameRun.Texts());
        Assert.DoesNotContain("MESSAGE_TYPE_PURCHASE_FOR_REAL_MONEY", GameRun.ServerLog());
    }
}

public class RedBrilliantTests : ServerGameTest
{
    public RedBrilliantTests()
        : base("GAME_SERVER_OFFER_EVENTS", "red_brilliant:2")
    {
    }

    [Fact]
    public void TheRedBrilliantOffersItsPacksUntilItLeaves()
    {
        Offers.LoginToTheMap();
        Assert.True(Offers.Logged("event red_brilliant: the red brilliant stays 2 h"));
        Assert.True(GameRunWaits.Until(() => GameRun.Texts().Any(t => t.StartsWith("01:59:")), 10));
        GameRun.Click(Manager.Singleton.FindForm("AdventurePanel").FindWidget("actors_panel").FindWidget("actorButton"));
        Form offer = Manager.Singleton.FindForm(RedBrilliantForm.TypeName);
        Assert.NotNull(offer);
        Assert.Contains("100 and 100 more", GameRun.Texts());
        Assert.Contains("$9.99", GameRun.Texts());
        string bridge = Offers.Console(() =>
        {
            GameRun.Click(offer.FindWidget("buttonPanel").FirstChild.Value);
            GameRun.Frames(20);
        });
        Assert.Contains("purchase of com.fenbenix.kingsbounty.20and20gem not completed: unpaid", bridge);
    }
}
