using System;

namespace Gui
{
	/// <summary>
	/// The debug panel: a bar of buttons, one per debug form, each named "open_" + the form's type name
	/// ("open_TestListViewForm"...). A button opens its form, or closes it when it is open; the button stays
	/// pressed while its form is open. "close_button" closes the panel and every form it opened.
	/// </summary>
	public class TestPanel : Form
	{
		public new const string TypeName = "TestPanel";

		protected const string OpenPrefix = "open_";

		public TestPanel()
		{
			if (GetType() == typeof(TestPanel))
				Reset();
		}

		public override string GetTypeName() { return TypeName; }
		public override Widget Copy(Widget theWidget) { base.Copy(theWidget); TestPanel aWidget = theWidget as TestPanel; if (aWidget != null) { } return this; }

		public override void Reset()
		{
			base.Reset();
		}
		public override Widget Clone() { return new TestPanel().Copy(this); }

		public override void OnUpdate(float theDelta)
		{
			base.OnUpdate(theDelta);

			// the buttons show which forms are open (they may be closed by their own buttons)
			ForEachChild(true, theChild =>
			{
				ButtonWidget aButton = theChild as ButtonWidget;
				if (aButton != null && aButton.Name.StartsWith(OpenPrefix))
				{
					bool anOpen = Manager.Singleton.FindForm(aButton.Name.Substring(OpenPrefix.Length)) != null;
					if (aButton.Pressed != anOpen)
						aButton.Pressed = anOpen;
				}
			});
		}

		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent(theButton, theEvent, theParam);

			if (theEvent != ButtonEvent.Click)
				return;

			if (theButton.Name == "close_button")
			{
				ForEachChild(true, theChild =>
				{
					if (theChild is ButtonWidget && theChild.Name.StartsWith(OpenPrefix))
						Manager.Singleton.DeactivateForm(theChild.Name.Substring(OpenPrefix.Length));
				});
				Manager.Singleton.DeactivateForm(Name);
			}
			else if (theButton.Name.StartsWith(OpenPrefix))
			{
				Toggle(theButton.Name.Substring(OpenPrefix.Length));
			}
		}

		/// Opens the form with that type name, or closes it when it is open.
		public static Form Toggle(string theTypeName)
		{
			if (Manager.Singleton.FindForm(theTypeName) != null)
			{
				Manager.Singleton.DeactivateForm(theTypeName);
				return null;
			}
			return Manager.Singleton.ActivateForm(theTypeName);
		}
	}
}
