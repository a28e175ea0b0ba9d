using System;

using UnityEngine;

namespace Gui
{
	/// <summary>
	/// Debug form for the screen: it always covers the whole (scaled) screen, so its anchored widgets show how
	/// the layout follows the screen; "info" shows the screen size, the GUI scale, the scaled size, the layout
	/// resolution the manager picks and the window mode; "fullscreen_button" switches between window and full
	/// screen; "events" lists the manager's screen events (resolution and mode changes).
	/// </summary>
	public class TestFullScreenForm : Form
	{
		public new const string TypeName = "TestFullScreenForm";

		protected const int MaxEvents = 8;

		[BindWidget("info")]
		protected RichTextWidget mInfo;
		[BindWidget("events")]
		protected RichTextWidget mEvents;

		protected System.Collections.Generic.List<string> mEventLines = new System.Collections.Generic.List<string>();
		protected string mShownInfo = string.Empty;

		public TestFullScreenForm()
		{
			if (GetType() == typeof(TestFullScreenForm))
				Reset();
		}

		public override string GetTypeName() { return TypeName; }
		public override Widget Copy(Widget theWidget) { base.Copy(theWidget); TestFullScreenForm aWidget = theWidget as TestFullScreenForm; if (aWidget != null) { } return this; }

		public override void Reset()
		{
			mInfo = null;
			mEvents = null;
			mEventLines.Clear();
			mShownInfo = string.Empty;
			base.Reset();
		}
		public override Widget Clone() { return new TestFullScreenForm().Copy(this); }

		/// The form is the whole screen, whatever its layout says.
		public override void UpdateAnchorState()
		{
			mRect = Manager.Singleton.ScaledRect;
		}

		public override void OnActivate()
		{
			base.OnActivate();
			Manager.Singleton.Listener += OnManagerEvent;
			UpdateInfo();
		}

		public override void OnDeactivate()
		{
			Manager.Singleton.Listener -= OnManagerEvent;
			base.OnDeactivate();
		}

		public override void OnUpdate(float theDelta)
		{
			base.OnUpdate(theDelta);
			UpdateInfo();
		}

		public override void KeyDown(KeyCode key)
		{
			if (key == KeyCode.Escape)
			{
				Manager.Singleton.DeactivateForm(Name);
				return;
			}
			base.KeyDown(key);
		}

		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent(theButton, theEvent, theParam);

			if (theEvent != ButtonEvent.Click)
				return;

			if (theButton.Name == "close_button")
			{
				Manager.Singleton.DeactivateForm(Name);
			}
			else if (theButton.Name == "fullscreen_button")
			{
				Screen.fullScreen = !Screen.fullScreen;
				AddEvent(string.Format("full screen requested: {0}", Screen.fullScreen));
			}
		}

		protected void OnManagerEvent(Manager theManager, ManagerEvent theEvent, object theParam0, object theParam1)
		{
			switch (theEvent)
			{
				case ManagerEvent.ScreenResoulution:
					AddEvent(string.Format("resolution {0}, scale {1}", theParam0, theParam1));
					Manager.Singleton.InvalidateLayout();
					break;
				case ManagerEvent.ScreenMode:
					AddEvent(string.Format("full screen {0}", theParam0));
					break;
			}
		}

		protected void AddEvent(string theLine)
		{
			mEventLines.Add(string.Format("{0:HH:mm:ss} {1}", DateTime.Now, theLine));
			while (mEventLines.Count > MaxEvents)
				mEventLines.RemoveAt(0);
			if (mEvents != null)
				mEvents.Text = string.Join("\n", mEventLines.ToArray());
		}

		protected void UpdateInfo()
		{
			if (mInfo == null)
				return;
			string anInfo = string.Format("screen {0}x{1}, scale {2}, scaled {3}, layout {4}, {5}",
				Screen.width, Screen.height, Manager.Singleton.ScaleFactor, Manager.Singleton.ScaledSize,
				Manager.Singleton.FindBestResolution(), Screen.fullScreen ? "full screen" : "window");
			if (anInfo != mShownInfo)
			{
				mShownInfo = anInfo;
				mInfo.Text = anInfo;
			}
		}
	}
}
