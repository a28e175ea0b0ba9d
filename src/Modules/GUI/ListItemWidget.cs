/*
 * A rich-text list item that draws a state-dependent frame of a background image behind its text
 * and forwards mouse input to one listener delegate. OnUpdateState derives its visual state from
 * the enabled, selected and hover flags. The state's numeric value picks the image frame drawn
 * with the border indent, falling back to frame 0 when that frame is empty. Changes to selection,
 * border or image, and mouse enter or leave, call Invalidate so the state is recomputed. Sizing
 * grows the text size to at least the image's first frame.
 */
using UnityEngine;

using System.Collections.Generic;
using System;

using Common;
using Geom2d;

namespace Gui 
{
	/// <summary>
	/// List item.
	/// </summary>
	public class ListItemWidget : RichTextWidget
	{
		public const string TypeName = "list_item";

		protected string mImageId = string.Empty;
		protected Graphics.Image mImage = new Graphics.Image();
		
		/// <summary>
		/// Set by the owner of the list; it outranks hover when the state is chosen.
		/// </summary>
		protected bool mSelected = false;
		
		/// <summary>
		/// Indent passed together with the image to PushImageFrame.
		/// </summary>
		protected RectIndent mBorder = RectIndent.Empty;
		
		/// <summary>
		/// State from the last OnUpdateState, read by OnUpdateSequence to choose the frame.
		/// </summary>
		protected ListItemState mState = ListItemState.Normal;
		/// <summary>
		/// When null, no input events are reported.
		/// </summary>
		protected ListItemListener mListener = null;	

	
		//________________________________________________________________ construct/destruct

		public ListItemWidget() : base()
		{
			// Only the exact type resets here; subclasses reset through their own constructors.
			if(GetType() == typeof(ListItemWidget))
			{
				Reset();
			}
		} // !ListItemWidget

        //_________________________________________________________________________ props

        protected static readonly string[] mAttrNames = new string[] { "image", "image_rows", "image_cols", "border" };

		public string ImageId
		{
			get { return mImageId; }
			set 
			{
				mImageId = value; 
				mImage.Copy(Gui.ResourceManager.Singleton.GetImage(mImageId));
				Invalidate();
			}
		}		
		
		public Graphics.Image Image
		{
			get { return mImage; }
			set { mImage.Copy(value); Invalidate(); }
		}
		
		public bool Selected
		{
			get { return mSelected; }
			// Invalidates only when the value changes, so the state and frame are recomputed just
			// once.
			set { if(mSelected != value) { mSelected = value; Invalidate();} }
		}
		
		public RectIndent Border
		{
			get { return mBorder; }
			set { if (mBorder != value) { mBorder = value; Invalidate(); } }
		}
		
		public ListItemListener Listener
		{
			get { return mListener; }
			set { mListener = value; }
		}

        //____________________________________________________________________ Widget

		// Return widget type in string version.
		public override string GetTypeName() 
		{
			return TypeName;
		}

		public override Widget Copy(Widget theWidget)
		{
			base.Copy(theWidget);
			ListItemWidget aWidget = theWidget as ListItemWidget;
			if (aWidget != null)
			{
				// The base copy handles the text. The id is set directly with no lookup, and
				// selection, state and listener are not taken from the source.
				mImageId = aWidget.ImageId;
				mImage.Copy(aWidget.Image);
				TextHorzAlign = aWidget.TextHorzAlign;
				TextVertAlign = aWidget.TextVertAlign;

				mBorder = aWidget.Border;
			}
			return this;
		} // !Copy

		public override void Reset()
		{
			base.Reset();
			mImageId = string.Empty;
			mImage.Reset();
			// List items default to text centered on both axes.
			TextHorzAlign = Graphics.HorzAlign.center;
			TextVertAlign = Graphics.VertAlign.center;
			mState = ListItemState.Normal;
			mBorder = RectIndent.Empty;
			mListener = null;
			mSelected = false;
		}

		public override Geom2d.Size GetActualSize()
		{
			// Brings the state up to date before measuring, so the text layout used below is
			// current.
			UpdateState();
			
			// The text is measured at the widget's current width.
			Geom2d.Size aResult = base.GetActualSize(Width);
			
			// Each dimension grows on its own. For example, text of 120x18 and a frame of 64x32
			// give 120x32.
			if(mImage.IsValid)
			{
                Geom2d.Rect aTmpRect = mImage.GetFrameRect(0);
				if (aTmpRect.Width > aResult.width)
					aResult.width = aTmpRect.Width;

				if (aTmpRect.Height > aResult.height)
					aResult.height = aTmpRect.Height;
			}

			return aResult;
		} // !GetActualSize
		
        //_________________________________________________________________________ core

		public override Widget Clone()
		{
			return new ListItemWidget().Copy(this);
		}

		//________________________________________________________________ Draw tree

		public override void OnUpdateState()
		{
			// The base runs first, then the state is derived from the flags as they stand now.
			base.OnUpdateState();
			mState = GetState();
		} // !OnUpdateState		

		public override void OnUpdateSequence()
		{
			// draw image
			if (mImage.IsValid)
				Graphics.Sequencer.PushImageFrame(mSequence, WorldRect, mImage, GetStateRect(mState), mBorder);

			// draw child
			base.OnUpdateSequence();
		} // !OnUpdateSequence

		//________________________________________________________________ Handle event

		public override void MouseMove(Geom2d.Vector thePos)
		{
			base.MouseMove(thePos);
			// Move and drag are reported even while disabled; only the button events below check
			// mWorldEnabled.
			if (mListener != null)
				mListener(this, ListItemEvent.MouseMove, thePos);
		} // !MouseMove
		
		public override void MouseDrag(Geom2d.Vector thePos)
		{
			base.MouseDrag(thePos);
			if (mListener != null)
				mListener(this, ListItemEvent.MouseDrag, thePos);
		} // !MouseDrag

		public override void MouseEnter()
		{
			base.MouseEnter();
			// Invalidate makes the hover-dependent state, and with it the drawn frame, be
			// recomputed.
			Invalidate();
			if (mListener != null)
				mListener(this, ListItemEvent.MouseEnter, null);
		} // !MouseEnter
		
		public override void MouseLeave()
		{
			base.MouseLeave();
			Invalidate();

			if (mListener != null)
				mListener(this, ListItemEvent.MouseLeave, null);
		} // !MouseLeave

		public override void MouseButtonDown(UnityEngine.KeyCode theKey, Geom2d.Vector thePos)
		{
			base.MouseButtonDown(theKey, thePos);
			// Button events reach the listener only while the item is enabled in the world.
			if (mWorldEnabled && mListener != null)
				mListener(this, ListItemEvent.MouseDown, thePos);
		} // !MouseButtonDown
		
		public override void MouseButtonUp(UnityEngine.KeyCode theKey, Geom2d.Vector thePos)
		{
			base.MouseButtonUp(theKey, thePos);
			if (mWorldEnabled && mListener != null)
				mListener(this, ListItemEvent.MouseUp, thePos);
		} // !MouseButtonUp
		
		public override void MouseButtonClick(UnityEngine.KeyCode theKey, Geom2d.Vector thePos, int theClickCount)
		{
			base.MouseButtonClick(theKey, thePos, theClickCount);
			// For clicks the parameter is the click count, not the position.
			if (mWorldEnabled && mListener != null)
				mListener(this, ListItemEvent.MouseClick, theClickCount);
		} // !MouseButtonClick
		
		//_____________________________________________________________________ Attributes

        public override int GetAttributeIndex(string theName) // ~ListItemWidget
        {
            // Names map from RichTextWidgetAttributes.end onward, so "border" becomes
            // RichTextWidgetAttributes.end + 3.
            for (int i = 0; i < mAttrNames.Length; ++i)
                if (mAttrNames[i] == theName) return i + (int)RichTextWidgetAttributes.end;

            return base.GetAttributeIndex(theName);
        }

        public override string GetAttributeName(int theIndex)
        {
            if (theIndex >= (int)RichTextWidgetAttributes.end && theIndex < (int)ListItemWidgetAttributes.end)
                return mAttrNames[theIndex - (int)RichTextWidgetAttributes.end];

            return base.GetAttributeName(theIndex);
        }

        public override int GetAttrubuteCount()
        {
            return (int)ListItemWidgetAttributes.end;
        }

        public override bool SetAttribute(int theIndex, string theValue)  // ~ListItemWidget
        {
            ListItemWidgetAttributes index = (ListItemWidgetAttributes)theIndex;
            switch (index)
            {
                case ListItemWidgetAttributes.begin:
                    // Uses the setter so the image is looked up and the widget invalidated.
                    ImageId = theValue;
                    return true;
                case ListItemWidgetAttributes.image_rows:
                    mImage.Rows = System.Convert.ToUInt32(theValue);
                    return true;
                case ListItemWidgetAttributes.image_cols:
                    mImage.Cols = System.Convert.ToUInt32(theValue);
                    return true;
                case ListItemWidgetAttributes.border:
                    // Rows, cols and border are written without Invalidate. Convert.ToUInt32
                    // throws on negative or non-numeric text.
                    mBorder = Common.Convert.ToRectIndent(theValue);
                    return true;
            }
            return base.SetAttribute(theIndex, theValue);
        } // ~ListItemWidget

        public override bool GetAttribute(int theIndex, ref string theValue) // ~ListItemWidget
        {
            ListItemWidgetAttributes index = (ListItemWidgetAttributes)theIndex;
            switch (index)
            {
                case ListItemWidgetAttributes.begin:
                    theValue = mImageId;
                    return true;
                case ListItemWidgetAttributes.image_rows:
                    theValue = mImage.Rows.ToString();
                    return true;
                case ListItemWidgetAttributes.image_cols:
                    theValue = mImage.Cols.ToString();
                    return true;
                case ListItemWidgetAttributes.border:
                    theValue = Common.Convert.ToString(mBorder);
                    return true;
            }
            return base.GetAttribute(theIndex, ref theValue);
        } // ~ListItemWidget

        public override bool IsDefaultAttribute(int _index) // ~ListItemWidget
        {
            ListItemWidgetAttributes index = (ListItemWidgetAttributes)_index;
            switch (index)
            {
                case ListItemWidgetAttributes.begin:
                    return mImageId == string.Empty;
                case ListItemWidgetAttributes.image_rows:
                    return mImage.Rows == 1;
                case ListItemWidgetAttributes.image_cols:
                    return mImage.Cols == 1;
                case ListItemWidgetAttributes.border:
                    // An empty indent counts as the default.
                    return mBorder.IsEmpty;
                default:
                    return base.IsDefaultAttribute(_index);
            }
        } // ~ListItemWidget 
		
		//_____________________________________________________________ utils
		
		protected ListItemState GetState()
		{
			// Checks run in priority order, so an item that is both disabled and selected reports
			// Disable, and a selected item under the mouse reports Selected.
			if(!mWorldEnabled)
				return ListItemState.Disable;

			if(mSelected)
				return ListItemState.Selected;

			if(mIsMouseOver)
				return ListItemState.Active;

			return ListItemState.Normal;
		}
		
		private Geom2d.Rect GetStateRect(ListItemState theState)
		{
            // The state's numeric value is used as the frame index. If that frame has zero width
            // or height, frame 0 is drawn instead.
            Geom2d.Rect aFrame = mImage.GetFrameRect((uint)theState);
			if(aFrame.Width == 0 || aFrame.Height == 0)
			{
				return mImage.GetFrameRect(0);
			}

			return aFrame;
		}
    } // !ListItemWidget 
} // !Gui
