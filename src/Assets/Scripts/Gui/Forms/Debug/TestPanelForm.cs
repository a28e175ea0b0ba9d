/*
 * Adds button rows stacked one below another inside a PanelWidget, and reports the panel's state
 * after each action. AddRow places each new row at the bottom edge of the panel's current last
 * child, then invalidates the panel's bound so its scroll range takes in the new height. Scrolling
 * comes from the up/down buttons, from arrow keys delivered as the panel's KeyPress event, and
 * from the panel's scroll bars. Each path ends in ShowStatus, which shows the row count, the bound
 * and the origin. The panel listener is attached when the panel is bound and detached in
 * OnDeactivate.
 */
using System;

using Geom2d;

namespace Gui
{
	/// <summary>
	/// Debug form for the scrolling panel: "panel" (a PanelWidget whose layout names its scroll bars) gets rows
	/// added and removed by the buttons, is scrolled by the up/down buttons, the wheel, the keys and its scroll
	/// bars, and brings its last row into view; the panel's events and scroll state are shown in "status".
	/// </summary>
	public class TestPanelForm : MoveForm
	{
		public new const string TypeName = "TestPanelForm";

		/// <summary>
		/// Each row is 24 units high, and one scroll step moves exactly one row height.
		/// </summary>
		protected const int RowHeight = 24;
		protected const int ScrollStep = RowHeight;

		[BindWidget("panel")]
		protected PanelWidget mPanel;
		[BindWidget("status")]
		protected RichTextWidget mStatus;

		/// <summary>
		/// Numbers the next row's name and label. It is lowered on removal, so after rows 0 to 4
		/// lose "row4", the next row added is "row4" again.
		/// </summary>
		protected int mRowCount = 0;

		public TestPanelForm()
		{
			if (GetType() == typeof(TestPanelForm))
				Reset();
		}

		public override string GetTypeName() { return TypeName; }
		public override Widget Copy(Widget theWidget) { base.Copy(theWidget); TestPanelForm aWidget = theWidget as TestPanelForm; if (aWidget != null) { } return this; }

		public override void Reset()
		{
			mPanel = null;
			mStatus = null;
			mRowCount = 0;
			base.Reset();
		}
		public override Widget Clone() { return new TestPanelForm().Copy(this); }

		public override void OnBindWidget(Widget theChild)
		{
			if (theChild is PanelWidget)
			{
				PanelWidget aPanel = theChild as PanelWidget;
				aPanel.panelListener += OnPanelEvent;
			}

			base.OnBindWidget(theChild);
		}

		public override void OnActivate()
		{
			base.OnActivate();

			// Every activation adds five more rows to those already in the panel.
			for (int i = 0; i < 5; ++i)
				AddRow();
			ShowStatus("ready");
		}

		public override void OnDeactivate()
		{
			if (mPanel != null)
				mPanel.panelListener -= OnPanelEvent;
			base.OnDeactivate();
		}

		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent(theButton, theEvent, theParam);

			// Every button, close included, is ignored while no panel is bound.
			if (theEvent != ButtonEvent.Click || mPanel == null)
				return;

			if (theButton.Name == "close_button")
			{
				Manager.Singleton.DeactivateForm(Name);
			}
			else if (theButton.Name == "add_button")
			{
				AddRow();
				ShowStatus("added");
			}
			else if (theButton.Name == "add_many_button")
			{
				for (int i = 0; i < 20; ++i)
					AddRow();
				ShowStatus("added 20");
			}
			else if (theButton.Name == "remove_button")
			{
				if (mPanel.LastChild != null)
				{
					// Removes the bottom-most child, then lowers the counter and invalidates the
					// bound so the scroll range shrinks.
					mPanel.RemoveChild(mPanel.LastChild.Value);
					--mRowCount;
					mPanel.InvalidateBound();
				}
				ShowStatus("removed");
			}
			else if (theButton.Name == "up_button")
			{
				// Up passes +ScrollStep and down passes -ScrollStep, so each click moves the
				// content by one row height.
				mPanel.Scroll(new Vector(0, ScrollStep));
			}
			else if (theButton.Name == "down_button")
			{
				mPanel.Scroll(new Vector(0, -ScrollStep));
			}
			else if (theButton.Name == "last_button")
			{
				if (mPanel.LastChild != null)
					mPanel.EnsureVisible(mPanel.LastChild.Value);
				ShowStatus("last row shown");
			}
			else if (theButton.Name.StartsWith("row"))
			{
				ShowStatus(string.Format("{0} clicked", theButton.Name));
			}
		}

		public override void OnScrollEvent(ScrollBarWidget theSlider, ScrollBarEvent theEvent, object theParam)
		{
			base.OnScrollEvent(theSlider, theEvent, theParam);

			if (theEvent == ScrollBarEvent.Change)
				ShowStatus(string.Format("{0} at {1}/{2}", theSlider.Name, theSlider.ScrollPos, theSlider.MaxScrollPos));
		}

		protected void OnPanelEvent(PanelWidget theWidget, PanelEvent theEvent, object theParam)
		{
			switch (theEvent)
			{
				case PanelEvent.Scroll:
					ShowStatus(string.Format("scrolled by {0}", theParam));
					break;
				case PanelEvent.KeyPress:
					ShowStatus(string.Format("key {0}", theParam));
					// The key is shown before the type check, so a parameter that is not a KeyCode
					// still appears in the status.
					if (theParam is UnityEngine.KeyCode)
					{
						UnityEngine.KeyCode aKey = (UnityEngine.KeyCode)theParam;
						if (aKey == UnityEngine.KeyCode.UpArrow)
							theWidget.Scroll(new Vector(0, ScrollStep));
						else if (aKey == UnityEngine.KeyCode.DownArrow)
							theWidget.Scroll(new Vector(0, -ScrollStep));
					}
					break;
				case PanelEvent.MouseEnter:
					// The panel takes focus as soon as the pointer enters it.
					Manager.Singleton.SetFocus(theWidget);
					break;
			}
		}

		/// A row: a button as wide as the panel, below the last row.
		protected void AddRow()
		{
			if (mPanel == null)
				return;
			// The first row starts at 0. Later rows start at the last child's Y plus its Height,
			// e.g. a last row at Y 48 with height 24 puts the new row at 72.
			int aTop = 0;
			if (mPanel.LastChild != null)
				aTop = mPanel.LastChild.Value.Y + mPanel.LastChild.Value.Height;
			ButtonWidget aRow = new ButtonWidget();
			aRow.Name = string.Format("row{0}", mRowCount);
			// The row takes the panel's width at the time it is added.
			aRow.Rect = new Rect(0, aTop, mPanel.Width, RowHeight);
			aRow.Text = string.Format("row {0}", mRowCount);
			mPanel.AddChild(aRow);
			++mRowCount;
			mPanel.InvalidateBound();
		}

		protected void ShowStatus(string theEvent)
		{
			// Both the status and the panel are needed, since the text is built from the panel's
			// child count, bound and origin.
			if (mStatus == null || mPanel == null)
				return;
			mStatus.Text = string.Format("{0}: {1} rows, bound {2}, origin {3}", theEvent, mPanel.ChildCount, mPanel.Bound, mPanel.Origin);
		}
	}
}
