/*
 * Turns a ButtonWidget into an on-screen analog stick. A thumb button child is dragged inside the
 * pad, clamped to a circle around the pad's center, and snaps back on release. One handler,
 * OnButtonEvent, receives events from both the pad and the thumb: pressing the pad jumps the thumb
 * under the pointer, dragging either moves it, and releasing recenters it. After each move the
 * thumb's center is compared with the pad's center to build direction flags, and the listener
 * hears only about changes. OnUpdateState recomputes the rest position and travel radius from
 * current sizes.
 */
using UnityEngine;


using Common;
using Geom2d;
using Gui;

namespace Gui.Tablets
{
    public class JoystickAnalogWidget : ButtonWidget 
    {
        public const string TypeName = "joystickanalogwidget";
        /// <summary>
        /// The flags combine bitwise. Thumb right of and below the center gives Right | Down =
        /// 0x12, and a thumb centered on both axes gives 0.
        /// </summary>
        public enum JoystickStates 
        {
            Left =  0x0001,
            Right = 0x0002,
            Up =    0x0004,
            Down =  0x0010
		};
        
        //_________________________________________________________________________________ fields

        
        protected ButtonWidget mThumbButton = new ButtonWidget();

        /// <summary>
        /// The thumb's pad-local top-left while it is held. A value equal to Empty counts as unset
        /// (see the getter).
        /// </summary>
        protected Geom2d.Vector _thumbButtonPosition = Geom2d.Vector.Empty;
        /// <summary>
        /// The top-left that centers the thumb in the pad, recomputed on every OnUpdateState.
        /// </summary>
        protected Geom2d.Vector _thumbButtonDefaultPosition = Geom2d.Vector.Empty;

        /// <summary>
        /// True between press and release. It decides whether drags move the thumb and whether
        /// OnUpdateState keeps the dragged position.
        /// </summary>
        protected bool _thumbButtonMouseDown = false;

		/// <summary>
		/// The furthest the thumb's top-left may move from the rest position: half the pad width
		/// minus half the thumb width.
		/// </summary>
		protected int iCourseRadius = 0;
		
		/// <summary>
		/// Direction flags last computed by _updateState.
		/// </summary>
		protected short iJoystickState = 0;

		protected JoystickAnalogListener mJoystickListener = null;
        
        //____________________________________________________________ construct/destruct

        public JoystickAnalogWidget() : base()
        {
            // Reset is limited to the exact type, but the child and listener wiring below runs for
            // every subclass as well.
            if (GetType() == typeof(JoystickAnalogWidget))
            {
                Reset();
            }

            // thumb button
            this.AddChild(ThumbButton);
            // Pad and thumb share one handler, which tells them apart by the widget argument.
            ThumbButton.Listener += new ButtonListener(OnButtonEvent);
            Listener += new ButtonListener(OnButtonEvent);
        }

        //____________________________________________________________________ props

        protected static readonly string[] mAttrNames = new string[] { "thumb_image", "thumb_image_cols", "thumb_image_rows" };

		public JoystickAnalogListener JoystickListener
		{
			get { return mJoystickListener; }
			set { mJoystickListener = value; }
		}
		
		public short JoystickState
		{
			get { return iJoystickState; }
		}

        public ButtonWidget ThumbButton
        {
            get { return mThumbButton; }
        }

        public bool ThumbButtonMouseDown
        {
            get { return _thumbButtonMouseDown; }
            set { _thumbButtonMouseDown = value; }
        }

        public Geom2d.Vector ThumbButtonPosition
        {
            get 
			{
				// Empty is treated as unset, so the default position is returned and stored.
				if(_thumbButtonPosition == Geom2d.Vector.Empty)
					_thumbButtonPosition = _thumbButtonDefaultPosition;

				return _thumbButtonPosition; 
			}
            set { _thumbButtonPosition = value; }
        }

        public Geom2d.Vector ThumbButtonDefaultPosition
        {
            get { return _thumbButtonDefaultPosition; }
            set { _thumbButtonDefaultPosition = value; }
        }
        
        //___________________________________________________________________ Widget

        /// <summary>
        /// Return widget type in string version.
        /// </summary>
        public override string GetTypeName()
        {
            return TypeName;
        }

        public override Widget Copy(Widget theWidget)
        {
            base.Copy(theWidget);
            JoystickAnalogWidget aWidget = theWidget as JoystickAnalogWidget;
            if (aWidget != null)
            {
                // Only the thumb's settings are copied; the held flag and positions are derived
                // again in OnUpdateState.
                ThumbButton.Copy(aWidget.ThumbButton);
            }
            return this;
        }

        public override void Reset()
        {
            base.Reset();
            // The thumb child is reset along with the pad.
            ThumbButton.Reset();
        }

        //___________________________________________________________________________ core

        public override Widget Clone()
        {
            return new JoystickAnalogWidget().Copy(this);
        }

        //________________________________________________________________________ layout

        public override void OnUpdateState()
        {
            // For a 200x200 pad and a 60x60 thumb, the rest position is (100,100) - (30,30) =
            // (70,70) and the radius is 100 - 30 = 70. Only widths feed the radius.
            Geom2d.Vector aDefaultPos = new Geom2d.Vector(Width >> 1, Height >> 1);
            Geom2d.Vector aHalfSizeThumb = new Geom2d.Vector(ThumbButton.Width >> 1, ThumbButton.Height >> 1);
            ThumbButtonDefaultPosition = aDefaultPos - aHalfSizeThumb;
            iCourseRadius = (Width >> 1) - (ThumbButton.Width >> 1);

            // offset from button
            if (ThumbButtonMouseDown)
            {
                // While held, the dragged position is kept so a layout pass does not snap the
                // thumb back.
                ThumbButton.Position = ThumbButtonPosition;
            }
            else
            {
                ThumbButton.Position = ThumbButtonDefaultPosition;
            }
            
            // Both widgets are sized from their images before the base lays out the children.
            ThumbButton.SetActualSize();

            SetActualSize();

            base.OnUpdateState();
        }

        //_________________________________________________________________ Attributes

        public override int GetAttributeIndex(string theName)
        {
            for (int i = 0; i < mAttrNames.Length; ++i)
                if (mAttrNames[i] == theName) return i + (int)ButtonWidgetAttributes.end;

            return base.GetAttributeIndex(theName);
        }

        public override string GetAttributeName(int theIndex)
        {
            if (theIndex >= (int)ButtonWidgetAttributes.end && theIndex < (int)JoystickAnalogWidgetAttributes.end)
                return mAttrNames[theIndex - (int)ButtonWidgetAttributes.end];

            return base.GetAttributeName(theIndex);
        }

        public override int GetAttrubuteCount()
        {
            return (int)JoystickAnalogWidgetAttributes.end;
        }

        public override bool SetAttribute(int theIndex, string theValue)  // ~JoystickAnalogWidget
        {
            JoystickAnalogWidgetAttributes index = (JoystickAnalogWidgetAttributes)theIndex;
            switch (index)
            {
                case JoystickAnalogWidgetAttributes.begin:
                    // Thumb attributes are stored in the thumb button, and rows and cols go
                    // straight into its image.
                    ThumbButton.ImageId = theValue;
                    return true;
                case JoystickAnalogWidgetAttributes.thumb_image_cols:
                    ThumbButton.Image.Cols = System.Convert.ToUInt32(theValue);
                    return true;
                case JoystickAnalogWidgetAttributes.thumb_image_rows:
                    ThumbButton.Image.Rows = System.Convert.ToUInt32(theValue);
                    return true;
            }
            return base.SetAttribute(theIndex, theValue);
        }
		public override bool GetAttribute(int theIndex, ref string theValue) // ~JoystickAnalogWidget
		{
            JoystickAnalogWidgetAttributes index = (JoystickAnalogWidgetAttributes)theIndex;
			switch (index)
			{
				case JoystickAnalogWidgetAttributes.begin:
                    theValue = ThumbButton.ImageId;
					return true;
				case JoystickAnalogWidgetAttributes.thumb_image_cols:
                    theValue = ThumbButton.Image.Cols.ToString();
					return true;
				case JoystickAnalogWidgetAttributes.thumb_image_rows:
                    theValue = ThumbButton.Image.Rows.ToString();
					return true;
			}
			return base.GetAttribute(theIndex, ref theValue);
		} // !GetAttribute
		       
        public override bool IsDefaultAttribute(int _index) // ~JoystickAnalogWidget
        {
            JoystickAnalogWidgetAttributes index = (JoystickAnalogWidgetAttributes)_index;
            switch (index)
            {
                case JoystickAnalogWidgetAttributes.begin:
                    return ThumbButton.ImageId == string.Empty;
                case JoystickAnalogWidgetAttributes.thumb_image_cols:
                    return ThumbButton.Image.Cols == 1;
                case JoystickAnalogWidgetAttributes.thumb_image_rows:
                    return ThumbButton.Image.Rows == 1;
                default:
                    return base.IsDefaultAttribute(_index);
            }
        } // !IsDefaultAttribute

        
        //_______________________________________________________ thumb button handlers

        public void OnButtonEvent(ButtonWidget theWidget, ButtonEvent theEvent, System.Object theParam)
        {
            // A disabled pad ignores every event, releases included.
            if (!mWorldEnabled) 
				return;

            if(theWidget == ThumbButton)
			{
				switch (theEvent)
				{
					case ButtonEvent.MouseDown:
						ThumbButtonMouseDown = true;
						break;
				
					case ButtonEvent.MouseDrag:
						{
							// For the thumb, the parameter is treated as a position inside the
							// thumb, so the thumb's position is added below to get pad
							// coordinates.
							Geom2d.Vector aMouseOffset = (Geom2d.Vector)theParam;

							if (ThumbButtonMouseDown)
							{
								Geom2d.Vector aActualOffset = aMouseOffset;
								// Subtracting half the thumb size puts the thumb's center under
								// the pointer.
								aActualOffset.X -= ThumbButton.Width>>1;
								aActualOffset.Y -= ThumbButton.Height>>1;
								ThumbButtonPosition = aActualOffset + ThumbButton.Position;
								Geom2d.Vector aDelta = (ThumbButtonPosition - ThumbButtonDefaultPosition);
								// Clamping multiplies before dividing so integer math keeps
								// precision. For example, delta (60,80) has distance 100, and with
								// radius 70 it becomes (4200,5600)/100 = (42,56).
								int aDist = aDelta.Magnitude();
								if(aDist > iCourseRadius)
								{
									aDelta *= iCourseRadius;
									aDelta /= aDist;
									ThumbButtonPosition = aDelta + ThumbButtonDefaultPosition;
								}
								ThumbButton.Position = ThumbButtonPosition;

                                // Flags are updated first, then the layout is invalidated so the
                                // moved thumb is laid out again.
                                _updateState();
								
								Gui.Manager.Singleton.InvalidateLayout();
							}
						}
						break;

					case ButtonEvent.MouseUp:
						ThumbButtonMouseDown = false;
						// Both the tracked and the actual position return to rest.
						ThumbButtonPosition = ThumbButtonDefaultPosition;
						ThumbButton.Position = ThumbButtonDefaultPosition;

                        _updateState();
						break;
				}
			}
			else
			{
				switch (theEvent)
				{
					case ButtonEvent.MouseDown:
						{
							// The pad reports a pad-local position, used as is. For example, with
							// a 60x60 thumb, a press at (180,100) gives (150,70) and delta (80,0);
							// with radius 70 this clamps to (70,0), placing the thumb at (140,70).
							Geom2d.Vector tmpMouse = (Geom2d.Vector)theParam;
							ThumbButtonMouseDown = true;
							Geom2d.Vector aActualOffset = tmpMouse;
							aActualOffset.X -= ThumbButton.Width>>1;
							aActualOffset.Y -= ThumbButton.Height>>1;
							ThumbButtonPosition = aActualOffset;
							Geom2d.Vector aDelta = (ThumbButtonPosition - ThumbButtonDefaultPosition);
							int aDist = aDelta.Magnitude();
							if(aDist > iCourseRadius)
							{
								aDelta *= iCourseRadius;
								aDelta /= aDist;
								ThumbButtonPosition = aDelta + ThumbButtonDefaultPosition;
							}
							ThumbButton.Position = ThumbButtonPosition;

                            _updateState();
							
							Gui.Manager.Singleton.InvalidateLayout();
						}
						break;
				
					case ButtonEvent.MouseDrag:
						{
							Geom2d.Vector aMouseOffset = (Geom2d.Vector)theParam;

							if (ThumbButtonMouseDown)
							{
								Geom2d.Vector aActualOffset = aMouseOffset;
								aActualOffset.X -= ThumbButton.Width>>1;
								aActualOffset.Y -= ThumbButton.Height>>1;
								// Unlike the thumb branch, no thumb position is added, because
								// this offset is already pad-local.
								ThumbButtonPosition = aActualOffset;
								Geom2d.Vector aDelta = (ThumbButtonPosition - ThumbButtonDefaultPosition);
								int aDist = aDelta.Magnitude();
								if(aDist > iCourseRadius)
								{
									aDelta *= iCourseRadius;
									aDelta /= aDist;
									ThumbButtonPosition = aDelta + ThumbButtonDefaultPosition;
								}
								ThumbButton.Position = ThumbButtonPosition;

                                _updateState();
								
								Gui.Manager.Singleton.InvalidateLayout();
							}
						}
						break;

					case ButtonEvent.MouseUp:
						// Releasing over the pad recenters the thumb the same way as releasing
						// over the thumb.
						ThumbButtonMouseDown = false;
						ThumbButtonPosition = ThumbButtonDefaultPosition;
						ThumbButton.Position = ThumbButtonDefaultPosition;

                        _updateState();
						break;
				}
			}
        }

		protected void _updateState()
		{
            short aJoystickState = 0;
						
			Geom2d.Vector aPos = ThumbButton.Position;
			
			// Works from the thumb's center, not its top-left.
			aPos.X += ThumbButton.Width>>1;
			aPos.Y += ThumbButton.Height>>1;
			
			// Each axis is compared with the pad's center, and equality sets no flag. For example,
			// a thumb center x of 140 in a 200-wide pad sets Right.
			if(aPos.X > Width>>1)
				aJoystickState |= (short)JoystickStates.Right;
			else if(aPos.X < Width>>1)
				aJoystickState |= (short)JoystickStates.Left;
				
			// GUI y grows downward, so a larger y means Down.
			if(aPos.Y > Height>>1)
				aJoystickState |= (short)JoystickStates.Down;
			else if(aPos.Y < Height>>1)
				aJoystickState |= (short)JoystickStates.Up;

			// The listener is told only on a change, so drags that stay in one direction stay
			// silent.
			bool aRetVal = !(iJoystickState == aJoystickState);
			iJoystickState = aJoystickState;
			
			if(aRetVal && JoystickListener != null)
			{
                // The parameter is the new set of flags.
                JoystickListener(this, JoystickAnalogEvents.Changed, iJoystickState);
			}
		}
		
    } // !JoystickAnalogWidget
} // !Gui
