/*
 * Declares the slot widget's listener delegate, the attribute indices that slot descriptions use,
 * and the slot event and state enums.
 */
using UnityEngine;


using Geom2d;


namespace Gui
{
	//-----------------------------------------------------------------------------
	// Listeners
	//-----------------------------------------------------------------------------
	public delegate void SlotListener(SlotWidget theWidget, SlotEvent theEvent, object theParam);
	//-----------------------------------------------------------------------------
	// Attributes
	//-----------------------------------------------------------------------------
	public enum SlotWidgetAttributes
	{
		/// <summary>
		/// image is 0 and tooltip is 6, so end is 7, the attribute count.
		/// </summary>
		begin	= 0,
		image	= begin,
		image_rows,
		image_cols,
		icon,
		icon_rows,
		icon_cols,
		tooltip,
		end
	}
	//-----------------------------------------------------------------------------
	// Events
	//-----------------------------------------------------------------------------
	public enum SlotEvent
	{
		MouseEnter = 0,
		MouseLeave,
		MouseMove,
		MouseDrag,
		MouseDown,
		MouseUp,
		MouseWheel,
		DownTick,
		Click,
		/// <summary>
		/// DragDrop and DragCancel follow Click at 9 and 10, extending the 0 to 8 mouse numbering
		/// shared with ButtonEvent.
		/// </summary>
		DragDrop,
		DragCancel
	}
	//-----------------------------------------------------------------------------
	// States
	//-----------------------------------------------------------------------------
	public enum SlotState
	{
		Normal = 0,
		Active,
		Pressed,
		/// <summary>
		/// Hilight sits at 3, which pushes Disable to 4, unlike ButtonState.
		/// </summary>
		Hilight,
		Disable
	}
}
