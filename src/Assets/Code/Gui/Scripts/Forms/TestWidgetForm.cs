/*
 * Demonstration form that wires sample widgets to each other by name. Button clicks advance
 * progress bars, emit floating text and toggle animations, a checkbox enables a button, and
 * sliders drive text, animation, progress and frame-border widgets that share their numeric
 * suffix. Every handler calls the base handler first and then looks widgets up with FindWidget,
 * skipping absent ones where a null check exists. The context parameter "param0" gets a fixed
 * value when the base form leaves it unresolved.
 */
using System;

namespace Gui
{
	public class TestWidgetForm : MoveForm
	{
		public const string TypeName = "TestWidgetForm";
		/// <summary>
		/// Reset runs only when exactly this type is being built; a subclass constructor does its
		/// own Reset instead.
		/// </summary>
		public TestWidgetForm()
        {
			if (GetType() == typeof(TestWidgetForm))
				Reset();
		}

		public override string GetTypeName() { return TypeName; }
		/// <summary>
		/// There are no fields of its own, so copying is just the base copy; it returns this so
		/// Clone can chain it.
		/// </summary>
		public override Widget Copy(Widget theWidget) { base.Copy(theWidget); TestWidgetForm aWidget = theWidget as TestWidgetForm; if (aWidget != null) { } return this; }

		public override void Reset()
        {			
			base.Reset();
		}
		/// <summary>
		/// Makes a fresh instance and copies this form's state into it.
		/// </summary>
		public override Widget Clone() { return new TestWidgetForm().Copy(this); }
		public override void OnUpdate(float theDelta)
		{
			base.OnUpdate(theDelta);			
		}
		public override void OnUpdateState() { base.OnUpdateState(); }
		public override void OnBindWidget(Widget theChild) { base.OnBindWidget(theChild); }
		public override void OnActivate() { base.OnActivate(); }
		public override void OnDeactivate() { base.OnDeactivate(); }
		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam) 
		{
			base.OnButtonEvent(theButton, theEvent, theParam);
			
			// Only clicks are handled; other button events stop after the base handler.
			if (theEvent != ButtonEvent.Click)
				return;
					
			if (theButton.Name == "close_button")
			{
				Manager.Singleton.DeactivateForm(Name);					
			}
			
			if (theButton.Name == "button1")
			{
				// Checks progress0 through progress9: each bar below 1 grows by 0.05 and one at or
				// above 1 wraps back to 0, so repeated clicks cycle the bar.
				for(int i=0;i< 10; ++i)
				{
					ProgressWidget aProgress = FindWidget(string.Format("progress{0}",i)) as ProgressWidget;
					if (aProgress != null)
					{						
						if (aProgress.Value >= 1)	
							aProgress.Value = 0;
						else
							aProgress.Value += 0.05f;	
					}
				}
				
				FlyTextEmitterWidget aEmitter = FindWidget("emitter") as FlyTextEmitterWidget;
				
				if (aEmitter != null)
				{
					aEmitter.PushText( "+10<image=textures/interface/common/icons/coin_14x13>" );
				}
			}
			
			// The suffix after "slot" picks the animation, so "slot2" toggles "animation2"; a
			// suffix that is not an integer makes Convert.ToInt32 throw.
			if(theButton.Name.StartsWith("slot"))
			{
				int aSlotId = Convert.ToInt32( theButton.Name.Substring(4));	
				Widget aControl = FindWidget(string.Format("animation{0}",aSlotId));
				if (aControl != null)
				{
					AnimationWidget aAnim = aControl as AnimationWidget;					
					
					if (aAnim.IsPlay)
						aAnim.Stop();
					else
						aAnim.Start();					
				}				
			}	
		}

		public override void OnCheckboxEvent(CheckboxWidget theButton, CheckboxEvent theEvent)
		{
			base.OnCheckboxEvent(theButton, theEvent);

			// Any checkbox whose name starts with "checkbox" enables "button1" while checked and
			// disables it while unchecked.
			if (theButton.Name.StartsWith("checkbox"))
			{
				if (theEvent == CheckboxEvent.Changed)
				{				
					Widget aControl = FindWidget("button1");
					aControl.Enabled = theButton.Checked;
				}
			}
		}
		
		public override void OnSliderEvent(SliderWidget theSlider, SliderEvent theEvent, object theParam)
		{
			base.OnSliderEvent(theSlider, theEvent, theParam);
			
			if (theEvent != SliderEvent.Change)
				return;	
			
			// "slider3" also matches the general "slider" branch below, so it resizes the frame
			// and updates text3, animation3 and progress3. Borders scale with the value: 0.5 gives
			// 26 horizontally and 9 vertically after truncation.
			if (theSlider.Name == "slider3")
			{
				FrameWidget aFrame = FindWidget("frame") as FrameWidget;
				
				int aBorderX = (int)(theSlider.Value * 52);
				int aBorderY = (int)(theSlider.Value * 19);
				
				aFrame.Border = new Geom2d.RectIndent(aBorderX,aBorderX,aBorderY,aBorderY);
			}
			
			if(theSlider.Name.StartsWith("slider"))
			{
				// Takes the suffix after "slider", so "slider1" gives 1.
				int aValue = Convert.ToInt32( theSlider.Name.Substring(6));	
				
				Widget aControl = FindWidget(string.Format("text{0}",aValue));
				if (aControl != null)
				{
					RichTextWidget aRichText = aControl as RichTextWidget;					
					// Shows the value as a rounded percentage, so 0.456 becomes "46".
					aRichText.Text = string.Format("{0}",Math.Round(theSlider.Value * 100));	
				}
				
				aControl = FindWidget(string.Format("animation{0}",aValue));
				if (aControl != null)
				{
					AnimationWidget aAnimation = aControl as AnimationWidget;					
					// Stopping playback keeps the frame set here; a value of 0.5 gives an
					// animation value of 2.
					aAnimation.Stop();
					aAnimation.Value = theSlider.Value * 4;	
				}
				
				aControl = FindWidget(string.Format("progress{0}",aValue));
				if (aControl != null)
				{
					ProgressWidget aProgress = aControl as ProgressWidget;					
					aProgress.Value = theSlider.Value;
				}
			}
			
		}
		
		public override void OnScrollEvent(ScrollBarWidget theSlider, ScrollBarEvent theEvent, object theParam)
		{			
			base.OnScrollEvent(theSlider, theEvent, theParam);
		}
		
		public override void OnContextParam(string theName, ref string theValue, ref bool theResult)
		{
			base.OnContextParam(theName, ref theValue, ref theResult);
			
			// A parameter the base form has already resolved is left as it is.
			if (theResult)
				return;
			
			if (theName == "param0")
			{
				theValue = "1000";
				theResult = true;
			}	
		}
		
		public override void MouseEnter()
		{	
			base.MouseEnter();
		}		
		public override void MouseLeave()
		{	
			base.MouseLeave();
		}	
	}
}
