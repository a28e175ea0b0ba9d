/*
 * Declares the listener delegates, events and states for list and list view widgets and their
 * items. List-level listeners receive the item the event concerns, and the list view listener also
 * gets an untyped parameter. Item listeners get an untyped parameter instead of an item.
 */
using UnityEngine;

using Geom2d;


namespace Gui
{
	//-----------------------------------------------------------------------------
	public delegate void ListListener(ListWidget theWidget, ListEvent theEvent, ListItemWidget theItem);
	public delegate void ListItemListener(ListItemWidget theWidget, ListItemEvent theEvent, object theParam);
	public delegate void ListViewItemListener(ListViewItemWidget theWidget, ListViewItemEvent theEvent, object theParam);
	public delegate void ListViewListener(ListViewWidget theWidget, ListViewEvent theEvent, ListViewItemWidget theItem, object param);
	//-----------------------------------------------------------------------------
	// Events
	//-----------------------------------------------------------------------------
	public enum ListEvent
	{
		/// <summary>
		/// Selchanged is 0 and the item events follow in their own order. ListEvent and
		/// ListItemEvent values therefore cannot be cast between each other.
		/// </summary>
		Selchanged = 0,
		ItemMouseEnter,
		ItemMouseLeave,
		ItemMouseDown,
		ItemMouseUp,
		ItemMouseMove,
		ItemMouseDrag
	}
	//-----------------------------------------------------------------------------
	public enum ListViewEvent
	{
		/// <summary>
		/// Unlike ListEvent, list view events add the view's own MouseEnter and MouseLeave at 1 and
		/// 2, so ItemMouseEnter is 3 here but 1 in ListEvent.
		/// </summary>
		Selchanged = 0,
		MouseEnter,
		MouseLeave,
		ItemMouseEnter,
		ItemMouseLeave,
		ItemMouseDown,
		ItemMouseUp,
		ItemMouseMove,
		ItemMouseDrag,
		ItemMouseClick,
		ItemMouseWheel,
	}
	//-----------------------------------------------------------------------------
	public enum ListItemEvent
	{
		MouseEnter = 0,
        MouseLeave,
        MouseMove,
        MouseDrag,
        MouseDown,
	    MouseUp,
        /// <summary>
        /// ListItemEvent has no MouseWheel, so MouseClick is 6 and DownTick is 7. ListViewItemEvent
        /// inserts MouseWheel at 7, which moves DownTick to 8.
        /// </summary>
        MouseClick,
        DownTick
	}
	//-----------------------------------------------------------------------------
	public enum ListViewItemEvent
	{
		MouseEnter = 0,
        MouseLeave,
        MouseMove,
        MouseDrag,
        MouseDown,
	    MouseUp,
        MouseClick,
		MouseWheel,
        DownTick
	}
	//-----------------------------------------------------------------------------
	// States
	//-----------------------------------------------------------------------------
	public enum ListItemState
	{
		/// <summary>
		/// Selected takes the slot that Pressed holds in ButtonState, and both item state enums
		/// share the same values.
		/// </summary>
		Normal = 0,
		Active,
		Selected,
		Disable
	}
	//-----------------------------------------------------------------------------
	public enum ListViewItemState
	{
		Normal = 0,
		Active,
		Selected,
		Disable
	}
}
