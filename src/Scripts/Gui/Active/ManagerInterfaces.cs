/*
 * Declares the manager listener, which takes two untyped parameters whose meaning depends on the
 * event. It also lists the manager events, from rendering and mouse input to screen changes.
 */
using Geom2d;


namespace Gui
{
	//-----------------------------------------------------------------------------
	// Listeners
	//-----------------------------------------------------------------------------
	public delegate void ManagerListener(Manager theManager, ManagerEvent theEvent, object theParam0, object theParam1);
	//-----------------------------------------------------------------------------
	// Events
	//-----------------------------------------------------------------------------
	public enum ManagerEvent
	{
		Render = 0,
		MouseMove,
		MouseButtonDown,
		MouseButtonUp,
		OverWidgetChanged,
		OverFormChanged,
		ScreenResoulution,
		ScreenMode
	}
}
