/*
 * A scrollable container that computes the union of its children's rectangles as its content bound
 * and scrolls them by moving mOrigin. It links to vertical and horizontal ScrollBarWidgets, looked
 * up in the parent by the names bound from layout data. Scroll-bar Change events move the origin,
 * while wheel, touch and EnsureVisible scrolling move it directly or through the bars.
 * OnUpdateState is where the content bound is recalculated and the scroll bars are re-linked and
 * re-ranged. InvalidateBound is called whenever children change, and panelListener receives
 * mouse-enter, scroll and key events.
 */
using System;
using UnityEngine;
using Geom2d;
using Common;
using Gui.Interfaces;
using Rect = Geom2d.Rect;


namespace Gui
{
public class PanelWidget : AnchorWidget, ITouchScrollWidget
{

	public enum AutoWheelScroll
	{
		X,
		Y
	}

	// *** CONSTANTS ***
	public const string TypeName = "panel";

	// *** DECLARATION ***
	protected Rect mBound = new Rect(0, 0, 0, 0);
	protected ScrollBarWidget mVertScrollBar = null;
	/// <summary>
	/// Both listener fields point at OnScrollEvent. They are stored once in the constructor and
	/// used for both subscribing and unsubscribing.
	/// </summary>
	protected ScrollBarListener mVertScrollBarListener;
	protected ScrollBarWidget mHorzScrollBar = null;
	protected ScrollBarListener mHorzScrollBarListener;
	/// <summary>
	/// Set by InvalidateBound and cleared in OnUpdateState after the bound is recomputed.
	/// </summary>
	protected bool mInvalidBound = false;
	public PanelListener panelListener;

	[BindAttribute("vert_scroll_bar")] protected string mVertScrollBarName = String.Empty;
	[BindAttribute("horz_scroll_bar")] protected string mHorzScrollBarName = String.Empty;
	[BindAttribute("auto_wheel_scroll_axis")] protected AutoWheelScroll mAutoWheelScrollAxis = AutoWheelScroll.Y;
	// шаг колеса
	const int _mDefScrollSpeed = 100;
	/// <summary>
	/// Pixels scrolled per wheel unit; it is copied to each scroll bar when the bar is linked.
	/// </summary>
	[BindAttribute("wheel_scroll_speed")] protected int mWheelSpeed = _mDefScrollSpeed;

	// Конструктор
	public PanelWidget()
	{
		mVertScrollBarListener = OnScrollEvent;
		mHorzScrollBarListener = OnScrollEvent;

		if (GetType() == typeof(PanelWidget))
			Reset();
	}

	/// <summary>
	/// Scrolls only through the linked scroll bars, adding the drag delta to their positions. With
	/// no bar linked, a touch drag has no effect here, and nothing happens while the tutorial runs.
	/// </summary>
	void Gui.Interfaces.ITouchScrollWidget.OnTouchScroll(Geom2d.Vector thePosDelta)
	{
		// if tutorial playing then don't scroll
		if (TutorialManager.Singleton.Started)
			return;
		
		if (mHorzScrollBar != null)
		{
			int newPos = mHorzScrollBar.ScrollPos + thePosDelta.X;
			mHorzScrollBar.SetPos(newPos);
		}
		if (mVertScrollBar != null)
		{
			int newPos = mVertScrollBar.ScrollPos + thePosDelta.Y;
			mVertScrollBar.SetPos(newPos);
		}
	}

	public Rect Bound { get { return mBound; } }

	public ScrollBarWidget VertScrollBar
	{
		get { return mVertScrollBar; }
		set
		{
			// The panel unsubscribes from the old bar first, so the old bar no longer moves it.
			if (mVertScrollBar != null)
				mVertScrollBar.Listener -= mVertScrollBarListener;

			mVertScrollBar = value;

			if (mVertScrollBar != null)
			{
				// The bar's name is copied into the name field so the mismatch checks in
				// OnUpdateState see the link as current. Assigning null keeps the old name, which
				// makes OnUpdateState look the bar up again.
				mVertScrollBarName = mVertScrollBar.Name;
				mVertScrollBar.Listener += mVertScrollBarListener;
				mVertScrollBar.WheelSpeed = mWheelSpeed;
				UpdateScrollbar();
			}
		}
	}

	public ScrollBarWidget HorzScrollBar
	{
		get { return mHorzScrollBar; }
		set
		{
			if (mHorzScrollBar != null)
				mHorzScrollBar.Listener -= mHorzScrollBarListener;

			mHorzScrollBar = value;

			if (mHorzScrollBar != null)
			{
				mHorzScrollBarName = mHorzScrollBar.Name;
				mHorzScrollBar.Listener += mHorzScrollBarListener;
				mHorzScrollBar.WheelSpeed = mWheelSpeed;
				UpdateScrollbar();
			}
		}
	}

	public string VertScrollBarName
	{
		get { return mVertScrollBarName; }
		set
		{
			if (mVertScrollBarName != value)
			{
				mVertScrollBarName = value;
				// Only the name changes here; the actual bar is re-resolved in OnUpdateState when
				// the name and the linked bar disagree.
				Invalidate();
			}
		}
	}

	public string HorzScrollBarName
	{
		get { return mHorzScrollBarName; }
		set
		{
			if (mHorzScrollBarName != value)
			{
				mHorzScrollBarName = value;
				Invalidate();
			}
		}
	}

	public AutoWheelScroll AutoWheelScrollAxis
	{
		get { return mAutoWheelScrollAxis; }
		set { mAutoWheelScrollAxis = value; }
	}

	public int WheelSpeed
	{
		get { return mWheelSpeed; }
		set { mWheelSpeed = value; }
	}

	public override string GetTypeName()
	{
		return TypeName;
	}

	public override Widget Copy(Widget theWidget)
	{
		base.Copy(theWidget);

		PanelWidget pane = theWidget as PanelWidget;
		if (pane != null)
		{
		}

		return this;
	}

	public override void Reset()
	{
		base.Reset();
		mBound = Rect.Empty;
		mWantFocus = true;
	}

	public override Widget Clone()
	{
		return new PanelWidget().Copy(this);
	}

	public override void OnAddedToParent()
	{
		base.OnAddedToParent();

		// Scroll bars are siblings, so they can only be resolved once the parent is known.
		VertScrollBar = Parent.FindWidget(mVertScrollBarName) as ScrollBarWidget;
		HorzScrollBar = Parent.FindWidget(mHorzScrollBarName) as ScrollBarWidget;

		Invalidate();
	}

	public override void OnChildAdded(Widget theWidget)
	{
		base.OnChildAdded(theWidget);

		InvalidateBound();
	}

	public override void OnChildRemoved(Widget theWidget)
	{
		base.OnChildRemoved(theWidget);

		InvalidateBound();
	}

	public override void OnUpdateState()
	{
		base.OnUpdateState();

		// Children are forced to update themselves before the bound is computed from their
		// rectangles.
		foreach (Widget child in mChilds)
			child.UpdateState(Widget.UpdateOptions.Force | Widget.UpdateOptions.SelfOnly);

		// The bar is looked up again when a name exists without a bar, a bar exists without a
		// name, or the names differ.
		if (mVertScrollBar == null && !string.IsNullOrEmpty(mVertScrollBarName) ||
		    mVertScrollBar != null && string.IsNullOrEmpty(mVertScrollBarName) ||
		    mVertScrollBar != null && mVertScrollBarName != mVertScrollBar.Name)
			VertScrollBar = Parent.FindWidget(mVertScrollBarName) as ScrollBarWidget;

		if (mHorzScrollBar == null && !string.IsNullOrEmpty(mHorzScrollBarName) ||
		    mHorzScrollBar != null && string.IsNullOrEmpty(mHorzScrollBarName) ||
		    mHorzScrollBar != null && mHorzScrollBarName != mHorzScrollBar.Name)
			HorzScrollBar = Parent.FindWidget(mHorzScrollBarName) as ScrollBarWidget;

		// Recomputes the content bound only after InvalidateBound, then re-ranges the bars from
		// the fresh bound.
		if (mInvalidBound)
		{
			OnUpdateBound();
			mInvalidBound = false;
		}

		UpdateScrollbar();
		Manager.Singleton.InvalidateLayout();
	}

	public virtual void OnUpdateBound()
	{
		UpdateBound();
	}

	public override void MouseEnter()
	{
		base.MouseEnter();

		if (panelListener != null)
			panelListener(this, PanelEvent.MouseEnter, null);
	}

	public override void MouseWheel(float theValue)
	{
		base.MouseWheel(theValue);

		Vector delta;
		// The wheel value is scaled by the speed and applied to a single axis; with the default Y
		// axis and speed 100, a wheel value of -1 gives a delta of (0, -100).
		if (mAutoWheelScrollAxis == AutoWheelScroll.X)
			delta = new Vector((int)(theValue * mWheelSpeed), 0);
		else
			delta = new Vector(0, (int)(theValue * mWheelSpeed));

		Scroll(delta);
	}

	// Функция прокручивает панель, чтобы был хорошо виден дочерний виджет
	public virtual bool EnsureVisible(Widget theWidget)
	{
		// Returns false for widgets that are not children, and also when the child is already
		// fully visible.
		if (FindChild(theWidget) == null)
			return false;

		// Brings the bound and the child rectangles up to date before measuring.
		UpdateState();

		Rect r = theWidget.Rect;
		// Converts the child rectangle into visible coordinates by adding the current scroll
		// origin.
		r.Offset(mOrigin);

		if (LocalRect.Contains(r))
			return false;

		bool was_scrolled = false;

		// Прокрутка по вертикали
		if (r.pt00.y < 0)
		{
			mOrigin.y -= r.Pt00.y;
			was_scrolled = true;
		}
		else if(r.pt11.y > Height)
		{
			// Aligns the child's bottom edge with the panel bottom unless that would push its top
			// above 0. For example, with height 200, a child at 150..300 moves up by 100, while a
			// child at 50..400 (taller than the panel) moves up only by 50 so its top lands at 0.
			mOrigin.y += Math.Max(Height - r.pt11.y, -r.pt00.y);
			was_scrolled = true;
		}

		// Прокрутка по горизонтали
		if (r.pt00.x < 0)
		{
			mOrigin.x -= r.Pt00.x;
			was_scrolled = true;
		}
		else if(r.pt11.x > Width)
		{
			// The same rule applied horizontally, using Width.
			mOrigin.x += Math.Max(Width - r.pt11.x, -r.pt00.x);
			was_scrolled = true;
		}

		// Уведомить о необходимости перерисовки
		if (was_scrolled)
			Invalidate();

		return true;
	}

	public override Size GetActualSize()
	{
		// Forces a bound recalculation so the size reflects the current children; an empty bound
		// falls back to the base size.
		InvalidateBound();
		UpdateState();

		if (mBound.IsEmpty)
			return base.GetActualSize();

		return mBound.Size;
	}

	// Обработчик событий полосы прокрутки
	protected void OnScrollEvent(ScrollBarWidget theScrollBar, ScrollBarEvent theEvent, object theParam)
	{
		if (theEvent != ScrollBarEvent.Change)
			return;

		// The scroll position is positive downward and the origin is its negation, e.g. a position
		// of 120 gives Origin.y = -120.
		if (theScrollBar == mVertScrollBar && mOrigin.y != theScrollBar.ScrollPos)
			Origin = new Vector(mOrigin.x, -theScrollBar.ScrollPos);

		if (theScrollBar == mHorzScrollBar && mOrigin.x != theScrollBar.ScrollPos)
			Origin = new Vector(-theScrollBar.ScrollPos, mOrigin.y);
	}

	// Специальная функция, которая сообщает, что границы виджетов
	//  нужно пересчитать при следующей перерисовке.
	public void InvalidateBound()
	{
		mInvalidBound = true;
		Invalidate();
	}

	// Метод, позволяющий прокручивать закладку на заданное смещение
	public void Scroll(Vector thePos)
	{
		// max is how far the content overflows the panel. The origin moves only if there is room
		// in the requested direction, and is clamped to [-max, mBound.Y]. For example, with bound
		// height 500 and panel height 200, max = 300, and an origin of -100 scrolled by -250
		// clamps to -300.
		int max = mBound.Height-Height;
		if (max > 0)
		{
			if ((mOrigin.y < 0 && thePos.y > 0) ||
		    (mOrigin.y > -max && thePos.y < 0))
			{
				mOrigin.y += thePos.y;
				if (mOrigin.y > mBound.Y)
					mOrigin.y = mBound.Y;

				if (mOrigin.y < -max)
					mOrigin.y = -max;

				Invalidate();
			}
		}

		int maxW = mBound.Width - Width;
		if (maxW > 0)
		{
			if ((mOrigin.x < 0 && thePos.x > 0) ||
		    (mOrigin.x > -maxW && thePos.x < 0))
			{
				mOrigin.x += thePos.x;
				if (mOrigin.x > mBound.X)
					mOrigin.x = mBound.X;

				if (mOrigin.x < -maxW)
					mOrigin.x = -maxW;

				Invalidate();
			}
		}

		// The bars are synced and the listener is notified even when nothing moved.
		UpdateScrollbar();
		if (panelListener != null)
			panelListener(this, PanelEvent.Scroll, thePos);
	}

	protected void UpdateBound()
	{
		// Обнуляю границы
		mBound = Rect.Empty;

		// Если нет детей, тогда выхожу
		if (mChilds.Count == 0)
		{
			// With no children, the bars are re-ranged from the cleared bound straight away.
			UpdateScrollbar();
			return;
		}

		// Обновляю границы
		for (var node = mChilds.First; node != null; node = node.Next)
			mBound.Union(node.Value.Rect);
	}

	protected void UpdateScrollbar()
	{
		if (mVertScrollBar != null)
		{
			// The bar range starts at mBound.Y and spans the overflow. For example, with bound
			// height 500 and height 200, the span is 300, and an Origin.y of -120 sets the
			// position to 120. Content that fits collapses the range to (0, 0).
			if (mBound.Height > Height)
			{
				mVertScrollBar.SetRange(mBound.Y, mBound.Height-Height);
				mVertScrollBar.SetPos(-Origin.y);
			}
			else
				mVertScrollBar.SetRange(0, 0);
		}

		if (mHorzScrollBar != null)
		{
			if (mBound.Width > Width)
			{
				mHorzScrollBar.SetRange(mBound.X, mBound.Width-Width);
				mHorzScrollBar.SetPos(-Origin.x);
			}
			else
				mHorzScrollBar.SetRange(0, 0);
		}
	}

	public override void KeyDown(KeyCode theKey)
	{
		base.KeyDown(theKey);

		if (panelListener != null)
			panelListener(this, PanelEvent.KeyPress, theKey);
	}
}

} // namespace Gui
