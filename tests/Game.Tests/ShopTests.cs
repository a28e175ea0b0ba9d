/*
 * Buys through the node shop, the premium shop and the workshop, then checks the bag, gold,
 * crystals and the server log. Some tests click through the forms; others call session methods
 * directly or read the session's private task lists by reflection to follow a trade's states. The
 * last test restarts the server with scripted player events to bring in a friend. It then logs in
 * twice more, once as the hero and once as that friend, to see the collection ask answered on both
 * sides.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Gui;
using Logic;
using UnityEngine;
using Xunit;
using static GameRun;

// The shops, the purchases and the bag, through the program's start and the server stand-in.
public class ShopTests : ServerGameTest
{
    private static bool Drawn(string theImage)
    {
        // Looks for a texture of that name among the draws of the last rendered frame, waiting for
        // it to show up.
        return GameRunWaits.Until(() => PlayerLoop.LastFrame.Any(d => d.texture != null && d.texture.name == theImage), 10);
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
        // The yes button is taken from the confirmation dialog once it has opened, since it
        // appears only after the server or a task asks.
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
        // The potion costs 50, so the gold falls from 1 000 to 950.
        GameRun.Click(shop.FindWidget("item_left").FindWidget("button"));
        Assert.True(Shown("Gold: 950"));
        Assert.True(Shown("You bought Healing potion x1."));
        Assert.True(Logged("NodeShopBuy, \"1:1:\") => RES_OK"));

        // Each sword costs 300: 950 falls to 650, then 350, then 50, so a fourth can't be paid
        // for.
        for (int i = 0; i < 3; ++i)
        {
            GameRun.Click(shop.FindWidget("item_right").FindWidget("button"));
            Assert.True(Shown("Gold: " + (650 - 300 * i)));
        }
        GameRun.Click(shop.FindWidget("item_right").FindWidget("button"));
        Assert.True(Shown("Iron sword: You don't have enough gold"));
        // Declining the offer to buy more money leaves the gold at 50.
        GameRun.Click(Manager.Singleton.FindForm("AskBuyMoneyForm").FindWidget("noButton"));
        Assert.Contains("Gold: 50", GameRun.Texts());

        GameRun.Click(shop.FindWidget("globalCloseBtn"));
        GameRun.Click(Manager.Singleton.FindForm("AdventurePanel").FindWidget("bagBtn"));
        Assert.NotNull(InventoryForm.Form);
        Assert.True(Drawn("potion_heal"));
        Assert.True(Drawn("iron_sword"));
    }

    [Fact]
    public void TheForestsArmiesLeaveItsShopButtonFreeToClick()
    {
        Login();
        MapNodeWiget forest = Location.instance.getNodeGameObject(2).widget;
        GameRun.Click(forest.FindWidget("node_name"));
        Assert.True(GameRunWaits.Until(() => Location.instance.currentNode.uid == 2 && !Location.instance.isMoving, 20));
        // Waits until both of the forest's armies are placed, since they could otherwise sit over
        // the button.
        Assert.True(GameRunWaits.Until(() => Location.instance.getSubNodes(s => s.parent.uid == 2).Count() == 2, 10));
        Geom2d.Rect r = forest.getNodeShopButton().WorldRect;
        foreach (int corner in new[] { 0, 1, 2, 3 })
        {
            // each corner of the button is its own, not an army's
            Input.SetMouse(r.X + 1 + corner % 2 * (r.Width - 3), r.Y + 1 + corner / 2 * (r.Height - 3));
            GameRun.Frames(1);
            Assert.True(forest.getNodeShopButton().IsMouseOver);
        }
        GameRun.Click(forest.getNodeShopButton());
        // The click opens the forest's shop and no army's info form.
        Assert.NotNull(Manager.Singleton.FindForm(NodeShopForm.TypeName));
        Assert.Null(ArmyInfoForm.Form);
        Assert.Contains("Forest", GameRun.Texts());
    }

    [Fact]
    public void CreaturesBoughtInANodeShopJoinTheArmyAsFarAsTheLeadershipAllows()
    {
        Login();
        LogicSession session = GameCore.getSession();
        uint village = PlayerPersistentData.getGlobalNodeId(Location.instance.uid, 1);
        // Asks the server directly for 151 peasants, one more than the leadership allows, and the
        // refusal is both logged and shown.
        session.sendBuyItemInNodeShop(village, 1001, 151, string.Empty);
        Assert.True(Logged("RES_INSUFFICIENT_QUANTITY: 151 creatures 1001 are more than the leadership allows to buy (150)"));
        Assert.True(Shown("The shop can't sell you that many."));
        GameRun.Click(Manager.Singleton.FindForm(InfoMessageForm.TypeName).FindWidget("closeButton"));
        uint before = session.playerData.description.activeArmyDescription.stacks.Find(s => s.creature_id == 1001).count;
        // The call is repeated until it returns true; the purchase then costs 100 gold for 10
        // peasants, which join the existing stack.
        Assert.True(GameRunWaits.Until(() => session.sendBuyItemInNodeShop(village, 1001, 10, string.Empty), 10));
        Assert.True(Shown("Gold: 900"));
        Assert.Equal(before + 10, session.playerData.description.activeArmyDescription.stacks.Find(s => s.creature_id == 1001).count);
    }

    private static void ClickSlot(uint theItemId)
    {
        InventorySlotWidget slot = null;
        // Walks every descendant and keeps the last slot holding the item, so with several such
        // slots the last one visited is clicked.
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
        // The sword costs 300 (1 000 to 700); scrolling the left list brings up the item that
        // costs 80 (700 to 620).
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
        // Wearing is confirmed by the server when the sword shows up among the equipment.
        Assert.True(GameRunWaits.Until(() => GameCore.getSession().playerData.description.equipment.items.Any(i => i.itemId == 3), 10));
        GameRun.Click(InventoryForm.Form.FindWidget("wearBtn"));
        Assert.True(Shown("Put on"));
        GameRun.Click(InventoryForm.Form.FindWidget("sellBtn"));
        Assert.True(Shown("Sell Iron sword?"));
        ClickYes();
        // Selling the sword brings back 300, from 620 to 920.
        Assert.True(Shown("Gold: 920"));
        Assert.True(Shown("You sold Iron sword x1."));

        // The potion count is taken first, so the chest's two potions are checked as an increase.
        ulong potions = GameCore.getSession().playerData.description.inventory.countItems(1);
        ClickSlot(1);
        Assert.False(InventoryForm.Form.FindWidget("useBtn").Enabled); // the data gives a potion no use from the bag
        ClickSlot(34);
        GameRun.Click(InventoryForm.Form.FindWidget("useBtn"));
        ClickYes();
        Assert.True(Shown("You used Traveller's chest."));
        Assert.True(GameRunWaits.Until(() => GameCore.getSession().playerData.description.inventory.countItems(1) == potions + 2, 10));
        Assert.True(Logged("useInventoryItem(34) => used, Item 1 x2, Unit 1001 x5"));
    }

    /// <summary>The trade that the session runs (the one a click started).</summary>
    private static TradeTask CurrentTrade()
    {
        foreach (string list in new[] { "_tasks", "_newTasks" })
        {
            // Reads the session's private task lists by reflection, _tasks first, then _newTasks,
            // and returns the first trade task found, or null when neither list has one.
            object tasks = typeof(LogicSession).GetField(list, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(GameCore.getSession());
            TradeTask trade = ((List<LogicTask>)tasks).OfType<TradeTask>().FirstOrDefault();
            if (trade != null)
            {
                return trade;
            }
        }
        return null;
    }

    private static void ClickBuyInPicker()
    {
        Assert.True(GameRunWaits.Until(() => Manager.Singleton.FindForm(BuyingByCrystalForm.TypeNameAll) != null, 10));
        // The picker opens with a count of 1, which is bought as it stands.
        Assert.True(Shown("Count: 1"));
        GameRun.Click(Manager.Singleton.FindForm(BuyingByCrystalForm.TypeNameAll).FindWidget("buyBtn"));
    }

    [Fact]
    public void TheRoyalShopSellsForCrystalsAndABoughtLicenceIsUsed()
    {
        Login();
        GameRun.Click(Manager.Singleton.FindForm("AdventurePanel").FindWidget("premiumShopBtn"));
        Form shop = Manager.Singleton.FindForm(PremiumShopForm.TypeName);
        Assert.True(Shown("Bronze premium"));
        Assert.Contains("Resources", GameRun.Texts());
        ShopItemPremiumWidget bronze = null;
        // Keeps the last widget whose item is 4, the bronze premium.
        shop.ForEachChild(true, w =>
        {
            ShopItemPremiumWidget item = w as ShopItemPremiumWidget;
            bronze = item != null && item.itemDesc.uid == 4 ? item : bronze;
        });
        GameRun.Click(bronze.FindWidget("buyButton"));
        TradeTask trade = CurrentTrade();
        Assert.Equal(TradeTask.State.Started, trade.state);
        List<TradeTask.State> states = new List<TradeTask.State>();
        // The handler is added after the trade started, so only the later states are recorded.
        trade.stateChanged += states.Add;
        ClickBuyInPicker();
        Assert.True(Shown("Buy it for crystals?"));
        ClickYes();
        Assert.True(Shown("Crystals: 0"));
        Assert.Equal(new[] { TradeTask.State.Pending, TradeTask.State.Completed }, states);

        Assert.True(Shown("You got Bronze premium. Use it now?"));
        ClickYes();
        // Using the licence raises leadership to 55 and logs its licence value 786433.
        Assert.True(Shown("Leadership: 55"));
        Assert.True(Logged("useInventoryItem(4) => licence 786433"));
    }

    [Fact]
    public void APurchaseTheServerRefusesFailsAndLeavesMoneyAndBagAsTheyWere()
    {
        Login();
        LogicSession session = GameCore.getSession();
        // the client believes the hero is rich; the server knows better
        session.playerData.description.crystal = 1000;
        List<TradeTask.State> states = new List<TradeTask.State>();
        SimpleItemMallTradeTask trade = new SimpleItemMallTradeTask();
        trade.itemDesc = session.itemsCollection.getItemDefaults(5);
        trade.shopItem = ShopHelper.getPremiumShopItem(5);
        // The handler is subscribed before the task is added, so Started is recorded too, before
        // Pending and Failed.
        trade.stateChanged += states.Add;
        session.addTask(trade);
        ClickBuyInPicker();
        ClickYes();
        Assert.True(Shown("You don't have enough crystals. Buy crystals?"));
        Assert.Equal(new[] { TradeTask.State.Started, TradeTask.State.Pending, TradeTask.State.Failed }, states);
        GameRun.Click(Manager.Singleton.FindForm(InfoMessageForm.TypeName).FindWidget("noButton"));
        // The crystals shown fall back to the server's 50, and no item 5 reaches the bag.
        Assert.True(Shown("Crystals: 50"));
        Assert.Equal(0ul, session.playerData.description.inventory.countItems(5));
        Assert.True(Logged("RES_INSUFFICIENT_CRYSTALS: item 5 costs 150 Crystal, the hero has 50"));
    }

    private static T FindIn<T>(Widget theRoot, Func<T, bool> theTest) where T : Widget
    {
        T found = null;
        theRoot.ForEachChild(true, w =>
        {
            T t = w as T;
            // Keeps the first match: once found is set, later matches are ignored, unlike
            // ClickSlot.
            found = found == null && t != null && theTest(t) ? t : found;
        });
        return found;
    }

    private static Form OpenWorkshop()
    {
        GameRun.Click(Manager.Singleton.FindForm("AdventurePanel").FindWidget("workshopBtn"));
        Assert.NotNull(WorkshopForm.Form);
        Assert.True(Shown("Amulet of the Commander (from level 1)"));
        return WorkshopForm.Form;
    }

    private static Widget Component(Form theWorkshop, uint theItemId)
    {
        // Only component widgets count, so the result widget, which shares the base type, is never
        // returned.
        return FindIn<WorkshopCollectionItemWidget>(theWorkshop, c => c is WorkshopCollectionComponentWidget && c.itemId == theItemId);
    }

    [Fact]
    public void TheWorkshopMakesACollectionsItemOfItsBoughtParts()
    {
        Login();
        Form workshop = OpenWorkshop();
        GameRun.Click(Component(workshop, 10).FindWidget("buy_button"));
        Assert.True(Shown("Count: 1"));
        Form picker = Manager.Singleton.FindForm(BuyingByCrystalForm.TypeNameAll);
        // The drum's more button raises the count by one per click: 1, 2, 3.
        Widget more = FindIn<ButtonWidget>(picker.FindWidget("movingDrum"), b => b.ImageId.EndsWith("drum_more"));
        GameRun.Click(more);
        GameRun.Click(more);
        Assert.True(Shown("Count: 3"));
        GameRun.Click(picker.FindWidget("buyBtn"));
        Assert.True(Shown("3/3"));
        GameRun.Click(Component(workshop, 11).FindWidget("buy_button"));
        ClickBuyInPicker();
        Assert.True(Shown("1/1"));
        // The four parts cost 120 of the 1 000 gold.
        Assert.True(Shown("Gold: 880"));

        GameRun.Click(FindIn<WorkshopCollectionResultWidget>(workshop, r => true).FindWidget("make_button"));
        Assert.True(Shown("You made this item for the first time."));
        GameRun.Click(Manager.Singleton.FindForm(InfoMessageForm.TypeName).FindWidget("globalCloseBtn"));
        Assert.True(Shown("To the bag"));
        Assert.True(Shown("0/3"));
        // Either outcome is accepted, the normal item 12 or the special item 11, so exactly one of
        // the two is in the bag afterwards.
        Assert.True(LoggedMatch("createCollectionItemRequest\\(1, False\\) => (Normal: item 12|Special: item 11) x1 made").Success);
        Assert.Equal(1ul, GameCore.getSession().playerData.description.inventory.countItems(12) + GameCore.getSession().playerData.description.inventory.countItems(11));
    }

    [Fact]
    public void ACraftWithAMissingPartIsRefusedAndFriendsAreAskedForParts()
    {
        Login();
        LogicSession session = GameCore.getSession();
        SharedTypes.CreateCollectionItem made = null;
        // Asked directly without parts, the server answers with an item id of uint.MaxValue and
        // logs which part is missing.
        session.serverLocation.createCollectionItemRequest(1, false, uint.MaxValue, 0, (result, status) => made = result);
        Assert.True(GameRunWaits.Until(() => made != null, 10));
        Assert.Equal(uint.MaxValue, made.itemId);
        Assert.True(Logged("=> Error: the bag has 0 of the 3 items 10 needed"));

        Form workshop = OpenWorkshop();
        GameRun.Click(Component(workshop, 10).FindWidget("ask_button"));
        Assert.True(Logged("=> \"\": the hero has no friend to ask"));

        // a friend: another player's request, as the server's settings name it, accepted; he answers the hero's asks
        GameRun.Stop(this.server);
        // Stops the test's own server and starts one scripted to send a friend request from Friend
        // and to answer collection asks as Friend; this local variable, not the field, is stopped
        // in finally.
        Process server = GameRun.StartWithServer("GAME_SERVER_PLAYER_EVENTS", "friend_request:Friend;collection_answer:Friend");
        try
        {
            StartGame();
            Assert.True(GameRunWaits.Until(() => Location.instance != null && GameCore.getSession().playerData.description.friendshipRequests.Count == 1, 40));
            // The restart brought a new session, so it is fetched again.
            session = GameCore.getSession();
            session.serverLocation.acceptFriendRequest((uint)session.playerData.description.friendshipRequests[0].fromPlayer, (result, status) => { });
            Assert.True(Logged("acceptFriendRequest("));
            Assert.True(Logged("collection_answer: Friend#1003 has no ask of the hero to answer"));
            CloseMessages();
            workshop = OpenWorkshop();
            // The ask button is enabled only once the accepted friend is known, so it is awaited.
            Assert.True(GameRunWaits.Until(() => Component(workshop, 10).FindWidget("ask_button").Enabled, 10));
            GameRun.Click(Component(workshop, 10).FindWidget("ask_button"));
            Assert.True(Logged("asked 1 friends: Friend#1003"));
            Assert.True(session.playerData.description.listAskCollectionItems.containsItem(10));
            // No give-item message is on the server yet, because the ask is a wall post until the
            // friend answers.
            Assert.DoesNotContain("MESSAGE_TYPE_COLLECTION_COMPONENT_GIVE_ITEM", ServerLog()); // the ask is the wall post

            // the hero comes again: the friend answered, his part is in the hero's bag and the friend has his reward
            SocialTests.Login();
            // Logging in again lets the scripted friend answer, so one item 10 arrives in the
            // hero's bag.
            Assert.True(Logged("collection_answer: Friend#1003 answers ask ask-1002-10-"));
            Assert.True(Shown("Friend sent you a part for your collection."));
            Assert.Equal(1ul, GameCore.getSession().playerData.description.inventory.countItems(10));
            // Logging in as the friend shows his reward, one item 10 in his own bag.
            SocialTests.Login("Friend", "1003");
            Assert.True(Shown("You sent Player Rune shard for his collection. Your reward:")); // Rune shard, the reward item
            Assert.Equal(1ul, GameCore.getSession().playerData.description.inventory.countItems(10));
        }
        finally
        {
            GameRun.Stop(server);
            // Puts the user name and id back to Player and 1, so later logins are not left as the
            // friend.
            SocialTests.setenv("DALVETRA_USER_NAME", "Player", 1);
            SocialTests.setenv("DALVETRA_USER_ID", "1", 1);
        }
    }
}
