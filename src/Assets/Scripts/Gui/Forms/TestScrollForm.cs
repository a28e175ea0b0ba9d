/*
 * Sample form for lists, scroll bars and a combo box. Binding hooks each child combo box to this
 * form's combo handler, and activation fills "list0" with eleven entries. Buttons add green
 * entries to "list1" or remove its selected entry. Scroll bars with a numeric suffix write their
 * remaining and current positions into two neighbouring text widgets, and the combo box selection
 * is mirrored into "text".
 */
using System;

namespace Gui
{
	public class TestScrollForm : MoveForm
	{
		public TestScrollForm()
		{
			if (GetType() == typeof(TestScrollForm))
				Reset();
		}
		// Declarations
		public static string TypeName = "TestScrollForm";
		public override string GetTypeName() { return TypeName; }

		public override Widget Copy(Widget theWidget) { base.Copy(theWidget); TestScrollForm aWidget = theWidget as TestScrollForm; if (aWidget != null) { } return this; }
		public override void Reset()
		{
			base.Reset();
		}
		public override Widget Clone() { return new TestScrollForm().Copy(this); }

		public override void OnUpdateState()
		{
			base.OnUpdateState();
		}

		/// <summary>
		/// The listener is set before base binding runs, so the combo box reports to this form from
		/// the start.
		/// </summary>
		public override void OnBindWidget(Widget theChild)
		{
			if (theChild is ComboBoxWidget)
			{
				ComboBoxWidget aComboBox = theChild as ComboBoxWidget;
				aComboBox.ComboBoxListener = new ComboBoxListener(OnComboBoxEvent);
			}

			base.OnBindWidget(theChild);
		}

		public override void OnActivate()
		{
			base.OnActivate();
		
			ListWidget aListOne = FindWidget("list0") as ListWidget;
			// Only the last entry passes true as the second argument.
			aListOne.AddItem("text1",false);
			aListOne.AddItem("text2",false);
			aListOne.AddItem("text3",false);
			aListOne.AddItem("text4",false);
			aListOne.AddItem("text5",false);
			aListOne.AddItem("text6",false);
			aListOne.AddItem("text7",false);
			aListOne.AddItem("text8",false);
			aListOne.AddItem("text9",false);
			aListOne.AddItem("text10",false);
			aListOne.AddItem("text11",true);			
		}

		public override void OnDeactivate()
		{
			base.OnDeactivate();
		}

		/// <summary>
		/// Activates the form registered under this type name through the manager.
		/// </summary>
		protected void OnSecialCommand(object theSender, object theData)
		{
			Manager.Singleton.ActivateForm(TypeName);
		}

		/// <summary>
		/// The base handler is not called here; only clicks are handled.
		/// </summary>
		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			if (theEvent != ButtonEvent.Click)
				return;

			if (theButton.Name == "close_button" || theButton.Name == "ok_button")
			{
				// Deactivates the button's parent by name, which is this form only when the button
				// is its direct child.
				Manager.Singleton.DeactivateForm(theButton.Parent.Name);
			}
			else if(theButton.Name == "max_button")
			{
				ListWidget aListOne = FindWidget("list1") as ListWidget;
				// The new entry is named after the count before adding, so with three items it
				// becomes "text3".
				ListItemWidget aItemWidget = aListOne.AddItem(string.Format("text{0}",aListOne.GetItemCount()),true);
				aItemWidget.TextColor = new UnityEngine.Color(0,1,0);
			}
			else if(theButton.Name == "cancel_button")
			{
				ListWidget aListOne = FindWidget("list1") as ListWidget;
		
				aListOne.RemoveItem(aListOne.SelectedItem);
			}
		}
		
		public override void OnScrollEvent(ScrollBarWidget theSlider, ScrollBarEvent theEvent, object theParam)
		{			
			base.OnScrollEvent(theSlider, theEvent, theParam);
			
			// The suffix after "scroll" picks the pair: "scroll2" with max 100 and position 30
			// writes "70" to text2 and "30" to text3.
			if(theSlider.Name.StartsWith("scroll"))
			{
				int aValue = Convert.ToInt32( theSlider.Name.Substring(6));	
				
				Widget aControl = FindWidget(string.Format("text{0}",aValue));
				if (aControl != null)
				{
					RichTextWidget aRichText = aControl as RichTextWidget;					
					aRichText.Text = string.Format("{0}",theSlider.MaxScrollPos - theSlider.ScrollPos);	
				}
				
				aControl = FindWidget(string.Format("text{0}",aValue+1));
				if (aControl != null)
				{
					RichTextWidget aRichText = aControl as RichTextWidget;				
					aRichText.Text = string.Format("{0}",theSlider.ScrollPos);	
				}
			}
			
		}
		
		public override void OnComboBoxEvent(ComboBoxWidget theComboBox, ComboBoxEvent theEvent, object theParam)
		{

			switch(theEvent)
			{
			// Only the Changed event is acted on; other events fall through the switch.
			case ComboBoxEvent.Changed:
				
				RichTextWidget aText = FindWidget("text") as RichTextWidget;
				aText.Text= theComboBox.Text;

				break;
			}
			
		}
		
	}
}
