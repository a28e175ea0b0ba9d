using System.Collections.Generic;
using Common;
using Geom2d;
using UnityEngine;

namespace Gui
{
	/// <summary>
	/// A list of custom item widgets (ListViewItemWidget), its only children, laid out top to bottom with
	/// item_spacing between them, scrolled by the mouse wheel (over the list or an item) or by a scroll bar
	/// of the form named by "scrollbar". A mouse press on an item selects it.
	/// </summary>
	public class ListViewWidget : AnchorWidget
	{
		public new const string TypeName = "list_view";

		[BindAttribute("item_spacing")]
		protected int mItemSpacing = 0;
		/// Name of a scroll bar of the form that scrolls this list.
		[BindAttribute("scrollbar")]
		protected string mScrollBarName = string.Empty;
		/// Pixels scrolled per unit of the mouse wheel (a notch is 0.1).
		[BindAttribute("wheel_speed")]
		protected int mWheelSpeed = 200;

		protected ListViewItemWidget mSelectedItem;
		protected int mScrollPos;
		protected Geom2d.Rect mBound = Geom2d.Rect.Empty;
		protected bool mBoundInvalid = true;
		protected ScrollBarWidget mScrollBar;

		public ListViewWidget() : base()
		{
			if (GetType() == typeof(ListViewWidget))
			{
				Reset();
			}
		}

		public ListViewListener Listener { get; set; }

		/// The selected item (null: none). Setting it raises no event.
		public ListViewItemWidget SelectedItem
		{
			get { return mSelectedItem; }
			set { SetSelected(value, false); }
		}

		/// The rect taken by the items (in the list's own coordinates, before scrolling).
		public Geom2d.Rect Bound
		{
			get { return mBound; }
		}

		public int ScrollPos
		{
			get { return mScrollPos; }
			set { SetScrollPos(value); }
		}

		public int MaxScrollPos
		{
			get { return System.Math.Max(0, mBound.Height - Height); }
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		public override Widget Copy(Widget theWidget)
		{
			base.Copy(theWidget);
			ListViewWidget aWidget = theWidget as ListViewWidget;
			if (aWidget != null)
			{
				mItemSpacing = aWidget.mItemSpacing;
				mScrollBarName = aWidget.mScrollBarName;
				mWheelSpeed = aWidget.mWheelSpeed;
				mBoundInvalid = true;
			}
			return this;
		}

		public override void Reset()
		{
			base.Reset();
			mItemSpacing = 0;
			mScrollBarName = string.Empty;
			mWheelSpeed = 200;
			mSelectedItem = null;
			mScrollPos = 0;
			mBound = Geom2d.Rect.Empty;
			mBoundInvalid = true;
			Listener = null;
		}

		public override Widget Clone()
		{
			return new ListViewWidget().Copy(this);
		}

		//=======================================================================
		/// Adds the item at the end; theImmediate lays the list out at once (else at the next update or
		/// InvalidateBound).
		public void AddItem(ListViewItemWidget theItem, bool theImmediate)
		{
			if (theItem == null)
			{
				return;
			}
			if (theItem.Parent != null)
			{
				theItem.DetachSelf();
			}
			theItem.Selected = false;
			AddChild(theItem);
			mBoundInvalid = true;
			Invalidate();
			if (theImmediate)
			{
				UpdateBound();
			}
		}

		/// Removes the item; false when it is not an item of this list.
		public bool RemoveItem(ListViewItemWidget theItem)
		{
			if (theItem == null || theItem.Parent != this)
			{
				return false;
			}
			if (theItem == mSelectedItem)
			{
				mSelectedItem = null;
			}
			theItem.Selected = false;
			RemoveChild(theItem);
			InvalidateBound();
			return true;
		}

		public void RemoveAllItems()
		{
			mSelectedItem = null;
			RemoveAllChilds();
			InvalidateBound();
		}

		public int GetItemCount()
		{
			return mChilds.Count;
		}

		/// The items, in their order.
		public LinkedList<Widget> GetItemsList()
		{
			return mChilds;
		}

		/// Gives every item the width of the widest one.
		public void ResizeAllItemToMaxWidth()
		{
			int aMaxWidth = 0;
			for (LinkedListNode<Widget> it = mChilds.First; it != null; it = it.Next)
			{
				aMaxWidth = System.Math.Max(aMaxWidth, it.Value.Width);
			}
			for (LinkedListNode<Widget> it = mChilds.First; it != null; it = it.Next)
			{
				it.Value.Width = aMaxWidth;
			}
			mBoundInvalid = true;
		}

		/// Lays the items out again and recomputes their bound and the scroll range.
		public void InvalidateBound()
		{
			UpdateBound();
			Invalidate();
		}

		/// Scrolls so that the item is inside the list's rect.
		public void EnsureVisible(ListViewItemWidget theItem)
		{
			if (theItem == null || theItem.Parent != this)
			{
				return;
			}
			if (mBoundInvalid)
			{
				UpdateBound();
			}
			if (theItem.Y < mScrollPos)
			{
				SetScrollPos(theItem.Y);
			}
			else if (theItem.Y + theItem.Height > mScrollPos + Height)
			{
				SetScrollPos(theItem.Y + theItem.Height - Height);
			}
		}

		//=======================================================================
		public override void OnAddedToForm()
		{
			base.OnAddedToForm();
			LinkScrollBar();
		}

		public override void OnRemovedFromForm()
		{
			base.OnRemovedFromForm();
			if (mScrollBar != null)
			{
				mScrollBar.Listener -= OnScrollBarEvent;
				mScrollBar = null;
			}
		}

		public override void OnChildRemoved(Widget theWidget)
		{
			base.OnChildRemoved(theWidget);
			if (theWidget == mSelectedItem)
			{
				mSelectedItem = null;
			}
			mBoundInvalid = true;
		}

		public override void OnUpdateState()
		{
			base.OnUpdateState();
			// the scroll bar may come later than the list in the layout of the form
			LinkScrollBar();
			if (mBoundInvalid)
			{
				UpdateBound();
			}
			else
			{
				// the list's own height may have changed
				if (mScrollBar != null)
				{
					mScrollBar.SetRange(0, MaxScrollPos);
				}
				SetScrollPos(mScrollPos);
			}
		}

		public override void MouseEnter()
		{
			base.MouseEnter();
			raiseListViewEvent(ListViewEvent.MouseEnter, null, null);
		}

		public override void MouseLeave()
		{
			base.MouseLeave();
			raiseListViewEvent(ListViewEvent.MouseLeave, null, null);
		}

		public override void MouseWheel(float theValue)
		{
			base.MouseWheel(theValue);
			Scroll(theValue);
		}

		/// Called by the items for their mouse events.
		public void OnItemEvent(ListViewItemWidget theItem, ListViewItemEvent theEvent, object theParam)
		{
			switch (theEvent)
			{
				case ListViewItemEvent.MouseEnter:
					raiseListViewEvent(ListViewEvent.ItemMouseEnter, theItem, theParam);
					break;
				case ListViewItemEvent.MouseLeave:
					raiseListViewEvent(ListViewEvent.ItemMouseLeave, theItem, theParam);
					break;
				case ListViewItemEvent.MouseMove:
					raiseListViewEvent(ListViewEvent.ItemMouseMove, theItem, theParam);
					break;
				case ListViewItemEvent.MouseDrag:
					raiseListViewEvent(ListViewEvent.ItemMouseDrag, theItem, theParam);
					break;
				case ListViewItemEvent.MouseDown:
					SetSelected(theItem, true);
					raiseListViewEvent(ListViewEvent.ItemMouseDown, theItem, theParam);
					break;
				case ListViewItemEvent.MouseUp:
					raiseListViewEvent(ListViewEvent.ItemMouseUp, theItem, theParam);
					break;
				case ListViewItemEvent.MouseClick:
					raiseListViewEvent(ListViewEvent.ItemMouseClick, theItem, theParam);
					break;
				case ListViewItemEvent.MouseWheel:
					Scroll((float)theParam);
					raiseListViewEvent(ListViewEvent.ItemMouseWheel, theItem, theParam);
					break;
			}
		}

		//=======================================================================
		protected void UpdateBound()
		{
			mBoundInvalid = false;
			int aY = 0;
			int aWidth = 0;
			bool aFirst = true;
			for (LinkedListNode<Widget> it = mChilds.First; it != null; it = it.Next)
			{
				Widget anItem = it.Value;
				if (!anItem.Visible)
				{
					continue;
				}
				if (!aFirst)
				{
					aY += mItemSpacing;
				}
				aFirst = false;
				anItem.Position = new Vector(0, aY);
				aY += anItem.Height;
				aWidth = System.Math.Max(aWidth, anItem.Width);
			}
			mBound = new Geom2d.Rect(0, 0, aWidth, aY);
			if (mScrollBar != null)
			{
				mScrollBar.SetRange(0, MaxScrollPos);
			}
			SetScrollPos(mScrollPos);
		}

		protected void Scroll(float theValue)
		{
			SetScrollPos(mScrollPos - (int)(theValue * mWheelSpeed));
		}

		protected void SetScrollPos(int thePos)
		{
			mScrollPos = System.Math.Max(0, System.Math.Min(thePos, MaxScrollPos));
			Origin = new Vector(0, -mScrollPos);
			if (mScrollBar != null && mScrollBar.ScrollPos != mScrollPos)
			{
				mScrollBar.ScrollPos = mScrollPos;
			}
		}

		protected void LinkScrollBar()
		{
			if (mScrollBar != null || string.IsNullOrEmpty(mScrollBarName) || form == null)
			{
				return;
			}
			mScrollBar = form.FindWidget(mScrollBarName) as ScrollBarWidget;
			if (mScrollBar != null)
			{
				mScrollBar.Listener += OnScrollBarEvent;
				mScrollBar.SetRange(0, MaxScrollPos);
			}
		}

		protected void OnScrollBarEvent(ScrollBarWidget theWidget, ScrollBarEvent theEvent, object theParam)
		{
			if (theEvent == ScrollBarEvent.Change && theWidget.ScrollPos != mScrollPos)
			{
				SetScrollPos(theWidget.ScrollPos);
			}
		}

		protected void SetSelected(ListViewItemWidget theItem, bool theRaise)
		{
			if (theItem != null && theItem.Parent != this)
			{
				return;
			}
			if (mSelectedItem == theItem)
			{
				return;
			}
			if (mSelectedItem != null)
			{
				mSelectedItem.Selected = false;
			}
			mSelectedItem = theItem;
			if (mSelectedItem != null)
			{
				mSelectedItem.Selected = true;
			}
			if (theRaise)
			{
				raiseListViewEvent(ListViewEvent.Selchanged, mSelectedItem, null);
			}
		}

		public void raiseListViewEvent(ListViewEvent theEvent, ListViewItemWidget theItem, object theParam)
		{
			if (Listener != null)
			{
				Listener(this, theEvent, theItem, theParam);
			}
		}
	}
}
