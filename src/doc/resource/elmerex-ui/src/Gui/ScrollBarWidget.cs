/*
 * A scroll bar widget that keeps an integer position within a min–max range and a matching
 * fraction from 0 to 1, and draws a track image with decrement, increment and thumb child buttons.
 * Mouse clicks, wheel input, button holds, thumb drags and touch scrolling all end in SetPos or
 * SetValue. UpdateValue or direct assignment keeps the position and the fraction in step, and the
 * Change event goes to the owning form and the listener. OnUpdateState places the end buttons
 * first and then the thumb, because the thumb's track is measured between the visible end buttons.
 * Attributes are read and written by index, for layout loading and saving.
 */
using System;
using Common;
using Geom2d;
using Graphics;
using Gui.Interfaces;
using UnityEngine;

namespace Gui
{
	public class ScrollBarWidget : AnchorWidget, ITouchScrollWidget
	{
		public const string TypeName = "scrollbar";

		protected ScrollBarStretchMode mStretchMode;
		protected ScrollBarOrientation mOrientation;
		/// <summary>
		/// Fraction of the range from 0 to 1; the thumb is placed from it, and it is kept
		/// consistent with mPos.
		/// </summary>
		protected float mValue;
		protected ScrollBarListener mListener;
		protected int mMinPos;
		/// <summary>
		/// Current position, held between mMinPos and mMaxPos by SetPos and SetValue.
		/// </summary>
		protected int mPos;
		/// <summary>
		/// Counts DownTick events since an end button was pressed; auto-repeat starts once it
		/// passes mButtonDelay.
		/// </summary>
		protected int mButtonTick;
		protected bool mAutoHide;
		protected string mImageId = string.Empty;
		protected Graphics.Image mImage = new Graphics.Image();
		protected RectIndent mBorder = RectIndent.Empty;
		/// <summary>
		/// Thumb centre in widget-local coordinates, worked out by UpdateIndicator.
		/// </summary>
		protected Vector mIndicatorPosition = new Vector(0, 0);
		/// <summary>
		/// Offset of the grab point from the thumb centre, set when the thumb is pressed, so a drag
		/// does not make the thumb jump; it is zeroed for track clicks.
		/// </summary>
		protected Vector mAnchor = new Vector(0, 0);
		protected ButtonWidget mThumbButton = new ButtonWidget();
		protected ButtonWidget mIncButton = new ButtonWidget();
		protected ButtonWidget mDecButton = new ButtonWidget();
		protected int mMaxPos = 100;
		protected int mButtonSpeed = 1;
		/// <summary>
		/// Number of DownTick events to wait before a held end button begins repeating.
		/// </summary>
		protected int mButtonDelay = 25;
		/// <summary>
		/// Multiplier applied to wheel deltas before they are cast to a position offset.
		/// </summary>
		protected int mWheelSpeed = 100;

		public ScrollBarWidget()
		{
			// Reset is virtual, so it runs here only for this exact type; a derived class's
			// override does not run from this base constructor.
			if (GetType() == typeof(ScrollBarWidget))
			{
				Reset();
			}

			// Dec button
			mDecButton.Name = "Dec";
			// End buttons start hidden, so they take no track space until SetAttribute gives them
			// an image; the thumb stays visible.
			mDecButton.Visible = false;
			AddChild(mDecButton);
			mDecButton.Listener += OnButtonEvent;

			// Inc button
			mIncButton.Name = "Inc";
			AddChild(mIncButton);
			mIncButton.Listener += OnButtonEvent;
			mIncButton.Visible = false;

			// Thumb button
			mThumbButton.Name = "Thumb";
			AddChild(mThumbButton);
			mThumbButton.Listener += OnButtonEvent;
		}

		/// <summary>
		/// Attribute names, looked up by index; GetAttributeName and GetAttrubuteCount rely on
		/// there being 15 entries.
		/// </summary>
		protected static readonly string[] mAttrNames = new string[]
		{
			"image",
			"border",
			"stretch_mode",
			"orientation",
			"range",
			"inc_image",
			"inc_image_cols",
			"inc_image_rows",
			"dec_image",
			"dec_image_cols",
			"dec_image_rows",
			"thumb_image",
			"thumb_image_cols",
			"thumb_image_rows",
			"auto_hide",
		};

		public string ImageId
		{
			get
			{
				return mImageId;
			}
			set
			{
				mImageId = value;
				// Copies the resource's image into the existing mImage instead of replacing the
				// object.
				mImage.Copy(ResourceManager.Singleton.GetImage(mImageId));
			}
		}

		/// <summary>
		/// Get/Set Image
		/// </summary>
		public Graphics.Image Image
		{
			get
			{
				return mImage;
			}
			set
			{
				mImage.Copy(value);
				Invalidate();
			}
		}

		/// <summary>
		/// Get/Set Border
		/// </summary>
		public RectIndent Border
		{
			get
			{
				return mBorder;
			}
			set
			{
				if (mBorder != value)
				{
					mBorder = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Get/Set StretchMode
		/// </summary>
		public ScrollBarStretchMode StretchMode
		{
			get
			{
				return mStretchMode;
			}
			set
			{
				if (mStretchMode != value)
				{
					mStretchMode = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Get/Set Orientation
		/// </summary>
		public ScrollBarOrientation Orientation
		{
			get
			{
				return mOrientation;
			}
			set
			{
				if (mOrientation != value)
				{
					mOrientation = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Setting goes through SetPos, so the value is clamped and the Change event is raised.
		/// </summary>
		public int ScrollPos
		{
			get
			{
				return mPos;
			}
			set
			{
				SetPos(value);
			}
		}

		/// <summary>
		/// Get/Set Value
		/// </summary>
		public float ScrollValue
		{
			get
			{
				return mValue;
			}
			set
			{
				SetValue(value);
			}
		}

		/// <summary>
		/// Get/Set MinValue
		/// </summary>
		public int MinScrollPos
		{
			get
			{
				return mMinPos;
			}
			set
			{
				SetRange(value, mMaxPos);
			}
		}

		/// <summary>
		/// Get/Set MaxValue
		/// </summary>
		public int MaxScrollPos
		{
			get
			{
				return mMaxPos;
			}
			set
			{
				SetRange(mMinPos, value);
			}
		}

		/// <summary>
		/// Get DecButton
		/// </summary>
		public ButtonWidget DecButton
		{
			get
			{
				return mDecButton;
			}
		}

		/// <summary>
		/// Get IncButton
		/// </summary>
		public ButtonWidget IncButton
		{
			get
			{
				return mIncButton;
			}
		}

		/// <summary>
		/// Get Button
		/// </summary>
		public ButtonWidget ThumbButton
		{
			get
			{
				return mThumbButton;
			}
		}

		public int ButtonDelay
		{
			get
			{
				return mButtonDelay;
			}
			set
			{
				mButtonDelay = value;
			}
		}

		public int ButtonSpeed
		{
			get
			{
				return mButtonSpeed;
			}
			set
			{
				mButtonSpeed = value;
			}
		}

		public int WheelSpeed
		{
			get
			{
				return mWheelSpeed;
			}
			set
			{
				mWheelSpeed = value;
			}
		}

		public bool AutoHide
		{
			get
			{
				return mAutoHide;
			}
			set
			{
				if (mAutoHide != value)
				{
					mAutoHide = value;
					// Re-running SetRange with the same bounds reapplies the show/hide rule for an
					// empty range under the new AutoHide setting.
					SetRange(mMinPos, mMaxPos);
				}
			}
		}

		/// <summary>
		/// Get/Set Listener
		/// </summary>
		public ScrollBarListener Listener
		{
			get
			{
				return mListener;
			}
			set
			{
				mListener = value;
			}
		}

		/// <summary>
		/// Widget type name
		/// </summary>
		/// <returns>string</returns>
		public override string GetTypeName()
		{
			return TypeName;
		}

		/// <summary>
		/// Copy
		/// </summary>
		public override Widget Copy(Widget theWidget)
		{
			// Position, range and listener keep this widget's own values; only the image, layout,
			// button and speed settings come from the source.
			base.Copy(theWidget);

			ScrollBarWidget theSource = theWidget as ScrollBarWidget;
			if (theSource != null)
			{
				mImageId = theSource.ImageId;
				Image = theSource.Image;
				mBorder = theSource.Border;
				mStretchMode = theSource.StretchMode;
				mOrientation = theSource.Orientation;
				DecButton.Copy(theSource.DecButton);
				IncButton.Copy(theSource.IncButton);
				ThumbButton.Copy(theSource.ThumbButton);
				mButtonDelay = theSource.ButtonDelay;
				mButtonSpeed = theSource.ButtonSpeed;
				mWheelSpeed = theSource.WheelSpeed;
				mAutoHide = theSource.AutoHide;
			}
			return this;
		}

		/// <summary>
		/// Reset
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			mImageId = string.Empty;
			mImage.Reset();
			mBorder = RectIndent.Empty;
			mStretchMode = ScrollBarStretchMode.bound;
			mOrientation = ScrollBarOrientation.east;
			mValue = 0.0f;
			mIncButton.Reset();
			mDecButton.Reset();
			mThumbButton.Reset();
			// Runs SetRange before mPos is zeroed; with min 0 and max 100 this also makes the bar
			// and thumb visible and enables both end buttons.
			SetRange(0, 100);
			mPos = 0;
			mWantFocus = true;

			mButtonDelay = 25;
			mButtonSpeed = 1;
			mWheelSpeed = 100;
			mAutoHide = false;

			mListener = null;
		}

		/// <summary>
		/// Clone
		/// </summary>
		public override Widget Clone()
		{
			// The new widget is exactly this type, so its constructor runs Reset before the copy.
			return (new ScrollBarWidget()).Copy(this);
		}

		/// <summary>
		/// UpdateState
		/// </summary>
		public override void OnUpdateState()
		{
			base.OnUpdateState();

			// Buttons go first, because UpdateIndicator measures the track from their sizes and
			// visibility.
			UpdateButtons();
			UpdateIndicator();
		}

		/// <summary>
		/// Update Sequence
		/// </summary>
		public override void OnUpdateSequence()
		{
			if (mImage.IsValid)
			{
				Geom2d.Rect theImageRect = WorldRect;
				// In without_button mode the track image leaves out the visible end buttons and
				// starts after the button at the leading edge. East example: Width 200 with both
				// buttons 20 wide gives an image 160 wide starting at X+20.
				if (mStretchMode == ScrollBarStretchMode.without_button)
				{
					switch (mOrientation)
					{
						case ScrollBarOrientation.east:
							theImageRect.Width -= _getButtonWidth(mDecButton) + _getButtonWidth(mIncButton);
							theImageRect.X += _getButtonWidth(mDecButton);
							break;
						case ScrollBarOrientation.north:
							theImageRect.Height -= _getButtonHeight(mDecButton) + _getButtonHeight(mIncButton);
							// In north orientation UpdateButtons places the increment button at
							// the top, so it is the one the image starts below.
							theImageRect.Y += _getButtonHeight(mIncButton);
							break;
						case ScrollBarOrientation.west:
							theImageRect.Width -= _getButtonWidth(mDecButton) + _getButtonWidth(mIncButton);
							theImageRect.X += _getButtonWidth(mIncButton);
							break;
						case ScrollBarOrientation.south:
							theImageRect.Height -= _getButtonHeight(mDecButton) + _getButtonHeight(mIncButton);
							theImageRect.Y += _getButtonHeight(mDecButton);
							break;
					}
				}

				Sequencer.PushImageFrame(mSequence, theImageRect, mImage, mImage.GetFrameRect(0), mBorder);
			}

			base.OnUpdateSequence();
		}

		/// <summary>
		/// Mouse Button Down
		/// </summary>
		public override void MouseButtonDown(KeyCode theKey, Vector thePos)
		{
			base.MouseButtonDown(theKey, thePos);

			if (mWorldEnabled)
			{
				// With no anchor, the click point becomes the thumb centre, so clicking the track
				// moves the thumb straight there.
				mAnchor.Set(0, 0);
				SetValue(CalculateValue(thePos));
			}
		}

		/// <summary>
		/// Mouse whell
		/// </summary>
		public override void MouseWheel(float theValue)
		{
			base.MouseWheel(theValue);

			if (mWorldEnabled)
			{
				switch (mOrientation)
				{
					case ScrollBarOrientation.east:
					case ScrollBarOrientation.south:
						// In east and south the wheel value is negated. East example: wheel 0.1
						// with speed 100 gives OffsetPos(-10).
						OffsetPos(-(int)(theValue * mWheelSpeed));
						break;

					case ScrollBarOrientation.north:
					case ScrollBarOrientation.west:
						OffsetPos((int)(theValue * mWheelSpeed));
						break;
				}
			}
		}

		/// <summary>
		/// Get attribute index
		/// </summary>
		/// <param name="theName">Attribute name</param>
		/// <returns>Attribute index</returns>
		public override int GetAttributeIndex(string theName)
		{
			// Names here come before the base class names; a name not found here is looked up in
			// the base class.
			for (int i = 0; i < mAttrNames.Length; i++)
			{
				if (mAttrNames[i] == theName)
				{
					return i;
				}
			}
			return base.GetAttributeIndex(theName);
		}

		/// <summary>
		/// Get attribute name
		/// </summary>
		/// <param name="theIndex">Attribute index</param>
		/// <returns>Attribute name</returns>
		public override string GetAttributeName(int theIndex)
		{
			if (theIndex >= 0 && theIndex < 15)
			{
				return mAttrNames[theIndex];
			}
			else
			{
				return base.GetAttributeName(theIndex);
			}
		}

		public override int GetAttrubuteCount()
		{
			return 15;
		}

		/// <summary>
		/// Set attribute
		/// </summary>
		public override bool SetAttribute(int theIndex, string theValue)
		{
			// The index is cast to ScrollBarWidgetAttributes; the begin case handles the image
			// attribute, and any value not matched here goes to the base class.
			ScrollBarWidgetAttributes theAttr = (ScrollBarWidgetAttributes)theIndex;
			switch (theAttr)
			{
				case ScrollBarWidgetAttributes.begin:
					ImageId = theValue;
					return true;
				case ScrollBarWidgetAttributes.border:
					mBorder = Common.Convert.ToRectIndent(theValue);
					return true;
				case ScrollBarWidgetAttributes.stretch_mode:
					// Enums are stored as their integer values, parsed with System.Convert, which
					// throws on text that is not a number.
					mStretchMode = (ScrollBarStretchMode)System.Convert.ToInt32(theValue);
					return true;
				case ScrollBarWidgetAttributes.orientation:
					mOrientation = (ScrollBarOrientation)System.Convert.ToInt32(theValue);
					return true;
				case ScrollBarWidgetAttributes.range:
					{
						// Range is written as "min;max"; with fewer than two parts the value is
						// ignored but still reported as handled.
						string[] theValues = theValue.Split(new char[] { ';' });
						if (theValues.Length >= 2)
						{
							SetRange(System.Convert.ToInt32(theValues[0]), System.Convert.ToInt32(theValues[1]));
						}
						return true;
					}
				case ScrollBarWidgetAttributes.dec_image:
					DecButton.ImageId = theValue;
					// An end button is shown only when it has an image, so an empty id also
					// removes its space from the track.
					DecButton.Visible = !string.IsNullOrEmpty(theValue);
					return true;
				case ScrollBarWidgetAttributes.dec_image_cols:
					DecButton.Image.Cols = System.Convert.ToUInt32(theValue);
					return true;
				case ScrollBarWidgetAttributes.dec_image_rows:
					DecButton.Image.Rows = System.Convert.ToUInt32(theValue);
					return true;
				case ScrollBarWidgetAttributes.inc_image:
					IncButton.ImageId = theValue;
					IncButton.Visible = !string.IsNullOrEmpty(theValue);
					return true;
				case ScrollBarWidgetAttributes.inc_image_cols:
					IncButton.Image.Cols = System.Convert.ToUInt32(theValue);
					return true;
				case ScrollBarWidgetAttributes.inc_image_rows:
					IncButton.Image.Rows = System.Convert.ToUInt32(theValue);
					return true;
				case ScrollBarWidgetAttributes.thumb_image:
					ThumbButton.ImageId = theValue;
					return true;
				case ScrollBarWidgetAttributes.thumb_image_cols:
					ThumbButton.Image.Cols = System.Convert.ToUInt32(theValue);
					return true;
				case ScrollBarWidgetAttributes.thumb_image_rows:
					ThumbButton.Image.Rows = System.Convert.ToUInt32(theValue);
					return true;
				case ScrollBarWidgetAttributes.auto_hide:
					// Any non-zero integer turns auto-hide on. The field is set directly, so
					// visibility is not recomputed until the next SetRange.
					mAutoHide = (System.Convert.ToInt32(theValue) == 0) ? false : true;
					return true;
			}
			return base.SetAttribute(theIndex, theValue);
		}

		/// <summary>
		/// Get attribute
		/// </summary>
		public override bool GetAttribute(int theIndex, ref string theValue)
		{
			ScrollBarWidgetAttributes theAttr = (ScrollBarWidgetAttributes)theIndex;
			switch (theAttr)
			{
				case ScrollBarWidgetAttributes.begin:
					theValue = mImageId;
					return true;
				case ScrollBarWidgetAttributes.border:
					theValue = Common.Convert.ToString(mBorder);
					return true;
				case ScrollBarWidgetAttributes.stretch_mode:
					theValue = ((int)mStretchMode).ToString();
					return true;
				case ScrollBarWidgetAttributes.orientation:
					theValue = ((int)mOrientation).ToString();
					return true;
				case ScrollBarWidgetAttributes.range:
					theValue = mMinPos.ToString() + ";" + mMaxPos.ToString();
					return true;
				case ScrollBarWidgetAttributes.dec_image:
					theValue = DecButton.ImageId;
					return true;
				case ScrollBarWidgetAttributes.dec_image_cols:
					theValue = DecButton.Image.Cols.ToString();
					return true;
				case ScrollBarWidgetAttributes.dec_image_rows:
					theValue = DecButton.Image.Rows.ToString();
					return true;
				case ScrollBarWidgetAttributes.inc_image:
					theValue = IncButton.ImageId;
					return true;
				case ScrollBarWidgetAttributes.inc_image_cols:
					theValue = IncButton.Image.Cols.ToString();
					return true;
				case ScrollBarWidgetAttributes.inc_image_rows:
					theValue = IncButton.Image.Rows.ToString();
					return true;
				case ScrollBarWidgetAttributes.thumb_image:
					theValue = ThumbButton.ImageId;
					return true;
				case ScrollBarWidgetAttributes.thumb_image_cols:
					theValue = ThumbButton.Image.Cols.ToString();
					return true;
				case ScrollBarWidgetAttributes.thumb_image_rows:
					theValue = ThumbButton.Image.Rows.ToString();
					return true;
				case ScrollBarWidgetAttributes.auto_hide:
					theValue = mAutoHide ? "1" : "0";
					return true;
			}
			return base.GetAttribute(theIndex, ref theValue);
		}

		public override bool IsDefaultAttribute(int _index)
		{
			// Defaults match what Reset sets; image cols and rows count as default when they are
			// 1.
			ScrollBarWidgetAttributes attr = (ScrollBarWidgetAttributes)_index;

			switch (attr)
			{
				case ScrollBarWidgetAttributes.begin:
					return mImageId == string.Empty;
				case ScrollBarWidgetAttributes.border:
					return mBorder.IsEmpty;
				case ScrollBarWidgetAttributes.stretch_mode:
					return mStretchMode == ScrollBarStretchMode.bound;
				case ScrollBarWidgetAttributes.orientation:
					return mOrientation == ScrollBarOrientation.east;
				case ScrollBarWidgetAttributes.range:
					return mMinPos == 0 && mMaxPos == 100;
				case ScrollBarWidgetAttributes.dec_image:
					return DecButton.ImageId == string.Empty;
				case ScrollBarWidgetAttributes.dec_image_cols:
					return DecButton.Image.Cols == 1;
				case ScrollBarWidgetAttributes.dec_image_rows:
					return DecButton.Image.Rows == 1;
				case ScrollBarWidgetAttributes.inc_image:
					return IncButton.ImageId == string.Empty;
				case ScrollBarWidgetAttributes.inc_image_cols:
					return IncButton.Image.Cols == 1;
				case ScrollBarWidgetAttributes.inc_image_rows:
					return IncButton.Image.Rows == 1;
				case ScrollBarWidgetAttributes.thumb_image:
					return ThumbButton.ImageId == string.Empty;
				case ScrollBarWidgetAttributes.thumb_image_cols:
					return ThumbButton.Image.Cols == 1;
				case ScrollBarWidgetAttributes.thumb_image_rows:
					return ThumbButton.Image.Rows == 1;
				case ScrollBarWidgetAttributes.auto_hide:
					return mAutoHide == false;
			}

			return base.IsDefaultAttribute(_index);
		}

		private void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			// Events from the child buttons are ignored while the widget is disabled.
			if (!mWorldEnabled)
			{
				return;
			}

			switch (theEvent)
			{
				case ButtonEvent.MouseDown:
					if (theButton == mThumbButton)
					{
						// For a thumb press the parameter is the mouse position. The anchor stores
						// its offset from the thumb centre, which CalculateValue later subtracts.
						Vector mousePos = (Vector)theParam;
						mAnchor.Set(mousePos.x - (theButton.Width >> 1), mousePos.y - (theButton.Height >> 1));
					}
					if (theButton == mIncButton || theButton == mDecButton)
					{
						SetPos(ScrollPos + ((theButton == mIncButton) ? mButtonSpeed : -mButtonSpeed));
						// The first step happens on press. With delay 25 the counter reaches 26 on
						// the 26th DownTick, and stepping repeats from the 27th DownTick on.
						mButtonTick = 0;
					}
					break;

				case ButtonEvent.DownTick:
					if (theButton == mIncButton || theButton == mDecButton)
					{
						if (mButtonTick > mButtonDelay)
						{
							SetPos(ScrollPos + ((theButton == mIncButton) ? mButtonSpeed : -mButtonSpeed));
						}
						else
						{
							mButtonTick++;
						}
					}
					break;

				case ButtonEvent.MouseDrag:
					// The thumb is recognised by the name given in the constructor, not by
					// reference.
					if (theButton.Name == "Thumb")
					{
						Vector thePosDelta = (Vector)theParam;
						// Here the parameter is a drag delta; adding it to the thumb's current
						// position gives the proposed thumb position.
						float theValue = CalculateValue(thePosDelta + theButton.Position);
						if (mValue != theValue)
						{
							SetValue(theValue);
							UpdateIndicator();
							// The thumb is repositioned at once, rather than waiting for the next
							// state update, so it follows the pointer while dragging.
							theButton.UpdateState();
							Manager.Singleton.InvalidateLayout();
						}
					}
					break;

				case ButtonEvent.MouseWheel:
					// A wheel event over a child button is handled the same way as MouseWheel on
					// the bar itself.
					switch (mOrientation)
					{
						case ScrollBarOrientation.east:
						case ScrollBarOrientation.south:
							OffsetPos(-(int)((float)theParam * mWheelSpeed));
							break;

						case ScrollBarOrientation.north:
						case ScrollBarOrientation.west:
							OffsetPos((int)((float)theParam * mWheelSpeed));
							break;
					}
					break;
			}
		}

		/// <summary>
		/// Set pos range
		/// </summary>
		public void SetRange(int theMinPos, int theMaxPos)
		{
			mMinPos = theMinPos;
			mMaxPos = theMaxPos;

			// Check ScrollPos
			if (mPos > mMaxPos)
			{
				SetPos(mMaxPos);
			}
			else if (mPos < mMinPos)
			{
				SetPos(mMinPos);
			}

			// Check Visible
			if (mMinPos == mMaxPos)
			{
				Visible = !mAutoHide;
				mThumbButton.Visible = !mAutoHide;
				mDecButton.Enabled = false;
				mIncButton.Enabled = false;
			}
			else
			{
				Visible = true;
				mThumbButton.Visible = true;
				mDecButton.Enabled = true;
				mIncButton.Enabled = true;
			}

			// mValue is recomputed from the possibly unchanged position, because the range it is
			// measured against has changed.
			UpdateValue();
			Invalidate();
		}

		/// <summary>
		/// Set Pos
		/// </summary>
		public void SetPos(int thePos)
		{
			// This compares the requested value before clamping. A request beyond the range
			// therefore still clamps and raises Change, even when the stored position ends up
			// unchanged.
			if (thePos == mPos)
			{
				return;
			}
			mPos = thePos;

			// Check
			mPos = Math.Min(mPos, mMaxPos);
			// Max is applied after Min, so if min exceeds max the position becomes min.
			mPos = Math.Max(mPos, mMinPos);

			UpdateValue();
			raiseScrollBarEvent(ScrollBarEvent.Change, mPos);
		}

		/// <summary>
		/// Offset Pos
		/// </summary>
		public void OffsetPos(int theValue)
		{
			SetPos(mPos + theValue);
		}

		/// <summary>
		/// Update indicator
		/// </summary>
		public void UpdateIndicator()
		{
			// Set thumb actual size
			mThumbButton.SetActualSize();

			switch (mOrientation)
			{
				case ScrollBarOrientation.east:
					// East example: Width 200, end buttons 20 each, thumb 30, value 0.5. The free
					// track is 130, 65 of it is used, and the centre x is 20+15+65=100, so the
					// thumb's left edge becomes 85.
					mIndicatorPosition.x = _getButtonWidth(mDecButton) + (mThumbButton.Width >> 1) + (int)((Width - _getButtonWidth(mDecButton) - _getButtonWidth(mIncButton) - mThumbButton.Width) * mValue);
					mIndicatorPosition.y = Height >> 1;
					break;

				case ScrollBarOrientation.north:
					mIndicatorPosition.x = Width >> 1;
					// North and west use 1 minus the value, so value 0 puts the thumb at the
					// bottom or right end.
					mIndicatorPosition.y = _getButtonHeight(mDecButton) + (mThumbButton.Height >> 1) + (int)((Height - _getButtonHeight(mDecButton) - _getButtonHeight(mIncButton) - mThumbButton.Height) * (1.0f - mValue));
					break;

				case ScrollBarOrientation.west:
					mIndicatorPosition.x = _getButtonWidth(mDecButton) + (mThumbButton.Width >> 1) + (int)((Width - _getButtonWidth(mDecButton) - _getButtonWidth(mDecButton) - mThumbButton.Width) * (1.0f - mValue));
					mIndicatorPosition.y = Height >> 1;
					break;

				case ScrollBarOrientation.south:
					mIndicatorPosition.x = Width >> 1;
					mIndicatorPosition.y = _getButtonHeight(mDecButton) + (mThumbButton.Height >> 1) + (int)((Height - _getButtonHeight(mDecButton) - _getButtonHeight(mIncButton) - mThumbButton.Height) * mValue);
					break;
			}

			mThumbButton.Position = mIndicatorPosition - new Vector(mThumbButton.Width >> 1, mThumbButton.Height >> 1);
		}

		public void UpdateButtons()
		{
			mDecButton.SetActualSize();
			mIncButton.SetActualSize();

			// Each end button sits at one end of the bar, centred across it. Decrement is at left
			// in east, bottom in north, right in west and top in south; increment is at the
			// opposite end.
			switch (mOrientation)
			{
				case ScrollBarOrientation.east:
					mDecButton.Position = new Vector(0, (Height - _getButtonHeight(mDecButton)) >> 1);
					mIncButton.Position = new Vector(Width - _getButtonWidth(mIncButton), (Height - _getButtonHeight(mIncButton)) >> 1);
					break;

				case ScrollBarOrientation.north:
					mDecButton.Position = new Vector((Width - _getButtonWidth(mDecButton)) >> 1, Height - _getButtonHeight(mDecButton));
					mIncButton.Position = new Vector((Width - _getButtonWidth(mIncButton)) >> 1, 0);
					break;

				case ScrollBarOrientation.west:
					mDecButton.Position = new Vector(Width - _getButtonWidth(mDecButton), (Height - _getButtonHeight(mDecButton)) >> 1);
					mIncButton.Position = new Vector(0, (Height - _getButtonHeight(mIncButton)) >> 1);
					break;

				case ScrollBarOrientation.south:
					mDecButton.Position = new Vector((Width - _getButtonWidth(mDecButton)) >> 1, 0);
					mIncButton.Position = new Vector((Width - _getButtonWidth(mIncButton)) >> 1, Height - _getButtonHeight(mIncButton));
					break;
			}
		}

		private int _getButtonWidth(ButtonWidget button)
		{
			// Hidden or missing buttons count as zero size, so the track stretches over them.
			return button == null || !button.Visible ? 0 : button.Width;
		}

		private int _getButtonHeight(ButtonWidget button)
		{
			return button == null || !button.Visible ? 0 : button.Height;
		}

		/// <summary>
		/// Inverse of UpdateIndicator: maps a local point, less the anchor, to a fraction of the
		/// free track, with 0.5 added for rounding. East example with the numbers above: x 100
		/// gives (100-15-20+0.5)/130, about 0.504. The result is clamped to 0–1.
		/// </summary>
		private float CalculateValue(Vector thePos)
		{
			float theValue = 0.0f;
			switch (mOrientation)
			{
				case ScrollBarOrientation.east:
					theValue = (thePos.x - mAnchor.x - (mThumbButton.Width >> 1) - _getButtonWidth(mDecButton) + 0.5f) / (Width - mThumbButton.Width - _getButtonWidth(mDecButton) - _getButtonWidth(mIncButton));
					break;
				case ScrollBarOrientation.north:
					theValue = (Height - thePos.y + mAnchor.y - (mThumbButton.Height >> 1) - _getButtonHeight(mIncButton) + 0.5f) / (Height - mThumbButton.Height - _getButtonHeight(mDecButton) - _getButtonHeight(mIncButton));
					break;
				case ScrollBarOrientation.west:
					theValue = (Width - thePos.x + mAnchor.x - (mThumbButton.Width >> 1) - _getButtonWidth(mIncButton) + 0.5f) / (Width - mThumbButton.Width - _getButtonWidth(mDecButton) - _getButtonWidth(mIncButton));
					break;
				case ScrollBarOrientation.south:
					theValue = (thePos.y - mAnchor.y - (mThumbButton.Height >> 1) - _getButtonHeight(mDecButton) + 0.5f) / (Height - mThumbButton.Height - _getButtonHeight(mDecButton) - _getButtonHeight(mIncButton));
					break;
			}

			theValue = Math.Min(theValue, 1.0f);
			theValue = Math.Max(theValue, 0.0f);

			return theValue;
		}

		/// <summary>
		/// set value
		/// </summary>
		protected void SetValue(float theValue)
		{
			mValue = Math.Min(theValue, 1.0f);
			mValue = Math.Max(mValue, 0.0f);
			// System.Convert rounds to the nearest integer, ties to even. Example: range 0–10 at
			// value 0.25 gives 2.5, which becomes 2.
			mPos = mMinPos + System.Convert.ToInt32((mMaxPos - mMinPos) * mValue);
			Invalidate();
			// Unlike SetPos, this raises Change even when the position is unchanged.
			raiseScrollBarEvent(ScrollBarEvent.Change, mPos);
		}

		protected void UpdateValue()
		{
			mValue = 0;
			if (mMaxPos != mMinPos)
			{
				// Example: range 10–30 with position 15 gives 0.25. An empty range gives 0.
				mValue = (float)(mPos - mMinPos) / (float)(mMaxPos - mMinPos);
			}
			mValue = Math.Min(mValue, 1.0f);
			mValue = Math.Max(mValue, 0.0f);
			Invalidate();
		}

		public void raiseScrollBarEvent(ScrollBarEvent scrollBarEvent, object eventParam)
		{
			// The form is notified before the listener.
			if (form != null)
			{
				form.OnScrollEvent(this, scrollBarEvent, eventParam);
			}
			if (Listener != null)
			{
				Listener(this, scrollBarEvent, eventParam);
			}
		}

		public void OnTouchScroll(Geom2d.Vector thePosDelta)
		{
			// The value change is the difference between where the centre and the shifted centre
			// map on the track, so the anchor cancels out. East example: a 130-pixel track and
			// delta x -13 add 0.1, capped where either point clamps.
			Vector center = new Vector(Width >> 1, Height >> 1);
			float valueDelta = CalculateValue(center - thePosDelta);
			float value = CalculateValue(center);
			value = mValue - value + valueDelta;
			SetValue(value);
		}
	};
}
