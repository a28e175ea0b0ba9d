/*
 * Fills the widget's clipped world rectangle with one solid color. The Color property invalidates
 * on change, and the single "color" attribute reads and writes the same field as a color string
 * through Common.Convert. White is both the reset value and the default.
 */
using System;
using Common;
using UnityEngine;
using Geom2d;
using Graphics;
namespace Gui
{
    #region class FillWidget:AnchorWidget
    /// <summary>
    /// FillWidget
    /// </summary>
    public class FillWidget : AnchorWidget
    {
        /// <summary>
        /// FillWidget
        /// </summary>
        public const string TypeName = "fill";
        /// <summary>
        /// Fill color: white after Reset, and treated as the default attribute value.
        /// </summary>
        protected Color            mColor = Color.white;    

        public FillWidget()
        {
            // Reset runs only for an exact FillWidget, not while a derived class is being
            // constructed.
            if( this.GetType() == typeof(FillWidget) )
            {
                Reset();
            }
        }
        public Color Color
        {
            get
            {
                return mColor;
            }
            set
            {
                mColor = value;
                Invalidate();
            }
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public override Widget Copy( Widget theWidget )
        {
            base.Copy( theWidget );
            FillWidget w = theWidget as FillWidget;
            if( w != null )
            {
                mColor = w.Color;
            }
            return this;
        }

        public override void Reset()
        {
            base.Reset();

            mColor = Color.white;
        }

        public override Widget Clone()
        {
            return new FillWidget().Copy( this );
        }


        public override void OnUpdateSequence()
        {
            // The fill is pushed before base.OnUpdateSequence adds its entries, and it uses the
            // clipping rectangle rather than the full world rectangle.
            Sequencer.PushFill( mSequence, WorldClippingRect, mColor );

            base.OnUpdateSequence();
        }

        /// <summary>
        /// A single name at index 0, which FillWidgetAttributes.begin stands for.
        /// </summary>
        protected static readonly string[] mAttrNames = new string[]{ "color" };
        public override int GetAttributeIndex( string theName )
        {
            for( int i = 0; i < mAttrNames.Length; i++ )
            {
                if( mAttrNames[i] == theName )
                {
                    return i;
                }
            }
            return base.GetAttributeIndex( theName );
        }
        public override string GetAttributeName( int theIndex )
        {
            if( theIndex >= (int)FillWidgetAttributes.begin &&
                theIndex < (int)FillWidgetAttributes.end )
            {
                return mAttrNames[ (int)theIndex ];
            }
            return base.GetAttributeName( theIndex );
        }
        public override int GetAttrubuteCount()
        {
            return (int)FillWidgetAttributes.end;
        }

        /// <summary>
        /// Typed overload that forwards the enum value as its integer index.
        /// </summary>
        public bool SetAttribute( FillWidgetAttributes attribute, string value )
        {
            return SetAttribute( (int)attribute, value );
        }

        public override bool SetAttribute( int theIndex, string theValue )
        {
            FillWidgetAttributes anAttr = (FillWidgetAttributes)theIndex;
            switch( anAttr )
            {
            case FillWidgetAttributes.begin:
                // Assigns the field directly rather than through the Color property.
                mColor = Common.Convert.ToColor( theValue );
                return true;
            }
            return base.SetAttribute( theIndex, theValue );
        }
        public override bool GetAttribute( int theIndex, ref string theValue )
        {
            FillWidgetAttributes anAttr = (FillWidgetAttributes)theIndex;
            switch( anAttr )
            {
            case FillWidgetAttributes.begin:
                theValue = Common.Convert.ToString( mColor );
                return true;
            }
            return base.GetAttribute( theIndex, ref theValue );
        }
        public override bool IsDefaultAttribute( int _index )
        {
            FillWidgetAttributes anAttr = (FillWidgetAttributes)_index;
            switch( anAttr )
            {
            case FillWidgetAttributes.begin:
                return mColor == Color.white;
            }
            return base.IsDefaultAttribute( _index );
        }
    }
    #endregion
}
