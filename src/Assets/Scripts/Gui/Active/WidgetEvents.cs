/*
 * Declares the listener delegates and the event and state enums for buttons, checkboxes, combo
 * boxes, chat, forms, hint areas, panels, scroll bars and sliders. It also declares a callback
 * that receives an avatar texture. Each listener gets the sending widget and the event, and most
 * also get an untyped parameter whose meaning depends on the event.
 */
using UnityEngine;

using Geom2d;


namespace Gui
{
	//-----------------------------------------------------------------------------
	// Listeners
	//-----------------------------------------------------------------------------
	public delegate void ButtonListener(ButtonWidget theWidget, ButtonEvent theEvent, object theParam);
	public delegate void CheckboxListener(CheckboxWidget theWidget, CheckboxEvent theEvent);
	public delegate void ComboBoxListener(ComboBoxWidget theEdit, ComboBoxEvent theEvent, object theParam);
	/// <summary>
	/// theEcho is passed by reference, so the listener can change it and the caller sees the new
	/// value after the call returns.
	/// </summary>
	public delegate void ChatListener(ChatWidget theChat, ChatEvent theEvent, string theText, ref bool theEcho);
	public delegate void FormListener(Form theForm, FormEvent theEvent, object theParam);
	/// <summary>
	/// Hint area events carry three untyped parameters instead of one.
	/// </summary>
	public delegate void HintAreaListener(HintAreaWidget theWidget, HintAreaEvent theEvent, object theParam1, object theParam2, object theParam3);
	public delegate void PanelListener(PanelWidget theWidget, PanelEvent theEvent, object theParam);
	public delegate void ScrollBarListener(ScrollBarWidget theWidget, ScrollBarEvent theEvent, object theParam);
	public delegate void SliderListener(SliderWidget theWidget, SliderEvent theEvent, object theParam);
    /// <summary>
    /// Unlike the listeners above, this has no sender argument, only the texture.
    /// </summary>
    public delegate void getUserAvatarDelegate(Texture2D avatarTexture);
	//-----------------------------------------------------------------------------
	// Events
	//-----------------------------------------------------------------------------
	public enum ButtonEvent
	{
		/// <summary>
		/// Values 0 to 7 match AbilityEvent and SlotEvent member for member, and Click is 8 as in
		/// SlotEvent.
		/// </summary>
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
		/// MouseIn and MouseOver are aliases equal to MouseEnter (0). Switch cases on them would
		/// collide, and ToString may return any of the three names.
		/// </summary>
		MouseIn = MouseEnter, MouseOver = MouseEnter
	}
	//-----------------------------------------------------------------------------
	public enum CheckboxEvent
	{
		MouseEnter = 0,
		MouseLeave,
		Changed
	}
	//-----------------------------------------------------------------------------
	public enum ComboBoxEvent
	{
		Opened = 0,
		Closed,
		Changed
	}
	//-----------------------------------------------------------------------------
	public enum ChatEvent
	{
		AddItem = 0
	}
	//-----------------------------------------------------------------------------
	public enum DrumEvent
	{
		MouseEnter = 0,
		MouseLeave,
		MouseMove,
		Change
	}
	//-----------------------------------------------------------------------------
	public enum FormEvent
	{
		Activate = 0,
		Deactivate
	}
	//-----------------------------------------------------------------------------
	public enum HintAreaEvent
	{
		MouseEnter = 0,
		MouseLeave,
		MouseDown,
		MouseUp,
		MouseClick
	}
	//-----------------------------------------------------------------------------
	public enum PanelEvent
	{
		KeyPress = 0,
		MouseEnter,
		Scroll
	}
	//-----------------------------------------------------------------------------
	public enum ScrollBarEvent
	{
		MouseEnter = 0,
		MouseLeave,
		MouseMove,
		Change
	}
	//-----------------------------------------------------------------------------
	public enum SliderEvent
	{
		MouseEnter = 0,
		MouseLeave,
		MouseMove,
		Change
	}
	//-----------------------------------------------------------------------------
	// States
	//-----------------------------------------------------------------------------
	public enum ButtonState
	{
		/// <summary>
		/// Disable is 3 here, while AbilityState puts Disable at 5 after two frozen states. The
		/// state enums therefore cannot be converted into one another by value.
		/// </summary>
		Normal = 0,
		Active,
		Pressed,
		Disable
	}
	//-----------------------------------------------------------------------------
	public enum CheckboxState
	{
		Normal = 0,
		Active,
		Down,
		Disable
	}
}
