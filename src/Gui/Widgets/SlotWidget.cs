/*
 * A clickable slot that pushes an icon and a background image before its rich text. It tracks a
 * visual state and forwards mouse, per-frame and drag-drop events to one SlotListener delegate.
 * GetState derives the state from the enabled, mouse-down, hilight and mouse-over flags.
 * OnUpdateState stores that state in mState and moves the text 2 pixels right and down while
 * pressed, and OnUpdateSequence uses mState to pick the frame of each image. While pressed,
 * OnUpdate sends a DownTick event every frame carrying the elapsed time. The seven attributes
 * (image, icon, their frame grids and the tooltip text id) are addressed by their position in
 * mAttrNames.
 */
using System;
using Geom2d;
using Graphics;
using UnityEngine;

namespace Gui
{
    /// <summary>
    /// Slot widget, alias slot.
    /// </summary>
    public class SlotWidget : RichTextWidget, IDragDropElement, IToolTipOwner
    {
        //---------------------------------------
        public const string TypeName = "slot";
        public override string GetTypeName() { return TypeName; }

        //---------------------------------------
        //层次与容器相关
        public SlotWidget()
        {
            // Reset runs here only when the object is exactly a SlotWidget; for a derived type
            // this constructor skips it.
            if (GetType() == typeof(SlotWidget))
            {
                Reset();
            }
        }

        //---------------------------------------
        //素材相关
        protected readonly static string[] mAttrNames = {
		"image",
		"image_rows",
		"image_cols",
		"icon",
		"icon_rows",
		"icon_cols",
        "tooltip"
	    };

        //背景素材
        protected string mImageId = string.Empty;
        /// <summary>
        /// Setting the id looks the image up in ResourceManager and copies it into mImage, so the
        /// id and the drawn image stay in step. It then invalidates the widget to redraw.
        /// </summary>
        public string ImageId { get { return mImageId; } set { mImageId = value; mImage.Copy(ResourceManager.Singleton.GetImage(mImageId)); Invalidate(); } }

        protected Image mImage = new Image();
        /// <summary>
        /// mImage keeps its own instance and takes the assigned image's data through Copy. Setting
        /// Image this way does not change mImageId.
        /// </summary>
        public Image Image { get { return mImage; } set { mImage.Copy(value); Invalidate(); } }

        // 图标素材
        protected string mIconId = string.Empty;
        public string IconId { get { return mIconId; } set { mIconId = value; mIcon.Copy(ResourceManager.Singleton.GetImage(mIconId)); Invalidate(); } }

        protected Image mIcon = new Image();
        public Image Icon { get { return mIcon; } set { mIcon.Copy(value); Invalidate(); } }

        // 事件、监听回调相关
        protected SlotState mState;
        protected SlotListener mListener;
        public SlotListener Listener { get { return mListener; } set { mListener = value; } }

        // Hilight
        protected bool mHilight = false;
        public bool Hilight
        {
            get { return mHilight; }
            set
            {
                // Invalidates only on a real change, so setting the same value repeatedly does not
                // force a redraw.
                if (mHilight != value)
                {
                    mHilight = value;
                    Invalidate();
                }
            }
        }

        // 提示相关
        protected readonly ToolTipData mTip = new ToolTipData();
        public ToolTipData ToolTip { get { return mTip; } }

        // 拖放相关
        protected bool mAllowDrop = true;
        public bool AllowDrop { get { return mAllowDrop; } set { mAllowDrop = value; } }

        //====================================================================
        // 拷贝、克隆
        //====================================================================
        public override Widget Copy(Widget theWidget)
        {
            // Copies the ids, the images and the tooltip text id. The listener, hilight and
            // AllowDrop are not copied.
            base.Copy(theWidget);
            SlotWidget slot = theWidget as SlotWidget;
            if (slot != null)
            {
                mImageId = slot.mImageId;
                mImage.Copy(slot.Image);
                mIconId = slot.mIconId;
                mIcon.Copy(slot.Icon);
                mTip.TextId = slot.mTip.TextId;
            }
            return this;
        }

        public override void Reset()
        {
            mImageId = string.Empty;
            mImage.Reset();
            mIconId = string.Empty;
            mIcon.Reset();
            // The text is centred, and the state, listener and hilight are cleared before
            // base.Reset runs.
            TextHorzAlign = HorzAlign.center;
            TextVertAlign = VertAlign.center;
            mState = SlotState.Normal;
            mListener = null;
            mHilight = false;
            base.Reset();
        }

        public override Widget Clone() { return new SlotWidget().Copy(this); }


        //====================================================================
        // 消息、事件方法
        //====================================================================
        public override void OnUpdateState()
        {
            base.OnUpdateState();

            // 检查Button是否按下，如果按下则偏移文本
            SlotState state = GetState();
            // Entering Pressed adds 2 to the left and top indent and leaving Pressed removes it.
            // Example: a left indent of 4 becomes 6 while held and returns to 4 on release, so the
            // shifts always cancel.
            if (state == SlotState.Pressed && mState != SlotState.Pressed)
            {
                RectIndent indent = TextIndent;
                indent.Left += 2;
                indent.Top += 2;
                TextIndent = indent;
            }
            if (state != SlotState.Pressed && mState == SlotState.Pressed)
            {
                RectIndent indent = TextIndent;
                indent.Left -= 2;
                indent.Top -= 2;
                TextIndent = indent;
            }
            mState = state;
        }

        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);
            // While the slot stays pressed, the listener gets a DownTick every update with
            // theDelta as its parameter, which allows repeat-while-held behaviour.
            if (mState == SlotState.Pressed && mListener != null)
            {
                mListener(this, SlotEvent.DownTick, theDelta);
            }
        }

        public override void OnUpdateSequence()
        {
            // Both images cover WorldRect and use the frame for mState. The icon is pushed first,
            // then the background image, and then the base class adds its text.
            if (mIcon.IsValid)
                Sequencer.PushImage(mSequence, WorldRect, mIcon, GetIconStateRect(mState));
            if (mImage.IsValid)
                Sequencer.PushImage(mSequence, WorldRect, mImage, GetStateRect(mState));
            base.OnUpdateSequence();
        }

        public override void MouseMove(Vector thePos)
        {
            base.MouseMove(thePos);
            if (mListener != null)
            {
                mListener(this, SlotEvent.MouseMove, thePos);
            }
        }

        public override void MouseDrag(Vector thePos)
        {
            base.MouseDrag(thePos);
            if (mListener != null)
            {
                mListener(this, SlotEvent.MouseDrag, thePos);
            }
        }

        public override void MouseEnter()
        {
            base.MouseEnter();
            Invalidate();
            if (mListener != null)
            {
                mListener(this, SlotEvent.MouseEnter, null);
            }
        }

        public override void MouseLeave()
        {
            base.MouseLeave();
            Invalidate();
            if (mListener != null)
            {
                mListener(this, SlotEvent.MouseLeave, null);
            }
        }

        public override void MouseButtonDown(KeyCode theKey, Vector thePos)
        {
            base.MouseButtonDown(theKey, thePos);
            Invalidate();
            // A disabled slot still invalidates on mouse down but sends no MouseDown event.
            if (mWorldEnabled && mListener != null)
            {
                mListener(this, SlotEvent.MouseDown, thePos);
            }
        }

        public override void MouseButtonUp(KeyCode theKey, Vector thePos)
        {
            base.MouseButtonUp(theKey, thePos);
            Invalidate();
            if (!mWorldEnabled)
                return;
            // Click is sent before MouseUp, and only when the cursor is still over the slot at
            // release. MouseUp is sent either way while the slot is enabled.
            if (mIsMouseOver && mListener != null)
            {
                mListener(this, SlotEvent.Click, thePos);
            }
            if (mListener != null)
            {
                mListener(this, SlotEvent.MouseUp, thePos);
            }
        }

        public override void MouseWheel(float theValue)
        {
            base.MouseWheel(theValue);
            if (mListener != null)
            {
                mListener(this, SlotEvent.MouseWheel, theValue);
            }
        }

        //====================================================================
        // 属性相关方法
        //====================================================================
        public override int GetAttributeIndex(string theName)
        {
            // Indices are the plain array positions from 0 to 6, with no offset, so "icon" gives
            // 3.
            for (int i = 0; i < mAttrNames.Length; i++)
            {
                if (mAttrNames[i] == theName)
                    return i;
            }
            return base.GetAttributeIndex(theName);
        }

        public override string GetAttributeName(int theIndex)
        {
            if (theIndex >= (int)SlotWidgetAttributes.begin && theIndex < (int)SlotWidgetAttributes.end)
                return mAttrNames[theIndex];
            return base.GetAttributeName(theIndex);
        }

        public override int GetAttrubuteCount()
        {
            return (int)SlotWidgetAttributes.end;
        }

        public override bool SetAttribute(int theIndex, string theValue)
        {
            switch ((SlotWidgetAttributes)theIndex)
            {
                case SlotWidgetAttributes.begin: ImageId = theValue; return true;
                // The row and column counts go through Convert.ToUInt32, which throws on text that
                // is not a non-negative integer. They change the frame grid without reloading the
                // image.
                case SlotWidgetAttributes.image_rows: mImage.Rows = Convert.ToUInt32(theValue); return true;
                case SlotWidgetAttributes.image_cols: mImage.Cols = Convert.ToUInt32(theValue); return true;
                case SlotWidgetAttributes.icon: IconId = theValue; return true;
                case SlotWidgetAttributes.icon_rows: mIcon.Rows = Convert.ToUInt32(theValue); return true;
                case SlotWidgetAttributes.icon_cols: mIcon.Cols = Convert.ToUInt32(theValue); return true;
                case SlotWidgetAttributes.tooltip: mTip.TextId = theValue; return true;
                default: return base.SetAttribute(theIndex, theValue);
            }
        }

        public override bool GetAttribute(int theIndex, ref string theValue)
        {
            switch ((SlotWidgetAttributes)theIndex)
            {
                case SlotWidgetAttributes.begin: theValue = mImageId; return true;
                case SlotWidgetAttributes.image_rows: theValue = mImage.Rows.ToString(); return true;
                case SlotWidgetAttributes.image_cols: theValue = mImage.Cols.ToString(); return true;
                case SlotWidgetAttributes.icon: theValue = mIconId; return true;
                case SlotWidgetAttributes.icon_rows: theValue = mIcon.Rows.ToString(); return true;
                case SlotWidgetAttributes.icon_cols: theValue = mIcon.Cols.ToString(); return true;
                case SlotWidgetAttributes.tooltip: theValue = mTip.TextId; return true;
                default: return base.GetAttribute(theIndex, ref theValue);
            }
        }

        public override bool IsDefaultAttribute(int _index)
        {
            switch ((SlotWidgetAttributes)_index)
            {
                // The defaults are an empty id, a 1x1 frame grid for each image and an empty
                // tooltip text id.
                case SlotWidgetAttributes.begin: return mImageId == string.Empty;
                case SlotWidgetAttributes.image_rows: return mImage.Rows == 1;
                case SlotWidgetAttributes.image_cols: return mImage.Cols == 1;
                case SlotWidgetAttributes.icon: return mIconId == string.Empty;
                case SlotWidgetAttributes.icon_rows: return mIcon.Rows == 1;
                case SlotWidgetAttributes.icon_cols: return mIcon.Cols == 1;
                case SlotWidgetAttributes.tooltip: return mTip.TextId == string.Empty;
                default: return base.IsDefaultAttribute(_index);
            }
        }


        //====================================================================
        // 拖放方法
        //====================================================================
        public virtual void OnDragDrop(object theData)
        {
            // The dropped object is passed on to the listener unchanged; the slot itself does
            // nothing with it.
            if (mListener != null)
            {
                mListener(this, SlotEvent.DragDrop, theData);
            }
        }

        public virtual void OnDragCancel(object theData)
        {
            if (mListener != null)
            {
                mListener(this, SlotEvent.DragCancel, theData);
            }
        }


        //====================================================================
        // 纹理动画序列
        //====================================================================
        protected SlotState GetState()
        {
            // The checks run in priority order: disabled, then pressed (mouse down while over),
            // then hilight, then hover, then normal. Example: a hilighted slot under the cursor
            // with no button held reports Hilight, not Active.
            if (!mWorldEnabled)
                return SlotState.Disable;
            if (mIsMouseDown && mIsMouseOver)
                return SlotState.Pressed;
            if (mHilight)
                return SlotState.Hilight;
            if (mIsMouseOver)
                return SlotState.Active;
            return SlotState.Normal;
        }

        private Geom2d.Rect GetStateRect(SlotState theState)
        {
            // The state's numeric value is used as the frame index. If that frame's rect has zero
            // width or height, frame 0 is used instead.
            Geom2d.Rect rect = mImage.GetFrameRect((uint)theState);
            if (rect.Width == 0 || rect.Height == 0)
                return mImage.GetFrameRect(0);
            return rect;
        }

        private Geom2d.Rect GetIconStateRect(SlotState theState)
        {
            // Same as GetStateRect but for the icon, using IsEmpty as the test for falling back to
            // frame 0.
            Geom2d.Rect rect = mIcon.GetFrameRect((uint)theState);
            if (rect.IsEmpty)
                return mIcon.GetFrameRect(0);
            return rect;
        }

        /// <summary>
        /// Gives the tooltip system the widget's IsMouseOver through an explicit interface
        /// implementation.
        /// </summary>
        bool IToolTipOwner.IsMouseOver { get { return IsMouseOver; } }
    }
}
