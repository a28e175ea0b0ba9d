using System.Collections.Generic;
using Common.Logger;
using Shared.GlobalImpacts;
using Shared.GlobalImpacts.GlobalBuffs;
using Logic;
using SharedTypes;

// ReSharper disable once CheckNamespace
/// <summary>
/// Магазин премиум-лицензий: бронзовая, серебряная и золотая лицензия (предметы из
/// BaseCoefficients.premiumLicenseShopContent), их бонусы и лоты в магазине за кристаллы.
/// </summary>
public class PremiumLicenseShop
{
    public class Item
    {
        private static readonly Logger _log = Logger.get(typeof(Item));

        public enum Grade
        {
            None = -1,
            Bronze = 0,
            Silver,
            Gold,
        }

        public Grade grade { get; private set; }

        /// <summary>Предмет-лицензия; его value - uid воздействия (тип и уровень).</summary>
        public Loot.ItemDesc item { get; private set; }

        private Item(Grade grade, Loot.ItemDesc item)
        {
            this.grade = grade;
            this.item = item;
        }

        public static Item Create(Grade grade, uint itemId)
        {
            LogicSession session = GameCore.getSession();
            Loot.ItemDesc desc = session != null && session.itemsCollection != null ? session.itemsCollection.getItemDefaults(itemId) : null;
            if (desc == null)
            {
                _log.Error("PremiumLicenseShop.Item.Create(): no item {0} for grade {1}", itemId, grade);
                desc = new Loot.ItemDesc();
                desc.uid = itemId;
                desc.baseItemId = itemId;
            }
            return new Item(grade, desc);
        }

        /// <summary>Премиум-лицензия, которую даёт предмет (её бонусы по уровню item.value); null, если её нет.</summary>
        public LicensePremiumAccount license
        {
            get
            {
                GlobalImpactsCollection impacts = GlobalImpactsCollection.the;
                return impacts != null ? impacts.getGlobalImpact(item.value) as LicensePremiumAccount : null;
            }
        }

        /// <summary>Лот предмета в магазине за кристаллы (цена, скидка) для героя сейчас.</summary>
        public ItemForCredits2 purchaseInfo
        {
            get { return ShopHelper.getPremiumShopItem(item.uid); }
        }

        /// <summary>Покупает лицензию (задача покупки в магазине за кристаллы).</summary>
        public void tryBuy()
        {
            LogicSession session = GameCore.getSession();
            if (session == null || session.isInterfaceLocked)
            {
                return;
            }
            SimpleItemMallTradeTask task = new SimpleItemMallTradeTask();
            session.addTask(task);
            task.itemDesc = item;
            task.shopItem = purchaseInfo;
            task.count = 1;
        }
    }

    /// <summary>Откуда куплена лицензия - для статистики покупок (StoredEventProcessor): подписи форм магазина.</summary>
    public static readonly Dictionary<Gui.PremiumLicenseShopFormBase.PremiumLicenseFormType, string> SourceFormDescriptions =
        new Dictionary<Gui.PremiumLicenseShopFormBase.PremiumLicenseFormType, string>
        {
            { Gui.PremiumLicenseShopFormBase.PremiumLicenseFormType.None, "PremiumLicense_Unknown" },
            { Gui.PremiumLicenseShopFormBase.PremiumLicenseFormType.ThreeOptions, "PremiumLicense_ThreeOptions" },
            { Gui.PremiumLicenseShopFormBase.PremiumLicenseFormType.SpecialOption, "PremiumLicense_SpecialOption" },
        };

    /// <summary>Форма, из которой идёт текущая покупка лицензии (её ставит форма магазина перед покупкой).</summary>
    public static Gui.PremiumLicenseShopFormBase.PremiumLicenseFormType PurchaseFormType
    {
        get { return Gui.PremiumLicenseShopFormBase.PurchaseFormType; }
        set { Gui.PremiumLicenseShopFormBase.PurchaseFormType = value; }
    }

    public readonly List<Item> items = new List<Item>();

    public PremiumLicenseShop()
    {
    }
}
