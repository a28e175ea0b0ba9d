/*
 * An ImageWidget drawn as a check box. OnUpdateState works out a CheckboxState from the enabled
 * and mouse flags and stores the frame index, and OnUpdateSequence draws that frame aligned inside
 * the rect. The mouse handlers only invalidate, so the frame is worked out again on the next
 * update. A button release toggles the box and reports it, while the Checked setter changes it
 * silently. Tooltip text is kept in a ToolTipData that the widget owns.
 */
using UnityEngine;
using Common;
using Geom2d;
using Graphics;

namespace Gui
{
	/// <summary>
	/// A check box: an image with two frames per state (frame = state * 2 + checked), toggled by a click.
	/// Raises CheckboxEvent.Changed to its form (form.OnCheckboxEvent) and then to its Listener.
	/// </summary>
	public class CheckboxWidget : ImageWidget, IToolTipOwner
	{
		public new const string TypeName = "checkbox";

		[BindAttribute("checked")]
		protected bool mChecked = false;
		[BindAttribute("horz_align")]
		protected HorzAlign mHorzAlign = HorzAlign.left;
		[BindAttribute("vert_align")]
		protected VertAlign mVertAlign = VertAlign.center;

		protected CheckboxState mState = CheckboxState.Normal;
		protected ToolTipData mToolTip = new ToolTipData();

		public CheckboxWidget() : base()
		{
			if (GetType() == typeof(CheckboxWidget))
			{
				Reset();
			}
		}

		/// Checked state. Setting it from code does not raise an event.
		public bool Checked
		{
			get { return mChecked; }
			set
			{
				// Only a real change invalidates, and no event is raised from here.
				if (mChecked != value)
				{
					mChecked = value;
					Invalidate();
				}
			}
		}

		public HorzAlign HorzAlign
		{
			get { return mHorzAlign; }
			set { if (mHorzAlign != value) { mHorzAlign = value; Invalidate(); } }
		}

		public VertAlign VertAlign
		{
			get { return mVertAlign; }
			set { if (mVertAlign != value) { mVertAlign = value; Invalidate(); } }
		}

		public CheckboxState State
		{
			get { return mState; }
		}

		public CheckboxListener Listener { get; set; }

		/// Data of the owner, carried with the widget.
		public object UserData { get; set; }

		[BindAttribute("tooltip")]
		public string TooltipText
		{
			// Both accessors guard against a null ToolTipData: the getter returns an empty string
			// and the setter does nothing.
			get { return mToolTip == null ? string.Empty : mToolTip.TextId; }
			set { if (mToolTip != null) mToolTip.TextId = value; }
		}

		public ToolTipData ToolTip
		{
			get { return mToolTip; }
		}

		bool IToolTipOwner.IsMouseOver
		{
			get { return IsMouseOver; }
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		public override Widget Copy(Widget theWidget)
		{
			base.Copy(theWidget);
			CheckboxWidget aWidget = theWidget as CheckboxWidget;
			if (aWidget != null)
			{
				mChecked = aWidget.mChecked;
				mHorzAlign = aWidget.mHorzAlign;
				mVertAlign = aWidget.mVertAlign;
				// Only the tooltip's text id is copied, through the property.
				TooltipText = aWidget.TooltipText;
			}
			return this;
		}

		public override void Reset()
		{
			base.Reset();
			mChecked = false;
			mHorzAlign = HorzAlign.left;
			mVertAlign = VertAlign.center;
			mState = CheckboxState.Normal;
			Listener = null;
			UserData = null;
		}

		public override Widget Clone()
		{
			return new CheckboxWidget().Copy(this);
		}

		public override void OnUpdateState()
		{
			mState = GetState();
			// The state's value is shifted left once and the checked bit is added. Example: a
			// state with value 2 on a checked box gives frame 2*2+1 = 5.
			mFrame = (uint)(((int)mState << 1) + (mChecked ? 1 : 0));
			base.OnUpdateState();
		}

		public override void OnUpdateSequence()
		{
			if (mImage.IsValid)
			{
				// Fallbacks for short images. A two-frame image (unchecked, checked) still shows
				// the check in every state, and a one-frame image always shows frame 0.
				uint aFrame = mFrame;
				if (!mImage.HasFrame(aFrame))
				{
					aFrame = (uint)(mChecked ? 1 : 0);
				}
				if (!mImage.HasFrame(aFrame))
				{
					aFrame = 0;
				}
				Sequencer.PushAlignImage(mSequence, WorldRect, mImage, mImage.GetFrameRect(aFrame), mHorzAlign, mVertAlign);
			}
		}

		public override void MouseEnter()
		{
			base.MouseEnter();
			Invalidate();
			raiseCheckboxEvent(CheckboxEvent.MouseEnter);
		}

		public override void MouseLeave()
		{
			base.MouseLeave();
			Invalidate();
			raiseCheckboxEvent(CheckboxEvent.MouseLeave);
		}

		public override void MouseButtonDown(KeyCode theKey, Vector thePos)
		{
			base.MouseButtonDown(theKey, thePos);
			Invalidate();
		}

		public override void MouseButtonUp(KeyCode theKey, Vector thePos)
		{
			base.MouseButtonUp(theKey, thePos);
			Invalidate();

			// Toggles only when the release happens over an enabled box, so pressing and then
			// dragging off changes nothing. mChecked is written directly here, unlike the Checked
			// setter; the Invalidate above already covers the redraw.
			if (mWorldEnabled && mIsMouseOver)
			{
				mChecked = !mChecked;
				raiseCheckboxEvent(CheckboxEvent.Changed);
			}
		}

		protected virtual CheckboxState GetState()
		{
			// Disable is checked first, so a disabled box never shows Down or Active. Down needs
			// the button held while the mouse is over the box; if the mouse leaves while still
			// pressed, the state falls back to Normal.
			if (!mWorldEnabled)
			{
				return CheckboxState.Disable;
			}
			if (mIsMouseDown && mIsMouseOver)
			{
				return CheckboxState.Down;
			}
			if (mIsMouseOver)
			{
				return CheckboxState.Active;
			}
			return CheckboxState.Normal;
		}

		public void raiseCheckboxEvent(CheckboxEvent theEvent)
		{
			// The form is told first, then the Listener; either may be null.
			if (form != null) { form.OnCheckboxEvent(this, theEvent); }
			if (Listener != null) { Listener(this, theEvent); }
		}
	}
}
