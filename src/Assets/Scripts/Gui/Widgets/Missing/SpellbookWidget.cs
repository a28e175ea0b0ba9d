using System;
using System.Collections.Generic;

namespace Gui
{
	/// <summary>
	/// The spellbook: the scrolls of the shelf (SpellbookScrollWidget) and the quick scroll slots
	/// (SpellbookQuickScrollWidget) of its layout, owned by it. A scroll dragged from the shelf or from a
	/// slot and dropped on an unlocked slot goes into that slot (two slots swap their scrolls); the slots'
	/// scroll ids are then written to the hero's hot spells and HotScrollsChanged is raised. A click on a
	/// slot selects it.
	/// </summary>
	public class SpellbookWidget : CustomWidget, IDragDropScroll
	{
		public new const string TypeName = "SpellbookWidget";

		/// A scroll that can be dragged in the spellbook.
		public interface IDragOnSpellbook
		{
			uint scrollItemId { get; }
			bool isHasItem { get; }
			string dragImageName { get; }
			Geom2d.Size dragImageSize { get; }
		}

		protected List<SpellbookQuickScrollWidget> _quickScrolls = new List<SpellbookQuickScrollWidget>();
		protected List<SpellbookScrollWidget> _scrolls = new List<SpellbookScrollWidget>();
		protected IDragOnSpellbook _mouseOver;
		protected IDragOnSpellbook _dragging;

		public SpellbookWidget() : base()
		{
			if (GetType() == typeof(SpellbookWidget))
			{
				Reset();
			}
		}

		/// Raised when the scrolls of the quick slots changed (to be saved).
		public event Action<SpellbookWidget> HotScrollsChanged;

		/// The selected quick slot (null: none).
		public SpellbookQuickScrollWidget selectedQuickScroll { get; private set; }

		/// The quick scroll slots, in their order.
		public List<SpellbookQuickScrollWidget> quickScrolls
		{
			get { return _quickScrolls; }
		}

		/// The scroll under the mouse (null: none).
		public IDragOnSpellbook mouseOver
		{
			get { return _mouseOver; }
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		public override Widget Clone()
		{
			return new SpellbookWidget().Copy(this);
		}

		public override void Reset()
		{
			_quickScrolls.Clear();
			_scrolls.Clear();
			_mouseOver = null;
			_dragging = null;
			selectedQuickScroll = null;
			base.Reset();
		}

		public override void OnBindWidget(Widget theChild)
		{
			base.OnBindWidget(theChild);

			SpellbookQuickScrollWidget aQuick = theChild as SpellbookQuickScrollWidget;
			if (aQuick != null && !_quickScrolls.Contains(aQuick))
			{
				aQuick.setOwner(this);
				aQuick.slotIndex = _quickScrolls.Count;
				_quickScrolls.Add(aQuick);
			}

			SpellbookScrollWidget aScroll = theChild as SpellbookScrollWidget;
			if (aScroll != null && !_scrolls.Contains(aScroll))
			{
				aScroll.setOwner(this);
				_scrolls.Add(aScroll);
			}
		}

		/// Selects the slot (a click on it).
		public void onQuickScrollWidgetClick(SpellbookQuickScrollWidget theWidget)
		{
			foreach (SpellbookQuickScrollWidget aQuick in _quickScrolls)
			{
				aQuick.isSelected = aQuick == theWidget;
			}
			selectedQuickScroll = theWidget;
		}

		//=======================================================================
		void IDragDropScroll.setMouseOver(IDragOnSpellbook theMouseOver)
		{
			_mouseOver = theMouseOver;
		}

		void IDragDropScroll.startDragging(IDragOnSpellbook theDragWidget)
		{
			IDragDropElement aSource = theDragWidget as IDragDropElement;
			if (theDragWidget == null || aSource == null || !theDragWidget.isHasItem || DragManager.Singleton.IsDrag)
			{
				return;
			}
			if (DragManager.Singleton.Start(aSource, theDragWidget, theDragWidget.dragImageName, theDragWidget.dragImageSize, false))
			{
				_dragging = theDragWidget;
				foreach (SpellbookQuickScrollWidget aQuick in _quickScrolls)
				{
					aQuick.AllowDrop = aQuick != theDragWidget && !aQuick.isLockOn;
				}
			}
		}

		void IDragDropScroll.onDragResult(object theWidget, bool bDrop, object theData)
		{
			foreach (SpellbookQuickScrollWidget aQuick in _quickScrolls)
			{
				aQuick.AllowDrop = false;
			}
			IDragOnSpellbook aSource = theData as IDragOnSpellbook ?? _dragging;
			_dragging = null;

			SpellbookQuickScrollWidget aTarget = theWidget as SpellbookQuickScrollWidget;
			if (!bDrop || aTarget == null || aSource == null || aSource == aTarget || aTarget.isLockOn || !_quickScrolls.Contains(aTarget))
			{
				return;
			}

			uint aTargetId = aTarget.scrollItemId;
			SpellbookQuickScrollWidget aSourceSlot = aSource as SpellbookQuickScrollWidget;
			if (aSourceSlot == null)
			{
				// a shelf scroll in a slot: it leaves any other slot it was in
				foreach (SpellbookQuickScrollWidget aQuick in _quickScrolls)
				{
					if (aQuick != aTarget && aQuick.scrollItemId == aSource.scrollItemId)
					{
						aQuick.setScroll(uint.MaxValue, false);
					}
				}
			}
			aTarget.setScroll(aSource.scrollItemId, true);
			if (aSourceSlot != null)
			{
				aSourceSlot.setScroll(aTargetId, false);
			}
			foreach (SpellbookQuickScrollWidget aQuick in _quickScrolls)
			{
				aQuick.updateScrollsCountText();
			}

			_storeHotScrolls();
			if (HotScrollsChanged != null)
			{
				HotScrollsChanged(this);
			}
		}

		/// Writes the scrolls of the slots into the hero's hot spells.
		protected void _storeHotScrolls()
		{
			var session = GameCore.getSession();
			if (session == null || session.playerData == null || session.playerData.description == null || session.playerData.description.hotSpells == null)
			{
				return;
			}
			List<uint> aScrolls = session.playerData.description.hotSpells.scrolls;
			for (int i = 0; i < _quickScrolls.Count; ++i)
			{
				while (aScrolls.Count <= i)
				{
					aScrolls.Add(uint.MaxValue);
				}
				aScrolls[i] = _quickScrolls[i].scrollItemId;
			}
		}
	}
}
