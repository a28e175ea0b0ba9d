// Stand-in for the game's servers: the calls of the shops, the bag and the workshop on the location object
// (AI.RAILocation): buying in a node shop (NODE_INTERACTION NodeShopBuy), wearing, using and selling the bag's items,
// crafting a workshop collection and asking friends for its components. Each rule is the one the client's data
// states (data/items.xml, equipment_desc.xml, rpg_params.xml, item_collection_templates.xml, the map's node shops).
using System;
using System.Collections.Generic;
using System.Globalization;
using AI;
using ItemsCollections;
using Loot;
using Network.Core.RClasses;
using Protocol;
using SharedTypes;
using SharedTypes.GlobalImpacts;

namespace GameServer
{
    public sealed partial class LocationEntity
    {
        private static readonly Random _craftChance = new Random();

        partial void _callShop(short methodId, Dictionary<byte, object> pars, ref object result, ref bool done)
        {
            switch (methodId)
            {
                case 9:
                    result = _wear(u32(pars, 1), u32(pars, 2));
                    break;
                case 12:
                    result = encode(_craft(i32(pars, 1), flag(pars, 2)));
                    break;
                case 14:
                    _setFirstCollected(pars);
                    break;
                case 39:
                    _sell(u32(pars, 1), u32(pars, 2));
                    break;
                case 62:
                    result = _askComponent(u32(pars, 1), i32(pars, 2));
                    break;
                case 67:
                    if (_item(u32(pars, 1)) is ItemDesc box && box.type == ItemDecl.ItemTypes.LotteryBox)
                    {
                        return; // the offers part opens lottery boxes
                    }
                    _use(u32(pars, 1));
                    break;
                default:
                    return;
            }
            done = true;
        }

        partial void _messageShop(MESSAGES message, ulong objectTo, string strData, int data, ref bool done)
        {
            // "itemId:count:lotId"; a plain number with the same mode is a talk to an actor (ActorWidget), not a purchase
            if (message == MESSAGES.NODE_INTERACTION && data == (int)RAILocation.InteractionMode.NodeShopBuy && strData != null && strData.Contains(":"))
            {
                done = true;
                _buyInNodeShop(objectTo, strData);
            }
        }

        private ItemDesc _item(uint itemId)
        {
            ItemDesc item;
            return world.items.dictItemDefaults.TryGetValue(itemId, out item) ? item : null;
        }

        // ---- the node shop

        /// <summary>
        /// NODE_INTERACTION NodeShopBuy "itemId:count:lotId" to the node where the hero stands: the node's goods at their
        /// price in gold; creatures (as many as the leadership times maxBuyingUnitsLeadershipCoeff allows) go to the
        /// army, items to the bag. The answer is the purchase's (onPurchaseResult).
        /// </summary>
        private void _buyInNodeShop(ulong objectTo, string strData)
        {
            string[] f = (strData ?? string.Empty).Split(':');
            uint itemId = 0, count = 0;
            TradeSessionResult result = TradeSessionResult.RES_OK;
            string why = string.Empty;
            TradeOffer offer = null;
            lock (players.sync)
            {
                player.updateMove(DateTime.UtcNow);
                ItemDesc item = f.Length > 1 && uint.TryParse(f[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out itemId)
                    && uint.TryParse(f[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out count) ? _item(itemId) : null;
                NodeShopItemDescription good = world.nodeShop(_map.locationId, player.nodeId).Find(g => g.itemId == itemId);
                uint creature = item != null ? item.tryGetCreatureUid(false) : uint.MaxValue;
                if (item == null || count == 0)
                {
                    result = TradeSessionResult.RES_UNSPECIFIED_ERROR;
                    why = "malformed";
                }
                else if (player.isMoving || objectTo != ObjectId.getObjectIdByMobUid(player.nodeId).value || good == null)
                {
                    result = TradeSessionResult.RES_INVALID_PRICELIST;
                    why = "the shop of the hero's node " + player.nodeId + " doesn't sell item " + itemId;
                }
                else if (creature != uint.MaxValue && count > _creaturesToBuy(creature))
                {
                    result = TradeSessionResult.RES_INSUFFICIENT_QUANTITY;
                    why = count + " creatures " + creature + " are more than the leadership allows to buy (" + _creaturesToBuy(creature) + ")";
                }
                else
                {
                    offer = new TradeOffer();
                    offer.itemId = itemId;
                    offer.price = (long)good.actualPrice.moneyPrice;
                    offer.what = "node " + player.nodeId + " item " + itemId;
                    PlayerState p = player;
                    offer.apply = n =>
                    {
                        if (creature != uint.MaxValue)
                        {
                            player.giveCreatures(creature, n);
                        }
                        else
                        {
                            p.giveItem(itemId, n);
                        }
                    };
                    result = _pay(offer, count, out why);
                }
            }
            log("sendMessage", "NODE_INTERACTION NodeShopBuy, \"" + strData + "\"", "=> " + result + ": " + why);
            _answerPurchase(offer, count, result);
        }

        /// <summary>How many creatures of this kind the hero may buy at once: leadership * maxBuyingUnitsLeadershipCoeff / the creature's.</summary>
        private uint _creaturesToBuy(uint creatureId)
        {
            KeyValuePair<uint, uint> c = world.creatures.Find(k => k.Key == creatureId);
            uint leadership = player.toHeroDescription(world).leadership;
            return c.Key == creatureId ? (uint)(leadership * world.coefficients.maxBuyingUnitsLeadershipCoeff) / c.Value : 0;
        }

        // ---- the bag

        /// <summary>
        /// wearInventoryItem(slot, item): puts an equipment item of the bag on, in the slot of its type (what was worn there
        /// goes back to the bag); item uint.MaxValue takes the slot's item off. The slot must be open at the hero's level.
        /// </summary>
        private bool _wear(uint slotType, uint itemId)
        {
            EquipmentSlotDesc slot = null;
            foreach (EquipmentSlotDesc s in world.items.getEquipmentDescription().slots.Values)
            {
                slot = (uint)s.type == slotType ? s : slot;
            }
            ItemDesc item = _item(itemId);
            string why;
            bool done = false;
            lock (players.sync)
            {
                InventoryItemDescription worn = slot != null ? player.wornOfType(world.items, slot.type) : null;
                if (slot == null || player.level < slot.minLevel)
                {
                    why = slot == null ? "no such slot" : "the slot opens at level " + slot.minLevel;
                }
                else if (itemId == uint.MaxValue && worn == null)
                {
                    why = "nothing is worn there";
                }
                else if (itemId != uint.MaxValue && (item == null || item.category != ItemDecl.ItemCategories.Equipment || item.type != slot.type))
                {
                    why = "item " + itemId + " isn't worn in the slot " + slot.type;
                }
                else if (itemId != uint.MaxValue && !player.takeItem(itemId, 1))
                {
                    why = "the bag has no item " + itemId;
                }
                else
                {
                    if (worn != null)
                    {
                        player.inventory.items.Remove(worn);
                        player.giveItem(worn.itemId, 1);
                    }
                    if (itemId != uint.MaxValue)
                    {
                        player.inventory.items.Add(new InventoryItemDescription(itemId, 1) { wearing = true });
                    }
                    done = true;
                    why = (itemId != uint.MaxValue ? "item " + itemId + " put on" : "item " + worn.itemId + " taken off") + " in the slot " + slot.type;
                }
            }
            log("wearInventoryItem", slotType + ", " + itemId, "=> " + done + ": " + why);
            if (done)
            {
                connection.sendHeroDescription();
            }
            return done;
        }

        /// <summary>
        /// useInventoryItem(item): a licence starts (or lasts longer); a set gives its contents (items to the bag,
        /// creatures to the army). An item the data gives no use, or that the bag lacks, is left as it is.
        /// </summary>
        private void _use(uint itemId)
        {
            ItemDesc item = _item(itemId);
            string why;
            bool done = false;
            lock (players.sync)
            {
                bool usable = item != null && (item.type == ItemDecl.ItemTypes.License || item.itemContents.Count > 0);
                GlobalImpactDescription licence = usable && item.type == ItemDecl.ItemTypes.License ? world.shopImpacts.createImpact(item.value) : null;
                if (!usable || item.type == ItemDecl.ItemTypes.License && licence == null)
                {
                    why = "the data gives item " + itemId + " no use";
                }
                else if (!player.takeItem(itemId, 1))
                {
                    why = "the bag has no item " + itemId;
                }
                else
                {
                    done = true;
                    why = "used";
                    GlobalImpactDescription active = player.licenses.Find(l => l.impactId == item.value);
                    if (licence != null && active != null)
                    {
                        world.shopImpacts.prolongateImpact(active, licence.expDateTime - licence.startTime, false);
                        why = "licence " + item.value + " lasts until " + active.expDateTime;
                    }
                    else if (licence != null)
                    {
                        player.licenses.Add(licence);
                        why = "licence " + item.value + " until " + licence.expDateTime;
                    }
                    foreach (ItemDesc.ItemContent content in item.itemContents)
                    {
                        if (content.type == ItemDecl.ContentType.Item)
                        {
                            player.giveItem(content.uid, content.count);
                        }
                        else if (content.type == ItemDecl.ContentType.Unit)
                        {
                            player.giveCreatures(content.uid, content.count);
                        }
                        why += ", " + content.type + " " + content.uid + " x" + content.count;
                    }
                }
            }
            log("useInventoryItem", itemId.ToString(), "=> " + why);
            if (done)
            {
                connection.deliver(player, EVENT_MESSAGE_TYPES.MESSAGE_TYPE_ITEM_USED, new Int32DataStruct((int)itemId), false);
                connection.sendHeroDescription();
            }
        }

        /// <summary>sellEquipmentItem(item, count): equipment of the bag (not worn) for its price times sellEquipmentCoeff in gold.</summary>
        private void _sell(uint itemId, uint count)
        {
            ItemDesc item = _item(itemId);
            string why;
            long gold = 0;
            lock (players.sync)
            {
                if (item == null || item.category != ItemDecl.ItemCategories.Equipment || count == 0)
                {
                    why = "item " + itemId + " isn't equipment";
                }
                else if (!player.takeItem(itemId, count))
                {
                    why = "the bag has fewer than " + count + " items " + itemId;
                }
                else
                {
                    gold = (long)Math.Floor(item.itemPrice * world.coefficients.sellEquipmentCoeff) * count;
                    player.gold += gold;
                    why = "sold for " + gold + " gold";
                }
            }
            log("sellEquipmentItem", itemId + ", " + count, "=> " + why);
            if (gold > 0 || why.StartsWith("sold", StringComparison.Ordinal))
            {
                connection.deliver(player, EVENT_MESSAGE_TYPES.MESSAGE_TYPE_EQUIPMENT_ITEM_SOLD, new EquipmentItemSoldData(itemId, count), false);
                connection.sendHeroDescription();
            }
        }

        // ---- the workshop

        /// <summary>
        /// createCollectionItemRequest(template, isEvent, ...): the components of the collection are taken from the bag and
        /// its item given (the special item by its chance instead). Refused (item uint.MaxValue) when a component is
        /// missing, the hero's level is too low, or the collection is an event's (the stand-in keeps no events).
        /// </summary>
        private CreateCollectionItem _craft(int templateId, bool isEvent)
        {
            ItemCollectionTemplate template = isEvent || !Manager.hasStaticTemplate(templateId) ? null : Manager.getStaticCollectionTemplate(templateId);
            CreateCollectionItem made = new CreateCollectionItem();
            made.createItemResult = ItemCollectionConsts.CreateItemResult.Error;
            string why;
            lock (players.sync)
            {
                ComponentData missing = template != null ? template.listItems.Find(c => _countInBag(c.itemId) < c.countItems) : null;
                if (template == null)
                {
                    why = "no such collection";
                }
                else if (player.level < template.minPlayerLevel)
                {
                    why = "the collection opens at level " + template.minPlayerLevel;
                }
                else if (missing != null)
                {
                    why = "the bag has " + _countInBag(missing.itemId) + " of the " + missing.countItems + " items " + missing.itemId + " needed";
                }
                else
                {
                    template.listItems.ForEach(c => player.takeItem(c.itemId, c.countItems));
                    bool special = template.specialCollectionItemId != uint.MaxValue && _craftChance.NextDouble() < template.specialCollectionItemChance;
                    made.itemId = special ? template.specialCollectionItemId : template.collectionItemId;
                    made.count = special ? template.specialCollectionItemCount : template.collectionItemCount;
                    made.createItemResult = special ? ItemCollectionConsts.CreateItemResult.Special : ItemCollectionConsts.CreateItemResult.Normal;
                    player.giveItem(made.itemId, made.count);
                    if (!player.craftedItems.Contains(template.collectionItemId))
                    {
                        player.craftedItems.Add(template.collectionItemId);
                    }
                    why = "item " + made.itemId + " x" + made.count + " made";
                }
            }
            log("createCollectionItemRequest", templateId + ", " + isEvent, "=> " + made.createItemResult + ": " + why);
            if (made.itemId != uint.MaxValue)
            {
                connection.sendHeroDescription();
            }
            return made;
        }

        private ulong _countInBag(uint itemId)
        {
            InventoryItemDescription stack = player.inventory.items.Find(i => i.itemId == itemId && !i.wearing);
            return stack != null ? stack.count : 0;
        }

        /// <summary>setFirstCollectedItems(templates): the collections whose parts the hero gathered for the first time.</summary>
        private void _setFirstCollected(Dictionary<byte, object> pars)
        {
            bool ok;
            List<int> templates = ListDeserializer.fromArray_Int32(connection.network, _param<byte[]>(pars, 1), out ok) ?? new List<int>();
            lock (players.sync)
            {
                templates.RemoveAll(t => !Manager.hasStaticTemplate(t) || player.collectedTemplates.Contains(t));
                player.collectedTemplates.AddRange(templates);
            }
            log("setFirstCollectedItems", "[" + string.Join(",", templates) + "]", "=> collected");
        }

        /// <summary>
        /// askCollectionComponentRequest(item, template): the hero asks his friends for an askable component, at most
        /// limitCountOfRequestAskCollectionComponent requests at once, one a component until
        /// timeoutActivateRequestAskCollectionComponent hours have passed. The answer is the request's id, the link of
        /// the wall post ("": refused); the ask is kept with the friends asked until they answer it (the settings'
        /// collection_answer:NAME, GameConnection._componentAsksAnswered).
        /// </summary>
        private string _askComponent(uint itemId, int templateId)
        {
            ItemCollectionTemplate template = Manager.hasStaticTemplate(templateId) ? Manager.getStaticCollectionTemplate(templateId) : null;
            ComponentData component = template != null ? template.listItems.Find(c => c.itemId == itemId) : null;
            List<PlayerState> friends = new List<PlayerState>();
            string why, id = string.Empty;
            lock (players.sync)
            {
                player.askedComponents.cleanup(DateTime.UtcNow);
                foreach (ulong heroId in player.friends)
                {
                    PlayerState friend = players.byHeroId(heroId);
                    if (friend != null && !friend.isNpc)
                    {
                        friends.Add(friend);
                    }
                }
                if (component == null || !component.isAskable)
                {
                    why = "item " + itemId + " isn't an askable component of collection " + templateId;
                }
                else if (player.askedComponents.containsItem(itemId))
                {
                    why = "item " + itemId + " was asked for already";
                }
                else if (player.askedComponents._requestsList.Count >= world.coefficients.limitCountOfRequestAskCollectionComponent)
                {
                    why = "the hero asked for " + player.askedComponents._requestsList.Count + " components already";
                }
                else if (friends.Count == 0)
                {
                    why = "the hero has no friend to ask";
                }
                else
                {
                    TimeSpan wait = TimeSpan.FromHours(world.coefficients.timeoutActivateRequestAskCollectionComponent);
                    player.askedComponents.addRequest(itemId, DateTime.UtcNow.Ticks + wait.Ticks);
                    id = "ask-" + player.clientId + "-" + itemId + "-" + DateTime.UtcNow.Ticks;
                    player.componentAsks.Add(new PlayerState.ComponentAsk { id = id, itemId = itemId, templateId = templateId, friends = friends });
                    why = "asked " + friends.Count + " friends: " + string.Join(", ", friends);
                }
            }
            log("askCollectionComponentRequest", itemId + ", " + templateId, "=> \"" + id + "\": " + why);
            connection.sendHeroDescription();
            return id;
        }
    }
}
