/*
 * Draws one frame of an image across the widget's world rectangle and then draws its children. The
 * image is looked up by id through the resource manager and copied into the widget's own
 * Graphics.Image. OnUpdateState turns the chosen frame into a source rectangle, and
 * OnUpdateSequence pushes that rectangle. Setters that change what is drawn call Invalidate so the
 * state and draw steps run again. Attributes extend the anchor widget's list with image id, rows,
 * cols and frame.
 */
using UnityEngine;

using System;

using Common;
using Geom2d;

namespace Gui 
{
	/// <summary>
	/// Widget for draw custom image.
	/// </summary>
	public class ImageWidget: AnchorWidget
	{
		public const string TypeName = "image";

		protected string mImageId = string.Empty;
		protected Graphics.Image mImage = new Graphics.Image();
		protected uint mFrame = 0;
		protected Geom2d.Rect mImageRect = Geom2d.Rect.Empty; 
	
		//____________________________________________________________ construct/destruct

		public ImageWidget() : base()
		{
			// Only the exact type resets here; a subclass does the same in its own constructor,
			// and base.Reset chaining covers the rest.
			if(GetType() == typeof(ImageWidget))
			{
				Reset();
			}
		} // !ImageWidget 
		
		public ImageWidget(string imageId) : this()
		{
			ImageId = imageId;
			// Sizes the widget to frame 0 of the image that was just loaded.
			SetActualSize();
		}

        //_________________________________________________________________________ props

        protected static readonly string[] mAttrNames = new string[] { "image", "image_rows", "image_cols", "image_frame" };

		public string ImageId
		{
			get { return mImageId; }
			set 
			{
				mImageId = value; 
				// mImage stays the same object and the looked-up image is copied into it, so a
				// reference obtained from Image keeps pointing at this widget's image.
				mImage.Copy(ResourceManager.Singleton.GetImage(mImageId));
				Invalidate();
			}
		}

		public Graphics.Image Image
		{
			get { return mImage; }
			set { mImage.Copy(value); Invalidate(); }
		}

		public Geom2d.Rect ImageRect
		{
			get { return mImageRect; }
			// Invalidates only on a real change, so assigning the same rectangle again costs
			// nothing.
			set { if (mImageRect != value) { mImageRect = value; Invalidate(); } }
		}

		public uint ImageFrame 
		{
			get {return mFrame; }
			set { if (mFrame != value) { mFrame = value; Invalidate(); } }
		}

        //______________________________________________________________________ Widget

		// Return widget type in string version.
		public override string GetTypeName() 
		{
			return TypeName;
		}

		public override Widget Copy(Widget theWidget)
		{
			base.Copy(theWidget);
			ImageWidget aWidget = theWidget as ImageWidget;
			if (aWidget != null)
			{
				// The id is assigned to the field directly, not through the setter, so no resource
				// lookup happens; the image content is copied from the source instead.
				mImageId = aWidget.ImageId;
				mImage.Copy(aWidget.Image);
				mFrame = aWidget.mFrame;
				mImageRect = aWidget.mImageRect;
			}
			return this;
		} // !Copy

		public override void Reset()
		{
			base.Reset();
			mImageId = string.Empty;
			mImage.Reset();
			mImageRect = Geom2d.Rect.Empty;
			mFrame = 0;
		} // !Reset

		public override Geom2d.Size GetActualSize()
		{
			// Uses frame 0's size no matter which frame is shown; an invalid image falls back to
			// the base size.
			if (!mImage.IsValid) return base.GetActualSize();
			else return mImage.GetFrameRect(0).Size;
		} // !GetActualSize

        //_____________________________________________________________________________ core

		public override Widget Clone()
		{
			return new ImageWidget().Copy(this);
		}

		//______________________________________________________________________ Draw tree

		public override void OnUpdateState()
		{
			base.OnUpdateState();
			// A frame of uint.MaxValue leaves mImageRect alone, so a rectangle set through
			// ImageRect is drawn as is. Any other frame overwrites it on every state update: for
			// example, ImageFrame = 3 makes mImageRect equal GetFrameRect(3).
			if (mImage.IsValid && mFrame != uint.MaxValue)
				mImageRect = mImage.GetFrameRect(mFrame);
		} 

		/// <summary>
		/// The image is pushed before base.OnUpdateSequence, so the children's draw commands follow
		/// it in the sequence.
		/// </summary>
		public override void OnUpdateSequence()
		{
			// draw image
			if (mImage.IsValid)
				Graphics.Sequencer.PushImage(mSequence, WorldRect, mImage, mImageRect);

			// draw child
			base.OnUpdateSequence();
		} 

		//_________________________________________________________________ Attributes

        public override int GetAttributeIndex(string theName) // ~ImageWidget
        {
            // "image" maps to AnchorWidgetAttributes.end and "image_frame" to
            // AnchorWidgetAttributes.end + 3; unknown names go to the base.
            for (int i = 0; i < mAttrNames.Length; ++i)
                if (mAttrNames[i] == theName) return i + (int)AnchorWidgetAttributes.end;

            return base.GetAttributeIndex(theName);
        } // !GetAttributeIndex

        public override string GetAttributeName(int theIndex)
        {
            if (theIndex >= (int)AnchorWidgetAttributes.end && theIndex < (int)ImageWidgetAttributes.end)
                return mAttrNames[theIndex - (int)AnchorWidgetAttributes.end];

            return base.GetAttributeName(theIndex);
        }

        public override int GetAttrubuteCount()
        {
            return (int)ImageWidgetAttributes.end;
        }

		public override bool SetAttribute(int theIndex, string theValue)  // ~ImageWidget
		{
			ImageWidgetAttributes index = (ImageWidgetAttributes)theIndex;
			switch (index)
			{
				case ImageWidgetAttributes.begin:
					// Goes through the setter so the resource lookup and Invalidate both happen.
					ImageId = theValue;
					return true;
				case ImageWidgetAttributes.image_rows:
					// Rows, cols and frame are written straight into fields without Invalidate.
					// Convert.ToUInt32 throws on negative or non-numeric text.
					mImage.Rows = System.Convert.ToUInt32(theValue);
					return true;
				case ImageWidgetAttributes.image_cols:
					mImage.Cols = System.Convert.ToUInt32(theValue);
					return true;
				case ImageWidgetAttributes.image_frame:
					mFrame = System.Convert.ToUInt32(theValue);
					return true;
			}
			return base.SetAttribute(theIndex, theValue);
		} // !SetAttribute

		public override bool GetAttribute(int theIndex, ref string theValue) // ~ImageWidget
		{
			ImageWidgetAttributes index = (ImageWidgetAttributes)theIndex;
			switch (index)
			{
				case ImageWidgetAttributes.begin:
					theValue = mImageId;
					return true;
				case ImageWidgetAttributes.image_rows:
					theValue = mImage.Rows.ToString();
					return true;
				case ImageWidgetAttributes.image_cols:
					theValue = mImage.Cols.ToString();
					return true;
				case ImageWidgetAttributes.image_frame:
					theValue = mFrame.ToString();
					return true;
			}
			return base.GetAttribute(theIndex, ref theValue);
		} // !GetAttribute

		public override bool IsDefaultAttribute(int _index) // ~ImageWidget
		{
			ImageWidgetAttributes index = (ImageWidgetAttributes)_index;
			switch (index)
			{
				case ImageWidgetAttributes.begin:
					// Defaults are an empty id, a 1 by 1 grid and frame 0.
					return mImageId == string.Empty;
				case ImageWidgetAttributes.image_rows:
					return mImage.Rows == 1;
				case ImageWidgetAttributes.image_cols:
					return mImage.Cols == 1;
				case ImageWidgetAttributes.image_frame:
					return mFrame == 0;
				default:
					return base.IsDefaultAttribute(_index);
			}
		} // ~ImageWidget 
	
	} // !ImageWidget 
} // !Gui
