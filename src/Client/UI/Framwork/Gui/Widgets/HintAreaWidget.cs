/*
 * Reports mouse activity over a widget area. Entering, leaving, button down, button up and click
 * are each forwarded by raiseHintAreaEvent, first to the owning form and then to the listener. The
 * key, position and click count travel as loose object parameters. The widget also holds tooltip
 * data whose text id is its single "tooltip" attribute.
 */
using UnityEngine;
using System;
using Geom2d;
using Graphics;

namespace Gui
{
    public class HintAreaWidget : AnchorWidget, IToolTipOwner
    {
        public const string TypeName = "hint_area";
        protected HintAreaListener mListener = null;
        /// <summary>
        /// Tooltip data that Reset leaves as is; only its TextId is set through attributes.
        /// </summary>
        protected ToolTipData mToolTip = new ToolTipData();

        public ToolTipData ToolTip
        {
            get
            {
                return mToolTip;
            }
        }

        /// <summary>
        /// Index 0 is the tooltip, matching HintAreaWidgetAttributes.begin.
        /// </summary>
        protected static readonly string[] mAttrNames = new string[] { "tooltip"};

        public HintAreaListener Listener
        {
            get { return mListener; }
            set { mListener = value;}
        }
        
        /// <summary>
        /// Declared without override, so this hides the base member. The Enabled check applies only
        /// when the property is read through a HintAreaWidget reference.
        /// </summary>
        public bool IsMouseOver
        {
            get
            {
                return Enabled && base.IsMouseOver;
            }
        }

        public HintAreaWidget()
        {
            if (this.GetType() == typeof(HintAreaWidget))
            {
                Reset();
            }
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public override Widget Copy(Widget theWidget)
        {
            base.Copy(theWidget);
            HintAreaWidget w = theWidget as HintAreaWidget;
            if (w != null)
            {
            }
            return this;
        }

        public override void Reset()
        {
            base.Reset();

            // Reset drops the listener but keeps the tooltip data.
            mListener = null;
        }

        public override Widget Clone()
        {
            return new HintAreaWidget().Copy(this );
        }



        public override void MouseEnter()
        {
            base.MouseEnter();
            raiseHintAreaEvent(HintAreaEvent.MouseEnter, null,null,null);
        }

        public override void MouseLeave()
        {
            base.MouseLeave();
            raiseHintAreaEvent(HintAreaEvent.MouseLeave,null,null,null);
        }

        public override void MouseButtonDown( KeyCode theKey, Vector thePos )
        {
            base.MouseButtonDown(theKey, thePos );
            raiseHintAreaEvent(HintAreaEvent.MouseDown,theKey,thePos,null);
        }
        public override void MouseButtonUp( KeyCode theKey, Vector thePos )
        {
            base.MouseButtonUp(theKey, thePos );
            raiseHintAreaEvent(HintAreaEvent.MouseUp,theKey,thePos,null);
        }
        public override void MouseButtonClick( KeyCode theKey, Vector thePos, int theClickCount )
        {
            base.MouseButtonClick(theKey,thePos,theClickCount );
            // The click count travels in the third parameter, while enter and leave pass all
            // nulls.
            raiseHintAreaEvent(HintAreaEvent.MouseClick, theKey,thePos,theClickCount);
        }

        #region Attribute Methods

        public override int GetAttributeIndex(string theName)
        {
            for (int i = 0; i < mAttrNames.Length; i++)
            {
                if (mAttrNames[i] == theName)
                {
                    return i;
                }
            }
            return base.GetAttributeIndex(theName);
        }

        public override string GetAttributeName(int theIndex)
        {
            if (theIndex >= (int)HintAreaWidgetAttributes.begin &&
                theIndex < (int)HintAreaWidgetAttributes.end)
            {
                return mAttrNames[(int)theIndex];
            }
            return base.GetAttributeName(theIndex);
        }

        public override int GetAttrubuteCount()
        {
            return (int)HintAreaWidgetAttributes.end;
        }

        public override bool SetAttribute(int theIndex, string theValue)
        {
            HintAreaWidgetAttributes anAttr = (HintAreaWidgetAttributes)theIndex;
            switch (anAttr)
            {
                case HintAreaWidgetAttributes.begin:
                    // Sets the tooltip text id; an empty id counts as the default.
                    mToolTip.TextId = theValue;
                    return true;
            }
            return base.SetAttribute(theIndex, theValue);
        }

        public override bool GetAttribute(int theIndex, ref string theValue)
        {
            HintAreaWidgetAttributes anAttr = (HintAreaWidgetAttributes)theIndex;
            switch (anAttr)
            {
                case HintAreaWidgetAttributes.begin:
                    theValue = mToolTip.TextId;
                    return true;
            }
            return base.GetAttribute(theIndex, ref theValue);
        }

        public override bool IsDefaultAttribute(int _index)
        {
            HintAreaWidgetAttributes anAttr = (HintAreaWidgetAttributes)_index;
            switch (anAttr)
            {
                case HintAreaWidgetAttributes.begin:
                    return mToolTip.TextId == string.Empty;
            }
            return base.IsDefaultAttribute(_index);
        }
        #endregion

        #region Raise Event
        /// <summary>
        /// The form hears the event before the listener, and either one is skipped when null.
        /// </summary>
        public void raiseHintAreaEvent(HintAreaEvent hintAreaEvent, object eventParam0, object eventParam1, object eventParam2)
        {
            if (form != null)
            {
                form.OnHintAreaEvent(this, hintAreaEvent, eventParam0, eventParam1, eventParam2);
            }

            if (Listener != null)
            {
                Listener(this, hintAreaEvent, eventParam0, eventParam1, eventParam2);
            }
        }
        #endregion    
    }
}
