using System;
using Gui;

namespace Logic
{
    /// <summary>
    /// Предложение купить премиум-лицензию одного уровня (бронза, серебро, золото): окно особого предложения
    /// лицензии (и продления той, что скоро кончится); выполняется, пока окно открыто. Если такой лицензии
    /// нет в магазине, ничего не показывает.
    /// </summary>
    class ShowPremiumLicenseOfferTask : ShowFormTask
    {
        private readonly PremiumLicenseShop.Item.Grade _grade;

        protected static bool _executing { get; set; }

        public override bool isExecuting
        {
            get { return _executing; }
            set { _executing = value; }
        }

        public ShowPremiumLicenseOfferTask(PremiumLicenseShop.Item.Grade grade)
        {
            _grade = grade;
        }

        public PremiumLicenseShop.Item.Grade grade
        {
            get { return _grade; }
        }

        public override bool canHandle()
        {
            return base.canHandle() && !GameCore.getSession().isInterfaceLocked;
        }

        protected override Form showForm()
        {
            LogicSession session = GameCore.getSession();
            PremiumLicenseShop shop = session.premiumLicenseShop;
            PremiumLicenseShop.Item item = shop != null ? shop.items.Find(i => i.grade == _grade) : null;
            if (item == null)
            {
                return null;
            }
            return PremiumLicenseShopSpecialForm.Activate(item);
        }
    }
}
