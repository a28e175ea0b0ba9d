using System;
using System.Linq;
using Gui;
using Xunit;

// The minishops, the goods for real money, licences, offers, lottery boxes, packs, the daily reward and Steam DLCs,
// through the program's start and the server stand-in.
public class OfferTests : ServerGameTest
{
    public OfferTests()
    {
    }

    protected OfferTests(string theVariable, string theValue)
        : base(theVariable, theValue)
    {
    }

    /// <summary>Logs in and closes the two message boxes that the server sends at the first login.</summary>
    protected static void LoginToTheMap()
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

    protected static bool Shown(string theText)
    {
        return GameRunWaits.Until(() => GameRun.Texts().Any(t => t.Contains(theText)), 20);
    }

    protected static bool Logged(string theText)
    {
        return GameRunWaits.Until(() => GameRun.ServerLog().Contains(theText), 10);
    }

    protected static Widget HeroBar(string theButton)
    {
        return Manager.Singleton.FindForm("AdventurePanel").FindWidget("hero_info_bar").FindWidget(theButton);
    }

    /// <summary>Buys one of the goods that the count form offers, and says yes to paying in crystals.</summary>
    protected static void BuyOne()
    {
        Assert.True(GameRunWaits.Until(() => Manager.Singleton.FindForm(BuyingByCrystalForm.TypeNameAll) != null, 10));
        GameRun.Click(Manager.Singleton.FindForm(BuyingByCrystalForm.TypeNameAll).FindWidget("buyBtn"));
        Assert.True(GameRunWaits.Until(() => Manager.Singleton.FindForm(InfoMessageForm.TypeName) != null, 10));
        GameRun.Click(Manager.Singleton.FindForm(InfoMessageForm.TypeName).FindWidget("yesButton"));
    }

    [Fact]
    public void TheGoldMinishopSellsGoldForCrystals()
    {
        LoginToTheMap();
        GameRun.Click(HeroBar("add_money_button"));
        Form shop = Manager.Singleton.FindForm(GameMoneyMinishopForm.TypeName);
        Assert.NotNull(shop);
        Assert.True(Shown("You have 1 000 gold and 50 crystals"));
        Assert.Contains("+1500 gold", GameRun.Texts());
        GameRun.Click(shop.FindWidget("buyItemButton"));
        BuyOne();
        Assert.True(Logged("MALL_INTERACTION, \"40:1:lot_40:10:-2147483648:"));
        Assert.True(Shown("You have 1 500 gold and 40 crystals"));
        Assert.Contains("Gold: 1 500", GameRun.Texts());
    }
}
