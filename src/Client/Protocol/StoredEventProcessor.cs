/*
 * Turns stored runtime events pushed by the server into client reactions: localized chat lines,
 * queued dialog and form tasks, updates to player-side managers, and analytics calls through the
 * social network API. processStoredEvent switches on the message type, casts the event payload to
 * the type that message carries and runs one handler block. Most blocks read the shared
 * LogicSession, either from _session or from GameCore, and chat text goes out only through
 * AddChatItem, so nothing reaches the chat until setActiveChatWidget has supplied a widget.
 * Purchases, inventory changes and player-to-player notices are passed to private helpers. These
 * pick the popup wording, decide whether to offer item activation, and raise a mail notifier
 * without stacking duplicates. Several handlers resolve another player's name asynchronously and
 * act only inside the lookup callback, after processStoredEvent has already returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Gui;
using Logic;
using Loot;
using Protocol;
using SharedTypes;
using UnityEngine;
using ZENRAVIA.Server.Times;
using ZENRAVIA.Server.Location.Neighbours;
using Object = System.Object;

/// <summary>
/// Handles one event per call on the caller's thread; the only work left behind is queued session
/// tasks, lookup callbacks and one event subscription, which run later when the session or the
/// lookup services invoke them.
/// </summary>
public class StoredEventProcessor
{

    #region Logic
    /// <summary>
    /// Session given to the constructor. Many handlers dereference it directly, while a few
    /// (purchase level lookup, resurrection, army cooldown reset, one-time offer) test it for null
    /// first.
    /// </summary>
    private Logic.LogicSession _session;

    /// <summary>
    /// Class-wide logger used for failed casts, unknown items, missing quests and unexpected
    /// payloads.
    /// </summary>
    private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(StoredEventProcessor));
    #endregion

    #region Gui
    /// <summary>
    /// Destination of every AddChatItem call; null until setActiveChatWidget runs, and while null
    /// each chat line is silently dropped.
    /// </summary>
    private ChatWidget _chatWidget;
    #endregion

    #region Public methods

    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="session"></param>
    public StoredEventProcessor(Logic.LogicSession session)
    {
        // Only keeps the reference; no widget is attached and no event is handled here.
        _session = session;
    }

    /// <summary>
    /// Установить активный виджет чата для вывода сообщений интерфейсу.
    /// </summary>
    /// <param name="chatWidget"></param>
    public void setActiveChatWidget(ChatWidget chatWidget)
    {
        // Replaces any earlier widget; passing null stops further chat output but leaves popups,
        // tasks and statistics unaffected.
        _chatWidget = chatWidget;
    }

    /// <summary>
    /// Обработка события, пришедшего с сервера.
    /// </summary>
    /// <param name="evt"></param>
    public void processStoredEvent(PlayerRuntimeEventsData evt)
    {
        // A null event returns at once with no side effects.
        if (evt == null)
        {
            return;
        }

        // Each case assumes msgType matches the payload type: a direct cast throws
        // InvalidCastException on a mismatch, while cases that use 'as' get null and mostly skip
        // their work. Some cases return from the whole method instead of breaking, which ends
        // processing the same way because nothing follows the switch.
        switch (evt.msgType)
        {
            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_PURCHASE_FOR_VIRTUAL_MONEY:
            {
                #region MESSAGE_TYPE_PURCHASE_FOR_VIRTUAL_MONEY

                // Starts true and is cleared after the goal statistic is sent, so within one event
                // that goal goes out at most once.
                bool isFirstPurchase = true;
                // Player level attached to every statistic in this case; 0 when there is no
                // session.
                uint currentPlayerLvl = _session == null ? 0u : _session.playerData.description.level;

                // Purchase payload: item id, currency type, real and bonus crystal amounts, count,
                // visible price and whether the premium shop was the source.
                TryPurchaseItem purchaseInfo = (TryPurchaseItem) evt.messageData;

                // Premium shop entry for the item, or null; it supplies the statistic labels here
                // and the price shown to the player further down.
                ItemForCredits2 premiumShopItem = ShopHelper.getPremiumShopItem(purchaseInfo.itemId);

                // Without a social network API the whole analytics block is skipped, but the chat
                // line, popup and activation step below still run.
                SocialNetworkApi _apiFacebook = GameCore.getSocialNetworkApi();

                if (_apiFacebook != null)
                {
                    // Crystal purchases get the detailed spend statistics; purchases in Money only
                    // feed one statistic for a single item id.
                    if (purchaseInfo.moneyType == MoneyType.Crystal)
                    {
                        // Spend statistics are sent only for items that have a premium shop entry.
                        if (premiumShopItem != null)
                        {
                            if (isFirstPurchase)
                            {
                                _apiFacebook.SendStatisticsInfo("Goal", "Royal_Shop_Purchase", null, null);
                                isFirstPurchase = false;
                            }

                            string statname = purchaseInfo.itemId.ToString();
                            string st2 = string.Empty, st3 = string.Empty;

                            
                            // Item defaults are read for error logging and for the item's statName
                            // and name used in the messages below.
                            ItemDesc item = _session.itemsCollection.getItemDefaults(purchaseInfo.itemId);
                            if (item == null)
                            {
                                UnityEngine.Debug.LogError("processStoredEvent: server-side purchase with illegal item [" + purchaseInfo.itemId.ToString() + "].");
                            }

                            // Statistic name priority: the shop entry's st1, then the item's
                            // statName, otherwise the item id string, with an error logged in the
                            // last case.
                            if (!string.IsNullOrEmpty(premiumShopItem.st1))
                            {
                                statname = premiumShopItem.st1;
                            }
                            else if (!String.IsNullOrEmpty(item.statName))
                            {
                                statname = item.statName;
                            }
                            else
                            {
                                UnityEngine.Debug.LogError("processStoredEvent: StatName is not set for item[" + statname + "," + item.name + "].");
                            }

                            // st2 and st3 come from the shop entry; st3 becomes the event name of
                            // the premium-license statistics that follow.
                            st2 = premiumShopItem.st2;
                            st3 = premiumShopItem.st3;

                            //PREMIUM_LICENSE_V2
                            //Дополнительная статистика тут, в связи с нюансами требуемыми для работы Kontagent 
                            if (_session.baseCoefficients.premiumLicenseShopContent.Contains(purchaseInfo.itemId) &&
                                (PremiumLicenseShop.PurchaseFormType != Gui.PremiumLicenseShopFormBase.PremiumLicenseFormType.None) )
                            {

                                // The premium-license branch runs only when the item is in
                                // premiumLicenseShopContent and a source form has been recorded.
                                // When st3 is empty the item id is used instead and an error is
                                // logged; for example, item 42 reports under the event name "42".
                                if (String.IsNullOrEmpty(st3))
                                {
                                    st3 = purchaseInfo.itemId.ToString();
                                    UnityEngine.Debug.LogError("processStoredEvent: [PremiumLicense] StatSubcategory is not set for item[" + st3 + "," + item.name + "].");
                                }

                                // Real and bonus crystals are reported as two separate events,
                                // each with its own amount and the description of the recorded
                                // source form. A mixed payment of 40 real and 10 bonus crystals
                                // therefore yields two events, "Real" with 40 and "Bonus" with 10.
                                if (purchaseInfo.crystalCount > 0L)
                                {
                                    // заносим статистику о покупке item_statcategory-a
                                    _apiFacebook.SendCustomEventStatisticsJS(st3,
                                        PremiumLicenseShop.SourceFormDescriptions[PremiumLicenseShop.PurchaseFormType],
                                        "Price", "Real",
                                        purchaseInfo.crystalCount.ToString(), currentPlayerLvl.ToString());
                                }

                                if (purchaseInfo.freeCrystalCount > 0L)
                                {
                                    // заносим статистику о покупке item_statcategory-a
                                    _apiFacebook.SendCustomEventStatisticsJS(st3,
                                        PremiumLicenseShop.SourceFormDescriptions[PremiumLicenseShop.PurchaseFormType],
                                        "Price", "Bonus",
                                        purchaseInfo.freeCrystalCount.ToString(), currentPlayerLvl.ToString());
                                }
                                // Clears the recorded source form so a later purchase is not
                                // attributed to the same premium-license form.
                                Gui.PremiumLicenseShopFormBase.PurchaseFormType = Gui.PremiumLicenseShopFormBase.PremiumLicenseFormType.None;
                            }

                            // тратим полученные бонусные кристалы
                            if (purchaseInfo.freeCrystalCount > 0L)
                            {
                                // Spent bonus crystals go to the payment statistics tagged Bonus
                                // and to MoneyFlow as a negative amount; for example, 10 bonus
                                // crystals are sent as "-10".
                                _apiFacebook.SendPaymentStatistics(purchaseInfo.itemId, (ulong)purchaseInfo.freeCrystalCount, (int)purchaseInfo.count, "Bonus");
                                // заносим статичтику о бонусных кристалах
                                _apiFacebook.SendCustomEventStatisticsJS("Crystals", "MoneyFlow", 
                                    "Bonus", null, 
                                    (-1L * purchaseInfo.freeCrystalCount).ToString(), currentPlayerLvl.ToString());
                            }

                            // тратим полученные реальные кристалы
                            if (purchaseInfo.crystalCount > 0L)
                            {
                                // Spent real crystals use the untagged payment statistic and a
                                // negative MoneyFlow entry; for example, 40 crystals are sent as
                                // "-40".
                                _apiFacebook.SendPaymentStatistics(purchaseInfo.itemId, (ulong)purchaseInfo.crystalCount, (int)purchaseInfo.count);
                                // заносим статичтику о реальных кристалах
                                _apiFacebook.SendCustomEventStatisticsJS("Crystals", "MoneyFlow", 
                                    "Real", null, 
                                    (-1L * purchaseInfo.crystalCount).ToString(), currentPlayerLvl.ToString());
                            }
                            // A purchase made from the special offer form is reported once more
                            // under SpecialOffer with the combined crystal total, e.g. 10 bonus
                            // plus 40 real sends 50. The flag is reset so that only this purchase
                            // is credited to the offer.
                            if (SpecialOfferForm.PurchaseMadeFromThisForm)
                            {
                                SpecialOfferForm.PurchaseMadeFromThisForm = false;
                                _apiFacebook.SendPaymentStatistics(purchaseInfo.itemId,
                                    (ulong) (purchaseInfo.freeCrystalCount + purchaseInfo.crystalCount),
                                    (int) purchaseInfo.count, "SpecialOffer");
                            }
                        }
                    }
                    else if (purchaseInfo.moneyType == MoneyType.Money)
                    {
                        // One fixed item id paid in Money is reported as a separate fight
                        // statistic using its visible price; all other Money purchases send
                        // nothing here.
                        if (purchaseInfo.itemId == 1179340541u) {
                        _apiFacebook.SendCustomEventStatisticsJS("Repick", "Fight", "aPvP", null, purchaseInfo.visiblePrice.ToString(), currentPlayerLvl.ToString());
                        }
                    }
                }

                // Defaults are looked up again outside the analytics block, so the player notice
                // does not depend on the social network API being present.
                ItemDesc pi = _session.itemsCollection.getItemDefaults(purchaseInfo.itemId);
                if (pi != null)
                {
                    // An item uid listed in SilentPurchasesList suppresses the notice. Each event
                    // removes one occurrence, so the next purchase of that item is announced
                    // unless the id was added again.
                    if (Logic.ShopHelper.SilentPurchasesList.Contains(pi.uid)) {
                        Logic.ShopHelper.SilentPurchasesList.Remove(pi.uid);
                    }
                    else {
                        // Price stays 0 and the currency stays non-crystal when neither the
                        // premium shop nor the current node's shop supplies a price.
                        int price = 0;
                        bool isCrystals = false;
                        // Premium shop purchases use the shop entry's actual price, and show the
                        // crystal icon unless paid in Money.
                        if (purchaseInfo.fromPremiumShop)
                        {
                            price = premiumShopItem.actualPrice;
                            isCrystals = (purchaseInfo.moneyType != MoneyType.Money);
                        }
                        else if (Location.instance != null && Location.instance.currentNode != null)
                        {
                            // Node shop purchases look the item up in the shop of the current
                            // location node, keyed by a global node id built from the location uid
                            // and the node uid, and use its money price.
                            uint globalNodeId = PlayerPersistentData.getGlobalNodeId(Location.instance.uid, Location.instance.currentNode.uid);

                            List<NodeShopItemDescription> shopItemList = _session.playerData.getNodeShop(globalNodeId);
                            if (shopItemList != null)
                            {
                                NodeShopItemDescription item =
                                    shopItemList.Find(ei => ei.itemId == purchaseInfo.itemId);
                                // An item missing from the node shop keeps price 0, so the popup
                                // then shows a zero total.
                                if (item != null)
                                    price = (int) item.actualPrice.moneyPrice;
                            }
                        }

                        // Writes the chat line and popup; the per-unit price is multiplied by the
                        // count inside the helper.
                        _showPurchaseInfo(pi, (int) purchaseInfo.count, price, isCrystals);
                    }
                }
                else
                    _log.Error("Can't get item by id '{0}'.", purchaseInfo.itemId);
                // The activation offer is scheduled whether or not the item definition was found
                // and whether or not the notice was suppressed.
                _processInventoryChangesTryActivateItem(purchaseInfo.itemId); //покупки через транзакции не достигают этой точки.. в processInventoryChange. так что - обработка только тут.
                break;

                #endregion
            }
            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_PURCHASE_FOR_REAL_MONEY:
            {
                #region MESSAGE_TYPE_PURCHASE_FOR_REAL_MONEY

                // Real-money purchase payload; its status says whether the purchase was initiated,
                // completed or failed.
                PurchaseForCreditsData data = (PurchaseForCreditsData) evt.messageData;

                // The name key is built from the id; for example, item 42 reads the text
                // "item_system_42_name".
                string itemName = TextManager.Singleton.GetText(String.Format("item_system_{0}_name", data.itemId));


                // Any status other than Completed writes one chat line, INIT for Initiated and
                // FAILED for everything else, and ends the case; nothing else follows for such
                // events.
                if (data.status != PurchaseForCreditsData.PurchaseStatusType.Completed)
                {
                    string isStateText = TextManager.Singleton.ParseAndFormat(
                        "MESSAGE_TYPE_PURCHASE_IN_FB_SHOP_" +
                        (data.status == PurchaseForCreditsData.PurchaseStatusType.Initiated ? "INIT" : "FAILED"),
                        itemName,  data.count);

                    AddChatItem(0, isStateText);

                  
                    break;
                }

                // Completed purchases always get this chat line; the statistics below also need a
                // known item definition.
                string isForTextFeed = TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_PURCHASE_IN_FB_SHOP",
                    itemName, data.count);

                AddChatItem(0, isForTextFeed);

                ItemDesc item2 = _session.itemsCollection.getItemDefaults(data.itemId);
                ItemForCredits2 premiumShopItem2 = ShopHelper.getPremiumShopItem(data.itemId);
                // Crystal pack info for the item, or null; when present it decides the reported
                // price first.
                CrystalForReal ii = ShopHelper.getCrystalInfoByItemId(data.itemId);
                if (item2 != null)
                {
                    SocialNetworkApi _apiFacebook = GameCore.getSocialNetworkApi();
                    if (_apiFacebook != null)
                    {
                        // The goal statistic is sent for every completed real-money purchase of a
                        // known item, whatever its category.
                        _apiFacebook.SendStatisticsInfo("Goal", "Royal_Shop_Purchase", null, null);
                        // Only crystal items raise the transaction event and send the price and
                        // count statistics, both of which use the item value as the event name.
                        if (item2.category == ItemDecl.ItemCategories.Crystal)
                        {
                            uint currentPlayerLvl = 0;
                            if (null != _session)
                            {
                                currentPlayerLvl = _session.playerData.description.level;
                            }
                            if (null != data)
                            {
                                // Tells the tablet layer that the transaction for this item id has
                                // finished.
                                Tablet.OnTransactionCompletteEvent(data.itemId);
                            }
                                // Reported price: the crystal pack cent price if known, else the
                                // premium shop actual price, else the item's own price.
                                _apiFacebook.SendCustomEventStatisticsJS(
                                    item2.value.ToString(),
                                    "BuyPrice", "Crystals", null,
                                    (ii != null) ? ii.centPrice.ToString()
                                        : (premiumShopItem2 != null) ? premiumShopItem2.actualPrice.ToString()
                                            : item2.itemPrice.ToString(), currentPlayerLvl.ToString());


                            // Counts one pack bought per event under the same value-named event.
                            _apiFacebook.SendCustomEventStatisticsJS(
                                item2.value.ToString(),
                                "BuyCount", "Crystals", null,
                                "1", currentPlayerLvl.ToString());

                            // The red brilliant form flag is consumed here, so only this purchase
                            // is credited to that offer, with the premium price or else the item
                            // price.
                            if (RedBrilliantForm.PurchaseMadeFromThisForm)
                            {
                                RedBrilliantForm.PurchaseMadeFromThisForm = false;
                                _apiFacebook.SendCustomEventStatisticsJS(item2.statName,
                                    "RedBrilliantOffer", "Buy",
                                    item2.statCategory,
                                    (premiumShopItem2 != null) ? premiumShopItem2.actualPrice.ToString() : item2.itemPrice.ToString(),
                                    currentPlayerLvl.ToString());
                            }
                        }
                    }
                }
                else
                {
                    _log.Error("Can't get item by id '{0}'.", data.itemId);
                }
                break;

                #endregion
            }

            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_EXP_CHANGED:
            {
                #region MESSAGE_TYPE_EXP_CHANGED
                // Signed change amount; a change of zero writes nothing.
                Int64DataStruct dataStruct = ((Int64DataStruct) evt.messageData);
                if (dataStruct.data != 0)
                {
                    // The sign selects the INC or DEC key and the magnitude fills the text; for
                    // example, -250 uses MESSAGE_TYPE_EXP_CHANGED_DEC with "250". Math.Abs throws
                    // OverflowException for long.MinValue, and magnitudes above int.MaxValue wrap
                    // on the unchecked int cast.
                    string text = TextManager.Singleton.ParseAndFormat(
                        (dataStruct.data > 0)
                            ? "MESSAGE_TYPE_EXP_CHANGED_INC"
                            : "MESSAGE_TYPE_EXP_CHANGED_DEC",
                        ((int)Math.Abs(dataStruct.data)).ToString());

                    AddChatItem(0, text);
                }
                break;
                #endregion
            }
            // Warpoints follow the experience pattern: zero is ignored, the sign picks INC or DEC,
            // and the magnitude is shown.
            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_WARPOINTS_CHANGED:
            {
                #region MESSAGE_TYPE_WARPOINTS_CHANGED
                Int64DataStruct dataStruct = ((Int64DataStruct) evt.messageData);
                if (dataStruct.data != 0)
                {
                    string text = TextManager.Singleton.ParseAndFormat(
                        (dataStruct.data > 0)
                            ? "MESSAGE_TYPE_WARPOINTS_CHANGED_INC"
                            : "MESSAGE_TYPE_WARPOINTS_CHANGED_DEC",
                        ((int)Math.Abs(dataStruct.data)).ToString());

                    AddChatItem(0, text);
                }
                break;
                #endregion
            }
            // Leadership changes use the same sign-to-key rule as experience and warpoints.
            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_LEADERSHIP_CHANGED:
            {
                #region MESSAGE_TYPE_LEADERSHIP_CHANGED
                Int64DataStruct dataStruct = ((Int64DataStruct) evt.messageData);
                if (dataStruct.data != 0)
                {
                    string text = TextManager.Singleton.ParseAndFormat(
                        (dataStruct.data > 0)
                            ? "MESSAGE_TYPE_LEADERSHIP_CHANGED_INC"
                            : "MESSAGE_TYPE_LEADERSHIP_CHANGED_DEC",
                        ((int)Math.Abs(dataStruct.data)).ToString());

                    AddChatItem(0, text);
                }

                break;
                #endregion
            }
            // Money changes use the same pattern; a booster's coin result arrives through this
            // message.
            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_MONEY_CHANGED:
            {
                #region MESSAGE_TYPE_MONEY_CHANGED
                Int64DataStruct dataStruct = ((Int64DataStruct) evt.messageData);
                if (dataStruct.data != 0)
                {
                    string text = TextManager.Singleton.ParseAndFormat(
                        (dataStruct.data > 0)
                            ? "MESSAGE_TYPE_MONEY_CHANGED_INC"
                            : "MESSAGE_TYPE_MONEY_CHANGED_DEC",
                        ((int)Math.Abs(dataStruct.data)).ToString());

                    AddChatItem(0, text);
                }
                break;
                #endregion
            }
            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CRYSTAL_CHANGED:
            {
                #region MESSAGE_TYPE_CRYSTAL_CHANGED
                // Real crystal change, positive for a gain.
                Int64DataStruct dataStruct = (Int64DataStruct) evt.messageData;
                if (dataStruct.data != 0)
                {
                    // Only gains are reported to MoneyFlow, tagged Real; losses reach the chat
                    // only.
                    if (dataStruct.data>0)
                    {
                        SocialNetworkApi _apiFacebook = GameCore.getSocialNetworkApi();
                        if (_apiFacebook != null)
                        {
                            uint currentPlayerLvl = _session.playerData.description.level;
                            _apiFacebook.SendCustomEventStatisticsJS("Crystals", "MoneyFlow", "Real", null,
                                dataStruct.data.ToString(), currentPlayerLvl.ToString());
                        }
                    }

                    string text = TextManager.Singleton.ParseAndFormat(
                        (dataStruct.data > 0)
                            ? "MESSAGE_TYPE_CRYSTAL_CHANGED_INC"
                            : "MESSAGE_TYPE_CRYSTAL_CHANGED_DEC",
                        ((int)Math.Abs(dataStruct.data)).ToString());

                    AddChatItem(0, text);
                }
                break;
                #endregion
            }
            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_FREE_CRYSTAL_CHANGED:
            {
                #region MESSAGE_TYPE_FREE_CRYSTAL_CHANGED
                Int64DataStruct dataStruct = (Int64DataStruct)evt.messageData;
                if (dataStruct.data != 0)
                {
                    // Bonus crystal gains go to MoneyFlow tagged Bonus, while the chat uses the
                    // same crystal keys as real crystals, so both currencies are worded alike.
                    if (dataStruct.data > 0)
                    {
                        SocialNetworkApi _apiFacebook = GameCore.getSocialNetworkApi();
                        if (_apiFacebook != null)
                        {
                            uint currentPlayerLvl = _session.playerData.description.level;
                            _apiFacebook.SendCustomEventStatisticsJS("Crystals", "MoneyFlow", "Bonus", null,
                                dataStruct.data.ToString(), currentPlayerLvl.ToString());
                        }
                    }

                    string text = TextManager.Singleton.ParseAndFormat(
                        (dataStruct.data > 0)
                            ? "MESSAGE_TYPE_CRYSTAL_CHANGED_INC"
                            : "MESSAGE_TYPE_CRYSTAL_CHANGED_DEC",
                        ((int)Math.Abs(dataStruct.data)).ToString());

                    AddChatItem(0, text);
                }
                break;
                #endregion
            }
            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_REPUTATION_CHANGED:
            {
                #region MESSAGE_TYPE_REPUTATION_CHANGED

                // Faction payload. Only a positive reputation writes a line, with the faction
                // named by "player_param_7_" plus its id, e.g. faction 2 reads "player_param_7_2".
                FractionInfo dataStruct = (FractionInfo)evt.messageData;
                if (dataStruct.reputation > 0)
                {
                    string fractionName = TextManager.Singleton.GetText("player_param_7_" + dataStruct.fractionId.ToString());

                    string text = TextManager.Singleton.ParseAndFormat(
                        "MESSAGE_TYPE_REPUTATION_CHANGED",
                        fractionName, dataStruct.reputation);

                    AddChatItem(0, text);
                }
                break;

                #endregion
            }
            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CURRENCY_CHANGED:
            {
                #region MESSAGE_TYPE_CURRENCY_CHANGED

                FractionInfo dataStruct = (FractionInfo)evt.messageData;
                // Currency uses the same faction payload and naming as reputation; a value of zero
                // or less writes nothing.
                if (dataStruct.currency > 0)
                {
                    string fractionName = TextManager.Singleton.GetText("player_param_7_" + dataStruct.fractionId.ToString());

                    string text = TextManager.Singleton.ParseAndFormat(
                        "MESSAGE_TYPE_CURRENCY_CHANGED",
                        fractionName, dataStruct.currency);

                    AddChatItem(0, text);
                }
                break;

                #endregion
            }
            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_RESURRECT_CREATURES:
            {
                #region MESSAGE_TYPE_RESURRECT_CREATURES
                // Each army entry writes its own line, so a list of three units produces three
                // chat lines.
                ArmyStoreDescriptionList dataStruct = (ArmyStoreDescriptionList)evt.messageData;
                uint currentPlayerLvl = (_session == null ? 0u : _session.playerData.description.level);
                foreach (ArmyStoreDescription army in dataStruct.armyStore)
                {
                    string creatureName = TextManager.Singleton.GetText("army_unit_" + army.creature_id.ToString() + "_name");
                    string text = TextManager.Singleton.ParseAndFormat(
                        "MESSAGE_TYPE_RESURRECT_CREATURES", creatureName, army.count);
                    AddChatItem(0, text);


                    //был куплен итем для восстановления - подсчитываем только для звединок =(
                    ItemForCredits2 premiumShopItem = ShopHelper.getPremiumShopItemFromUnit(army.creature_id);
                    // The resurrection statistic is sent only for units that map to a premium shop
                    // item, using that entry's st1, st2 and st3 labels and the resurrected count.
                    SocialNetworkApi _apiFacebook = GameCore.getSocialNetworkApi();
                    if (_apiFacebook!=null && premiumShopItem != null)
                    {
                        _apiFacebook.SendCustomEventStatisticsJS(
                            premiumShopItem.st1,
                            "Resurrect", premiumShopItem.st2,premiumShopItem.st3,
                            army.count.ToString(), currentPlayerLvl.ToString());
                    }



                }
                break;
                #endregion
            }

            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_INVENTORY_CHANGED:
            {
                #region MESSAGE_TYPE_INVENTORY_CHANGED
                // The helper writes the change to chat and then schedules the same activation
                // offer that purchases use.
                _processInventoryChanged(evt);
                break;
                #endregion
            }

            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_ARMY_CHANGED_BY_CHANGING_LEADERSHIP:
            {
                #region MESSAGE_TYPE_ARMY_CHANGED_BY_CHANGING_LEADERSHIP
                // Fixed text with no parameters; the payload is not read.
                string armyChangedText = TextManager.Singleton.GetText("MESSAGE_TYPE_ARMY_CHANGED_BY_CHANGING_LEADERSHIP");
                AddChatItem(0, armyChangedText);
                break;
                #endregion
            }
            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_GARRISON_CHANGED_BY_CHANGING_LEADERSHIP:
            {
                #region MESSAGE_TYPE_GARRISON_CHANGED_BY_CHANGING_LEADERSHIP
                string armyChangedText = TextManager.Singleton.GetText("MESSAGE_TYPE_GARRISON_CHANGED_BY_CHANGING_LEADERSHIP");
                AddChatItem(0, armyChangedText);
                break;
                #endregion
            }

            // These four message types share one handler; the payload type, not the message type,
            // decides which branch runs.
            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_ITEM_USED:
            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_BOOSTER_OPENED:
            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_LOTTERY_BOX_OPENED:
            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CUSTOM_LOTTERY_BOX_OPENED:
            {
                #region MESSAGE_TYPE_ITEM_USED
                SocialNetworkApi _apiFacebook = GameCore.getSocialNetworkApi();

                // UInt32.MaxValue marks "no used item identified"; only a real id reaches the
                // pack-or-chat step at the end of this case.
                uint usedItemUID = UInt32.MaxValue;
                // info о монетках при использовании бустерочка будет в последнем сообщении от сервера MESSAGE_TYPE_MONEY_CHANGED
                BoosterOpenedResult boosterResult = evt.messageData as BoosterOpenedResult;
                LotteryBoxOpenedResult lotteryResult = evt.messageData as LotteryBoxOpenedResult;
                CustomLotteryBoxOpenedResult customLotteryResult = evt.messageData as CustomLotteryBoxOpenedResult;
                if (boosterResult != null)
                {
                    usedItemUID = boosterResult.boosterItemId;
                    // Booster results always carry exactly three creature and count pairs, copied
                    // into the list in slot order.
                    List<BoosterForm.BoosterCreature> boosterCreatures = new List<BoosterForm.BoosterCreature>(3);
                    boosterCreatures.Add(new BoosterForm.BoosterCreature(boosterResult.creature1, boosterResult.count1));
                    boosterCreatures.Add(new BoosterForm.BoosterCreature(boosterResult.creature2, boosterResult.count2));
                    boosterCreatures.Add(new BoosterForm.BoosterCreature(boosterResult.creature3, boosterResult.count3));

                    if (_apiFacebook != null)
                    {
                        _apiFacebook.SendLotteryBoxStatistics<BoosterForm.BoosterCreature>(
                            usedItemUID,
                            boosterCreatures,
                            new List<PostParamPair> { new PostParamPair("isFromInventory", boosterResult.activatedFromInventary.ToString()) }
                        );
                    }

                    // The booster form task gets the creatures, the booster item, where it was
                    // activated, the silent flag and the full booster rest value from the payload.
                    _session.addTask(new ShowBoosterFormTask(
                        boosterCreatures, usedItemUID, boosterResult.activatedFromInventary, boosterResult.isSilent, boosterResult.fullBoosterRest));

                } // boosterResult != null
                else if (lotteryResult != null)
                {
                    usedItemUID = lotteryResult.usedItemId;
                    // Lottery boxes likewise carry three fixed item and count pairs; the isGift
                    // flag goes both to the statistic and to the form.
                    List<LotteryBoxForm.LotteryBoxItem> lotteryItemList = new List<LotteryBoxForm.LotteryBoxItem>(3);
                        lotteryItemList.Add(new LotteryBoxForm.LotteryBoxItem(lotteryResult.item1, lotteryResult.count1));
                        lotteryItemList.Add(new LotteryBoxForm.LotteryBoxItem(lotteryResult.item2, lotteryResult.count2));
                        lotteryItemList.Add(new LotteryBoxForm.LotteryBoxItem(lotteryResult.item3, lotteryResult.count3));

                    if (_apiFacebook != null)
                    {
                        _apiFacebook.SendLotteryBoxStatistics<LotteryBoxForm.LotteryBoxItem>(
                            usedItemUID,
                            lotteryItemList,
                            new List<PostParamPair> { new PostParamPair("isGift", lotteryResult.isGift.ToString()) }
                        );
                    }

                    _session.addTask(new ShowLotteryBoxFormTask(
                        lotteryItemList, usedItemUID, lotteryResult.isGift, lotteryResult.isSilent));
                } //lotteryBoxResult != null
                else if (customLotteryResult != null)
                {
                    usedItemUID = customLotteryResult.boxUid;
                    List<LotteryBoxForm.LotteryBoxItem> lotteryItemList = new List<LotteryBoxForm.LotteryBoxItem>(3);
                    // Custom boxes send a list of any length. The form is queued only when exactly
                    // three entries arrive; otherwise an error is logged and no form appears.
                    // usedItemUID is already set to the box, so the step below still runs.
                    foreach (var item in customLotteryResult.items)
                    {
                        lotteryItemList.Add(new LotteryBoxForm.LotteryBoxItem(item.itemId, item.count));
                    }
                    if (lotteryItemList.Count == 3)
                    {
                        _session.addTask(new ShowLotteryBoxFormTask(lotteryItemList, usedItemUID));
                    }
                    else
                    {
                        _log.Error("incorrect value");
                    }
                }  //customLotteryResult != null
                else
                {
                    // Plain item use carries only the item id as a 32-bit integer, cast to uint.
                    // With any other payload usedItemUID keeps its sentinel and nothing more
                    // happens.
                    Int32DataStruct data = evt.messageData as Int32DataStruct;
                    if (data != null)
                    {
                        usedItemUID = (uint)data.data;
                    }
                } // message data

                if (usedItemUID != UInt32.MaxValue)
                {
                    // надо понять, где сработал бустер - из шопа или из инвентаря
                    ItemDesc usedItem = _session.itemsCollection.getItemDefaults(usedItemUID);

                    // A general item whose contents do not include the full booster item opens the
                    // pack form. Everything else, including ids without defaults, gets a plain
                    // "item used" chat line named by "item_system_<id>_name".
                    if ( (usedItem!=null)
                        &&(usedItem.type== ItemDecl.ItemTypes.Any)
                        && (usedItem.itemContents.Find(itemContent => itemContent.uid == _session.baseCoefficients.fullBoosterItemId) == null) ) {

                            //всякие распаковки вызываем только если это точно ненабор, тот набор показывают в аукционе
                            _session.addTask(new ShowPackOpenTask(usedItemUID));
                    }
                    else
                    {
                        string usedItemName = TextManager.Singleton.GetText("item_system_" + usedItemUID + "_name");
                        string text = TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_ITEM_USED", usedItemName);
                        AddChatItem(0, text);
                    }
                }
                break;
                #endregion
            }

            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_PROMO_CODE_ACTIVATED:
            {
                #region MESSAGE_TYPE_PROMO_CODE_ACTIVATED
                // One dialog task is built up front and configured per result; every branch except
                // the popup path below queues it.
                var info = new InfoMessageTask(Gui.InfoMessageForm.DialogMode.OkOnly, Gui.InfoMessageForm.BackType.Princess);
                var promoData = (PromoCodeActivationData)evt.messageData;
                switch (promoData.result)
                {
                    case PromoCodeActivationData.ActivationResult.WrongPlatform:
                        info.setTitle("MT_Error");
                        info.setText("MESSAGE_TYPE_PROMO_CODE_WRONG_PLATFORM");
                        _session.addTask(info);
                        break;
                    case PromoCodeActivationData.ActivationResult.ExpiredCode:
                        info.setTitle("MT_Error");
                        info.setText("MESSAGE_TYPE_PROMO_CODE_EXPIRED");
                        _session.addTask(info);
                        break;
                    case PromoCodeActivationData.ActivationResult.AlreadyUsed:
                        info.setTitle("MT_Error");
                        info.setText("MESSAGE_TYPE_PROMO_CODE_ALREADY_USED");
                        _session.addTask(info);
                        break;
                    // Success names the granted item through its system name key, together with
                    // the granted count.
                    case PromoCodeActivationData.ActivationResult.Succses:
                        string promoItemName = TextManager.Singleton.GetText("item_system_" + promoData.itemId + "_name");
                        // When VideoChip.isTegra3 is set, success is shown as an informer message
                        // instead of a dialog, and the prepared dialog task is left unused.
                        if (VideoChip.isTegra3)
                        {
                            string text = TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_PROMO_CODE_ACTIVATED_POPUP", promoItemName, promoData.count);
                            GameCore.getSession()._informer.addMessage(text);
                        }
                        else
                        {
                            info.setTitle("MT_Info");
                            info.setText("MESSAGE_TYPE_PROMO_CODE_ACTIVATED", promoItemName, promoData.count);
                            _session.addTask(info);
                        }
                        break;
                    // Any result not listed above falls back to the generic activation error.
                    default:
                        info.setTitle("MT_Error");
                        info.setText("MESSAGE_TYPE_PROMO_CODE_ACTIVATION_ERROR");
                        _session.addTask(info);
                        break;

                }
                break;
                #endregion
            }
            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_FINISH_BATTLE_IN_OFFLINE:
                #region MESSAGE_TYPE_FINISH_BATTLE_IN_OFFLINE

                Int32DataStruct offlineData = evt.messageData as Int32DataStruct;
                if (offlineData != null)
                {
                    BattleEndType battleStatus = (BattleEndType)offlineData.data;
                    string infoText = null;
                    // Only LooseHero, NotActiveHero and WinHero map to a text; any other outcome
                    // leaves infoText null and shows nothing.
                    switch (battleStatus)
                    {
                        case BattleEndType.LooseHero:
                            infoText = "Msg_LooseHero";
                            break;
                        case BattleEndType.NotActiveHero:
                            infoText = "Msg_NotActiveHero";
                            break;
                        case BattleEndType.WinHero:
                            infoText = "Msg_WinHero";
                            break;
                    }

                    if (!String.IsNullOrEmpty(infoText))
                    {
                        var infoTask = new InfoMessageTask(Gui.InfoMessageForm.DialogMode.OkOnly, Gui.InfoMessageForm.BackType.Princess);
                        _session.addTask(infoTask);
                        infoTask.setTitle("MT_Warning");
                        infoTask.setText(infoText);
                    }
                }

                break;


                #endregion
            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_IMPACT_START:
                #region MESSAGE_TYPE_IMPACT_START

                // Global impact payload: the impact id and its expiry as Unix time.
                SharedTypes.GlobalImpacts.GlobalImpactDescription impactStart = (SharedTypes.GlobalImpacts.GlobalImpactDescription) evt.messageData;
                Shared.GlobalImpacts.GlobalImpactBase impactStartBase =
                    GameCore.getSession().globalImpacts.getGlobalImpact(impactStart.impactId);
                // An impact the session does not know is treated as time-limited and is still
                // reported.
                bool isTimeLimitedImpactStart = true;
                if (impactStartBase != null)
                {
                    // Impacts hidden from the buffs bar return from the method at once, so they
                    // produce no task and no chat line.
                    if (impactStartBase.showInBuffsBar == false)
                    {
                        return;
                    }
                    isTimeLimitedImpactStart = impactStartBase.isTimeLimited;
                }
                if (isTimeLimitedImpactStart) //нужно показывать информацию только для лицензий с ограниченным сроком действия
                {
                    // The license dialog opens on the current location form; false marks a start
                    // rather than a prolongation.
                    _session.addTask(new ShowLicenseTask(impactStart.impactId, _session.location.form, false));
                }

                DateTime impactStartDT = TimeManager.getLocalDateTimeFromUnixTime(impactStart.expDateTime);
                // The impact name is passed as a key, e.g. impact 7 becomes "impact_name_7";
                // impacts that are not time-limited use the _UNLIMITED text.
                string impactStartText = TextManager.Singleton.ParseAndFormat(
                    (isTimeLimitedImpactStart) ? "MESSAGE_TYPE_IMPACT_START" : "MESSAGE_TYPE_IMPACT_START_UNLIMITED",
                    "impact_name_" + impactStart.impactId.ToString(),
                    TimeManager.getDateTimeString(impactStartDT));

                AddChatItem(0, impactStartText);
                break;

                #endregion
            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_IMPACT_END:
                #region MESSAGE_TYPE_IMPACT_END

                SharedTypes.GlobalImpacts.GlobalImpactDescription impactEnd = (SharedTypes.GlobalImpacts.GlobalImpactDescription) evt.messageData;
                Shared.GlobalImpacts.GlobalImpactBase impactEndBase =
                    GameCore.getSession().globalImpacts.getGlobalImpact(impactEnd.impactId);
                bool isTimeLimitedImpactEnd = true;
                if (impactEndBase != null)
                {
                    if (impactEndBase.showInBuffsBar == false)
                    {
                        return;
                    }
                    isTimeLimitedImpactEnd = impactEndBase.isTimeLimited;
                }
                // The end of an impact queues no license dialog, only the chat line with the
                // expiry time.
                DateTime impactEndDT = TimeManager.getLocalDateTimeFromUnixTime(impactEnd.expDateTime);
                string impactEndText = TextManager.Singleton.ParseAndFormat(
                    (isTimeLimitedImpactEnd) ? "MESSAGE_TYPE_IMPACT_END" : "MESSAGE_TYPE_IMPACT_END_UNLIMITED",
                    "impact_name_" + impactEnd.impactId.ToString(),
                    TimeManager.getDateTimeString(impactEndDT));
                AddChatItem(0, impactEndText);
                break;

                #endregion
            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_IMPACT_PROLONGATE:
                #region MESSAGE_TYPE_IMPACT_PROLONGATE

                SharedTypes.GlobalImpacts.GlobalImpactDescription impactProl = (SharedTypes.GlobalImpacts.GlobalImpactDescription) evt.messageData;
                Shared.GlobalImpacts.GlobalImpactBase impactProlBase =
                    GameCore.getSession().globalImpacts.getGlobalImpact(impactProl.impactId);
                bool isTimeLimitedImpactProl = true;
                if (impactProlBase != null)
                {
                    if (impactProlBase.showInBuffsBar == false)
                    {
                        return;
                    }
                    isTimeLimitedImpactProl = impactProlBase.isTimeLimited;
                }
                if (isTimeLimitedImpactProl) //нужно показывать информацию только для лицензий с ограниченным сроком действия
                {
                    // Prolongation queues the same license dialog, with true as the last argument.
                    _session.addTask(new ShowLicenseTask(impactProl.impactId, _session.location.form, true));
                }

                DateTime impactProlDT = TimeManager.getLocalDateTimeFromUnixTime(impactProl.expDateTime);
                // Unlike start and end, prolongation always uses one key, whether or not the
                // impact is time-limited.
                string impactProlText = TextManager.Singleton.ParseAndFormat(
                    "MESSAGE_TYPE_IMPACT_PROLONGATE",
                    "impact_name_" + impactProl.impactId.ToString(),
                    TimeManager.getDateTimeString(impactProlDT));
                AddChatItem(0, impactProlText);
                break;

                #endregion


            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_PATROL_STARTED:
                #region MESSAGE_TYPE_PATROL_STARTED

                // The payload value is used both by a DigitsFormat context resolver and as the
                // displayed number.
                Int32DataStruct patrolStartEvt = (Int32DataStruct) evt.messageData;
                string patrolStarttext = TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_PATROL_STARTED",
                    new ContextKeyResolver(new Common.DigitsFormat(patrolStartEvt.data).OnContextParam),
                    patrolStartEvt.data);
                AddChatItem(0, patrolStarttext);

                // The delayed patrol push is scheduled with the same value the message carries.
                Tablet.StartDelayedPush(DelayedPushType.DPT_PATROL, patrolStartEvt.data);

                PatrolModeProcessForm.Show();


                break;

    #endregion
            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_PATROL_FINISHED:
                #region MESSAGE_TYPE_PATROL_FINISHED

                Int32DataStruct patrolEndEvt = (Int32DataStruct) evt.messageData;
                // A nonzero payload means the patrol was aborted; zero means it finished.
                bool aborted = System.Convert.ToBoolean(patrolEndEvt.data);
                string patrolEndtext = TextManager.Singleton.ParseAndFormat(aborted
                    ? "MESSAGE_TYPE_PATROL_ABORTED"
                    : "MESSAGE_TYPE_PATROL_FINISHED");
                AddChatItem(0, patrolEndtext);

                // The patrol push is rescheduled with 0 when the patrol ends, whether it finished
                // or was aborted.
                Tablet.StartDelayedPush(DelayedPushType.DPT_PATROL, 0);

                break;

            #endregion

            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CREATURE_ADDED:
            {
                #region MESSAGE_TYPE_CREATURE_ADDED

                ArmyStoreDescription armyAdd = (ArmyStoreDescription) evt.messageData;
                // A positive count reads as added, and zero or below as removed, with the
                // magnitude shown; e.g. -3 selects REMOVED with 3. The unit name is passed as a
                // key built from the creature id.
                string text20 =
                    TextManager.Singleton.ParseAndFormat(
                        (armyAdd.count > 0) ? "MESSAGE_TYPE_CREATURE_ADDED" : "MESSAGE_TYPE_CREATURE_REMOVED",
                        "army_unit_" + armyAdd.creature_id.ToString() + "_name",
                        Math.Abs((long) armyAdd.count));
                AddChatItem(0, text20);


                SocialNetworkApi api = GameCore.getSocialNetworkApi();
                string creatureUID = armyAdd.creature_id.ToString();
                if (api != null)
                {

                    // Publishes an OpenGraph action carrying the creature id; the callback only
                    // logs the JSON response.
                    api.Publish(new SharingInfo
                    {
                        OpenGraphType = "fuse?creature",
                        OpenGraphEventUID = creatureUID,
                        OpenGraphCallback =
                        (string json_result) =>
                        {
                            UnityEngine.Debug.Log(json_result);
                        }
                        
                    });

                    
                }


                break;

                #endregion
            }

            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CREATURE_RESURRECT:
                #region MESSAGE_TYPE_CREATURE_RESURRECT

                ArmyStoreDescription armyResurrect = (ArmyStoreDescription)evt.messageData;
                string text22 =
                    TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_CREATURE_RESURRECT",
                        "army_unit_" + armyResurrect.creature_id.ToString() + "_name",
                        Math.Abs((long)armyResurrect.count));
                AddChatItem(0, text22);
                break;
            #endregion

            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_STARTUP_NOTIFICATION:
            {
                #region MESSAGE_TYPE_STARTUP_NOTIFICATION

                // An 'as' cast, so a payload of another type is logged as missing data instead of
                // throwing.
                StartupNotification notification = evt.messageData as StartupNotification;
                if (notification != null)
                {
                    InfoMessageTask task = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess);
                    GameCore.getSession().addTask(task);
                    task.setTitle("MT_Info");
                    // The server text is shown as given, not as a localization key.
                    task.setSimpleText(notification.message);
                }
                else
                {
                    _log.Error("StartupNotification data is null.");
                }
                break;
                #endregion
            }

            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_HERO_LEVELUP:
                #region MESSAGE_TYPE_HERO_LEVELUP
                LevelUpData data2 = (LevelUpData)evt.messageData;
                if (data2 != null)
                {
                    string msgText = TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_HERO_LEVELUP", data2.level);
                    AddChatItem((uint) 0, msgText);

                    SocialNetworkApi _api = GameCore.getSocialNetworkApi();
                    if (_api != null)
                    {
                        string levelid = data2.level.ToString();
                        // The level-up statistic uses the new level both as its label and as the
                        // level value.
                        _api.SendCustomEventStatisticsJS("LevelUp", "Level",
                            levelid, null, null, levelid);

                    }
                }

                // The level-up form task is queued after the chat line and statistic.
                _session.addTask(new ShowLeveUpTask(data2));

                break;
                #endregion

            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_BAN_SET:
                #region MESSAGE_TYPE_BAN_SET
                Restrict restrict = (Restrict)evt.messageData;
                if (restrict != null)
                {
                    DateTime dtBan = TimeManager.getLocalDateTimeFromUnixTime(restrict.time);
                    string txtReason = TextManager.Singleton.ParseAndFormat("MESSAGE_SUBTYPE_BAN_" + restrict.reason);
                    // A reason above 0 with time above 0 gives a dated ban, a reason above 0 with
                    // time 0 or less gives a permanent ban, and a reason of 0 or less gives a
                    // disconnect notice. For example, reason 2 with time 0 selects
                    // MESSAGE_TYPE_PERMANENT_BAN_SET with the text "MESSAGE_SUBTYPE_BAN_2".
                    string sBan = (restrict.reason > 0)
                        ? ((restrict.time > 0) ? TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_BAN_SET", TimeManager.getDateTimeString(dtBan), txtReason)
                            : TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_PERMANENT_BAN_SET", txtReason))
                        : TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_DISCONNECTED", txtReason);
                    AddChatItem(0, sBan);
                }
                break;
            #endregion

            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_BAN_UNSET:
                #region MESSAGE_TYPE_BAN_UNSET

                string sBanUnset = TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_BAN_UNSET_TO_CHAT");
                AddChatItem(0, sBanUnset);

                // Lifting a ban is shown both in the chat and in an info dialog.
                InfoMessageTask taskBanUnset = new InfoMessageTask(Gui.InfoMessageForm.DialogMode.OkOnly,
                    Gui.InfoMessageForm.BackType.Princess);
                taskBanUnset.setTitle("MT_Info");
                taskBanUnset.setText("MESSAGE_TYPE_BAN_UNSET");
                GameCore.getSession().addTask(taskBanUnset);
                break;
            #endregion

            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_GAG_SET:
                #region MESSAGE_TYPE_GAG_SET

                Restrict gagBan = (Restrict)evt.messageData;
                if (gagBan != null)
                {
                    DateTime dtBan = TimeManager.getLocalDateTimeFromUnixTime(gagBan.time);
                    string txtReason = TextManager.Singleton.ParseAndFormat("MESSAGE_SUBTYPE_GAG_" + gagBan.reason);
                    // A gag with time above 0 is dated, and otherwise permanent; both the chat
                    // line and the warning dialog follow that choice.
                    string sBan = gagBan.time > 0
                        ? TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_GAG_SET_TO_CHAT", TimeManager.getDateTimeString(dtBan), txtReason)
                        : TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_PERMANENT_GAG_SET_TO_CHAT", txtReason);
                    AddChatItem(0, sBan);

                    InfoMessageTask taskGagSet = new InfoMessageTask(Gui.InfoMessageForm.DialogMode.OkOnly,
                        Gui.InfoMessageForm.BackType.Princess);
                    taskGagSet.setTitle("MT_Warning");
                    if (gagBan.time > 0)
                    {
                        taskGagSet.setText("MESSAGE_TYPE_GAG_SET", TimeManager.getDateTimeString(dtBan), txtReason);
                    }
                    else
                    {
                        taskGagSet.setText("MESSAGE_TYPE_PERMANENT_GAG_SET", txtReason);
                    }
                        

                    GameCore.getSession().addTask(taskGagSet);
                }

                break;

            #endregion

            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_GAG_UNSET:
                #region MESSAGE_TYPE_GAG_UNSET

                string sBanGagUnset = TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_GAG_UNSET_TO_CHAT");
                AddChatItem(0, sBanGagUnset);

                InfoMessageTask taskBanGagUnset = new InfoMessageTask(Gui.InfoMessageForm.DialogMode.OkOnly,
                    Gui.InfoMessageForm.BackType.Princess);
                taskBanGagUnset.setTitle("MT_Info");
                taskBanGagUnset.setText("MESSAGE_TYPE_GAG_UNSET");
                GameCore.getSession().addTask(taskBanGagUnset);

                break;

            #endregion

            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_REINFORCEMENT:
                #region MESSAGE_TYPE_REINFORCEMENT

                // The header line is written even when the payload is null; unit lines and the
                // royal support form follow only when data is present.
                string strReinforcement = TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_REINFORCEMENT");
                AddChatItem(0, strReinforcement);
                ArmyStoreDescriptionList armyReinforcement = (ArmyStoreDescriptionList)evt.messageData;
                if (armyReinforcement != null)
                {
                    foreach (ArmyStoreDescription army in armyReinforcement.armyStore)
                    {
                        string keyText = "army_unit_" + army.creature_id.ToString() + "_name";
                        // One line per unit, e.g. unit 5 with count 10 reads the name key
                        // "army_unit_5_name" with 10.
                        AddChatItem(0, TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_REINFORCEMENT_UNIT", keyText, army.count));
                    }

                    GameCore.getSession().addTask(new ShowRoyalSupportTask(armyReinforcement));
                }
                #endregion

                break;

            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_QUEST_END:
                #region MESSAGE_TYPE_QUEST_END

                QuestEndMessage questMessage = (QuestEndMessage)evt.messageData;
                if (questMessage != null)
                {
                    // Unknown quest uids are logged and end the method.
                    CQuest question = _session.questTemplates.Find(questMessage.questUid);
                    if (question == null)
                    {
                        _log.ErrorA("Quest id {0} not found", questMessage.questUid);
                        return;
                    }

                    eQuestState state = (eQuestState)questMessage.state;

                    // A quest reported as still active is logged as an error and ignored.
                    if (state == eQuestState.QUEST_ACTIVE)
                    {
                        _log.ErrorA("Quest '{0}' alredy running", TextManager.Singleton.GetText(question.NameLabel));
                        return;
                    }


                    // The label defaults to complete; failed and rejected replace it, and any
                    // other state keeps complete.
                    string stateLbl = "MESSAGE_TYPE_QUEST_END_COMPLETE";
                    if (state == eQuestState.QUEST_FAILED) stateLbl = "MESSAGE_TYPE_QUEST_END_FAILED";
                    else if (state == eQuestState.QUEST_REJECTED) stateLbl = "MESSAGE_TYPE_QUEST_END_REJECTED";

                    // Two quest uids checked below; a success of either one also opens the sharing
                    // dialog.
                    uint campaignDarkQuest = 1977238436;
                    uint campaignLightQuest = 1060065018;

                    string completeText = TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_QUEST_END", question.NameLabel, stateLbl);

                    AddChatItem(0, completeText);

                    // Only success leads to sharing and to the implicit OpenGraph publish.
                    if (state == eQuestState.QUEST_SUCCEED)
                    {
                        if (questMessage.questUid == campaignDarkQuest || questMessage.questUid == campaignLightQuest)
                        {
                            Logic.LogicSession logicSession = GameCore.getSession();
                            // The dialog shares a fixed wall post built from three localized texts
                            // and a fixed image.
                            Logic.InfoMessageTask info = new Logic.InfoMessageTask(Gui.InfoMessageForm.DialogMode.Sharing, Gui.InfoMessageForm.BackType.Princess,
                                new SharingInfo { Description = TextManager.Singleton.GetText("AD_Campaign_WallPost_description"), Text = TextManager.Singleton.GetText("AD_Campaign_WallPost_text"), Title = TextManager.Singleton.GetText("AD_Campaign_WallPost_title"), SharingType = SharingInfo.Type.Sharing, Image = "awards/quest_storyline.png" });


                            info.setTitle("MT_FinalCampaningCaption");
                            info.setText("MT_FinalCampaningText");

                            logicSession.addTask(info);
                        }


                        SocialNetworkApi api = GameCore.getSocialNetworkApi();
                        if (api != null)
                        {
                            api.Publish(new SharingInfo
                            {
                                OpenGraphType = "complete?quest",
                                OpenGraphEventUID = questMessage.questUid.ToString(),
                                OpenGraphCallback = (string json_result) => { Debug.Log(json_result); },
                                SharingType = SharingInfo.Type.Implicit
                            });
                        }
                    }

                }
                break;

                #endregion

            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CREATURE_UPGRADED:
                #region MESSAGE_TYPE_CREATURE_UPGRADED

                UpgradeUnitData unitUpgrade = (UpgradeUnitData)evt.messageData;
                if (unitUpgrade != null)
                {
                    string keyText = "army_unit_" + unitUpgrade.creatureId.ToString() + "_name";
                    string text = TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_CREATURE_UPGRADED", keyText, unitUpgrade.upgradeLevel);
                    AddChatItem((uint)0, text);

                    // A successful upgrade is also published as an implicit OpenGraph action with
                    // the creature id.
                    SocialNetworkApi api = GameCore.getSocialNetworkApi();
                    string creatureUID = unitUpgrade.creatureId.ToString();
                    if (api != null)
                        api.Publish(new SharingInfo
                        {
                            OpenGraphType = "make?upgrade",
                            OpenGraphEventUID = creatureUID,
                            OpenGraphCallback = (string json_result) => { Debug.Log(json_result); },
                            SharingType = SharingInfo.Type.Implicit
                        });


                }
                #endregion
                break;

            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_KING_REWARD:
                #region MESSAGE_TYPE_KING_REWARD

                KingReward unitKingReward = (KingReward)evt.messageData;
                if (unitKingReward != null)
                {
                    // The daily reward form is queued for any non-null payload; the goal statistic
                    // depends only on the reward level.
                    _session.addTask(new ShowDailyRewardTask(unitKingReward));

                    if (unitKingReward.rewardLevel == 5) // в рамках первой звездной кампании
                    {
                        SocialNetworkApi api = GameCore.getSocialNetworkApi();
                        if (api != null)
                        {
                            api.SendStatisticsInfo("Goal", "5th_day_ingame", null, null);
                        }
                    }
                }

                #endregion
                break;

            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_ABILITY_UPGRADED:
                #region MESSAGE_TYPE_ABILITY_UPGRADED

                UpgradeSpellData spellUpgrade = (UpgradeSpellData)evt.messageData;
                if (spellUpgrade != null)
                {
                    // Ability name key, e.g. ability 12 uses "abilityName_12", shown with the new
                    // level.
                    string keyText = "abilityName_" + spellUpgrade.abilityId;
                    string text = TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_ABILITY_UPGRADED", keyText, spellUpgrade.level);
                    AddChatItem((uint)0, text);
                }
                #endregion
                break;
             
            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_GIFT_RECEIVED:
                #region MESSAGE_TYPE_GIFT_RECEIVED

                {
                    GiftFromPlayer gift = (GiftFromPlayer)evt.messageData;
                    if (gift != null)
                    {
                        //friendsPanel - это не источник истины, проще получить человека из friendsBarCache
                        FriendsBarCache friendsBarCache = GameCore.getFriendsBarCache();
                        // The lookup is asynchronous; the gift notice appears only if it succeeds,
                        // possibly after this method has returned.
                        if (null != friendsBarCache)
                        {
                            friendsBarCache.getSimpleHeroDesc(new ObjectId(gift.giftFrom), delegate(bool bResult, SimpleHeroDescription desc)
                            {
                                if (bResult)
                                {
                                    _showIncomingMailInfo(desc, MailMessageType.Gift);
                                }
                            });
                            
                        }
                    }
                }

                #endregion
                break;

            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_DUNGEON_REQUEST:
                #region MESSAGE_TYPE_DUNGEON_REQUEST

                {
                    DungeonRequestInfo request = (DungeonRequestInfo)evt.messageData;
                    if (request != null)
                    {
                        //friendsPanel - это не источник истины, проще получить человека из friendsBarCache
                        FriendsBarCache friendsBarCache = GameCore.getFriendsBarCache();
                        // Same deferred name lookup as for gifts; a failed lookup shows nothing.
                        if (null != friendsBarCache)
                        {
                            friendsBarCache.getSimpleHeroDesc(new ObjectId(request.fromPlayer), delegate(bool bResult, SimpleHeroDescription desc)
                            {
                                if (bResult)
                                {
                                    _showIncomingMailInfo(desc, MailMessageType.DungeonRequest);
                                }
                            }); 
                        }
                    }
                }

                #endregion
                break;
            
            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_PVP_TITLE_CHANGED:
                // This message type is logged as an unknown type and nothing else is done.
                _log.Error("StoredEventProcessor.processStoredEvent(): Unknown message type = '{0}'", evt.msgType);
                break;

            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_PVP_LEGION_CHANGED:

                #region MESSAGE_TYPE_PVP_LEGION_CHANGED

                {
                    LogicSession session = GameCore.getSession();
                    // The legion notice needs the session, player data, description and PvP hero
                    // info all present.
                    if (session != null && session.playerData != null && session.playerData.description != null && session.playerData.description.pvpHeroInfo != null)
                    {
                        // The legion value goes into the OpenGraph uid and into the text
                        // parameter; e.g. 3 gives "AS_PvP_Legion_3".
                        int data = ((Int32DataStruct)evt.messageData).data;

                        SocialNetworkApi api = GameCore.getSocialNetworkApi();
                        if (api != null)
                        {
                            SharingInfo shareInfo = null;
                            // Without OpenGraph support the dialog shares a fixed wall post; with
                            // it, an explicit legion action is set up instead.
                            if (!api.isSupportOG)
                            {
                                shareInfo = new SharingInfo
                                {
                                    Description = Common.TextManager.Singleton.GetText("AD_Legion_WallPost_description"),
                                    Text = Common.TextManager.Singleton.GetText("AD_Legion_WallPost_text"),
                                    Title = Common.TextManager.Singleton.GetText("AD_Legion_WallPost_title"),
                                    SharingType = SharingInfo.Type.Sharing,
                                    Image = "awards/victory_PvE.png"

                                };
                            }
                            else
                            {
                                shareInfo = new SharingInfo();
                                shareInfo.SharingType = SharingInfo.Type.Explicit;
                                shareInfo.OpenGraphType = "evolve?legion";
                                shareInfo.OpenGraphEventUID = data.ToString();



                            }

                            // The dialog is queued only inside the API check, so without a social
                            // network API nothing is shown for this event.
                            Logic.InfoMessageTask info = new Logic.InfoMessageTask(Gui.InfoMessageForm.DialogMode.Sharing,Gui.InfoMessageForm.BackType.Princess, shareInfo);

                            info.setTitle("MT_NewPvPLegionCaption");
                            info.setText("MT_NewPvPLegionText", "AS_PvP_Legion_" + data);

                            session.addTask(info);
                        }


                    }
                }

                #endregion

                break;

            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_PVE_CHALLENGE_AWARD:

                #region MESSAGE_TYPE_PVE_CHALLENGE_AWARD
                {
                    PveChallengeAward msg = evt.messageData as PveChallengeAward;

                    if (msg != null)
                    {
                        Logic.InfoMessageTask info = new Logic.InfoMessageTask(Gui.InfoMessageForm.DialogMode.OkOnly,
                           Gui.InfoMessageForm.BackType.Princess);
                        info.setTitle("MT_Info");

                        // A null or empty award list gives the no-award wording. Otherwise the
                        // award type's enum name goes into the key; a value named X gives
                        // "MESSAGE_TYPE_CLAN_CHALLENGE_AWARD__AWARD_X", or the number when the
                        // value is undefined.
                        if (msg.award == null || msg.award.Count == 0)
                        {
                            info.setText("MESSAGE_TYPE_PVE_CHALLENGE_AWARD__MESSAGE", msg.place,
                                "MESSAGE_TYPE_CLAN_CHALLENGE_AWARD__NO_AWARD");

                        }
                        else
                        {
                            ClanPvPChallenge.Subchallenge.AwardDescription.Type awardType = (ClanPvPChallenge.Subchallenge.AwardDescription.Type)msg.awardType;
                            string awardTypeText = string.Format("MESSAGE_TYPE_CLAN_CHALLENGE_AWARD__AWARD_{0}", awardType);
                            info.setText("MESSAGE_TYPE_PVE_CHALLENGE_AWARD__MESSAGE",
                                msg.place,
                                "MESSAGE_TYPE_CLAN_CHALLENGE_AWARD__WITH_AWARD",
                                awardTypeText);
                        }

                        GameCore.getSession().addTask(info);
                    }


                }
                #endregion

                break;
            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_ACHIEVEMENT:
            {
                AchievementData data = (AchievementData) evt.messageData;
                // Id 1001 only shows a popup; other ids from 100 up get the award flow, and ids
                // below 100 do nothing.
                if (data.id == 1001)
                {
                    //пользователь перешел в общую обойму - покаываем месседж
                    Logic.InfoMessageTask info = new Logic.InfoMessageTask(Gui.InfoMessageForm.DialogMode.OkOnly,
                        Gui.InfoMessageForm.BackType.Princess);
                    info.setTitle(Logic.ShowAwardTask._checkText("achievement_apvp.popup.caption"));
                    info.setText(Logic.ShowAwardTask._checkText("achievement_apvp.popup.text"));

                    _session.addTask(info);

                }
                else
                if (data.id >= 100)
                {
                    // Achievement info is looked up by achievementId, while the payload's id
                    // chooses the branches around it.
                    AchievementInfo achivement = _session.achievements.GetAchievementInfoByID(data.achievementId);
                    SocialNetworkApi api = GameCore.getSocialNetworkApi();
                    // The achievement is published to the social network only when it has a social
                    // network id.
                    if (api != null && !String.IsNullOrEmpty(achivement.facebookId))
                    {

                        api.PublishAchievement(achivement.facebookId, null);

                    }
                    _session.addTask(new ShowAwardTask(data, achivement));

                    // Location achievements whose info id is 4 or 1 send their own goal
                    // statistics.
                    if (api != null && achivement.st2 == "Location")
                    {
                        if (achivement.id == 4)
                        {
                            api.SendStatisticsInfo("Goal", "Karakol_Visit", null, null);
                        }
                        if (achivement.id == 1)
                        {
                            api.SendStatisticsInfo("Goal", "2nd_node", null, null);
                        }


                    }

                    // Payload id 800 also sends a level 1 statistic.
                    if (api != null && data.id == 800)
                    {
                        api.SendCustomEventStatisticsJS("LevelUp",
                            "Level", "1",
                            null, null,
                            "1");
                    }
                }
                break;
            }

            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_SUBSCRIPTION_COMPLETED:
                SubscriptionComplete subscriptionComplete = (SubscriptionComplete) evt.messageData;

                if (subscriptionComplete != null)
                {
                    SocialNetworkApi api = GameCore.getSocialNetworkApi();
                    // Lets the social network API finish its subscription handling for this
                    // player.
                    api.SubscriptionCompleted();

                }
                break;
            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_INVITE_TO_GAME:
                #region MESSAGE_TYPE_INVITE_TO_GAME

                InviteToGame friendInvite = (InviteToGame) evt.messageData;
                if (friendInvite != null)
                {
                    // Clears the session's waiting-for-friends flag and hands the invited social
                    // network ids to the friends cache.
                    GameCore.getSession().waitForFriends = false;
                    GameCore.getFriendsBarCache().addInvitedFriends(friendInvite.socNetworkIds);
                }
                break;
                #endregion

            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CHARISMA_CHANGED:
            {
                #region MESSAGE_TYPE_CHARISMA_CHANGED
                Int64DataStruct dataStruct = (Int64DataStruct)evt.messageData;
                // Only increases are written; a zero or negative change writes nothing.
                if (dataStruct.data > 0)
                {
                    string text = TextManager.Singleton.ParseAndFormat(
                        (dataStruct.data > 0)
                        ? "MESSAGE_TYPE_CHARISMA_CHANGED_INC"
                        : "MESSAGE_TYPE_CHARISMA_CHANGED_DEC",
                        ((int)Math.Abs(dataStruct.data)).ToString());

                    AddChatItem(0, text);
                }
                break;
                #endregion
            }
            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_DUNGEON_ACCEPT:
                #region MESSAGE_TYPE_DUNGEON_ACCEPT
                {
                    HeroDungeonRequest request = (HeroDungeonRequest)evt.messageData;
                    if (request != null)
                    {

                        // The request is applied to the dungeon manager first; the chat line and
                        // notifier also need a positive accepted client id and a successful name
                        // lookup.
                        _session.playerData.dungeonManager.acceptDungeonRequest(request);

                        if (request.acceptedClient > 0)
                        {
                            //friendsPanel - это не источник истины, проще получить человека из friendsBarCache
                            FriendsBarCache friendsBarCache = GameCore.getFriendsBarCache();
                            if (null != friendsBarCache)
                            {
                                friendsBarCache.getSimpleHeroDesc(new ObjectId((uint)request.acceptedClient), delegate (bool bResult, SimpleHeroDescription desc)
                                {
                                    if (bResult)
                                    {
                                        _showIncomingMailInfo(desc, MailMessageType.DungeonAccept);
                                    }
                                });
                            }
                        }

                    }
                }
                #endregion
                break;

            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_DUNGEON_COMPLETE:
                #region MESSAGE_TYPE_DUNGEON_COMPLETE
                {
                    HeroDungeonSimpleInfo info = (HeroDungeonSimpleInfo)evt.messageData;
                    if (info != null)
                    {
                        // The completed dungeon data is passed straight to the dungeon manager,
                        // with no chat output.
                        _session.playerData.dungeonManager.completeDungeonData(info); 
                    }

                }


                #endregion
                break;

            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_DUNGEON_INVITE_COOLDOWN:

                #region MESSAGE_TYPE_DUNGEON_INVITE_COOLDOWN

                {
                    SharedTypes.HeroDungeonsCooldown cooldown = (SharedTypes.HeroDungeonsCooldown)evt.messageData;
                    if (cooldown != null)
                    {
                        // Cooldown updates only refresh the dungeon manager.
                        _session.playerData.dungeonManager.updateDungeonInviteCooldown(cooldown);
                    }

                }


                #endregion

                break;

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_EXTERNAL_LINK_GIFT:

                #region MESSAGE_TYPE_EXTERNAL_LINK_GIFT
                {
                    ExternalLinkGiftData data = (ExternalLinkGiftData)evt.messageData;
                    if (data != null)
                    {
                        // Silent gifts return from the method with no dialog.
                        if (data.isSilent)
                        {
                            return;
                        }

                        // A first click opens the gift dialog for the item. An own link, a second
                        // click or an invalid link shows an error dialog on the Money background.
                        // Other event types show nothing.
                        switch (data.eventType)
                        {
                            case ExternalLinkEventType.FirstClick:
                            {
                                _session.addTask(new ShowExternalLinkGiftTask(
                                                     data.itemId,
                                                     ShowExternalLinkGiftTask.TaskType.Gift));
                            }
                                break;
                            case ExternalLinkEventType.OwnLink:
                            {
                                var info = new InfoMessageTask(Gui.InfoMessageForm.DialogMode.OkOnly, Gui.InfoMessageForm.BackType.Money);
                                info.setTitle("MT_Error");
                                info.setText("MESSAGE_TYPE_EXTERNAL_OWN_LINK_GIFT");
                                GameCore.getSession().addTask(info);
                            }
                                break;
                            case ExternalLinkEventType.SecondClick:
                            {
                                var info = new InfoMessageTask(Gui.InfoMessageForm.DialogMode.OkOnly, Gui.InfoMessageForm.BackType.Money);
                                info.setTitle("MT_Error");
                                info.setText("MESSAGE_TYPE_EXTERNAL_SECOND_CLICK_LINK_GIFT");
                                GameCore.getSession().addTask(info);
                            }
                                break;
                            case ExternalLinkEventType.NotValid:
                            {
                                var info = new InfoMessageTask(Gui.InfoMessageForm.DialogMode.OkOnly, Gui.InfoMessageForm.BackType.Money);
                                info.setTitle("MT_Error");
                                info.setText("MESSAGE_TYPE_EXTERNAL_NOT_VALID_LINK_GIFT");
                                GameCore.getSession().addTask(info);
                            }
                                break;


                        }



                    }
                }

                #endregion

                break;
            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_DUNGEON_GIFT:

                #region MESSAGE_TYPE_DUNGEON_GIFT
                {
                    ExternalLinkGiftData data = (ExternalLinkGiftData)evt.messageData;
                    // Silent dungeon gifts return at once.
                    if (data.isSilent)
                    {
                        return;
                    }
                    

                    if (data != null) 
                    {
                        // Same outcomes as the external link gift, but with the Dungeon task type
                        // and dungeon texts; the own-link error uses the Princess background.
                        switch (data.eventType)
                        {
                            case ExternalLinkEventType.FirstClick:
                            {
                                _session.addTask(new ShowExternalLinkGiftTask(
                                                     data.itemId,
                                                     ShowExternalLinkGiftTask.TaskType.Dungeon));
                            }
                                break;
                            case ExternalLinkEventType.OwnLink:
                            {
                                var info = new InfoMessageTask(Gui.InfoMessageForm.DialogMode.OkOnly, Gui.InfoMessageForm.BackType.Princess);
                                info.setTitle("MT_Error");
                                info.setText("MESSAGE_TYPE_DANGEON_OWN_LINK");
                                GameCore.getSession().addTask(info);
                            }
                                break;
                            case ExternalLinkEventType.SecondClick:
                            {
                                var info = new InfoMessageTask(Gui.InfoMessageForm.DialogMode.OkOnly, Gui.InfoMessageForm.BackType.Money);
                                info.setTitle("MT_Error");
                                info.setText("MESSAGE_TYPE_DANGEON_SECOND_CLICK");
                                GameCore.getSession().addTask(info);
                            }
                                break;
                            case ExternalLinkEventType.NotValid:
                            {
                                var info = new InfoMessageTask(Gui.InfoMessageForm.DialogMode.OkOnly, Gui.InfoMessageForm.BackType.Money);
                                info.setTitle("MT_Error");
                                info.setText("MESSAGE_TYPE_DANGEON_NOT_VALID_LINK");
                                GameCore.getSession().addTask(info);
                            }
                                break;


                        }


                        
                    }
                }

                #endregion

                break;


            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_COLLECTION_COMPONENT_REWARD_FOR_HELP:
                #region MESSAGE_TYPE_COLLECTION_COMPONENT_REWARD_FOR_HELP
                {
                    // The helper casts with 'as' and logs when the payload has another type; a
                    // null result ends this case quietly.
                    var acceptColAskData = _getAcceptCollectionItemData(evt.messageData,
                                                                        SharedTypes.EVENT_MESSAGE_TYPES.
                                                                            MESSAGE_TYPE_COLLECTION_COMPONENT_REWARD_FOR_HELP);
                    if (acceptColAskData != null)
                    {
                        FriendsBarCache friendsBarCache = GameCore.getFriendsBarCache();
                        if (null != friendsBarCache)
                        {
                            // The name of the player who asked for the collection item is resolved
                            // before the result is shown.
                            friendsBarCache.getSimpleHeroDesc(new ObjectId((uint)acceptColAskData.askData.clientId), delegate(bool bResult, SimpleHeroDescription desc)
                            {
                                if (bResult)
                                {
                                    _showAceptCollectionResultMessage(acceptColAskData, desc.name);
                                }
                            });
                            
                        }
                    }
                }

                #endregion
                break;

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_COLLECTION_COMPONENT_GIVE_ITEM:
                #region MESSAGE_TYPE_COLLECTION_COMPONENT_GIVE_ITEM

                var askCollectionData = _getAskCollectionItemData(evt.messageData,
                                                                  SharedTypes.EVENT_MESSAGE_TYPES.
                                                                      MESSAGE_TYPE_COLLECTION_COMPONENT_GIVE_ITEM);

                if (askCollectionData == null)
                {
                    return;
                }

                // The request is recorded in the inventory helper first; the chat line and mail
                // notifier wait for the asker's name.
                _session.playerData.inventoryHelper.acceptCollectionRequest(askCollectionData);
                {
                    FriendsBarCache friendsBarCache = GameCore.getFriendsBarCache();
                    if (null != friendsBarCache)
                    {
                        friendsBarCache.getSimpleHeroDesc(new ObjectId((uint)askCollectionData.clientId), delegate(bool bResult, SimpleHeroDescription desc)
                        {
                            if (bResult)
                            {
                                _showIncomingMailInfo(desc, MailMessageType.CollectionAccept);
                            }
                        });
                        
                    }
                }
                #endregion
                
                break;

            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_SET_PENALTY_NEXT_MM_PVP:
                #region MESSAGE_TYPE_SET_PENALTY_NEXT_MM_PVP
                {
                    var session = GameCore.getSession();
                    if (session != null)
                    {
                        // Remaining time until rated async PvP is open again; the warning appears
                        // only while it is positive, with the time rounded for display.
                        TimeSpan remainingTimeToAccessPenay =
                            Helper.getTimeRemainToAccessRaitingAsyncPvp(session);

                        if (remainingTimeToAccessPenay > TimeSpan.Zero)
                        {
                            var info = new InfoMessageTask(Gui.InfoMessageForm.DialogMode.OkOnly,
                                                           Gui.InfoMessageForm.BackType.Princess);
                            info.setTitle("MT_Warning");
                            info.setText("MESSAGE_TYPE_SET_PENALTY_NEXT_MM_PVP",TimeFormat.round(remainingTimeToAccessPenay));
                            GameCore.getSession().addTask(info);
                        }

                    }

                }
                #endregion
                break;
            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_EQUIPMENT_ITEM_SOLD:
                #region MESSAGE_TYPE_EQUIPMENT_ITEM_SOLD
                {
                    SharedTypes.EquipmentItemSoldData msgData = evt.messageData as SharedTypes.EquipmentItemSoldData;
                    // MaxValue marks missing data, so a payload of another type writes nothing.
                    uint uid = UInt32.MaxValue;
                    uint count = 0;
                    if(msgData!=null)
                    {
                        uid = msgData.itemId;
                        count = msgData.count;
                    }
                    if (uid != UInt32.MaxValue)
                    {
                        string itemName = TextManager.Singleton.GetText("item_system_" + uid + "_name");
                        string text = TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_ITEM_SOLD", itemName, count);
                        AddChatItem(0, text);
                    } 
                }
                #endregion
                break;

            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_NEW_UNIT:
                #region MESSAGE_TYPE_NEW_UNIT
                {
                    SharedTypes.Int32DataStruct msgData = (SharedTypes.Int32DataStruct)evt.messageData;
                    // бывает при сбоях сервера, такое
                    if (msgData == null)
                    {
                        // A null payload is logged and ends the method before the unit is marked
                        // new.
                        _log.Error("Data is null");
                        return;
                    }
                    
                    // юнитИД
                    uint unitID = (uint)msgData.data;
                    // даем знать, что у нас свежий юнит
                    ArmyManagerForm.setNewUnit(unitID);
                    // дожидаемся готовности
                    GameCore.getSession().addTask(new Logic.CustomTask(
                        () => Logic.AdventureTask.canHandle_AdventureTask(),
                        () =>
                        {
                            // Runs once the adventure task can be handled and needs a location
                            // form. The popup appears only if the form still reports a new unit,
                            // and it is named by the captured id, not by the returned unit.
                            if (Location.instance != null && Location.instance.form != null)
                            {
                                Location.instance.form.showNewUnitInfo();

                                // достаем информацию о юните чтобы показать в месседже
                                var unit = ArmyManagerForm.getNewUnit();
                                if (unit != null)
                                {
                                    string txt = TextManager.Singleton.ParseAndFormat("PopUp_NewCreature", 
                                                                                      "army_unit_" + unitID + "_name");
                                    _session._informer.addMessage(txt);                                
                                }
                            }
                        }));

                }
                #endregion
                break;

            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_SHOW_ADVERTISEMENT_PURCHASE_DIALOG:
                #region MESSAGE_TYPE_SHOW_ADVERTISEMENT_PURCHASE_DIALOG
                // Skips entirely while either offer task is pending, so the two offers never
                // stack.
                if (!GameCore.getSession().hasTaskOfType<Logic.ShowSpecialOfferTask>(false) &&
                    !GameCore.getSession().hasTaskOfType<Logic.ShowPremiumLicenseOfferTask>(false))
                {
                    var task = (Logic.LogicTask)(null);

                    var playerDescription = _session.playerData.description;

                    // True when none of the player's licenses carries the premium account impact.
                    bool haveNoPremiumLisence = !playerDescription.licenses.Exists(
                        license => license.impactType == Shared.GlobalImpacts.GlobalImpactsIds.GlobalLicensePremiumAccount);

                    // 50% - то биг офферное окно, 50% то окно на покупку премиум-лицензии
                    var value = new System.Random().Next(0, 2);
                    // Next(0, 2) yields 0 or 1. A 1 asks for the gold premium license offer, but
                    // falls back to the special offer when the player already holds a premium
                    // license, so those players always get the special offer.
                    switch (value)
                    {
                        case 0:
                            task = new Logic.ShowSpecialOfferTask();
                            break;
                        case 1:
                            if (haveNoPremiumLisence)
                            {
                                task = new Logic.ShowPremiumLicenseOfferTask(PremiumLicenseShop.Item.Grade.Gold);
                            }
                            else
                            {
                                task = new Logic.ShowSpecialOfferTask();
                            }

                            break;
                    }

                    if (task != null)
                    {
                        GameCore.getSession().addTask(task);
                    }
                }
                #endregion
                break;

            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_ARMY_COOLDOWN_RESET:
                #region MESSAGE_TYPE_ARMY_COOLDOWN_RESET

                if (_session != null)
                {
                    // data1 is the node id and data2 the army id.
                    var intPair = (Int32PairDataStruct) evt.messageData;
                    uint nodeId = (uint) intPair.data1;
                    uint armyId = (uint) intPair.data2;

                    var armyDescription = _session.playerData.getNodeArmy(nodeId, armyId);

                    if (armyDescription != null)
                    {
                        // Cooldown is set to the binary form of DateTime.MinValue, which is 0, and
                        // then listeners of the armies-changed event are notified.
                        armyDescription.cooldownTime = DateTime.MinValue.ToBinary();
                        _session.raiseArmiesChangedEvent();
                    }
                    else
                    {
                        _log.Error(
                            string.Format("Failed to reset armyId {0} cooldown in nodeId {1}. Army not found.", armyId, nodeId));
                    }
                }

                #endregion
                break;

            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_SHOW_ONE_TIME_OFFER:

                if (_session != null)
                {
                    // This message is only logged, and only when a session exists.
                    _log.Error("SHOW_ONE_TIME_OFFER");
                }

                break;

            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CASTLE_UPDATE_DATA:
                // Castle data and attack log snapshots are passed straight to player data.
                _session.playerData.updateCastleData((CastleData)evt.messageData); break;

            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CASTLE_ATTACK_LOG_UPDATE_DATA:
                _session.playerData.updateCastleAttackLogData((HeroCastleAttackLog)evt.messageData); break;

            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CASTLE_ATTACK_LOG_NEW_MESSAGE:
            {
                HeroCastleAttackLogItem item = (HeroCastleAttackLogItem)evt.messageData;
                if (item != null) 
                {
                    FriendsBarCache friendsBarCache = GameCore.getFriendsBarCache();
                    if (null != friendsBarCache)
                    {
                        friendsBarCache.getSimpleHeroDesc(new ObjectId(item.aggressorHeroId), delegate(bool bResult, SimpleHeroDescription desc)
                        {
                            if (bResult)
                            {
                                // The attack outcome picks the win or fail wording, which is
                                // filled with the aggressor's name once it is resolved.
                                string txtMessageKey = item.isWin ? "MESSAGE_TYPE_CASTLE_ATTACK_LOG_NEW_MESSAGE_WIN" : "MESSAGE_TYPE_CASTLE_ATTACK_LOG_NEW_MESSAGE_FAIL";
                                AddChatItem((uint)0, TextManager.Singleton.ParseAndFormat(txtMessageKey, desc.name));
                            }
                        });
                    }
                }

                break;
            }
            
            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_RESET_APVP_OPPONENT:
                #region MESSAGE_TYPE_RESET_APVP_OPPONENT

                // Drops the cached async PvP opponent.
                _session.aPvpCache.Discard();

                #endregion
                break;

            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_INVITE_CLAN:
                #region MESSAGE_TYPE_INVITE_CLAN
                {
                    // Clan invites, kicks and dissolves are forwarded to the ClanInviteManager
                    // singleton; a payload of another type arrives there as null.
                    Clans.ClanInviteManager.instance().clanInviteEvent(evt.messageData as SharedTypes.InviteClanData);
                }
                #endregion
                break;

            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CLAN_MEMBER_KICK:
                #region MESSAGE_TYPE_CLAN_MEMBER_KICK
                {
                    Clans.ClanInviteManager.instance().onClanMemberKick(evt.messageData as StringDataStruct);
                }
                #endregion
                break;

            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CLAN_DISSOLVE:
                #region MESSAGE_TYPE_CLAN_DISSOLVE
                {
                    Clans.ClanInviteManager.instance().onClanDissolve(evt.messageData as StringDataStruct);
                }
                #endregion
                break;

            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_UPDATE_CRAFT_EVENT_COLLECTIONS:
                #region MESSAGE_TYPE_UPDATE_CRAFT_EVENT_COLLECTIONS
                {
                    SharedTypes.TextEventInfoSimpleList msgData = evt.messageData as SharedTypes.TextEventInfoSimpleList;
                    // Replaces the session's event list; a missing or mistyped payload sets it to
                    // null.
                    _session.currentEvents = (msgData == null) ? null : msgData.events;
                }
                break;
                #endregion

            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_BUY_CLAN_POINTS:
                #region MESSAGE_TYPE_BUY_CLAN_POINTS
                {
                    {
                        BuyClanPointsData data = (BuyClanPointsData) evt.messageData;
                        // Premium lot for the clan points item, priced for the player's level and
                        // last payment time.
                        ItemForCredits2 premiumItem = _session.playerData.itemsForCredits.getLotDataByItemId(
                            _session.baseCoefficients.clan_itemIdBuyPoints,
                            _session.playerData.description.level,
                            _session.playerData.description.payLastUnixTime);
                        // The definition is read via ContainsKey so that a missing id yields null
                        // instead of throwing.
                        ItemDesc itemDesc = _session.itemsCollection.dictItemDefaults.ContainsKey(
                            _session.baseCoefficients.clan_itemIdBuyPoints)
                                                ? _session.itemsCollection.dictItemDefaults[
                                                    _session.baseCoefficients.clan_itemIdBuyPoints]
                                                : null;

                        SocialNetworkApi api = GameCore.getSocialNetworkApi();
                        // Statistics need an API, a known item and a positive item value; the last
                        // condition also keeps the division below away from zero.
                        if ((api != null) && (itemDesc != null) && (itemDesc.value > 0))
                        {
                            var clanDesc = _session.playerData.clanDescription;
                            var clanCount = 0;
                            if ((clanDesc != null)
                                && (clanDesc.members != null))
                            {
                                clanCount = clanDesc.members.Count;
                            }

                            // Extra JSON payload built by concatenation, with the client id, the
                            // clan id and the chevron in the clanName field.
                            string clanInfoJson = "{\"clientId\":" + _session.playerData.description.clientId.ToString()
                                                  + ",\"clanId\":" + clanDesc.clanId
                                                  + ",\"clanName\":\"" + clanDesc.chevron + "\""
                                                  + "}"; 

                            // Gold spent is the points divided by the points per item, times the
                            // lot price; e.g. 300 points, value 100 and price 5 give 3 * 5 = 15.
                            var goldSpentClan = ((long) data.points/itemDesc.value)*premiumItem.actualPrice;
                            api.SendCustomEventStatisticsJS(
                                    "GoldSpent", "Clan", "Clan_donation",
                                    "Gold_donation", goldSpentClan.ToString(),
                                    _session.playerData.description.level.ToString(), clanInfoJson);


                            // A second event reports the raw donated points under GetWarpoints,
                            // with the same labels and JSON.
                            api.SendCustomEventStatisticsJS(
                                    "GetWarpoints", "Clan", "Clan_donation",
                                    "Gold_donation", data.points.ToString(),
                                    _session.playerData.description.level.ToString(), clanInfoJson);

                        }
                    }
                }
                break;
                #endregion

            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CLAN_LEVELUP:
                #region MESSAGE_TYPE_CLAN_LEVELUP
                {
                    var api = GameCore.getSocialNetworkApi();
                    var data = (Int32PairDataStruct)evt.messageData;

                    if (api != null && data != null)
                    {
                        // data1 and data2 are the clan point totals before and after; the level
                        // table turns each into a level.
                        var clanDesc = _session.playerData.clanDescription;

                        //определим сколько было уровень/сколько стал к этому моменту
                        uint lvlOld = _session.baseCoefficients.clanLevelTable.getLevelByPoints(data.data1);
                        uint lvl = _session.baseCoefficients.clanLevelTable.getLevelByPoints(data.data2);

                        string clanInfoJson = "{\"clientId\":" + _session.playerData.description.clientId.ToString()
                                                  + ",\"clanId\":" + clanDesc.clanId
                                                  + ",\"clanName\":\"" + clanDesc.chevron + "\""
                                                  + ",\"clanCount\":" + clanDesc.members.Count
                                                  + ",\"clanLevel\":" + lvlOld
                                                  + "}";
                        // Levels below 10 get a leading zero in the label, so 7 becomes
                        // "clanLevel07" while 12 stays "clanLevel12".
                        string clanLvlUid = (10 > lvl) ? "0" : string.Empty;
                        string clanLvlPrevUid = (10 > lvlOld) ? "0" : string.Empty;

                        // The new level is counted with +1 and the old level with -1, so the
                        // per-level counters move one clan between levels.
                        api.SendCustomEventStatisticsJS(
                            "Clan_levelUp",
                            "Clan", "Active_clan",
                            "clanLevel" + clanLvlUid + lvl, "1",
                            lvl.ToString(), clanInfoJson);

                        api.SendCustomEventStatisticsJS(
                            "Clan_levelUp",
                            "Clan", "Active_clan",
                            "clanLevel" + clanLvlPrevUid + lvlOld, "-1",
                            lvl.ToString(), clanInfoJson);
                    }
                }
                break;
                #endregion

            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CLAN_CHALLENGE_AWARD:
                #region MESSAGE_TYPE_CLAN_CHALLENGE_AWARD
                {
                    ClanChallengeAward msg = evt.messageData as ClanChallengeAward;
                    
                    if (msg != null)
                    {
                        Logic.InfoMessageTask info = new Logic.InfoMessageTask(Gui.InfoMessageForm.DialogMode.OkOnly,
                           Gui.InfoMessageForm.BackType.Princess);
                        info.setTitle("MT_Info");

                        // The subchallenge number is cast to its enum and its name goes into the
                        // key, in the same way as the award type below.
                        ClanPvPChallenge.Subchallenge.IndexNumber subchallengeIndexNumber = (ClanPvPChallenge.Subchallenge.IndexNumber)msg.subchallengeIndex;
                        string subchallengeNumberText = string.Format("MESSAGE_TYPE_CLAN_CHALLENGE_AWARD__SUBCHALLENGE_{0}", subchallengeIndexNumber);

                        if (msg.award == null || msg.award.Count == 0)
                        {
                            info.setText("MESSAGE_TYPE_CLAN_CHALLENGE_AWARD__MESSAGE",
                                subchallengeNumberText,
                                msg.place,
                                "MESSAGE_TYPE_CLAN_CHALLENGE_AWARD__NO_AWARD");

                        }
                        else
                        {
                            ClanPvPChallenge.Subchallenge.AwardDescription.Type awardType = (ClanPvPChallenge.Subchallenge.AwardDescription.Type)msg.awardType;
                            string awardTypeText = string.Format("MESSAGE_TYPE_CLAN_CHALLENGE_AWARD__AWARD_{0}", awardType);
                            info.setText("MESSAGE_TYPE_CLAN_CHALLENGE_AWARD__MESSAGE",
                                subchallengeNumberText,
                                msg.place,
                                "MESSAGE_TYPE_CLAN_CHALLENGE_AWARD__WITH_AWARD",
                                awardTypeText);
                        }

                        GameCore.getSession().addTask(info);
                    }
                }
                #endregion

                break;

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_CLAN_SUBCHALLENGE_BTL_RESULT:
                #region MESSAGE_TYPE_CLAN_SUBCHALLENGE_BTL_RESULT
                {
                    BytePairDataStruct msg = evt.messageData as BytePairDataStruct;

                    // Both bytes are checked with Enum.IsDefined before casting, so unknown index
                    // or result values are ignored.
                    if (msg != null &&
                        Enum.IsDefined(typeof(ClanPvPChallenge.Subchallenge.IndexNumber), msg.data1) &&
                        Enum.IsDefined(typeof(ClanPvPChallenge.Subchallenge.BattleResult), msg.data2))
                    {
                        ClanPvPChallenge.Subchallenge.IndexNumber subchallengeIndexNumber = (ClanPvPChallenge.Subchallenge.IndexNumber)msg.data1;
                        ClanPvPChallenge.Subchallenge.BattleResult subBattleResult = (ClanPvPChallenge.Subchallenge.BattleResult)msg.data2;
                        
                        string key = string.Format("MESSAGE_TYPE_CLAN_SUBCHALLENGE_BTL_RESULT_{0}", subBattleResult);
                        string text = TextManager.Singleton.ParseAndFormat(key);
                        AddChatItem(0, text);

                        // WinDone counts as a win; every other result is reported as a loss,
                        // tagged with the subchallenge name.
                        Common.Statistics.Standalone.Kontagent.Singleton.CustomEvent(
                            (subBattleResult == ClanPvPChallenge.Subchallenge.BattleResult.WinDone) ? "WinHero" : "LoseHero",
                            "Fight",
                            "clan_challenge",
                            subchallengeIndexNumber.ToString());
                    }


                }
                #endregion

                break;

            case EVENT_MESSAGE_TYPES.MESSAGE_TYPE_ACTIVATE_STEAM_DLC:

                #region MESSAGE_TYPE_ACTIVATE_STEAM_DLC
                {
                    ActivateSteamDlcResult msg = evt.messageData as ActivateSteamDlcResult;

                    // Requires a non-empty list; each name gets its own form task.
                    if (msg != null && msg.list != null && msg.list.Count > 0)
                    {
                        foreach (var dlcName in msg.list)
                        {
                            SteamDlc.DlcDescription dlcDescription = null;
                            // Names missing from the DLC container are skipped without a message.
                            if (GameCore.getSession().baseCoefficients.steamDlcContainer.tryGetDlc(dlcName,out dlcDescription))
                            {
                                GameCore.getSession().addTask(new Gui.SteamDlcForm.SteamDlcTask(dlcDescription));
                            }
                            
                        }
                    }
                }
                #endregion

                break;

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_FRIENDSHIP_REQUEST:
                #region MESSAGE_TYPE_FRIENDSHIP_REQUEST
                {
                    HeroFriendshipRequest request = (HeroFriendshipRequest)evt.messageData;
                    UnityEngine.Debug.LogWarning(request.fromPlayer);
                    if (request != null)
                    {
                        RINeighbourManager neighbourManager = GameCore.getSession().neighbourManager;
                        UnityEngine.Debug.LogWarning(request.fromPlayer);
                        if (neighbourManager != null)
                        {
                            UnityEngine.Debug.LogWarning(request.fromPlayer);
                            // The neighbour manager resolves the sender asynchronously; only the
                            // first result is used, and an empty result shows nothing.
                            neighbourManager.getInfoByHeroId
                            (
                                new System.Collections.Generic.List<ulong>() { request.fromPlayer }, 
                                delegate(System.Collections.Generic.List<Protocol.SimpleHeroDescription> result, int status)
                                {
                                    if (result.Count > 0)
                                    {
                                        UnityEngine.Debug.LogWarning(result[0].clientId);
                                        UnityEngine.Debug.LogWarning(result[0].clientId);
                                        _showIncomingMailInfo(result[0], MailMessageType.FriendshipRequest);
                                    }
                                }
                            );
                        }
                    }

                }
                #endregion
                break;

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_FRIENDSHIP_ACCEPT:
                #region MESSAGE_TYPE_FRIENDSHIP_ACCEPT
                {
                    // Accepting only refreshes the friends panel, passing true.
                    GameCore.getSession().location.form.friendsPanel.RequestData(true);
                }

                #endregion
                break;

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_FRIENDSHIP_ACCEPTED:
                #region MESSAGE_TYPE_FRIENDSHIP_ACCEPTED
                {
                    // The panel is refreshed with false before the friendship is recorded, and
                    // with true once the new friend's description has arrived.
                    GameCore.getSession().location.form.friendsPanel.RequestData(false);
                    HeroFriendshipAccepted accepted = (HeroFriendshipAccepted)evt.messageData;
                    if (accepted != null)
                    {
                        _session.playerData.friendshipManager.acceptFriendshipRequest(accepted);
                    }

                    RINeighbourManager neighbourManager = GameCore.getSession().neighbourManager;
                    if (neighbourManager != null)
                    {
                        neighbourManager.getInfoByHeroId
                        (
                            new System.Collections.Generic.List<ulong>() { (ulong)accepted.acceptedClient }, 
                            delegate(System.Collections.Generic.List<Protocol.SimpleHeroDescription> result, int status)
                            {
                                if (result.Count > 0)
                                {
                                    GameCore.getSession().location.form.friendsPanel.RequestData(true);
                                    _showIncomingMailInfo(result[0], MailMessageType.FriendshipAccepted);
                                }
                            }
                        );
                    }
                }
                #endregion
                break;

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_FRIENDSHIP_REMOVED:
                #region MESSAGE_TYPE_FRIENDSHIP_REMOVED
                {
                    GameCore.getSession().location.form.friendsPanel.RequestData(false);
                    HeroFriendshipRemoved removed = (HeroFriendshipRemoved)evt.messageData;
                    if (removed != null)
                    {
                        // The removal is recorded first; the notice needs a positive removed
                        // client id and a resolved description.
                        _session.playerData.friendshipManager.removeFriendshipRequest(removed);
                        
                        if (removed.removedClient > 0)
                        {
                            RINeighbourManager neighbourManager = GameCore.getSession().neighbourManager;
                            if (neighbourManager != null)
                            {
                                neighbourManager.getInfoByHeroId
                                (
                                    new System.Collections.Generic.List<ulong>() { (ulong)removed.removedClient }, 
                                    delegate(System.Collections.Generic.List<Protocol.SimpleHeroDescription> result, int status)
                                    {
                                        if (result.Count > 0)
                                        {
                                            GameCore.getSession().location.form.friendsPanel.RequestData(true);
                                            _showIncomingMailInfo(result[0], MailMessageType.FriendshipRemoved);
                                        }
                                    }
                                );
                            }
                        }
                    }
                }

                #endregion
                break;

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_FRIENDSHIP_REMOVE:
                #region MESSAGE_TYPE_FRIENDSHIP_REMOVE
                {
                    GameCore.getSession().location.form.friendsPanel.RequestData(true);
                }

                #endregion
                break;

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_FRIENDSHIP_REJECT:
                #region MESSAGE_TYPE_FRIENDSHIP_REJECT
                {
                    // Clears pending remove requests, then refreshes the panel.
                    _session.playerData.friendshipManager.removeRemoveRequests();

                    GameCore.getSession().location.form.friendsPanel.RequestData(true);
                
                }

                #endregion
                break;

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_FEED_CREATURES:
                #region MESSAGE_TYPE_FEED_CREATURES
                // Only an open army manager form is updated.
                if (ArmyManagerForm.Form != null)
                {
                    ArmyManagerForm.Form.updateMorality();
                }
                break;
                #endregion

            case SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_FRIENDSHIP_REJECTED:
                #region MESSAGE_TYPE_FRIENDSHIP_REJECTED
                {
                    HeroFriendshipRejected reject = (HeroFriendshipRejected)evt.messageData;
                    if (reject != null)
                    {
                        // The rejection is recorded first; the notice follows only for a positive
                        // client id and a successful lookup.
                        _session.playerData.friendshipManager.rejectFriendshipRequest(reject);
                        
                        if (reject.rejectedClient > 0)
                        {
                            RINeighbourManager neighbourManager = GameCore.getSession().neighbourManager;
                            if (neighbourManager != null)
                            {
                                neighbourManager.getInfoByHeroId
                                (
                                    new System.Collections.Generic.List<ulong>() { (ulong)reject.rejectedClient }, 
                                    delegate(System.Collections.Generic.List<Protocol.SimpleHeroDescription> result, int status)
                                    {
                                        if (result.Count > 0)
                                        {
                                            _showIncomingMailInfo(result[0], MailMessageType.FriendshipRejected);
                                        }
                                    }
                                );
                            }
                        }
                    }

                }

                #endregion
                break;

        }
    }


    #endregion

    #region Help methods

    /// <summary>
    /// Показ информационного сообщения о покупке предмета
    /// </summary>
    /// <param name="item">покупаемый предмет</param>
    /// <param name="count">количество</param>
    /// <param name="price">только реальная цена (без учета скидки)</param>
    private void _showPurchaseInfo(ItemDesc item, int count, int price, bool isCrystals)
    {
        // Writes a chat line, then an informer popup, and for money items also queues a chest
        // message task.
        string itemName = TextManager.Singleton.GetText(String.Format("item_system_{0}_name", item.uid));

        AddChatItem(0,
            TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_PURCHASE_IN_NODE_SHOP", itemName, count));

        // Popup key: the generic item text by default; collection, scroll and creature items get
        // their own keys, and money items keep the generic text and also set the chest message.
        string text = "PopUp_ItemBought";
        string textChest = null;
        if (item.category == ItemDecl.ItemCategories.Money)
        {
            textChest = "MESSAGE_TYPE_PURCHASE_IN_NODE_SHOP_CHEST";
        }
        else if (item.category == ItemDecl.ItemCategories.Collection)
        {
            text = "PopUp_ResourceBought";
        }
        else if (item.category == ItemDecl.ItemCategories.Consumable)
        {
            if (item.type == ItemDecl.ItemTypes.Scroll)
            {
                text = "PopUp_ScollBought";
            }
        }
        else if (item.category == ItemDecl.ItemCategories.Creature)
        {
            text = "PopUp_CreatureBought";
        }

        if (!string.IsNullOrEmpty(text))
        {
            string priceIconId = Logic.ShopHelper.getPriceIconId(isCrystals, true);
            // Popup parameters are the name, the count, the currency icon id and the total of
            // price times count; e.g. 30 * 2 = 60.
            string infoMessage = TextManager.Singleton.ParseAndFormat(text, 
                itemName, count, priceIconId, price * count);

            _session._informer.addMessage(infoMessage);
        }

        if (!String.IsNullOrEmpty(textChest))
            GameCore.getSession().addTask(new Logic.ItemPurchasedMessageTask(itemName, textChest, item));
    }

    /// <summary>
    /// Casts with 'as', so a payload of the wrong type yields null plus an error naming the message
    /// type.
    /// </summary>
    private AskCollectionItemData _getAskCollectionItemData(Network.Core.BinSaver.IDataStruct data, SharedTypes.EVENT_MESSAGE_TYPES type)
    {
        AskCollectionItemData result = data as AskCollectionItemData;
        if (result == null)
        {
            _log.Error("Can't cast data to 'SharedTypes.AskCollectionItemData', 'event message type'={0}", type);
        }
        return result;
    }

    /// <summary>
    /// Same 'as' cast and logging as the ask variant, for acceptance payloads.
    /// </summary>
    private AcceptCollectionItemData _getAcceptCollectionItemData(Network.Core.BinSaver.IDataStruct data, SharedTypes.EVENT_MESSAGE_TYPES type)
    {
        AcceptCollectionItemData result = data as AcceptCollectionItemData;
        if (result == null)
        {
            _log.Error("Can't cast data to 'SharedTypes.AcceptCollectionItemData', 'event message type'={0}", type);
        }
        return result;
    }

    /// <summary>
    /// A first click builds a reward dialog naming the helper, the requested resource with line
    /// breaks turned into spaces, and the reward item. The other outcomes show error dialogs on the
    /// MetalAnvil background, naming the player where the text uses one.
    /// </summary>
    private void _showAceptCollectionResultMessage(AcceptCollectionItemData data, string playerName)
    {
        switch (data.eventType)
        {
            case ExternalLinkEventType.FirstClick:
            {
                ItemDesc resourceItem = this._session.itemsCollection.getItemDefaults(data.askData.itemId);
                ItemDesc rewardItem =
                    this._session.itemsCollection.getItemDefaults(_session.baseCoefficients.giveCollectionItem_RewardItemId);

                // The reward dialog appears only when the requested resource item is known.
                if (resourceItem != null)
                {
                    var task = new ShowExternalLinkGiftTask(_session.baseCoefficients.giveCollectionItem_RewardItemId,
                                                            ShowExternalLinkGiftTask.TaskType.Custom);

                    string resourceItemName = TextManager.Singleton.GetText(resourceItem.name);
                    resourceItemName = resourceItemName.Replace("\n", " ");

                    task.text = TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_EXTERNAL_LINK_COMPONENT_REWARD",
                                                                     playerName, resourceItemName, rewardItem.name);
                    task.title = TextManager.Singleton.GetText("WS_FormCaption");

                    _session.addTask(task);
                }
            }
                break;
            case ExternalLinkEventType.OwnLink:
            {
                var info = new InfoMessageTask(Gui.InfoMessageForm.DialogMode.OkOnly, Gui.InfoMessageForm.BackType.MetalAnvil);
                info.setTitle("MT_Error");
                info.setText("MESSAGE_TYPE_EXTERNAL_OWN_LINK_COMPONENT_REWARD");
                GameCore.getSession().addTask(info);
            }
                break;
            case ExternalLinkEventType.SecondClick:
            {
                var info = new InfoMessageTask(Gui.InfoMessageForm.DialogMode.OkOnly, Gui.InfoMessageForm.BackType.MetalAnvil);
                info.setTitle("MT_Error");
                info.setText("MESSAGE_TYPE_EXTERNAL_SECOND_CLICK_LINK_COMPONENT_REWARD", playerName);
                GameCore.getSession().addTask(info);
            }
                break;
            case ExternalLinkEventType.NotValid:
            {
                var info = new InfoMessageTask(Gui.InfoMessageForm.DialogMode.OkOnly, Gui.InfoMessageForm.BackType.MetalAnvil);
                info.setTitle("MT_Error");
                info.setText("MESSAGE_TYPE_EXTERNAL_NOT_VALID_LINK_COMPONENT_REWARD", playerName);
                GameCore.getSession().addTask(info);
            }
                break;
        }
    }

    /// <summary>
    /// Adds a notifier only when the mail form is closed and none is queued, so repeated events do
    /// not stack notifiers; the parameters are passed on unchanged.
    /// </summary>
    private void _notifyAboutMail(params object[] infoTextParamst)
    {
        if (
            !MailForm.Active() && 
            !_session.hasTaskOfType<Logic.MailNotifierTask>(false))
        {
            _session.addTask(
                new Logic.MailNotifierTask(infoTextParamst));
        }
    }

    /// <summary>
    /// Kinds of player-to-player notices. Each kind except FriendshipAccept maps to a chat key and
    /// a notifier caption in _showIncomingMailInfo.
    /// </summary>
    public enum MailMessageType
    { 
        Gift,
        DungeonRequest,
        DungeonAccept,
        CollectionAccept,
        FriendshipRequest,
        FriendshipAccept,
        FriendshipAccepted,
        FriendshipRemoved,
        FriendshipRejected,
    
    }

    /// <summary>
    /// Writes a chat line with the other player's name and requests a mail notifier with the
    /// matching caption key.
    /// </summary>
    private void _showIncomingMailInfo(SimpleHeroDescription desc, MailMessageType msgType)
    {
        switch (msgType)
        {
            case MailMessageType.Gift:
                {AddChatItem(0, TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_GIFT_RECEIVED", desc.name));

                _notifyAboutMail("MT_GiftReceived", desc.name);
                }break;

            case MailMessageType.DungeonRequest:
                {
                AddChatItem(0, TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_DUNGEON_REQUEST", desc.name));

                _notifyAboutMail("MT_DungeonRequestReceived", desc.name);
                }break;

            case MailMessageType.DungeonAccept:
                {
                AddChatItem(0, TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_DUNGEON_ACCEPT", desc.name));

                _notifyAboutMail("MT_DungeonRequestAccepted", desc.name);
                }break;

            case MailMessageType.CollectionAccept:
                {
                AddChatItem(0, TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_COLLECTION_ACCEPT", desc.name));

                _notifyAboutMail("MT_CollectionRequestAccepted", desc.name);
                }break;

            case MailMessageType.FriendshipRequest:
                {AddChatItem(0, TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_FRIENDSHIP_REQUEST", desc.name));

                _notifyAboutMail("MT_FriendshipRequestReceived", desc.name);}break;

			case MailMessageType.FriendshipAccept:
				// no actions
				break;

            case MailMessageType.FriendshipAccepted:
                {AddChatItem(0, TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_FRIENDSHIP_ACCEPTED", desc.name));

                _notifyAboutMail("MT_FriendshipRequestAccepted", desc.name);}break;

            case MailMessageType.FriendshipRemoved:
                {AddChatItem(0, TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_FRIENDSHIP_REMOVED", desc.name));

                _notifyAboutMail("MT_FriendshipRemoved", desc.name);}break;

            case MailMessageType.FriendshipRejected:
                {AddChatItem(0, TextManager.Singleton.ParseAndFormat("MESSAGE_TYPE_FRIENDSHIP_REJECTED", desc.name));

                _notifyAboutMail("MT_FriendshipRejected", desc.name);}break;



            default:
                break;
        }
    }

    /// <summary>
    /// Defers activation until the adventure state is active and no pack-open task is queued, so an
    /// activation prompt never interrupts a pack opening.
    /// </summary>
    private void _processInventoryChangesTryActivateItem(uint itemId)
    {
        Logic.UpdateCallbackTask task = new Logic.UpdateCallbackTask(
            Logic.UpdateCallbackTask.CheckState.AdventureOnly,
            () =>
            {
                return !(this._session.hasTaskOfType<Logic.ShowPackOpenTask>(false));
            },
            () =>
            {
                this._processInventoryChangesTryActivateItem_internal(itemId);
            }
        );
        GameCore.getSession().addTask(task);
    }

    /// <summary>
    /// Money items are ignored. Scrolls make the spellbook button blink and refresh the spellbook.
    /// Licenses may ask for activation, and general items always ask.
    /// </summary>
    private void _processInventoryChangesTryActivateItem_internal(uint itemId)
    {
        Logic.LogicSession session = GameCore.getSession();
        Loot.ItemDesc baseItem = session.itemsCollection.getItemDefaults(itemId);
        if (baseItem != null && baseItem.category != ItemDecl.ItemCategories.Money)
        {
            if (baseItem.type == ItemDecl.ItemTypes.Scroll)
            {
                // The static flag keeps the blinking request even when no location form exists
                // yet.
                Logic.LogicSession.spellbookButtonBlinking = true;
                if ((null != session.location) && (null != session.location.form))
                {
                    session.location.form.spellbookBlinking(true);
                    Gui.SpellbookForm.updateItems();
                }
            }
            if (baseItem.type == ItemDecl.ItemTypes.License)
            {

                // Asks only when the hero holds exactly one copy and the license's impact is not
                // yet active. It returns true when the question was raised, and false otherwise or
                // on an exception, which is logged.
                Func<HeroDescription, bool> tryAskLicenseActivation = (heroDescription) =>
                {
                    bool result = false;
                    try
                    {
                        if (heroDescription.inventory.countItems(itemId) == 1u)
                        {
                            // The item's value is used as the global impact id.
                            var impactFromBase = session.globalImpacts.getGlobalImpact(baseItem.value);
                            SharedTypes.GlobalImpacts.GlobalImpactDescription impactFromPlayer = null;
                            bool isLicense = SharedTypes.GlobalImpacts.GlobalImpactDescription.licenseIsPresent(heroDescription.licenses,
                                (Shared.GlobalImpacts.GlobalImpactsIds)impactFromBase.globalImpactId, out impactFromPlayer);
                            if (!isLicense)
                            {
                                new Gui.InventoryUseItemConfirm(itemId, "InventoryForm_GotNewLicense");
                                result = true;
                            }
                        }

                        return result;
                    }
                    catch (Exception e)
                    {
                        _log.Error("Error occured: {0}.\n{1}", e.Message, e.StackTrace);
                        return result;
                    }
                };

                // Self-removing handler: it tries once more on the next hero description update
                // and then unsubscribes, whatever the result.
                Action lateTryAskLicenseActivation = null;
                lateTryAskLicenseActivation = () =>
                {
                    tryAskLicenseActivation(_session.playerData.description);

                    if (session != null)
                    {
                        session.heroDescUpdated -= lateTryAskLicenseActivation;
                    }
                };

                // Tries at once with the current description; only if that did not ask does it
                // wait for one hero update.
                if (!tryAskLicenseActivation(session.playerData.description))
                {
                    if (session != null)
                    {
                        session.heroDescUpdated += lateTryAskLicenseActivation;
                    }
                }
            }
            if (baseItem.type == ItemDecl.ItemTypes.Any)
            {
                // General items always get a confirmation without extra text.
                new Gui.InventoryUseItemConfirm(itemId, null);
            }

        }
    }

    private void _processInventoryChanged(PlayerRuntimeEventsData evt)
    {
        if (evt == null)
        {
            return;
        }

        // Inventory payload with the item id and a signed count.
        InvetoryChangeItemDescription data = (InvetoryChangeItemDescription)evt.messageData;
        Logic.LogicSession session = GameCore.getSession();
        Loot.ItemDesc baseItem = session.itemsCollection.getItemDefaults(data.itemId);
        if (baseItem != null)
        {
            // Money items write nothing; other items show INC or DEC with the magnitude, e.g.
            // count -2 gives DEC with "2". Unknown items write nothing but still reach the
            // activation step.
            if (baseItem.category != ItemDecl.ItemCategories.Money)
            {
                string itemName = TextManager.Singleton.GetText("item_system_" + data.itemId.ToString() + "_name");
                string text =
                    TextManager.Singleton.ParseAndFormat(
                        (data.count > 0)
                            ? "MESSAGE_TYPE_INVENTORY_CHANGED_INC"
                            : "MESSAGE_TYPE_INVENTORY_CHANGED_DEC", itemName, Math.Abs(data.count).ToString());
                AddChatItem(0, text);
            }
        }

        _processInventoryChangesTryActivateItem(data.itemId);

    }

    /// <summary>
    /// Writes to the active widget on the given channel; every caller here uses channel 0, and
    /// without a widget the text is dropped.
    /// </summary>
    public void AddChatItem(uint theChannelId, string theText)
    {
        if (_chatWidget != null)
        {
            _chatWidget.AddItem(theChannelId, theText);
        }
    }

    #endregion
}
