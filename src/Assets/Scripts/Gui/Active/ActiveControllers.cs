/*
 * Declares the input events, states and listener callback for ability widgets, which receive the
 * widget, the event and an untyped parameter.
 */
namespace Gui
{
	public enum AbilityEvent
	{
		MouseEnter = 0,
		MouseLeave,
		MouseMove,
		MouseDrag,
		MouseDown,
		MouseUp,
		MouseWheel,
		DownTick,
		Press
	}

	public delegate void	AbilityListener(AbilityWidget theWidget, AbilityEvent theEvent, object theParam);

	public enum AbilityState
	{
		Normal = 0,
		Active,
		Pressed,
		WeakFrozen,
		Frozen,
		Disable
	}
}
