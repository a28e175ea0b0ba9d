/*
 * Lists the effects currently applied to a unit stack in a small tooltip. setUnitDescription
 * builds a vertical sizer in the panel with one horizontal row per effect: an up or down arrow,
 * the ability icon with a remaining-count label, and a text line. The panel takes the sizer's
 * height. The background and the form grow by that same height, and the hint moves down by it.
 */
using System;

namespace Gui
{
	public class UnitInfoSmallTooltipForm : global::Gui.ToolTipForm
	{
		public new const string TypeName = "UnitInfoSmallTooltipForm";

		[BindWidgetAttribute("panel")]
		protected global::Gui.Widget mPanel;

		[BindWidgetAttribute("back")]
		protected global::Gui.Widget mBack;

		[BindWidgetAttribute("hint")]
		protected global::Gui.Widget mHint;

		public UnitInfoSmallTooltipForm()
		{
			if (base.GetType() == typeof(global::Gui.UnitInfoSmallTooltipForm))
			{
				this.Reset();
			}
		}

		public override string GetTypeName()
		{
			return global::Gui.UnitInfoSmallTooltipForm.TypeName;
		}

		internal void setUnitDescription(global::Units.UnitStackBase us)
		{
			// With no panel, no stack or no affected abilities, the form is only invalidated.
			if (this.mPanel == null || us == null || us.affectedAbilities == null)
			{
				this.Invalidate();
				return;
			}
			global::Units.AffectedAbilities affectedAbilities = us.affectedAbilities;
			global::Gui.SizerWidget sizerWidget = new global::Gui.SizerWidget(global::Gui.SizerWidget.Type.Vertical, this).SetMaxWidth(this.mPanel.Width);
			this.mPanel.AddChild(sizerWidget);
			affectedAbilities.enumAll_readonly(delegate(global::Battle1.BaseEffect be)
			{
				global::RPG.AbilityBase ability = be.ability;
				// Defence-class effects are skipped for pawn stacks.
				if (us.isPawn && ability.classAbility == global::RPG.ClassAbility.Defence)
				{
					return;
				}
				global::Gui.SizerWidget sizerWidget2 = new global::Gui.SizerWidget(global::Gui.SizerWidget.Type.Horizontal, this).SetMaxWidth(this.mPanel.Width);
				sizerWidget2.AddSpacer(5);
				global::Gui.ImageWidget imageWidget = new global::Gui.ImageWidget();
				imageWidget.Rect = new global::Geom2d.Rect(0, 4, 11, 13);
				imageWidget.ImageId = ((!ability.isPositive) ? "textures/interface/common/down_arrow" : "textures/interface/common/up_arrow");
				sizerWidget2.AddChild(imageWidget).SetFlexible(false);
				sizerWidget2.AddSpacer(5);
				imageWidget = new global::Gui.ImageWidget();
				imageWidget.Rect = new global::Geom2d.Rect(0, 0, 20, 20);
				imageWidget.ImageId = ability.iconPath;
				global::Gui.RichTextWidget richTextWidget = new global::Gui.RichTextWidget();
				richTextWidget.TextId = "RemainingCount";
				richTextWidget.FontId = string.Empty;
				richTextWidget.Format(new object[]
				{
					(be.remain <= 1) ? string.Empty : be.remain.ToString()
				});
				richTextWidget.Position = new global::Geom2d.Vector(0, 0);
				richTextWidget.Size = richTextWidget.GetActualSize(999);
				// Puts the label in the icon's bottom-right corner; for example, a 12-wide label
				// sits at x = 20 - 12 = 8.
				richTextWidget.Position = new global::Geom2d.Vector(imageWidget.Width - richTextWidget.Width, imageWidget.Height - richTextWidget.Height);
				imageWidget.AddChild(richTextWidget);
				sizerWidget2.AddChild(imageWidget).SetFlexible(false);
				sizerWidget2.AddSpacer(5);
				// The positive or negative text is formatted with a key built from "abilityName_"
				// and the ability id.
				sizerWidget2.AddText(ability.isPositive ? "UnitInfoSmallAffectsPositive" : "UnitInfoSmallAffectsNegative", new object[]
				{
					"abilityName_" + ability.id
				});
				sizerWidget.AddChild(sizerWidget2);
				sizerWidget.AddSpacer(6);
			});
			this.mPanel.Height = sizerWidget.Height;
			// The background and the form grow by adding the sizer height to their current height.
			this.mBack.Height += sizerWidget.Height;
			base.Height += sizerWidget.Height;
			this.mHint.Y += sizerWidget.Height;
			this.Invalidate();
		}
	}
}
