/*
 * Items are built in AddItem from the list's item_* attributes and wired to OnItemEvent, which
 * selects an item on a press and forwards its events to Listener. Layout is deferred: changes set
 * mLayoutInvalid, and UpdateLayout runs at the next OnUpdateState or at once on request. Scrolling
 * keeps mScrollPos within 0..MaxScrollPos and shifts Origin by it. A scroll bar found by name in
 * the form is kept in step both ways. Children that are not ListItemWidget are skipped by
 * counting, indexing, layout and RemoveAllItems.
 */
using System.Collections.Generic;
using Common;
using Geom2d;
using Graphics;
using UnityEngine;
using Color = UnityEngine.Color;

namespace Gui
{
	/// <summary>
	/// A list of text items (ListItemWidget) laid out top to bottom at the list's width, scrolled by the mouse
	/// wheel or by a scroll bar of the form named by "scrollbar"; a mouse press on an item selects it.
	/// The items are made from the item_* attributes of the list.
	/// </summary>
	public class ListWidget : AnchorWidget
	{
		public new const string TypeName = "list";

		[BindAttribute("font")]
		protected string mFontId = string.Empty;
		[BindAttribute("horz_align")]
		protected HorzAlign mHorzAlign = HorzAlign.left;
		[BindAttribute("vert_align")]
		protected VertAlign mVertAlign = VertAlign.center;
		[BindAttribute("color")]
		protected Color mColor = Color.white;
		[BindAttribute("indent")]
		protected RectIndent mIndent = RectIndent.Empty;
		[BindAttribute("wordwrap")]
		protected bool mWordWrap = false;
		[BindAttribute("item_image")]
		protected string mItemImageId = string.Empty;
		[BindAttribute("item_image_rows")]
		protected uint mItemImageRows = 1;
		[BindAttribute("item_image_cols")]
		protected uint mItemImageCols = 1;
		[BindAttribute("item_spacing")]
		protected int mItemSpacing = 0;
		/// Height of an item (0: the height of its text or image).
		[BindAttribute("item_size")]
		protected int mItemSize = 0;
		[BindAttribute("item_border")]
		protected RectIndent mItemBorder = RectIndent.Empty;
		/// Name of a scroll bar of the form that scrolls this list.
		[BindAttribute("scrollbar")]
		protected string mScrollBarName = string.Empty;
		/// Pixels scrolled per unit of the mouse wheel (a notch is 0.1).
		[BindAttribute("wheel_speed")]
		protected int mWheelSpeed = 200;

		/// <summary>
		/// Points only at a child of this list; RemoveItem and RemoveAllItems clear it.
		/// </summary>
		protected ListItemWidget mSelectedItem;
		protected int mScrollPos;
		/// <summary>
		/// Sum of the visible items' heights plus the spacings between them, as computed by
		/// UpdateLayout; MaxScrollPos is derived from it.
		/// </summary>
		protected int mContentHeight;
		/// <summary>
		/// Set by any change to the items and cleared by UpdateLayout; until then item rects and
		/// the scroll range are stale.
		/// </summary>
		protected bool mLayoutInvalid = true;
		protected ScrollBarWidget mScrollBar;

		public ListWidget() : base()
		{
			if (GetType() == typeof(ListWidget))
			{
				Reset();
			}
		}

		public ListListener Listener { get; set; }

		/// The selected item (null: none). Setting it raises no event.
		public ListItemWidget SelectedItem
		{
			get { return mSelectedItem; }
			set { SetSelected(value, false); }
		}

		public int ScrollPos
		{
			get { return mScrollPos; }
			set { SetScrollPos(value); }
		}

		public int MaxScrollPos
		{
			// Content 500 high in a list 200 high gives 300; content shorter than the list gives
			// 0, so it cannot scroll.
			get { return System.Math.Max(0, mContentHeight - Height); }
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		public override Widget Copy(Widget theWidget)
		{
			base.Copy(theWidget);
			ListWidget aWidget = theWidget as ListWidget;
			if (aWidget != null)
			{
				mFontId = aWidget.mFontId;
				mHorzAlign = aWidget.mHorzAlign;
				mVertAlign = aWidget.mVertAlign;
				mColor = aWidget.mColor;
				mIndent = aWidget.mIndent;
				mWordWrap = aWidget.mWordWrap;
				mItemImageId = aWidget.mItemImageId;
				mItemImageRows = aWidget.mItemImageRows;
				mItemImageCols = aWidget.mItemImageCols;
				mItemSpacing = aWidget.mItemSpacing;
				mItemSize = aWidget.mItemSize;
				mItemBorder = aWidget.mItemBorder;
				mScrollBarName = aWidget.mScrollBarName;
				mWheelSpeed = aWidget.mWheelSpeed;
				// Every ListItemWidget child now held is pointed at this list's OnItemEvent, so
				// its presses select and report here.
				for (LinkedListNode<Widget> it = mChilds.First; it != null; it = it.Next)
				{
					ListItemWidget anItem = it.Value as ListItemWidget;
					if (anItem != null)
					{
						anItem.Listener = OnItemEvent;
					}
				}
			}
			return this;
		}

		public override void Reset()
		{
			base.Reset();
			mFontId = string.Empty;
			mHorzAlign = HorzAlign.left;
			mVertAlign = VertAlign.center;
			mColor = Color.white;
			mIndent = RectIndent.Empty;
			mWordWrap = false;
			mItemImageId = string.Empty;
			mItemImageRows = 1;
			mItemImageCols = 1;
			mItemSpacing = 0;
			mItemSize = 0;
			mItemBorder = RectIndent.Empty;
			mScrollBarName = string.Empty;
			mWheelSpeed = 200;
			mSelectedItem = null;
			mScrollPos = 0;
			mContentHeight = 0;
			mLayoutInvalid = true;
			Listener = null;
		}

		public override Widget Clone()
		{
			return new ListWidget().Copy(this);
		}

		//=======================================================================
		/// Adds an item showing the text; theUpdate lays the list out at once (else at the next update).
		public ListItemWidget AddItem(string theText, bool theUpdate)
		{
			ListItemWidget anItem = new ListItemWidget();
			anItem.FontId = mFontId;
			anItem.TextHorzAlign = mHorzAlign;
			anItem.TextVertAlign = mVertAlign;
			anItem.TextColor = mColor;
			anItem.TextIndent = mIndent;
			anItem.WordWrap = mWordWrap;
			// Without item_image, the item keeps its own image settings.
			if (!string.IsNullOrEmpty(mItemImageId))
			{
				anItem.ImageId = mItemImageId;
				anItem.Image.Rows = mItemImageRows;
				anItem.Image.Cols = mItemImageCols;
			}
			anItem.Border = mItemBorder;
			anItem.Text = theText;
			// The listener is wired before the item is added, so its first events already reach
			// the list.
			anItem.Listener = OnItemEvent;
			AddChild(anItem);

			InvalidateLayout();
			// Without theUpdate, the new item has no place and the scroll range excludes it until
			// the next OnUpdateState.
			if (theUpdate)
			{
				UpdateLayout();
			}
			return anItem;
		}

		/// Removes the item; false when it is not an item of this list.
		public bool RemoveItem(ListItemWidget theItem)
		{
			if (theItem == null || theItem.Parent != this)
			{
				return false;
			}
			if (theItem == mSelectedItem)
			{
				mSelectedItem = null;
			}
			// A removed item no longer reports to this list.
			theItem.Listener = null;
			RemoveChild(theItem);
			InvalidateLayout();
			return true;
		}

		public void RemoveAllItems()
		{
			mSelectedItem = null;
			// Only ListItemWidget children go; any other children stay.
			RemoveChilds(w => w is ListItemWidget, false);
			InvalidateLayout();
		}

		public int GetItemCount()
		{
			int aCount = 0;
			for (LinkedListNode<Widget> it = mChilds.First; it != null; it = it.Next)
			{
				if (it.Value is ListItemWidget)
				{
					++aCount;
				}
			}
			return aCount;
		}

		public ListItemWidget GetItem(int theIndex)
		{
			// The index counts only ListItemWidget children, in their order; a negative or too
			// large index gives null.
			int anIndex = 0;
			for (LinkedListNode<Widget> it = mChilds.First; it != null; it = it.Next)
			{
				ListItemWidget anItem = it.Value as ListItemWidget;
				if (anItem != null)
				{
					if (anIndex == theIndex)
					{
						return anItem;
					}
					++anIndex;
				}
			}
			return null;
		}

		/// Scrolls so that the item is inside the list's rect.
		public void EnsureVisible(ListItemWidget theItem)
		{
			if (theItem == null || theItem.Parent != this)
			{
				return;
			}
			// The layout is always rebuilt so that Y is current. Example: item at Y 300, height
			// 40, list height 200, scroll 50: 340 > 250, so it scrolls to 140.
			UpdateLayout();
			if (theItem.Y < mScrollPos)
			{
				SetScrollPos(theItem.Y);
			}
			else if (theItem.Y + theItem.Height > mScrollPos + Height)
			{
				SetScrollPos(theItem.Y + theItem.Height - Height);
			}
		}

		public void InvalidateLayout()
		{
			mLayoutInvalid = true;
			Invalidate();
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
				// Unsubscribing and forgetting the bar lets LinkScrollBar link it again if the
				// list is added back to a form.
				mScrollBar.Listener -= OnScrollBarEvent;
				mScrollBar = null;
			}
		}

		public override void OnUpdateState()
		{
			base.OnUpdateState();
			// the scroll bar may come later than the list in the layout of the form
			LinkScrollBar();
			if (mLayoutInvalid)
			{
				// A pending layout also updates the scroll bar and the clamped scroll position.
				UpdateLayout();
			}
			else
			{
				// the list's own height may have changed
				UpdateScrollBar();
				SetScrollPos(mScrollPos);
			}
		}

		public override void MouseWheel(float theValue)
		{
			base.MouseWheel(theValue);
			// A positive value moves toward the top; one notch of 0.1 at speed 200 moves 20
			// pixels.
			SetScrollPos(mScrollPos - (int)(theValue * mWheelSpeed));
		}

		//=======================================================================
		protected void UpdateLayout()
		{
			// The flag is cleared first, so the work below counts as done even if it is entered
			// again.
			mLayoutInvalid = false;
			int aY = 0;
			bool aFirst = true;
			for (LinkedListNode<Widget> it = mChilds.First; it != null; it = it.Next)
			{
				ListItemWidget anItem = it.Value as ListItemWidget;
				// Hidden items take no room and keep their old rect.
				if (anItem == null || !anItem.Visible)
				{
					continue;
				}
				if (!aFirst)
				{
					aY += mItemSpacing;
				}
				aFirst = false;
				// Every item gets the list's width. Example: three items 30 high with spacing 5
				// sit at Y 0, 35 and 70, so the content height is 100.
				anItem.Width = Width;
				int aHeight = mItemSize > 0 ? mItemSize : anItem.GetActualSize().height;
				anItem.Rect = new Geom2d.Rect(0, aY, Width, aHeight);
				aY += aHeight;
			}
			mContentHeight = aY;
			UpdateScrollBar();
			// Re-clamping is needed because the content may have shrunk below the present scroll
			// position.
			SetScrollPos(mScrollPos);
		}

		protected void SetScrollPos(int thePos)
		{
			int aPos = System.Math.Max(0, System.Math.Min(thePos, MaxScrollPos));
			mScrollPos = aPos;
			// The negative origin moves all children up by the scroll position.
			Origin = new Vector(0, -mScrollPos);
			// The bar is set only when it differs. With the same check in OnScrollBarEvent, this
			// keeps the list and the bar from setting each other back and forth.
			if (mScrollBar != null && mScrollBar.ScrollPos != mScrollPos)
			{
				mScrollBar.ScrollPos = mScrollPos;
			}
		}

		protected void LinkScrollBar()
		{
			// The link is made once and needs both a name and a form; a bar not found yet is
			// looked up again at each OnUpdateState.
			if (mScrollBar != null || string.IsNullOrEmpty(mScrollBarName) || form == null)
			{
				return;
			}
			mScrollBar = form.FindWidget(mScrollBarName) as ScrollBarWidget;
			if (mScrollBar != null)
			{
				mScrollBar.Listener += OnScrollBarEvent;
				UpdateScrollBar();
			}
		}

		protected void UpdateScrollBar()
		{
			if (mScrollBar != null)
			{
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

		protected void SetSelected(ListItemWidget theItem, bool theRaise)
		{
			// A widget that is not a child is ignored. Null clears the selection. Choosing the
			// same item again does nothing and raises no event.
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
				raiseListEvent(ListEvent.Selchanged, mSelectedItem);
			}
		}

		protected void OnItemEvent(ListItemWidget theItem, ListItemEvent theEvent, object theParam)
		{
			// On a press the selection changes, and Selchanged is raised before ItemMouseDown.
			// Other item events are ignored here.
			switch (theEvent)
			{
				case ListItemEvent.MouseEnter:
					raiseListEvent(ListEvent.ItemMouseEnter, theItem);
					break;
				case ListItemEvent.MouseLeave:
					raiseListEvent(ListEvent.ItemMouseLeave, theItem);
					break;
				case ListItemEvent.MouseMove:
					raiseListEvent(ListEvent.ItemMouseMove, theItem);
					break;
				case ListItemEvent.MouseDrag:
					raiseListEvent(ListEvent.ItemMouseDrag, theItem);
					break;
				case ListItemEvent.MouseDown:
					SetSelected(theItem, true);
					raiseListEvent(ListEvent.ItemMouseDown, theItem);
					break;
				case ListItemEvent.MouseUp:
					raiseListEvent(ListEvent.ItemMouseUp, theItem);
					break;
			}
		}

		public void raiseListEvent(ListEvent theEvent, ListItemWidget theItem)
		{
			if (Listener != null)
			{
				Listener(this, theEvent, theItem);
			}
		}
	}
}
