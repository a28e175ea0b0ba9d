/*
 * Extends the button with a second image and per-state text colors. The icon is drawn inside the
 * widget's rect minus an indent, aligned by the icon alignment. Each state update first runs
 * UpdateButtonExState, which compares the newly computed state with mState before the base update
 * overwrites it. On entering or leaving Pressed it shifts the icon indent by the press offset, and
 * on any change it applies that state's text color. Icon frames and text colors are both indexed
 * by the ButtonState value, with a fallback to index 0. Every icon and color setting can also be
 * read and written as a named string attribute.
 */
using System;
using Geom2d;
using Graphics;

namespace Gui
{
    public class ButtonExWidget : ButtonWidget
    {
        new public const string TypeName = "buttonex";

        /// <summary>
        /// Resource id the icon was loaded from, kept so it can be written back as the icon
        /// attribute.
        /// </summary>
        protected string mIconId = String.Empty;
        /// <summary>
        /// The setters and Copy fill this existing Image instance instead of replacing it.
        /// </summary>
        protected Image mIcon = new Image();
        protected HorzAlign mIconHorzAlign;
        protected VertAlign mIconVertAlign;
        protected RectIndent mIconIndent = RectIndent.Empty;
        /// <summary>
        /// Shift applied to the icon indent while pressed. It stays (0,0) unless set through the
        /// icon_press_offset attribute or copied from another widget.
        /// </summary>
        protected Vector mIconPressOffset = Vector.Empty;

        /// <summary>
        /// One text color per ButtonState, indexed by the state's integer value; states past the
        /// end map to slot 0.
        /// </summary>
        protected UnityEngine.Color[] mTextColors =
        {
            UnityEngine.Color.white,
            UnityEngine.Color.white,
            UnityEngine.Color.white,
            UnityEngine.Color.white
        };

        public ButtonExWidget()
            : base()
        {
            if (GetType() == typeof(ButtonExWidget))
            {
                Reset();
            }
        }

        public string IconId
        {
            get
            {
                return mIconId;
            }
            set
            {
                mIconId = value;
                // Looks the image up by id and copies it into the existing mIcon, so code already
                // holding Icon sees the new image.
                mIcon.Copy(ResourceManager.Singleton.GetImage(mIconId));
                Invalidate();
            }
        }
        public Image Icon
        {
            get
            {
                return mIcon;
            }
            set
            {
                mIcon.Copy(value);
                Invalidate();
            }
        }
        public HorzAlign IconHorzAlign
        {
            get { return mIconHorzAlign; }
            set
            {
                if (mIconHorzAlign != value)
                {
                    mIconHorzAlign = value;
                    Invalidate();
                }
            }
        }
        public VertAlign IconVertAlign
        {
            get { return mIconVertAlign; }
            set
            {
                if (mIconVertAlign != value)
                {
                    mIconVertAlign = value;
                    Invalidate();
                }
            }
        }
        public RectIndent IconIndent
        {
            get { return mIconIndent; }
            set
            {
                if (mIconIndent != value)
                {
                    mIconIndent = value;
                    Invalidate();
                }
            }
        }
        public UnityEngine.Color[] TextColors
        {
            set
            {
                // Copies element by element up to the shorter length: extra input colors are
                // ignored and missing ones keep their old values. The getter returns the live
                // array, so writing into it changes the widget.
                int max = System.Math.Min(value.Length, mTextColors.Length);
                for (int i = 0; i < max; ++i)
                {
                    mTextColors[i] = value[i];
                }
            }
            get
            {
                return mTextColors;
            }
        }

        public override string GetTypeName()
        {
            return TypeName;
        }
        public override Widget Copy(Widget theWidget)
        {
            base.Copy(theWidget);
            ButtonExWidget widget = theWidget as ButtonExWidget;
            if (widget != null)
            {
                // Text colors go through the TextColors setter and are copied element by element,
                // so the two widgets never share one array. mIconIndent is copied as stored,
                // including any press shift the source currently holds.
                mIconId = widget.IconId;
                mIcon.Copy(widget.Icon);
                mIconHorzAlign = widget.IconHorzAlign;
                mIconVertAlign = widget.IconVertAlign;
                mIconIndent = widget.mIconIndent;
                mIconPressOffset = widget.mIconPressOffset;
                TextColors = widget.TextColors;
            }
            return this;
        }
        public override void Reset()
        {
            base.Reset();
            mIconId = String.Empty;
            mIcon.Reset();
            // Icon alignment defaults to centered on both axes, which is what IsDefaultAttribute
            // checks.
            mIconHorzAlign = HorzAlign.center;
            mIconVertAlign = VertAlign.center;
            mIconIndent = RectIndent.Empty;
            mIconPressOffset = Vector.Empty;
            for (int i = 0; i < mTextColors.Length; ++i)
            {
                mTextColors[i] = UnityEngine.Color.white;
            }
        }

        public override Widget Clone()
        {
            return new ButtonExWidget().Copy(this);
        }
        public override void OnUpdateState()
        {
            // Must run before the base update. The base ButtonWidget update assigns mState, and
            // this step needs mState to still hold the previous state to detect transitions.
            UpdateButtonExState();
            base.OnUpdateState();
        }

        public override void OnAddedToParent()
        {
            base.OnAddedToParent();
            // Applies the current state's text color on attachment, because UpdateButtonExState
            // only sets it when the state changes.
            TextColor = GetTextColor(GetState());
        }
        public override void OnUpdateSequence()
        {
            base.OnUpdateSequence();
            if (mIcon.IsValid)
            {
                // Pushed after the base sequence, so the icon entry follows whatever the base
                // pushed.
                Sequencer.PushAlignImage(
                    mSequence,
                    WorldRect - mIconIndent,
                    mIcon,
                    GetIconStateRect(mState),
                    mIconHorzAlign,
                    mIconVertAlign
                    );
            }
        }

        /// <summary>
        /// Attribute indices 0 to 10 follow the order of mAttrNames. begin stands for the icon id,
        /// and end (11) is the reported count.
        /// </summary>
        enum ButtonExWidgetAttributes
        {
            begin = 0,
            icon_rows,
            icon_cols,
            icon_horz_align,
            icon_vert_align,
            icon_indent,
            icon_press_offset,
            text_color_normal,
            text_color_active,
            text_color_pressed,
            text_color_disable,
            end
        };
        protected static readonly string[] mAttrNames = 
        {
            "icon",
            "icon_rows",
            "icon_cols",
            "icon_horz_align",
            "icon_vert_align",
            "icon_indent",
            "icon_press_offset",
            "text_color_normal",
            "text_color_active",
            "text_color_pressed",
            "text_color_disable"

        };
        public override int GetAttributeIndex(string theName)
        {
            // Matching is exact and case-sensitive; any other name goes to the base lookup.
            for (int i = 0; i < mAttrNames.Length; ++i)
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
            if (
                theIndex >= (int)ButtonExWidgetAttributes.begin &&
                theIndex < (int)ButtonExWidgetAttributes.end
                )
            {
                return mAttrNames[theIndex];
            }
            return base.GetAttributeName(theIndex);
        }
        public override int GetAttrubuteCount()
        {
            return (int)ButtonExWidgetAttributes.end;
        }

        public override bool SetAttribute(int theIndex, string theValue)
        {
            ButtonExWidgetAttributes idx = (ButtonExWidgetAttributes)theIndex;
            switch (idx)
            {
                case ButtonExWidgetAttributes.begin:
                    // Goes through IconId so the image is loaded and the widget is invalidated.
                    IconId = theValue;
                    return true;
                case ButtonExWidgetAttributes.icon_rows:
                    // Rows and columns are written straight into mIcon without Invalidate; a
                    // non-numeric value makes Convert throw.
                    mIcon.Rows = Convert.ToUInt32(theValue);
                    return true;
                case ButtonExWidgetAttributes.icon_cols:
                    mIcon.Cols = Convert.ToUInt32(theValue);
                    return true;
                case ButtonExWidgetAttributes.icon_horz_align:
                    // The integer is cast to the enum without a range check; GetAttribute writes
                    // the same integer form back.
                    mIconHorzAlign = (HorzAlign)Convert.ToInt32(theValue);
                    return true;
                case ButtonExWidgetAttributes.icon_vert_align:
                    mIconVertAlign = (VertAlign)Convert.ToInt32(theValue);
                    return true;
                case ButtonExWidgetAttributes.icon_indent:
                    mIconIndent = Common.Convert.ToRectIndent(theValue);
                    return true;
                case ButtonExWidgetAttributes.icon_press_offset:
                    mIconPressOffset = Common.Convert.ToVector(theValue);
                    return true;
                case ButtonExWidgetAttributes.text_color_normal:
                    // Colors are stored through SetTextColor. The displayed TextColor changes only
                    // on the next state change or when the widget is added to a parent.
                    SetTextColor(ButtonState.Normal, Common.Convert.ToColor(theValue));
                    return true;
                case ButtonExWidgetAttributes.text_color_active:
                    SetTextColor(ButtonState.Active, Common.Convert.ToColor(theValue));
                    return true;
                case ButtonExWidgetAttributes.text_color_pressed:
                    SetTextColor(ButtonState.Pressed, Common.Convert.ToColor(theValue));
                    return true;
                case ButtonExWidgetAttributes.text_color_disable:
                    SetTextColor(ButtonState.Disable, Common.Convert.ToColor(theValue));
                    return true;
            }

            return base.SetAttribute(theIndex, theValue);
        }

        public override bool GetAttribute(int theIndex, ref string theValue)
        {
            ButtonExWidgetAttributes idx = (ButtonExWidgetAttributes)theIndex;
            switch (idx)
            {
                case ButtonExWidgetAttributes.begin:
                    theValue = mIconId;
                    return true;
                case ButtonExWidgetAttributes.icon_rows:
                    theValue = mIcon.Rows.ToString();
                    return true;
                case ButtonExWidgetAttributes.icon_cols:
                    theValue = mIcon.Cols.ToString();
                    return true;
                case ButtonExWidgetAttributes.icon_horz_align:
                    theValue = Convert.ToInt32(mIconHorzAlign).ToString();
                    return true;
                case ButtonExWidgetAttributes.icon_vert_align:
                    theValue = Convert.ToInt32(mIconVertAlign).ToString();
                    return true;
                // Written as currently stored, which includes the press shift while the button is
                // pressed.
                case ButtonExWidgetAttributes.icon_indent:
                    theValue = Common.Convert.ToString(mIconIndent);
                    return true;
                case ButtonExWidgetAttributes.icon_press_offset:
                    theValue = Common.Convert.ToString(mIconPressOffset);
                    return true;
                case ButtonExWidgetAttributes.text_color_normal:
                    theValue = Common.Convert.ToString(GetTextColor(ButtonState.Normal));
                    return true;
                case ButtonExWidgetAttributes.text_color_active:
                    theValue = Common.Convert.ToString(GetTextColor(ButtonState.Active));
                    return true;
                case ButtonExWidgetAttributes.text_color_pressed:
                    theValue = Common.Convert.ToString(GetTextColor(ButtonState.Pressed));
                    return true;
                case ButtonExWidgetAttributes.text_color_disable:
                    theValue = Common.Convert.ToString(GetTextColor(ButtonState.Disable));
                    return true;
            }

            return base.GetAttribute(theIndex, ref theValue);
        }
        public override bool IsDefaultAttribute(int _index)
        {
            ButtonExWidgetAttributes idx = (ButtonExWidgetAttributes)_index;
            switch (idx)
            {
                // Defaults match what Reset sets: empty id, centered alignment, empty indent and
                // offset, and white text in every state. A 1x1 icon grid also counts as default.
                case ButtonExWidgetAttributes.begin:
                    return mIconId == String.Empty;
                case ButtonExWidgetAttributes.icon_rows:
                    return mIcon.Rows == 1;
                case ButtonExWidgetAttributes.icon_cols:
                    return mIcon.Cols == 1;
                case ButtonExWidgetAttributes.icon_horz_align:
                    return mIconHorzAlign == HorzAlign.center;
                case ButtonExWidgetAttributes.icon_vert_align:
                    return mIconVertAlign == VertAlign.center;
                case ButtonExWidgetAttributes.icon_indent:
                    return mIconIndent == RectIndent.Empty;
                case ButtonExWidgetAttributes.icon_press_offset:
                    return mIconPressOffset == Vector.Empty;
                case ButtonExWidgetAttributes.text_color_normal:
                    return GetTextColor(ButtonState.Normal) == UnityEngine.Color.white;
                case ButtonExWidgetAttributes.text_color_active:
                    return GetTextColor(ButtonState.Active) == UnityEngine.Color.white;
                case ButtonExWidgetAttributes.text_color_pressed:
                    return GetTextColor(ButtonState.Pressed) == UnityEngine.Color.white;
                case ButtonExWidgetAttributes.text_color_disable:
                    return GetTextColor(ButtonState.Disable) == UnityEngine.Color.white;
            }

            return base.IsDefaultAttribute(_index);
        }

        protected void UpdateButtonExState()
        {
            ButtonState state = GetState();
            if (state != mState)
            {
                // Entering Pressed adds the offset to left and top and subtracts it from right and
                // bottom, so each opposite pair keeps its sum. Example: offset (2,3) turns indent
                // (0,0,0,0) into (2,3,-2,-3). Leaving Pressed applies the exact inverse.
                if (state == ButtonState.Pressed && mState != ButtonState.Pressed)
                {
                    mIconIndent.Left += mIconPressOffset.x;
                    mIconIndent.Top += mIconPressOffset.y;
                    mIconIndent.Right -= mIconPressOffset.x;
                    mIconIndent.Bottom -= mIconPressOffset.y;
                }
                if (state != ButtonState.Pressed && mState == ButtonState.Pressed)
                {
                    mIconIndent.Left -= mIconPressOffset.x;
                    mIconIndent.Top -= mIconPressOffset.y;
                    mIconIndent.Right += mIconPressOffset.x;
                    mIconIndent.Bottom += mIconPressOffset.y;
                }

                // The text color follows the new state on every change, not only on press
                // transitions.
                TextColor = GetTextColor(state);
            }
        }

        /// <summary>
        /// Uses the state's integer value as the icon frame index; an empty rect for that frame
        /// falls back to frame 0.
        /// </summary>
        Rect GetIconStateRect(ButtonState theState)
        {
            Rect rect = mIcon.GetFrameRect((uint)theState);
            if (rect.IsEmpty)
            {
                return mIcon.GetFrameRect(0);
            }
            return rect;
        }
        public void SetTextColor(ButtonState theState, UnityEngine.Color theColor)
        {
            // Out-of-range states write slot 0 instead of growing the array.
            int idx = (int)theState;
            if (idx >= mTextColors.Length)
            {
                idx = 0;
            }
            mTextColors[idx] = theColor;
        }
        public UnityEngine.Color GetTextColor(ButtonState theState)
        {
            int idx = (int)theState;
            // Reads use the same mapping as SetTextColor, so an out-of-range state reads back what
            // it wrote.
            if (idx >= mTextColors.Length)
            {
                idx = 0;
            }

            return mTextColors[idx];
        }
    }
}
