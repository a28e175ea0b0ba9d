/*
 * Draws one frame of the widget's image inside its world rectangle, placed by a horizontal and a
 * vertical alignment rather than by the plain image draw of the base class. The two alignments
 * live in fields that Copy, Reset and the attribute methods all read and write, so a clone or a
 * widget loaded from attributes keeps its placement. Attribute names extend the image widget's
 * list: indices from ImageWidgetAttributes.end up to IconWidgetAttributes.end belong to this
 * class, and any other index is passed down to the base.
 */
using UnityEngine;

using System;

using Common;
using Geom2d;

namespace Gui
{
    /// <summary>
    /// Image with free horizontal and vertical align.
    /// </summary>
    public class IconWidget : ImageWidget
    {
        public const string TypeName = "icon";

        /// <summary>
        /// These initializers only hold until Reset runs; Reset, which the constructor calls for
        /// this exact type, sets left and center.
        /// </summary>
        protected Graphics.HorzAlign mHorzAlign = Graphics.HorzAlign.left;
        protected Graphics.VertAlign mVertAlign = Graphics.VertAlign.top;

        //___________________________________________________________ construct/destruct

        public IconWidget() : base()
        {
            // Reset runs only when this is the exact type, leaving a subclass to reset itself;
            // because every Reset chains through base.Reset, the whole hierarchy is then reset
            // once.
            if(GetType() == typeof(IconWidget))
                Reset();
        }

        //_________________________________________________________________________ props

        protected static readonly string[] mAttrNames = new string[] { "horz_align", "vert_align" };

        public Graphics.HorzAlign HorzAlign
        {
            get { return mHorzAlign; }
            set { mHorzAlign = value; }
        }

        public Graphics.VertAlign VertAlign
        {
            get { return mVertAlign; }
            set { mVertAlign = value; }
        }

        //______________________________________________________________________ Widget

        /// <summary>
        /// Return widget type in string version.
        /// </summary>
        public override string GetTypeName()
        {
            return TypeName;
        }

        public override Widget Copy(Widget theWidget)
        {
            // The base copy brings over image id, image, frame and rectangle. The alignments are
            // taken only when the source is an IconWidget; any other source leaves them unchanged.
            base.Copy(theWidget);
            IconWidget aWidget = theWidget as IconWidget;
            if (aWidget != null)
            {
                mHorzAlign = aWidget.HorzAlign;
                mVertAlign = aWidget.VertAlign;
            }
            return this;
        }

        public override void Reset()
        {
            base.Reset();
            mHorzAlign = Graphics.HorzAlign.left;
            // Center here matches what IsDefaultAttribute treats as the default vertical
            // alignment.
            mVertAlign = Graphics.VertAlign.center;
        }

        //_________________________________________________________________________ core

        public override Widget Clone()
        {
            // A fresh instance is reset by its constructor, then Copy overwrites it with this
            // widget's values.
            return new IconWidget().Copy(this);
        }


        //___________________________________________________________________ draw tree

        public override void OnUpdateSequence()
        {
            if (mImage != null && mImage.IsValid)
            {
                // Uses GetFrameRect(mFrame) directly rather than the mImageRect cached by the
                // base, and hands both alignments to the sequencer so it positions the frame
                // within WorldRect.
                Graphics.Sequencer.PushAlignImage(mSequence, WorldRect, mImage, mImage.GetFrameRect(mFrame), mHorzAlign, mVertAlign);
            }
        }

        //_________________________________________________________________ Attributes

        public override int GetAttributeIndex(string theName) // ~IconWidget
        {
            // Each name maps to its position plus ImageWidgetAttributes.end, so "vert_align"
            // becomes ImageWidgetAttributes.end + 1; names not found here are looked up by the
            // base.
            for (int i = 0; i < mAttrNames.Length; ++i)
                if (mAttrNames[i] == theName) return i + (int)ImageWidgetAttributes.end;

            return base.GetAttributeIndex(theName);
        } // !IconWidget

        public override string GetAttributeName(int theIndex)
        {
            // Reverse of GetAttributeIndex for the range this class owns; lower indices go to the
            // base.
            if (theIndex >= (int)ImageWidgetAttributes.end && theIndex < (int)IconWidgetAttributes.end)
                return mAttrNames[theIndex - (int)ImageWidgetAttributes.end];

            return base.GetAttributeName(theIndex);
        }

        public override int GetAttrubuteCount()
        {
            // The count includes every inherited attribute, because indices continue on from the
            // base enums.
            return (int)IconWidgetAttributes.end;
        }

        public override bool SetAttribute(int theIndex, string theValue)  // ~IconWidget
        {
            IconWidgetAttributes index = (IconWidgetAttributes)theIndex;
            switch (index)
            {
                case IconWidgetAttributes.begin:
                    // Alignments are stored as integer text. Convert.ToInt32 throws
                    // FormatException on non-numeric text, and the enum cast does not check that
                    // the number is a defined member.
                    mHorzAlign = (Graphics.HorzAlign)System.Convert.ToInt32(theValue);
                    return true;
                case IconWidgetAttributes.vert_align:
                    mVertAlign = (Graphics.VertAlign)System.Convert.ToInt32(theValue);
                    return true;
            }
            return base.SetAttribute(theIndex, theValue);
        } // ~IconWidget

        public override bool GetAttribute(int theIndex, ref string theValue) // ~IconWidget
        {
            IconWidgetAttributes index = (IconWidgetAttributes)theIndex;
            switch (index)
            {
                case IconWidgetAttributes.begin:
                    // Written as the integer value, the same form SetAttribute parses back.
                    theValue = System.Convert.ToInt32(mHorzAlign).ToString();
                    return true;
                case IconWidgetAttributes.vert_align:
                    theValue = System.Convert.ToInt32(mVertAlign).ToString();
                    return true;
            }
            return base.GetAttribute(theIndex, ref theValue);
        } // ~IconWidget

        public override bool IsDefaultAttribute(int _index) // ~IconWidget
        {
            IconWidgetAttributes index = (IconWidgetAttributes)_index;
            switch (index)
            {
                case IconWidgetAttributes.begin:
                    // Defaults match the values Reset assigns, left and center.
                    return mHorzAlign == Graphics.HorzAlign.left;
                case IconWidgetAttributes.vert_align:
                    return mVertAlign == Graphics.VertAlign.center;
                default:
                    return base.IsDefaultAttribute(_index);
            }
        } // ~IconWidget

    }
    //!IconWidget

} //!Gui
