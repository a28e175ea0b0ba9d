/*
 * Fills a small info strip for one unit: an order number, a class icon and an upgrade-level icon,
 * all read from the unit stack passed to update. After the fields are filled, the strip's Width is
 * made to end at the upgrade image, and ArenaUnitBarWidget reads this strip's Rect to size its own
 * bar. setVisible switches the strip and its four bound children together.
 */
using UnityEngine;
using Gui;
using HelperData;
using Common.Logger;
using Geom2d;
using Battle1;

namespace Gui
{
    public class AddinArenaUnitBarWidget : CustomWidget
    {
        //attribute
        [BindWidget("order_back", new string[0])]
        protected ImageWidget _orderImageWidget;
        [BindWidget("order_count", new string[0])]
        protected RichTextWidget _orderNumTextWidget;
        [BindWidget("other_class_img", new string[0])]
        protected ImageWidget _classUnitImageWidget;
        [BindWidget("other_upgrade_img", new string[0])]
        protected ImageWidget _upgradeImageWidget;


        public const string NOT_SET_ORDER = "--";
        public new const string TypeName = "addin_unit_bar_info";

        private static Common.Logger.Logger _logger = Common.Logger.Logger.get(typeof(AddinArenaUnitBarWidget));

        public AddinArenaUnitBarWidget()
        {
            // Reset runs here only when the object is exactly this type, not for derived types.
            if (GetType() == typeof(AddinArenaUnitBarWidget))
                Reset();
        }

        public override string GetTypeName() { return TypeName; }


        //function
        public void setVisible(bool flag){
            Visible = flag;
            _orderImageWidget.Visible = flag;
            _orderNumTextWidget.Visible = flag;
            _classUnitImageWidget.Visible = flag;
            _upgradeImageWidget.Visible = flag;
        }


        public void update(Battle.UnitStack us, int orderNum){
			//order
            _setOrderData(orderNum);
			//class and upgradeLevel
			_setOthetData(us);

			// The strip's width ends at pt11.x of the upgrade image's Rect, taken after both
			// helpers have set the images.
			Width = _upgradeImageWidget.Rect.pt11.x;
        }
		private void _setOrderData(int orderNum){
			// Zero or negative order numbers show the NOT_SET_ORDER placeholder; e.g. 3 shows "3",
			// while 0 or -1 shows "--".
			if(orderNum > 0){
				_orderNumTextWidget.Text = orderNum.ToString();
			}
			else{
				_orderNumTextWidget.Text = NOT_SET_ORDER;
			}
		}
		private void _setOthetData(Battle.UnitStack us){
			_classUnitImageWidget.ImageId = UnitDataHelper.getClassImageId(us.unitStackBase.unitBase.unitClass, us.unitStackBase.unitBase.tier);
			_upgradeImageWidget.ImageId = UnitDataHelper.getUpgradeImageId(us.unitStackBase.unitBase.unitDescription.upgradeLevel);
		}


        private static Common.Logger.Logger _log { get { return _logger; } }
    } // class
}
