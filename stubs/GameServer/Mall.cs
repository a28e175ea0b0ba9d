// Stand-in for the game's servers: the item mall's price list (mall.xml beside the program: one lot an item, its
// price, its currency, the prices of its features), sent to the client at login (onSetItemsForCredits), and the
// hero's bag that purchases, gifts and loot fill.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using Logic;
using Loot;
using SharedTypes;

namespace GameServer
{
    public sealed partial class World
    {
        /// <summary>The item mall's lots (mall.xml).</summary>
        public readonly ItemForCreditList2 mall = new ItemForCreditList2();
        /// <summary>The items' data (data/items.xml, data/equipment_desc.xml): what an item is, its price, its contents.</summary>
        public readonly ItemsCollection items = new ItemsCollection();
        /// <summary>The balance table (data/rpg_params.xml), which the client's own rules read too.</summary>
        public readonly BaseCoefficients coefficients = new BaseCoefficients();

        /// <summary>The data that every part reads, given to the client's rules that the server runs.</summary>
        private void _loadCommon()
        {
            items.loadTemplatesFromStorageFolder(ResourceLoader.loadData("items"));
            items.loadEquipmentDescription(ResourceLoader.loadData("equipment_desc"));
            // the table names creatures by their tags
            DataStructs.ArmyUnit.init(ResourceLoader.getArmyUnitData());
            coefficients.loadFromStorageFolder(ResourceLoader.loadData(LogicSession.BASECOEFF_TABLE_FILE_NAME));
            BattleLogic1.BattleLogic.setBaseCoefficients(coefficients);
            BattleLogic1.BattleLogic.setItemConstructor(new ItemConstuctor(items));
        }

        /// <summary>
        /// Reads mall.xml: &lt;lot item= price= credits= [cat= label= min_level= max_level=]&gt;&lt;feature key= price=/&gt;&lt;/lot&gt;
        /// and the royal shop's tabs &lt;category id= name= order= [min_level= max_level=]/&gt;.
        /// </summary>
        private void _loadMall(string path)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            foreach (XmlElement e in doc.DocumentElement.SelectNodes("lot"))
            {
                ItemForCredits2 lot = new ItemForCredits2();
                lot.itemId = _uint(e, "item");
                lot.lotId = "lot_" + lot.itemId;
                lot.price = (int)_uint(e, "price");
                lot.actualPrice = lot.price;
                lot.credits = e.GetAttribute("credits") == "true";
                lot.cat = _uint(e, "cat");
                lot.tag2 = e.HasAttribute("label") ? (int)_uint(e, "label") : (int)ItemLabel.ITEM_LABEL_NONE;
                lot.MinBuyLevel = (int)_uint(e, "min_level");
                lot.MaxBuyLevel = (int)_uint(e, "max_level");
                lot.icon = string.Empty;
                lot.tag1 = string.Empty;
                lot.st1 = lot.st2 = lot.st3 = string.Empty;
                lot.featurePrices = new List<FeatureTablePriceItem>();
                foreach (XmlElement f in e.SelectNodes("feature"))
                {
                    FeatureTablePriceItem feature = new FeatureTablePriceItem();
                    feature.key = (int)_uint(f, "key");
                    feature.price = (int)_uint(f, "price");
                    feature.actualPrice = feature.price;
                    lot.featurePrices.Add(feature);
                }
                mall.items.Add(lot);
            }
            foreach (XmlElement e in doc.DocumentElement.SelectNodes("category"))
            {
                ItemCategory category = new ItemCategory();
                category.category = _uint(e, "id");
                category.name = e.GetAttribute("name");
                category.order = _uint(e, "order");
                category.minLevel = _uint(e, "min_level");
                category.maxLevel = e.HasAttribute("max_level") ? _uint(e, "max_level") : uint.MaxValue;
                mall.categories.categories.Add(category);
            }
            foreach (XmlElement e in doc.DocumentElement.SelectNodes("money_minishop"))
            {
                mall.gameMoneyMiniShopList.Add(_uint(e, "item"));
            }
        }

        private static uint _uint(XmlElement e, string name)
        {
            string v = e.GetAttribute(name);
            return string.IsNullOrEmpty(v) ? 0u : uint.Parse(v, CultureInfo.InvariantCulture);
        }

        /// <summary>mall.xml, beside the program.</summary>
        public static string mallFile
        {
            get { return Path.Combine(AppContext.BaseDirectory, "mall.xml"); }
        }
    }

    public sealed partial class PlayerState
    {
        /// <summary>The hero's bag: items by id with their counts; worn items are marked.</summary>
        public readonly InventoryDescription inventory = new InventoryDescription();

        /// <summary>Puts count items of this id in the bag (on the stack of that item that is not worn).</summary>
        public void giveItem(uint itemId, ulong count)
        {
            InventoryItemDescription stack = inventory.items.Find(i => i.itemId == itemId && !i.wearing);
            if (stack != null)
            {
                stack.count += count;
            }
            else
            {
                inventory.items.Add(new InventoryItemDescription(itemId, count));
            }
        }

        /// <summary>Takes count items of this id from the bag; false (and nothing taken) if the hero has fewer.</summary>
        public bool takeItem(uint itemId, ulong count)
        {
            InventoryItemDescription stack = inventory.items.Find(i => i.itemId == itemId && !i.wearing);
            if (stack == null || stack.count < count)
            {
                return false;
            }
            stack.count -= count;
            if (stack.count == 0)
            {
                inventory.items.Remove(stack);
            }
            return true;
        }

        private InventoryDescription _inventoryCopy()
        {
            InventoryDescription copy = new InventoryDescription();
            foreach (InventoryItemDescription i in inventory.items)
            {
                copy.items.Add(new InventoryItemDescription(i.itemId, i.count) { wearing = i.wearing });
            }
            return copy;
        }
    }
}
