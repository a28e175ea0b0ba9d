/*
 * Counts every button click, shows the count in "counter" and also serves it, with the current
 * time, as the context parameters "clicks" and "time". The apply button and Enter in the edit box
 * share one path, Apply, which copies the edit text into "text". The checkbox drives the apply
 * button's Enabled state, and OnEditEvent checks that same state, so Enter obeys the checkbox too.
 * Edit listeners are attached in OnBindWidget; OnActivate then sets the initial button state, the
 * counter and the focus.
 */
using System;

using UnityEngine;

namespace Gui
{
	/// <summary>
	/// Debug form for the basic widgets: an edit box whose line (Enter or "apply_button") is shown in a rich
	/// text with the form's context parameter, a checkbox that enables the apply button, a button with a
	/// tooltip, a click counter, and the close/ok buttons.
	/// </summary>
	public class TestForm : MoveForm
	{
		public new const string TypeName = "TestForm";

		[BindWidget("edit")]
		protected EditWidget mEdit;
		[BindWidget("text")]
		protected RichTextWidget mText;
		[BindWidget("counter")]
		protected RichTextWidget mCounter;
		[BindWidget("apply_button")]
		protected ButtonWidget mApplyButton;
		[BindWidget("checkbox")]
		protected CheckboxWidget mCheckbox;

		/// <summary>
		/// Counts click events on every button, including close, ok and clear.
		/// </summary>
		protected int mClicks = 0;

		public TestForm()
		{
			if (GetType() == typeof(TestForm))
				Reset();
		}

		public override string GetTypeName() { return TypeName; }
		public override Widget Copy(Widget theWidget) { base.Copy(theWidget); TestForm aWidget = theWidget as TestForm; if (aWidget != null) { } return this; }

		public override void Reset()
		{
			mEdit = null;
			mText = null;
			mCounter = null;
			mApplyButton = null;
			mCheckbox = null;
			mClicks = 0;
			base.Reset();
		}
		public override Widget Clone() { return new TestForm().Copy(this); }

		public override void OnBindWidget(Widget theChild)
		{
			// Every EditWidget child gets the listener, not only the one bound as "edit".
			if (theChild is EditWidget)
			{
				EditWidget anEdit = theChild as EditWidget;
				anEdit.Listener += OnEditEvent;
			}

			base.OnBindWidget(theChild);
		}

		public override void OnActivate()
		{
			base.OnActivate();

			// The apply button is resynced with the checkbox on each activation, since the
			// checkbox may start checked or unchecked.
			if (mCheckbox != null && mApplyButton != null)
				mApplyButton.Enabled = mCheckbox.Checked;
			UpdateCounter();
			if (mEdit != null)
				Manager.Singleton.SetFocus(mEdit);
		}

		public override void OnDeactivate()
		{
			base.OnDeactivate();
		}

		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent(theButton, theEvent, theParam);

			if (theEvent != ButtonEvent.Click)
				return;

			// The counter is raised before the name dispatch, so a close click is counted too.
			++mClicks;
			UpdateCounter();

			if (theButton.Name == "close_button" || theButton.Name == "ok_button")
			{
				Manager.Singleton.DeactivateForm(Name);
			}
			else if (theButton.Name == "apply_button")
			{
				Apply();
			}
			else if (theButton.Name == "clear_button")
			{
				if (mEdit != null)
					mEdit.Text = string.Empty;
				if (mText != null)
					mText.Text = string.Empty;
			}
		}

		public override void OnCheckboxEvent(CheckboxWidget theButton, CheckboxEvent theEvent)
		{
			base.OnCheckboxEvent(theButton, theEvent);

			if (theEvent == CheckboxEvent.Changed && theButton == mCheckbox && mApplyButton != null)
				mApplyButton.Enabled = theButton.Checked;
		}

		public override void OnContextParam(string theName, ref string theValue, ref bool theResult)
		{
			base.OnContextParam(theName, ref theValue, ref theResult);

			// A name the base has already resolved is left alone; only "clicks" and "time" are
			// added here.
			if (theResult)
				return;

			if (theName == "clicks")
			{
				theValue = mClicks.ToString();
				theResult = true;
			}
			else if (theName == "time")
			{
				// 24-hour clock, e.g. "14:05:09".
				theValue = DateTime.Now.ToString("HH:mm:ss");
				theResult = true;
			}
		}

		/// Enter in the edit box applies its line like the apply button (when enabled).
		protected bool OnEditEvent(EditWidget theEdit, EditEvent theEvent, object theParam)
		{
			if (theEvent == EditEvent.Key && theParam is KeyCode)
			{
				KeyCode aKey = (KeyCode)theParam;
				// With no apply button bound, Enter always applies; otherwise it applies only
				// while the button is enabled.
				if ((aKey == KeyCode.Return || aKey == KeyCode.KeypadEnter) && (mApplyButton == null || mApplyButton.Enabled))
					Apply();
			}
			return true;
		}

		protected void Apply()
		{
			// Needs both the edit and the text widget; with either missing, nothing is copied.
			if (mEdit == null || mText == null)
				return;
			mText.Text = mEdit.Text;
		}

		protected void UpdateCounter()
		{
			if (mCounter != null)
				mCounter.Text = string.Format("{0}", mClicks);
		}
	}
}
