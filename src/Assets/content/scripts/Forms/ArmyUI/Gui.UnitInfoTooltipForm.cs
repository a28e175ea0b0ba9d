/*
 * Shows a unit tooltip whose content is an ArmyUnitInfoWidget. setUnitDescription passes the unit
 * data to the widget and sizes the form to the widget's height. On activation, every visible hint
 * area visited under the widget is hidden. Context lookups and button events go first to the base
 * form and then to the widget.
 */
using Battle;
using DataStructs;

namespace Gui
{
	public class UnitInfoTooltipForm : global::Gui.ToolTipForm
	{
		[BindWidgetAttribute("unitInfo")]
		private global::Gui.ArmyUnitInfoWidget _armyUnitInfo;

		public static string TypeName = "UnitInfoTooltipForm";

		public UnitInfoTooltipForm()
		{
			if (base.GetType() == typeof(global::Gui.UnitInfoTooltipForm))
			{
				this.Reset();
			}
		}

		public override string GetTypeName()
		{
			return global::Gui.UnitInfoTooltipForm.TypeName;
		}

		public override void OnActivate()
		{
			base.OnActivate();
			this._hideInterrnalHints();
		}

		private void _hideInterrnalHints()
		{
			this._armyUnitInfo.ForEachChild(true, delegate(global::Gui.Widget x)
			{
				global::Gui.HintAreaWidget hintAreaWidget = x as global::Gui.HintAreaWidget;
				if (hintAreaWidget != null && hintAreaWidget.Visible)
				{
					hintAreaWidget.Visible = false;
				}
			});
		}

		internal void setUnitDescription(DataStructs.ArmyUnit unitDesc, global::Units.AffectedAbilities data, global::Battle.UnitStack unitStack, bool showUpgrades, bool showRuleButtons, global::Gui.StoreUnitWidget.ActionType actionType)
		{
			// The sixth argument is fixed to false. The form height then follows the height the
			// widget has after being filled.
			this._armyUnitInfo.setUnitDescription(unitDesc, data, unitStack, showUpgrades, showRuleButtons, false, actionType);
			base.Height = this._armyUnitInfo.Height;
			this.Invalidate();
		}

		public override void OnContextParam(string theName, ref string theValue, ref bool theResult)
		{
			base.OnContextParam(theName, ref theValue, ref theResult);
			// The widget is asked even when the base call has already set theResult.
			this._armyUnitInfo.OnContextParam(theName, ref theValue, ref theResult);
		}

		public override void OnButtonEvent(global::Gui.ButtonWidget theButton, global::Gui.ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent(theButton, theEvent, theParam);
			this._armyUnitInfo.OnButtonEvent(theButton, theEvent, theParam);
		}
	}
}
