/*
 * Declares the edit widget's listener and character-check delegates, its attribute indices and
 * events, and the contracts for drag and drop, inventory containers, custom tabs and blinking
 * widgets. Drag and drop is split in two. Elements accept either a drop or a cancel. A ruler
 * tracks the hovered element, starts dragging and receives the outcome. Inventory containers are
 * rulers that also take slot presses and expose the selected slot.
 */
using System;
using UnityEngine;

using Geom2d;


namespace Gui
{
	//-----------------------------------------------------------------------------
	// Listeners
	//-----------------------------------------------------------------------------
	public delegate bool EditListener(EditWidget theEdit, EditEvent theEvent, object theParam);
	/// <summary>
	/// Receives the edit widget and one character at a time, and answers with a bool.
	/// </summary>
	public delegate bool EditCheckSymbol(EditWidget theEdit, char symbol);
	//-----------------------------------------------------------------------------
	// Attributes
	//-----------------------------------------------------------------------------
	public enum EditWidgetAttributes
	{
		/// <summary>
		/// font shares 0 with begin, and the eight attributes after it bring end to 8.
		/// </summary>
		begin	= 0,
		font	= begin,
		text,
		horz_align,
		vert_align,
		color,
		indent,
		line_spacing,
		length_limit,
		end
	}
	//-----------------------------------------------------------------------------
	// Events
	//-----------------------------------------------------------------------------
	public enum EditEvent
	{
		MouseEnter		= 0,
		MouseLeave,
		CursorChanged,
        Key,
        Char,
		Changed
	}
	//-----------------------------------------------------------------------------
	// Abilities
	//-----------------------------------------------------------------------------
	public interface IDragDropElement
	{
		bool AllowDrop { get; set; }

		void OnDragDrop(object theData);
		void OnDragCancel(object theData);
	}
	//-----------------------------------------------------------------------------
	public interface IDragDropRuler
	{
		void setMouseOver(IDragDropElement mouseOver);

		void startDragging(IDragDropElement mouseOver);
		/// <summary>
		/// bDrop tells whether the drag ended in a drop, and theData carries the dragged payload.
		/// </summary>
		void onDragResult(IDragDropElement Widget, bool bDrop, object theData);

		bool isDragging();

		void onAction(IDragDropElement widget);
	}

	public interface IDragDropScroll
	{
		/// <summary>
		/// Has the same hover-and-drag shape as IDragDropRuler. Its elements are spellbook drag
		/// targets, and the result's widget is an untyped object.
		/// </summary>
		void setMouseOver(SpellbookWidget.IDragOnSpellbook mouseOver);

		void startDragging(SpellbookWidget.IDragOnSpellbook dragWidget);
		void onDragResult(System.Object Widget, bool bDrop, object theData);
	}

	/// <summary>
	/// Inherits the whole drag-and-drop ruler contract and adds slot selection on top of it.
	/// </summary>
	public interface IInventoryContainer : IDragDropRuler
	{
		InventorySlotWidget selectedWidget { get; }

		/// <summary>
		/// isClick and doubleClick qualify the press, so this one method serves plain presses,
		/// clicks and double clicks.
		/// </summary>
		void onSlotDown(InventorySlotWidget slotWidget, bool isClick, bool doubleClick);
	}
	//-----------------------------------------------------------------------------
	public interface ICustomTab<T> where T : Widget, new()
	{
		/// <summary>
		/// Subscribers receive a T, and the constraint limits T to Widget types that have a public
		/// parameterless constructor.
		/// </summary>
		event System.Action<T> activated;
		bool isActive { get; set; }
	}

	public interface IBlinker
	{
		bool blinking { get; set; }
		BlinkStrategy blinkStrategy { get; set; }
		/// <summary>
		/// Supplies a default strategy, which can then be assigned to blinkStrategy.
		/// </summary>
		BlinkStrategy makeDefaultBlinkStrategy();
	}
}
