/*
 * A pawn bar showing a unit's health fraction, turn order and class icon, refreshed by update from
 * a unit stack. It also has an extra addin widget whose visibility follows
 * ArenaShowTooltipCheker.CheckShowPopup every frame.
 */
using UnityEngine;
using Gui;
using HelperData;

namespace Gui
{
    public class ArenaPawnBarWidget : JointWidget
    {
        public new const string TypeName = "ArenaPawnBarWidget";

        [BindWidget("health_bar", new string[0])]
        protected ProgressWidget _healthBar;
        [BindWidget("addin_widget", new string[0])]
        private Widget _addinWidget;
        [BindWidget("order_num", new string[0])]
        private RichTextWidget _orderNumWidget;
        [BindWidget("class_img", new string[0])]
        private ImageWidget _classWidget;

        public ArenaPawnBarWidget()
        {
            if(GetType() == typeof(ArenaPawnBarWidget))
                Reset();
        }

        public override string GetTypeName() { return TypeName; }
        
        public override Widget Copy(Widget theWidget)
        {
            base.Copy(theWidget);
            ArenaPawnBarWidget aPawnBarWidget = theWidget as ArenaPawnBarWidget;
            // Copy adds nothing beyond the base copy.
            if(aPawnBarWidget != null) {
            }
            return this;
        }

        public override Widget Clone()
        {
            return new ArenaPawnBarWidget().Copy(this);
        }
		
		public void update(Battle.UnitStack us, bool theHealthBarVisible, int order)
		{
			// The bar is shown only for a living unit and only when the caller allows health bars.
			Visible = !us.unitStackBase.isDead && theHealthBarVisible;
			
			if (_healthBar != null)
			{
				// Both sides are cast to float to get a fraction: 30 of 120 health gives 0.25
				// instead of integer 0.
				_healthBar.Value = (float)us.unitStackBase.currHealth / (float)us.unitStackBase.unitBase.maxHealth;
			}

            if (_orderNumWidget != null)
            {
                // An order of 0 or below shows "--".
                if(order > 0)
                {
                    _orderNumWidget.Text = order.ToString();
                }
                else
                {
                    _orderNumWidget.Text = "--";
                }
            }

            if (_classWidget != null)
            {
                _classWidget.ImageId = UnitDataHelper.getClassImageId(us.unitStackBase.unitBase.unitClass, us.unitStackBase.unitBase.tier);
            }
		}

		public override void OnUpdate(float theDelta)
		{
			base.OnUpdate(theDelta);

			if (_addinWidget != null)
			{
				bool isShow = ArenaShowTooltipCheker.CheckShowPopup();
				// Visible is assigned only when the check result differs from the current state.
				if (_addinWidget.Visible != isShow)
				{
					_addinWidget.Visible = isShow;
				}
			}
		}
    }// class
}
