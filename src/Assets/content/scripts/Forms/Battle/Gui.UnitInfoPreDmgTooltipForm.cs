/*
 * Builds the tooltip shown before a battle action from a PreCalcBase. initTooltip dispatches on
 * the tooltip type to one init method per kind. Each init method stacks rich text rows and 1-pixel
 * separators down from the top of _panel while tracking the widest row. After the last row, every
 * collected widget is stretched to that width and the panel is sized to the rows. The background
 * then takes the panel's size plus its original margin around the panel, and the form takes the
 * background's size. Rows are created 1024 wide and then shrunk to the measured size of their
 * text.
 */
using Battle1;
using Common;
using Geom2d;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Gui
{
	public partial class UnitInfoPreDmgTooltipForm : global::Gui.ToolTipForm
	{
		public new const string TypeName = "UnitInfoPreDmgTooltipForm";

		private static readonly global::Common.Logger.Logger _log = global::Common.Logger.Logger.get(typeof(global::Gui.UnitInfoPreDmgTooltipForm));

		private const int _separatorHeight = 1;

		private const int _separatorShift = 2;

		private const int _maxWidth = 1024;

		private const int _mousePictHeight = 28;

		[BindWidgetAttribute("panel")]
		private global::Gui.Widget _panel;

		[BindWidgetAttribute("back")]
		private global::Gui.Widget _back;

		/// <summary>
		/// Color used for every separator line.
		/// </summary>
		private readonly UnityEngine.Color _separatorColor = UnityEngine.Color.white;

		public UnitInfoPreDmgTooltipForm()
		{
			if (base.GetType() == typeof(global::Gui.UnitInfoPreDmgTooltipForm))
			{
				this.Reset();
			}
		}

		public override string GetTypeName()
		{
			return global::Gui.UnitInfoPreDmgTooltipForm.TypeName;
		}

		public void initTooltip(global::Battle1.PreCalcBase info)
		{
			if (info == null)
			{
				return;
			}
			// Each case casts info to the matching precalc type with `as` and hands it to a
			// try-init method.
			switch (info.tooltipType)
			{
			case global::Battle1.PreCalcBase.TooltipType.DamageAOE:
				this._tryInitDamageAOE(info as global::Battle1.DamageAOEPreCalc);
				return;
			case global::Battle1.PreCalcBase.TooltipType.DamagePoint:
				this._tryInitDamagePoint(info as global::Battle1.DamagePointPreCalc);
				return;
			case global::Battle1.PreCalcBase.TooltipType.HealAOE:
				this._tryInitHealAOE(info as global::Battle1.HealAOEPreCalc);
				return;
			case global::Battle1.PreCalcBase.TooltipType.HealPoint:
				this._tryInitHealPoint(info as global::Battle1.HealPointPreCalc);
				return;
			case global::Battle1.PreCalcBase.TooltipType.RessurectAOE:
				this._tryInitRessurectAOE(info as global::Battle1.RessurectAOEPreCalc);
				return;
			case global::Battle1.PreCalcBase.TooltipType.RessurectPoint:
				this._tryInitRessurectPoint(info as global::Battle1.RessurectPointPreCalc);
				return;
			case global::Battle1.PreCalcBase.TooltipType.Locked:
				this._tryInitLocked(info as global::Battle1.LockedPreCalc);
				return;
			// An unknown type is logged and the tooltip is left unchanged.
			default:
				global::Gui.UnitInfoPreDmgTooltipForm._log.Error("UnitInfoPreDmgTooltipForm.initTooltip(): unknown tooltip type='{0}'", new object[]
				{
					info.tooltipType
				});
				return;
			}
		}

		private void _tryInitLocked(global::Battle1.LockedPreCalc lockedPreCalc)
		{
			this._initAsLocked(lockedPreCalc.name);
		}

		private void _tryInitDamageAOE(global::Battle1.DamageAOEPreCalc info)
		{
			this._initAsDamageAOE(info.list);
		}

		private void _tryInitDamagePoint(global::Battle1.DamagePointPreCalc info)
		{
			// Forwards the point-damage fields to the shared damage layout.
			this._initAsDamageAbility(info.isEfficiency, info.damageValues, info.lossesValues, info.casterClass, info.targetClass, info.isLockDamage, info.isLockRange, info.lockDmgVal);
		}

		private void _initAsLocked(string name)
		{
			// The margins between background and panel are taken before the panel is resized, so
			// the background keeps them. A 220-wide back over a 200-wide panel gives 20; a widest
			// row of 150 then makes the panel 150 and the back 170.
			int num = this._back.Width - this._panel.Width;
			int num2 = this._back.Height - this._panel.Height;
			global::System.Collections.Generic.List<global::Gui.Widget> list = new global::System.Collections.Generic.List<global::Gui.Widget>();
			int maxWidth = 0;
			// vector marks the top of the next row. It starts at 0, each row adds its height, and
			// separators get 2-pixel gaps around them.
			global::Geom2d.Vector vector = default(global::Geom2d.Vector);
			// The locked layout is: name, separator, locked-range line, no-distance-attack line,
			// separator, then the hint.
			global::Gui.Widget widget = this._createStrName(name);
			this._addToPanel(widget, vector, this._panel, list, ref maxWidth);
			vector.Y += widget.Height;
			vector.Y += 2;
			widget = this._createSeparator(this._separatorColor);
			this._addToPanel(widget, vector, this._panel, list, ref maxWidth);
			vector.Y += widget.Height + 2;
			widget = this._createStrLockedRange();
			this._addToPanel(widget, vector, this._panel, list, ref maxWidth);
			vector.Y += widget.Height;
			widget = this._createStrDistAttackNotAvailable();
			this._addToPanel(widget, vector, this._panel, list, ref maxWidth);
			vector.Y += widget.Height;
			vector.Y += 2;
			widget = this._createSeparator(this._separatorColor);
			this._addToPanel(widget, vector, this._panel, list, ref maxWidth);
			vector.Y += widget.Height + 2;
			widget = this._createHint();
			this._addToPanel(widget, vector, this._panel, list, ref maxWidth);
			vector.Y += widget.Height;
			// Stretching happens only after all rows are added, so every row and separator spans
			// the widest row.
			list.ForEach(delegate(Widget w)
			{
				w.Width = maxWidth;
			});
			// The panel height is the total height accumulated in vector.Y.
			this._panel.Size = new global::Geom2d.Size(maxWidth, vector.Y);
			this._back.Size = this._panel.Size;
			this._back.Height += num2;
			this._back.Width += num;
			// The form itself ends up the size of the background.
			base.Size = this._back.Size;
			this.Invalidate();
		}

		private void _initAsDamageAbility(bool isEfficiency, string dmgVal, string lossesVal, global::Units.UnitClass casterClass, global::Units.UnitClass targetClass, bool isLockDamage, bool isLockRange, uint lockDmgVal)
		{
			int num = this._back.Width - this._panel.Width;
			int num2 = this._back.Height - this._panel.Height;
			global::System.Collections.Generic.List<global::Gui.Widget> list = new global::System.Collections.Generic.List<global::Gui.Widget>();
			int maxWidth = 0;
			global::Geom2d.Vector vector = default(global::Geom2d.Vector);
			// The damage layout is: damage line, a losses line only when lossesVal is not empty,
			// separator, then lock lines or efficiency lines, a separator and the hint.
			global::Gui.Widget widget = this._createStrDamage(isEfficiency, dmgVal);
			this._addToPanel(widget, vector, this._panel, list, ref maxWidth);
			vector.Y += widget.Height;
			if (!string.IsNullOrEmpty(lossesVal))
			{
				widget = this._createStrLosses(isEfficiency, lossesVal);
				this._addToPanel(widget, vector, this._panel, list, ref maxWidth);
				vector.Y += widget.Height;
			}
			vector.Y += 2;
			widget = this._createSeparator(this._separatorColor);
			this._addToPanel(widget, vector, this._panel, list, ref maxWidth);
			vector.Y += widget.Height + 2;
			// When either lock flag is set, the efficiency-up line is replaced by the locked-range
			// and/or locked-damage lines, in that order. The efficiency-down line appears in both
			// branches.
			if (isLockDamage || isLockRange)
			{
				if (isLockRange)
				{
					widget = this._createStrLockedRange();
					this._addToPanel(widget, vector, this._panel, list, ref maxWidth);
					vector.Y += widget.Height;
				}
				if (isLockDamage)
				{
					widget = this._createStrLockedDamage(lockDmgVal);
					this._addToPanel(widget, vector, this._panel, list, ref maxWidth);
					vector.Y += widget.Height;
				}
				widget = this._createStrAttackEfficiencyDown(isEfficiency, casterClass, targetClass);
				this._addToPanel(widget, vector, this._panel, list, ref maxWidth);
				vector.Y += widget.Height + 2;
			}
			else
			{
				widget = this._createStrAttackEfficiencyUp(isEfficiency);
				this._addToPanel(widget, vector, this._panel, list, ref maxWidth);
				vector.Y += widget.Height;
				widget = this._createStrAttackEfficiencyDown(isEfficiency, casterClass, targetClass);
				this._addToPanel(widget, vector, this._panel, list, ref maxWidth);
				vector.Y += widget.Height + 2;
			}
			widget = this._createSeparator(this._separatorColor);
			this._addToPanel(widget, vector, this._panel, list, ref maxWidth);
			vector.Y += widget.Height;
			widget = this._createHint();
			this._addToPanel(widget, vector, this._panel, list, ref maxWidth);
			vector.Y += widget.Height;
			list.ForEach(delegate(Widget w)
			{
				w.Width = maxWidth;
			});
			this._panel.Size = new global::Geom2d.Size(maxWidth, vector.Y);
			this._back.Size = this._panel.Size;
			this._back.Height += num2;
			this._back.Width += num;
			base.Size = this._back.Size;
			this.Invalidate();
		}

		private void _initAsDamageAOE(global::System.Collections.Generic.List<global::Battle1.DamageAOEPreCalc.AoeDmgData> list)
		{
			// A null or empty list leaves the tooltip unchanged.
			if (list == null || list.Count == 0)
			{
				return;
			}
			int num = this._back.Width - this._panel.Width;
			int num2 = this._back.Height - this._panel.Height;
			global::System.Collections.Generic.List<global::Gui.Widget> items = new global::System.Collections.Generic.List<global::Gui.Widget>();
			int maxWidth = 0;
			// The lambda below captures proto_Vector, widget and maxWidth as shared variables, so
			// the height and width it accumulates are still seen after ForEach returns.
			global::Geom2d.Vector proto_Vector = default(global::Geom2d.Vector);
			global::Gui.Widget widget = null;
			// Each AOE entry adds a damage line and, when it has a losses value, a losses line
			// below it.
			list.ForEach(delegate(global::Battle1.DamageAOEPreCalc.AoeDmgData d)
			{
				widget = this._createStrDamageAoe(d);
				this._addToPanel(widget, proto_Vector, this._panel, items, ref maxWidth);
				proto_Vector.Y += widget.Height;
				if (!string.IsNullOrEmpty(d.lossesVal))
				{
					widget = this._createStrLosses(d.isEfficiency, d.lossesVal);
					this._addToPanel(widget, proto_Vector, this._panel, items, ref maxWidth);
					proto_Vector.Y += widget.Height;
				}
			});
			proto_Vector.Y += 2;
			widget = this._createSeparator(this._separatorColor);
			this._addToPanel(widget, proto_Vector, this._panel, items, ref maxWidth);
			proto_Vector.Y += widget.Height + 2;
			widget = this._createHint();
			this._addToPanel(widget, proto_Vector, this._panel, items, ref maxWidth);
			proto_Vector.Y += widget.Height;
			items.ForEach(delegate(Widget w)
			{
				w.Width = maxWidth;
			});
			this._panel.Size = new global::Geom2d.Size(maxWidth, proto_Vector.Y);
			this._back.Size = this._panel.Size;
			this._back.Height += num2;
			this._back.Width += num;
			base.Size = this._back.Size;
			this.Invalidate();
		}

		/// <summary>
		/// Places the widget at pos and raises maxWidth to the widget's measured width. It then
		/// adds the widget to the panel and records it for the later stretch to the common width.
		/// </summary>
		private void _addToPanel(global::Gui.Widget widget, global::Geom2d.Vector pos, global::Gui.Widget panel, global::System.Collections.Generic.List<global::Gui.Widget> listWidgets, ref int maxWidth)
		{
			widget.Position = pos;
			maxWidth = global::System.Math.Max(maxWidth, widget.Width);
			panel.AddChild(widget);
			listWidgets.Add(widget);
		}

		private global::Gui.RichTextWidget _createStrDamageAoe(global::Battle1.DamageAOEPreCalc.AoeDmgData data)
		{
			global::Gui.RichTextWidget richTextWidget = new global::Gui.RichTextWidget();
			richTextWidget.Width = 1024;
			richTextWidget.FontId = string.Empty;
			richTextWidget.TextId = string.Empty;
			string tag = string.Empty;
			// Four text ids cover enemy or ally combined with normal or efficiency. Each is
			// formatted with the creature name and the damage value.
			if (data.isEenemy)
			{
				tag = ((!data.isEfficiency) ? "UIPD_Str_AoeDamageEnemyNormal" : "UIPD_Str_AoeDamageEnemyEfficiency");
			}
			else
			{
				tag = ((!data.isEfficiency) ? "UIPD_Str_AoeDamageAllyNormal" : "UIPD_Str_AoeDamageAllyEfficiency");
			}
			richTextWidget.Text = Common.TextManager.Singleton.ParseAndFormat(tag, new object[]
			{
				data.creatureName,
				data.dmgVal
			});
			// The measured size replaces the 1024 width set above.
			richTextWidget.Size = richTextWidget.GetActualSize();
			return richTextWidget;
		}

		/// <summary>
		/// Creates a 1-by-1 fill, so it never widens the row; the layout methods stretch it to the
		/// widest row once all rows are placed.
		/// </summary>
		private global::Gui.FillWidget _createSeparator(UnityEngine.Color color)
		{
			return new global::Gui.FillWidget
			{
				Width = 1,
				Height = 1,
				Color = color
			};
		}

		private global::Gui.RichTextWidget _createStrDamage(bool isEfficiency, string value)
		{
			global::Gui.RichTextWidget richTextWidget = new global::Gui.RichTextWidget();
			richTextWidget.Width = 1024;
			richTextWidget.FontId = string.Empty;
			richTextWidget.TextId = string.Empty;
			// The efficiency flag selects the efficiency text id instead of the normal one; the
			// damage string is its only argument.
			string tag = (!isEfficiency) ? "UIPD_Str_DamageNormal" : "UIPD_Str_DamageEfficiency";
			richTextWidget.Text = Common.TextManager.Singleton.ParseAndFormat(tag, new object[]
			{
				value
			});
			richTextWidget.Size = richTextWidget.GetActualSize();
			return richTextWidget;
		}

		private global::Gui.RichTextWidget _createStrLosses(bool isEfficiency, string value)
		{
			global::Gui.RichTextWidget richTextWidget = new global::Gui.RichTextWidget();
			richTextWidget.Width = 1024;
			richTextWidget.FontId = string.Empty;
			richTextWidget.TextId = string.Empty;
			string tag = (!isEfficiency) ? "UIPD_Str_LossesNormal" : "UIPD_Str_LossesEfficiency";
			richTextWidget.Text = Common.TextManager.Singleton.ParseAndFormat(tag, new object[]
			{
				value
			});
			richTextWidget.Size = richTextWidget.GetActualSize();
			return richTextWidget;
		}

		private global::Gui.RichTextWidget _createHint()
		{
			global::Gui.RichTextWidget richTextWidget = new global::Gui.RichTextWidget();
			richTextWidget.Width = 1024;
			richTextWidget.FontId = string.Empty;
			richTextWidget.TextId = string.Empty;
			richTextWidget.Text = Common.TextManager.Singleton.ParseAndFormat("UIPD_Str_Hint", new object[0]);
			richTextWidget.Size = richTextWidget.GetActualSize();
			// The height is forced to 28 after measuring, whatever the text's own height.
			richTextWidget.Height = 28;
			return richTextWidget;
		}

		private global::Gui.RichTextWidget _createStrAttackEfficiencyUp(bool isEfficiency)
		{
			global::Gui.RichTextWidget richTextWidget = new global::Gui.RichTextWidget();
			richTextWidget.Width = 1024;
			richTextWidget.FontId = string.Empty;
			richTextWidget.TextId = string.Empty;
			string tag = (!isEfficiency) ? "UIPD_Str_AttackNormal_up" : "UIPD_Str_AttackEfficiency_up";
			// The efficiency-up line takes no format arguments.
			richTextWidget.Text = Common.TextManager.Singleton.ParseAndFormat(tag, new object[0]);
			richTextWidget.Size = richTextWidget.GetActualSize();
			return richTextWidget;
		}

		private global::Gui.RichTextWidget _createStrAttackEfficiencyDown(bool isEfficiency, global::Units.UnitClass left, global::Units.UnitClass right)
		{
			global::Gui.RichTextWidget richTextWidget = new global::Gui.RichTextWidget();
			richTextWidget.Width = 1024;
			richTextWidget.FontId = string.Empty;
			richTextWidget.TextId = string.Empty;
			string tag = (!isEfficiency) ? "UIPD_Str_AttackNormal_down" : "UIPD_Str_AttackEfficiency_down";
			// Image tags for the caster class (left) and the target class (right) are passed in
			// that order as the two format arguments.
			string imageStrTagByUnitClass = this._getImageStrTagByUnitClass(left, isEfficiency);
			string imageStrTagByUnitClass2 = this._getImageStrTagByUnitClass(right, isEfficiency);
			richTextWidget.Text = Common.TextManager.Singleton.ParseAndFormat(tag, new object[]
			{
				imageStrTagByUnitClass,
				imageStrTagByUnitClass2
			});
			richTextWidget.Size = richTextWidget.GetActualSize();
			return richTextWidget;
		}

		/// <summary>
		/// Maps a unit class to its image tag and appends "_effect" for efficiency; for example,
		/// Mage with efficiency gives "UIPD_ClassImage_Mage_effect".
		/// </summary>
		private string _getImageStrTagByUnitClass(global::Units.UnitClass unitClass, bool isEfficiency)
		{
			string text = string.Empty;
			switch (unitClass)
			{
			case global::Units.UnitClass.Warrior:
			{
				text = "UIPD_ClassImage_Warrior";
				break;
			}
			case global::Units.UnitClass.Gunner:
			{
				text = "UIPD_ClassImage_Gunner";
				break;
			}
			case global::Units.UnitClass.Mage:
			{
				text = "UIPD_ClassImage_Mage";
				break;
			}
			case global::Units.UnitClass.Support:
			{
				text = "UIPD_ClassImage_Support";
				break;
			}
			case global::Units.UnitClass.Defender:
			{
				text = "UIPD_ClassImage_Defender";
				break;
			}
			default:
			{
				// An unknown class is logged and yields an empty string, without the suffix.
				global::Gui.UnitInfoPreDmgTooltipForm._log.Error("UnitInfoPreDmgTooltipForm._getImageStrTagByUnitClass(): unknown value='{0}' in enum 'Units.UnitClass'", new object[]
				{
					unitClass.ToString()
				});
				return string.Empty;
			}
			}
			if (isEfficiency)
			{
				text += "_effect";
			}
			return text;
		}

		private global::Gui.Widget _createStrLockedRange()
		{
			global::Gui.RichTextWidget richTextWidget = new global::Gui.RichTextWidget();
			richTextWidget.Width = 1024;
			richTextWidget.FontId = string.Empty;
			richTextWidget.TextId = string.Empty;
			// Read with GetText because this line has no arguments, whereas the locked-damage line
			// below formats the lock value into its text.
			richTextWidget.Text = Common.TextManager.Singleton.GetText("UIPD_Str_Locked_Range");
			richTextWidget.Size = richTextWidget.GetActualSize();
			return richTextWidget;
		}

		private global::Gui.Widget _createStrLockedDamage(uint lockDmgVal)
		{
			global::Gui.RichTextWidget richTextWidget = new global::Gui.RichTextWidget();
			richTextWidget.Width = 1024;
			richTextWidget.FontId = string.Empty;
			richTextWidget.TextId = string.Empty;
			richTextWidget.Text = Common.TextManager.Singleton.ParseAndFormat("UIPD_Str_Locked_Damage", new object[]
			{
				lockDmgVal
			});
			richTextWidget.Size = richTextWidget.GetActualSize();
			return richTextWidget;
		}

		private global::Gui.Widget _createStrName(string name)
		{
			global::Gui.RichTextWidget richTextWidget = new global::Gui.RichTextWidget();
			richTextWidget.Width = 1024;
			richTextWidget.FontId = string.Empty;
			richTextWidget.TextId = string.Empty;
			// The name is formatted into the normal creature-name text.
			richTextWidget.Text = Common.TextManager.Singleton.ParseAndFormat("UIPD_CreatureNameNormal", new object[]
			{
				name
			});
			richTextWidget.Size = richTextWidget.GetActualSize();
			return richTextWidget;
		}

		private global::Gui.Widget _createStrDistAttackNotAvailable()
		{
			global::Gui.RichTextWidget richTextWidget = new global::Gui.RichTextWidget();
			richTextWidget.Width = 1024;
			richTextWidget.FontId = string.Empty;
			richTextWidget.TextId = string.Empty;
			richTextWidget.Text = Common.TextManager.Singleton.GetText("UIPD_Str_Locked_DistAttackNotAvailable");
			richTextWidget.Size = richTextWidget.GetActualSize();
			return richTextWidget;
		}
	}
}
