/*
 * Draws the widget's image as a frame with border insets, building on ImageWidget's image fields.
 * OnUpdateSequence pushes the frame only when the image is valid. The "border" attribute extends
 * ImageWidget's attribute list by being numbered after ImageWidgetAttributes.end.
 */
using System;
using Common;
using Geom2d;

using Graphics;
using UnityEngine;
namespace Gui
{
    #region class 
    public class FrameWidget : ImageWidget
    {
        public const string TypeName = "frame";
        /// <summary>
        /// Border insets passed to PushImageFrame; they are all zeros after Reset and count as
        /// default when empty.
        /// </summary>
        protected RectIndent mBorder;

        public FrameWidget()
        {
            if( this.GetType() == typeof(FrameWidget) )
            {
                Reset();
            }
        }
        public RectIndent Border
        {
            get
            {
                return mBorder;
            }
            set
            {
                // Invalidates only when the value actually changes.
                if( mBorder != value )
                {
                    mBorder = value;

                    Invalidate();
                }
            }
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public override Widget Copy( Widget theWidget )
        {
            base.Copy( theWidget );
            FrameWidget w = theWidget as FrameWidget;
            if( w != null )
            {
                mBorder = w.Border;
            }
            return this;
        }

        public override void Reset()
        {
            base.Reset();

            mBorder.Set( 0, 0, 0, 0 );
        }

        public override Widget Clone()
        {
            return new FrameWidget().Copy( this );
        }


        public override void OnUpdateSequence()
        {
            // Nothing is pushed for an invalid image.
            if( mImage.IsValid )
            {
                Sequencer.PushImageFrame( mSequence, WorldRect, mImage, mImageRect, mBorder );
            }
        }

        protected static readonly string[] mAttrNames = new string[]{ "border" };
        public override int GetAttributeIndex( string theName )
        {
            for( int i = 0; i < mAttrNames.Length; i++ )
            {
                if( mAttrNames[i] == theName )
                {
                    // Frame attributes are numbered after the image ones, so "border" gets
                    // ImageWidgetAttributes.end plus 0 and the base keeps its own indices.
                    return i + (int)ImageWidgetAttributes.end;
                }
            }
            return base.GetAttributeIndex( theName );
        }
        public override string GetAttributeName( int theIndex )
        {
            if( theIndex >= (int)FrameWidgetAttributes.begin &&
                theIndex < (int)FrameWidgetAttributes.end )
            {
                // The reverse offset turns the global index back into a position in mAttrNames.
                return mAttrNames[ (int)theIndex - (int)ImageWidgetAttributes.end ];
            }
            return base.GetAttributeName( theIndex );
        }
        public override int GetAttrubuteCount()
        {
            // Total count, including all inherited image attributes.
            return (int)FrameWidgetAttributes.end;
        }
        public override bool SetAttribute( int theIndex, string theValue )
        {
            FrameWidgetAttributes anAttr = (FrameWidgetAttributes)theIndex;
            switch( anAttr )
            {
            case FrameWidgetAttributes.begin:
                mBorder = Common.Convert.ToRectIndent( theValue );
                return true;
            }
            return base.SetAttribute( theIndex, theValue );
        }
        public override bool GetAttribute( int theIndex, ref string theValue )
        {
            FrameWidgetAttributes anAttr = (FrameWidgetAttributes)theIndex;
            switch( anAttr )
            {
            case FrameWidgetAttributes.begin:
                theValue = Common.Convert.ToString( mBorder );
                return true;
            }
            return base.GetAttribute( theIndex, ref theValue );
        }
        public override bool IsDefaultAttribute( int _index )
        {
            FrameWidgetAttributes anAttr = (FrameWidgetAttributes)_index;
            switch( anAttr )
            {
            case FrameWidgetAttributes.begin:
                return mBorder.IsEmpty;
            }
            return base.IsDefaultAttribute( _index );
        }
    }
    #endregion
}
