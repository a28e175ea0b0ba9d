using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Gui;
using Logic;
using UnityEngine;
using Xunit;

// The shops, the purchases and the bag, through the program's start and the server stand-in.
public class ShopTests : IDisposable
{
    private readonly Process _server;

    public ShopTests()
    {
        _server = GameRun.StartWithServer();
    }

    public void Dispose()
    {
        GameRun.Stop(_server);
    }

    /// <summary>Logs in and closes the welcome message and the gift's notice.</summary>
    private static void Login()
    {
        GameRun.Click(GameRun.Find<ButtonExWidget>(LoginForm.instance, "btnStartGame"));
        Assert.True(GameRunWaits.Until(() => Location.instance != null && GameRun.Texts().Contains("Leadership: 50"), 20));
        foreach (string message in new[] { "Welcome to the realm!", "You received a gift from Royal Courier" })
        {
            Assert.True(Shown(message));
            GameRun.Click(Manager.Singleton.FindForm(InfoMessageForm.TypeName).FindWidget("closeButton"));
        }
    }

    private static bool Shown(string theText)
    {
        return GameRunWaits.Until(() => GameRun.Texts().Any(t => t.Contains(theText)), 10);
    }

    private static bool Drawn(string theImage)
    {
        return GameRunWaits.Until(() => PlayerLoop.LastFrame.Any(d => d.texture != null && d.texture.name == theImage), 10);
    }

    private static string ServerLog()
    {
        string file = Path.Combine(Environment.GetEnvironmentVariable("GAME_DATA_DIR"), "server.log");
        using (FileStream s = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
            return new StreamReader(s).ReadToEnd();
        }
    }

    private static Form OpenNodeShop()
    {
        GameRun.Click(Location.instance.getNodeGameObject(1).widget.getNodeShopButton());
        Form shop = Manager.Singleton.FindForm(NodeShopForm.TypeName);
        Assert.NotNull(shop);
        return shop;
    }

    private static void ClickYes()
    {
        Assert.True(GameRunWaits.Until(() => Manager.Singleton.FindForm(InfoMessageForm.TypeName) != null, 10));
        GameRun.Click(Manager.Singleton.FindForm(InfoMessageForm.TypeName).FindWidget("yesButton"));
    }

    [Fact]
    public void ANodeShopSellsItsGoodsForGoldIntoTheBag()
    {
        Login();
        Form shop = OpenNodeShop();
        Assert.Contains("Village", GameRun.Texts());
        Assert.Contains("50", GameRun.Texts());
        GameRun.Click(shop.FindWidget("item_left").FindWidget("button"));
        Assert.True(Shown("Gold: 950"));
        Assert.True(Shown("You bought Healing potion x1."));
        Assert.Contains("NodeShopBuy, \"1:1:\") => RES_OK", ServerLog());

        GameRun.Click(shop.FindWidget("globalCloseBtn"));
        GameRun.Click(Manager.Singleton.FindForm("AdventurePanel").FindWidget("bagBtn"));
        Assert.NotNull(InventoryForm.Form);
        Assert.True(Drawn("potion_heal"));
    }

    private static void ClickSlot(uint theItemId)
    {
        InventorySlotWidget slot = null;
        InventoryForm.Form.ForEachChild(true, w =>
        {
            InventorySlotWidget s = w as InventorySlotWidget;
            slot = s != null && s.baseItemId == theItemId ? s : slot;
        });
        Assert.NotNull(slot);
        GameRun.Click(slot);
    }

    [Fact]
    public void TheBagsItemsAreWornUsedAndSoldAsTheirDataSays()
    {
        Login();
        Form shop = OpenNodeShop();
        GameRun.Click(shop.FindWidget("item_right").FindWidget("button"));
        Assert.True(Shown("Gold: 700"));
        GameRun.Click(shop.FindWidget("item_left_scroll").FindWidget("right_button"));
        GameRun.Click(shop.FindWidget("item_left").FindWidget("button"));
        Assert.True(Shown("Gold: 620"));
        GameRun.Click(shop.FindWidget("globalCloseBtn"));
        GameRun.Click(Manager.Singleton.FindForm("AdventurePanel").FindWidget("bagBtn"));

        ClickSlot(3);
        Assert.True(Shown("Iron sword"));
        GameRun.Click(InventoryForm.Form.FindWidget("wearBtn"));
        Assert.True(Shown("Take off"));
        Assert.True(GameRunWaits.Until(() => GameCore.getSession().playerData.description.equipment.items.Any(i => i.itemId == 3), 10));
        GameRun.Click(InventoryForm.Form.FindWidget("wearBtn"));
        Assert.True(Shown("Put on"));
        GameRun.Click(InventoryForm.Form.FindWidget("sellBtn"));
        Assert.True(Shown("Sell Iron sword?"));
        ClickYes();
        Assert.True(Shown("Gold: 920"));
        Assert.True(Shown("You sold Iron sword x1."));

        ClickSlot(34);
        GameRun.Click(InventoryForm.Form.FindWidget("useBtn"));
        ClickYes();
        Assert.True(Shown("You used Traveller's chest."));
        Assert.Equal(2ul, GameCore.getSession().playerData.description.inventory.countItems(1));
        Assert.Contains("useInventoryItem(34) => used, Item 1 x2, Unit 1001 x5", ServerLog());
    }
}
