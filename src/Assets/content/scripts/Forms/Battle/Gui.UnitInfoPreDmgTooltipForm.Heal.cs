/*
 * Each _tryInit method returns early when it has nothing to show and otherwise builds a list of
 * text rows for _initAsRows. Area forecasts give one row per creature, and point forecasts give a
 * name row and a value row. _initAsRows stacks the rows, adds the separator and the hint, gives
 * every row the same width, and sizes the panel, the background and the form to fit.
 */
using System.Collections.Generic;

namespace Gui
{
	// The heal and resurrection forecasts of UnitInfoPreDmgTooltipForm: one line per target, a separator and the hint,
	// laid out as the damage forecasts are.
	public partial class UnitInfoPreDmgTooltipForm
	{
		private void _tryInitHealAOE(global::Battle1.HealAOEPreCalc info)
		{
			// With no data, the form's layout and size are left as they are.
			if (info == null || info.list == null || info.list.Count == 0)
			{
				return;
			}
			List<global::Gui.Widget> rows = new List<global::Gui.Widget>();
			foreach (global::Battle1.HealAOEPreCalc.AoeHealData d in info.list)
			{
				rows.Add(this._createStrFormatted("UIPD_Str_AoeHeal", d.creatureName, d.healVal));
			}
			this._initAsRows(rows);
		}

		private void _tryInitHealPoint(global::Battle1.HealPointPreCalc info)
		{
			if (info == null)
			{
				return;
			}
			List<global::Gui.Widget> rows = new List<global::Gui.Widget>();
			// Point forecasts put the target's name first, then the value row.
			rows.Add(this._createStrName(info.creatureName));
			rows.Add(this._createStrFormatted("UIPD_Str_Heal", info.healValues));
			this._initAsRows(rows);
		}

		private void _tryInitRessurectAOE(global::Battle1.RessurectAOEPreCalc info)
		{
			if (info == null || info.list == null || info.list.Count == 0)
			{
				return;
			}
			List<global::Gui.Widget> rows = new List<global::Gui.Widget>();
			foreach (global::Battle1.RessurectAOEPreCalc.AoeRessurectData d in info.list)
			{
				rows.Add(this._createStrFormatted("UIPD_Str_AoeRessurect", d.creatureName, d.ressurectVal));
			}
			this._initAsRows(rows);
		}

		private void _tryInitRessurectPoint(global::Battle1.RessurectPointPreCalc info)
		{
			if (info == null)
			{
				return;
			}
			List<global::Gui.Widget> rows = new List<global::Gui.Widget>();
			rows.Add(this._createStrName(info.creatureName));
			rows.Add(this._createStrFormatted("UIPD_Str_Ressurect", info.ressurectValues));
			this._initAsRows(rows);
		}

		private void _initAsRows(List<global::Gui.Widget> rows)
		{
			// The margins of _back around _panel, measured before any resizing so they can be
			// added back. Example: back 120 wide and panel 100 wide give 20, so the final back is
			// maxWidth + 20.
			int num = this._back.Width - this._panel.Width;
			int num2 = this._back.Height - this._panel.Height;
			List<global::Gui.Widget> items = new List<global::Gui.Widget>();
			int maxWidth = 0;
			global::Geom2d.Vector vector = default(global::Geom2d.Vector);
			foreach (global::Gui.Widget row in rows)
			{
				this._addToPanel(row, vector, this._panel, items, ref maxWidth);
				vector.Y += row.Height;
			}
			// Leaves a 2-pixel gap above and below the separator.
			vector.Y += 2;
			global::Gui.Widget widget = this._createSeparator(this._separatorColor);
			this._addToPanel(widget, vector, this._panel, items, ref maxWidth);
			vector.Y += widget.Height + 2;
			widget = this._createHint();
			this._addToPanel(widget, vector, this._panel, items, ref maxWidth);
			vector.Y += widget.Height;
			// Every added widget takes the widest width that _addToPanel collected through
			// maxWidth.
			items.ForEach(delegate(global::Gui.Widget w)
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

		private global::Gui.RichTextWidget _createStrFormatted(string tag, params object[] args)
		{
			global::Gui.RichTextWidget richTextWidget = new global::Gui.RichTextWidget();
			// The width is set wide before the text is assigned, and the size is then reduced to
			// what GetActualSize measures.
			richTextWidget.Width = 1024;
			richTextWidget.FontId = string.Empty;
			richTextWidget.TextId = string.Empty;
			richTextWidget.Text = Common.TextManager.Singleton.ParseAndFormat(tag, args);
			richTextWidget.Size = richTextWidget.GetActualSize();
			return richTextWidget;
		}
	}
}
