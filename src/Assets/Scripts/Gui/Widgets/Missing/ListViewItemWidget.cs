/*
 * Each mouse override here passes its event on through raiseItemEvent, which tells the holding
 * ListViewWidget first and the item's own Listener second. So by the time Listener hears
 * MouseDown, the list has already selected the item. OnUpdateState recomputes the cached state
 * from GetState. Press, release, click and the down tick go out only while the item is enabled in
 * the world, while enter, leave, move, drag and wheel always go out.
 */
using UnityEngine;
using Geom2d;

namespace Gui
{
	/// <summary>
	/// An item of a ListViewWidget: a custom widget (its layout loaded by its type name) with a state
	/// (normal, active under the mouse, selected, disabled). Its mouse events go to its Listener and to the
	/// list that holds it (which selects it on a press and scrolls on the wheel).
	/// </summary>
	public class ListViewItemWidget : CustomWidget
	{
		public new const string TypeName = "list_view_item";

		/// <summary>
		/// Cached state, written only by Reset and OnUpdateState, so State can lag a change of
		/// Selected until the next state update.
		/// </summary>
		protected ListViewItemState mState = ListViewItemState.Normal;
		protected bool mSelected = false;

		public ListViewItemWidget() : base()
		{
			if (GetType() == typeof(ListViewItemWidget))
			{
				Reset();
			}
		}

		public ListViewItemListener Listener { get; set; }

		public bool Selected
		{
			get { return mSelected; }
			set
			{
				// Only a real change redraws.
				if (mSelected != value)
				{
					mSelected = value;
					Invalidate();
				}
			}
		}

		public ListViewItemState State
		{
			get { return mState; }
		}

		/// The list that holds this item.
		public ListViewWidget ListView
		{
			get { return Parent as ListViewWidget; }
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		public override Widget Copy(Widget theWidget)
		{
			base.Copy(theWidget);
			ListViewItemWidget aWidget = theWidget as ListViewItemWidget;
			if (aWidget != null)
			{
				// Only the selected flag is carried over; Listener is left as it is and the state
				// is recomputed later.
				mSelected = aWidget.mSelected;
			}
			return this;
		}

		public override void Reset()
		{
			base.Reset();
			mState = ListViewItemState.Normal;
			mSelected = false;
			Listener = null;
		}

		public override Widget Clone()
		{
			return new ListViewItemWidget().Copy(this);
		}

		public override void OnUpdateState()
		{
			base.OnUpdateState();
			mState = GetState();
		}

		public override void MouseEnter()
		{
			base.MouseEnter();
			Invalidate();
			raiseItemEvent(ListViewItemEvent.MouseEnter, null);
		}

		public override void MouseLeave()
		{
			base.MouseLeave();
			Invalidate();
			raiseItemEvent(ListViewItemEvent.MouseLeave, null);
		}

		public override void MouseMove(Vector thePos)
		{
			base.MouseMove(thePos);
			raiseItemEvent(ListViewItemEvent.MouseMove, thePos);
		}

		public override void MouseDrag(Vector thePos)
		{
			base.MouseDrag(thePos);
			raiseItemEvent(ListViewItemEvent.MouseDrag, thePos);
		}

		public override void MouseButtonDown(KeyCode theKey, Vector thePos)
		{
			base.MouseButtonDown(theKey, thePos);
			Invalidate();
			// A disabled item reports no press, so the list never selects it.
			if (mWorldEnabled)
			{
				raiseItemEvent(ListViewItemEvent.MouseDown, thePos);
			}
		}

		public override void MouseButtonUp(KeyCode theKey, Vector thePos)
		{
			base.MouseButtonUp(theKey, thePos);
			Invalidate();
			if (mWorldEnabled)
			{
				raiseItemEvent(ListViewItemEvent.MouseUp, thePos);
			}
		}

		public override void MouseButtonClick(KeyCode theKey, Vector thePos, int theClickCount)
		{
			base.MouseButtonClick(theKey, thePos, theClickCount);
			if (mWorldEnabled)
			{
				// The parameter is the click count (an int), while the wheel passes its float
				// value, which the list casts back.
				raiseItemEvent(ListViewItemEvent.MouseClick, theClickCount);
			}
		}

		public override void MouseWheel(float theValue)
		{
			base.MouseWheel(theValue);
			raiseItemEvent(ListViewItemEvent.MouseWheel, theValue);
		}

		public override void OnUpdate(float theDelta)
		{
			base.OnUpdate(theDelta);
			// Raised every frame while the button is held over the item, with the frame's delta as
			// the parameter.
			if (mIsMouseDown && mIsMouseOver && mWorldEnabled)
			{
				raiseItemEvent(ListViewItemEvent.DownTick, theDelta);
			}
		}

		protected ListViewItemState GetState()
		{
			// Priority is disabled, then selected, then mouse over, then normal, so a selected
			// item stays Selected while hovered.
			if (!mWorldEnabled)
			{
				return ListViewItemState.Disable;
			}
			if (mSelected)
			{
				return ListViewItemState.Selected;
			}
			if (mIsMouseOver)
			{
				return ListViewItemState.Active;
			}
			return ListViewItemState.Normal;
		}

		protected void raiseItemEvent(ListViewItemEvent theEvent, object theParam)
		{
			ListViewWidget aList = ListView;
			if (aList != null)
			{
				aList.OnItemEvent(this, theEvent, theParam);
			}
			if (Listener != null)
			{
				Listener(this, theEvent, theParam);
			}
		}
	}
}
