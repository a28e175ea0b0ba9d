using System;
using System.Collections.Generic;
using Common;
using Geom2d;
using Logic;
using Loot;
using SharedTypes;
using UnityEngine;

namespace Gui
{
	/// <summary>
	/// The hero's bag (the I key, the bag button of AdventurePanel): the inventory's items in a grid of
	/// InventorySlotWidgets (a stackable item once with its count, the others one slot each), filtered by the
	/// category tabs, and the hero's equipment slots. A click selects an item and shows it; a double click uses it
	/// (equipment: puts it on or takes it off); equipment is also dragged between the bag and its slot. The buttons
	/// use, sell (equipment) or put on / take off the selected item; the session asks the player to confirm and
	/// tells the server.
	/// </summary>
	public sealed class InventoryForm : Form, IInventoryContainer
	{
		public const string TypeName = "InventoryForm";

		private static readonly Common.Logger.Logger _Log = Common.Logger.Logger.get(typeof(InventoryForm));

		/// <summary>The tab name that shows every category.</summary>
		public const string AllTabName = "All";

		private static readonly Size SLOT_SIZE = new Size(57, 57);
		private const int MIN_INVENTORY_SLOTS = 30;

		/// <summary>
		/// Places the InventorySlotWidgets of a panel in a grid of cells: column by column (FillColumnFirst, rowsCount
		/// rows, for a panel that scrolls sideways) or row by row (FillRowFirst, columnsCount columns). It also keeps
		/// the selected slot of the grid.
		/// </summary>
		public class InventoryGridView
		{
			public enum FillOrder
			{
				FillColumnFirst,
				FillRowFirst
			}

			public readonly Size CELL_SIZE;

			private readonly Vector _origin;
			private readonly List<InventorySlotWidget> _slots = new List<InventorySlotWidget>();
			private int _rowsCount;
			private int _columnsCount;
			private bool _gridFrozen;
			private InventorySlotWidget _selectedWidget;

			/// <summary>A grid of theCellSize cells from theOrigin, with as many rows and columns as fit thePanelSize.</summary>
			public InventoryGridView(Size thePanelSize, Vector theOrigin, Size theCellSize)
			{
				CELL_SIZE = theCellSize;
				_origin = theOrigin;
				_rowsCount = Math.Max(1, theCellSize.Height > 0 ? (thePanelSize.Height - theOrigin.Y) / theCellSize.Height : 1);
				_columnsCount = Math.Max(1, theCellSize.Width > 0 ? (thePanelSize.Width - theOrigin.X) / theCellSize.Width : 1);
				fillOrder = FillOrder.FillColumnFirst;
			}

			public FillOrder fillOrder { get; set; }

			public int rowsCount
			{
				get { return _rowsCount; }
				set
				{
					_rowsCount = Math.Max(1, value);
					_layout();
				}
			}

			public int columnsCount
			{
				get { return _columnsCount; }
				set
				{
					_columnsCount = Math.Max(1, value);
					_layout();
				}
			}

			/// <summary>While frozen, adding slots doesn't place them; unfreezing places them all.</summary>
			public bool gridFrozen
			{
				get { return _gridFrozen; }
				set
				{
					_gridFrozen = value;
					_layout();
				}
			}

			public List<InventorySlotWidget> slots
			{
				get { return _slots; }
			}

			/// <summary>The selected slot (null: none); the slots that change selection are redrawn.</summary>
			public InventorySlotWidget selectedWidget
			{
				get { return _selectedWidget; }
				set
				{
					if (_selectedWidget == value)
					{
						return;
					}
					InventorySlotWidget old = _selectedWidget;
					_selectedWidget = value;
					if (old != null)
					{
						old.update();
					}
					if (_selectedWidget != null)
					{
						_selectedWidget.update();
					}
				}
			}

			public void addSlot(InventorySlotWidget theSlot)
			{
				if (theSlot == null || _slots.Contains(theSlot))
				{
					return;
				}
				_slots.Add(theSlot);
				if (!_gridFrozen)
				{
					_place(theSlot, _slots.Count - 1);
				}
			}

			public void clear()
			{
				_slots.Clear();
				_selectedWidget = null;
			}

			/// <summary>The size that the placed slots take (for the panel's scrolling).</summary>
			public Size gridSize
			{
				get
				{
					int count = _slots.Count;
					if (fillOrder == FillOrder.FillColumnFirst)
					{
						int columns = (count + _rowsCount - 1) / _rowsCount;
						return new Size(_origin.X + columns * CELL_SIZE.Width, _origin.Y + Math.Min(count, _rowsCount) * CELL_SIZE.Height);
					}
					int rows = (count + _columnsCount - 1) / _columnsCount;
					return new Size(_origin.X + Math.Min(count, _columnsCount) * CELL_SIZE.Width, _origin.Y + rows * CELL_SIZE.Height);
				}
			}

			private void _layout()
			{
				if (_gridFrozen)
				{
					return;
				}
				for (int i = 0; i < _slots.Count; ++i)
				{
					_place(_slots[i], i);
				}
			}

			private void _place(InventorySlotWidget theSlot, int theIndex)
			{
				if (fillOrder == FillOrder.FillColumnFirst)
				{
					theSlot.gridColumnNumber = theIndex / _rowsCount;
					theSlot.gridRowNumber = theIndex % _rowsCount;
				}
				else
				{
					theSlot.gridRowNumber = theIndex / _columnsCount;
					theSlot.gridColumnNumber = theIndex % _columnsCount;
				}
				theSlot.Position = new Vector(_origin.X + theSlot.gridColumnNumber * CELL_SIZE.Width,
				                              _origin.Y + theSlot.gridRowNumber * CELL_SIZE.Height);
			}
		}

		[BindWidget("inventoryPanel")]
		private PanelWidget _inventoryPanel = null;
		[BindWidget("equipmentPanel")]
		private Widget _equipmentPanel = null;
		[BindWidget("tabs")]
		private InventoryTabsWidget _tabs = null;
		[BindWidget("itemName")]
		private RichTextWidget _itemName = null;
		[BindWidget("itemDesc")]
		private RichTextWidget _itemDesc = null;
		[BindWidget("useBtn")]
		private ButtonWidget _useBtn = null;
		[BindWidget("wearBtn")]
		private ButtonWidget _wearBtn = null;
		[BindWidget("sellBtn")]
		private ButtonWidget _sellBtn = null;
		[BindWidget("globalCloseBtn")]
		private ButtonWidget _closeBtn = null;

		private InventoryGridView _grid;
		private InventoryGridView _equipmentGrid;
		private readonly List<InventorySlotWidget> _equipmentSlots = new List<InventorySlotWidget>();
		private string _category = AllTabName;
		private uint _selectItemId = uint.MaxValue;

		private static InventoryForm _form;

		public InventoryForm()
		{
			if (GetType() == typeof(InventoryForm))
			{
				Reset();
			}
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		public override Widget Clone()
		{
			return new InventoryForm().Copy(this);
		}

		#region static

		/// <summary>The open bag (null: closed).</summary>
		public static InventoryForm Form
		{
			get { return _form; }
		}

		/// <summary>
		/// Opens the bag with itemToSelect selected (null: none). With no item to select, a second call closes the
		/// open bag.
		/// </summary>
		public static InventoryForm show(ItemDesc itemToSelect)
		{
			if (_form != null)
			{
				if (itemToSelect == null)
				{
					_form.close();
					return null;
				}
				_form._select(itemToSelect.uid);
				return _form;
			}
			_form = Manager.Singleton.ActivateForm(TypeName, true) as InventoryForm;
			if (_form == null)
			{
				_Log.Error("InventoryForm: create failure");
				return null;
			}
			_form._init(itemToSelect != null ? itemToSelect.uid : uint.MaxValue);
			return _form;
		}

		public static void Close()
		{
			if (_form != null)
			{
				_form.close();
			}
		}

		#endregion

		public void close()
		{
			Manager.Singleton.DeactivateForm(this);
		}

		private void _init(uint theSelectItemId)
		{
			_selectItemId = theSelectItemId;
			_grid = new InventoryGridView(_inventoryPanel.Size, Vector.Empty, SLOT_SIZE);
			_grid.fillOrder = InventoryGridView.FillOrder.FillRowFirst;
			if (_equipmentPanel != null)
			{
				_equipmentGrid = new InventoryGridView(_equipmentPanel.Size, Vector.Empty, SLOT_SIZE);
				_equipmentGrid.fillOrder = InventoryGridView.FillOrder.FillColumnFirst;
			}
			if (_tabs != null)
			{
				InventoryTabWidget all = _tabs.findTab(t => t.Name == AllTabName);
				if (all != null)
				{
					_tabs.activateTab(all);
				}
			}
			_updateAll();
		}

		public override void OnActivate()
		{
			base.OnActivate();
			LogicSession session = GameCore.getSession();
			if (session != null)
			{
				session.heroDescUpdated += _updateAll;
			}
			if (_tabs != null)
			{
				_tabs.tabActivated += _onTabActivated;
			}
			DragManager.Singleton.Listener += _onDragManagerEvent;
		}

		public override void OnDeactivate()
		{
			LogicSession session = GameCore.getSession();
			if (session != null)
			{
				session.heroDescUpdated -= _updateAll;
			}
			if (_tabs != null)
			{
				_tabs.tabActivated -= _onTabActivated;
			}
			DragManager.Singleton.Listener -= _onDragManagerEvent;
			DragManager.Singleton.Stop();
			if (_form == this)
			{
				_form = null;
			}
			base.OnDeactivate();
		}

		#region filling

		private void _updateAll()
		{
			uint selected = _selectItemId;
			if (_grid != null && _grid.selectedWidget != null && _grid.selectedWidget.baseItemId != uint.MaxValue)
			{
				selected = _grid.selectedWidget.baseItemId;
			}
			_updateEquipment();
			_updateGrid();
			_select(selected);
		}

		/// <summary>The items of the bag (without the worn ones) of the tab's category, then empty slots.</summary>
		private void _updateGrid()
		{
			LogicSession session = GameCore.getSession();
			if (_grid == null || session == null || session.playerData == null || session.playerData.description == null)
			{
				return;
			}
			_grid.clear();
			_inventoryPanel.RemoveAllChilds();
			_grid.gridFrozen = true;

			InventoryDescription inventory = session.playerData.description.inventory;
			if (inventory != null && inventory.items != null)
			{
				foreach (InventoryItemDescription desc in inventory.items)
				{
					ItemDesc item = desc != null ? session.itemsCollection.getItemDefaults(desc.itemId) : null;
					if (item == null || !_isInCategory(item))
					{
						continue;
					}
					ulong count = desc.wearing && desc.count > 0 ? desc.count - 1 : desc.count;
					if (count == 0)
					{
						continue;
					}
					if (item.isCanBeStacked)
					{
						_grid.addSlot(_makeSlot(_inventoryPanel, desc.itemId, count));
					}
					else
					{
						for (ulong k = 0; k < count; ++k)
						{
							_grid.addSlot(_makeSlot(_inventoryPanel, desc.itemId, 1));
						}
					}
				}
			}
			while (_grid.slots.Count < MIN_INVENTORY_SLOTS || (_grid.slots.Count % _grid.columnsCount) != 0)
			{
				_grid.addSlot(_makeSlot(_inventoryPanel, uint.MaxValue, 0));
			}
			_grid.gridFrozen = false;
		}

		/// <summary>A slot for each equipment slot that the hero's level has opened, with what the hero wears in it.</summary>
		private void _updateEquipment()
		{
			LogicSession session = GameCore.getSession();
			if (_equipmentGrid == null || session == null || session.playerData == null || session.playerData.description == null)
			{
				return;
			}
			_equipmentGrid.clear();
			_equipmentSlots.Clear();
			_equipmentPanel.RemoveAllChilds();
			_equipmentGrid.gridFrozen = true;

			HeroDescription hero = session.playerData.description;
			EquipmentDescription equipment = session.itemsCollection.getEquipmentDescription();
			if (equipment != null)
			{
				foreach (EquipmentSlotDesc slotDesc in equipment.slots.Values)
				{
					uint worn = _findWorn(session, hero, slotDesc.type);
					InventorySlotWidget slot = _makeSlot(_equipmentPanel, worn, worn != uint.MaxValue ? 1u : 0u);
					slot.isOnHero = true;
					slot.SlotDesc = slotDesc;
					slot.Enabled = hero.level >= slotDesc.minLevel;
					slot.update();
					_equipmentSlots.Add(slot);
					_equipmentGrid.addSlot(slot);
				}
			}
			_equipmentGrid.gridFrozen = false;
		}

		private static uint _findWorn(LogicSession session, HeroDescription hero, ItemDecl.ItemTypes theType)
		{
			if (hero.equipment == null || hero.equipment.items == null)
			{
				return uint.MaxValue;
			}
			foreach (InventoryItemDescription desc in hero.equipment.items)
			{
				ItemDesc item = (desc != null && desc.itemId != uint.MaxValue) ? session.itemsCollection.getItemDefaults(desc.itemId) : null;
				if (item != null && item.type == theType)
				{
					return desc.itemId;
				}
			}
			return uint.MaxValue;
		}

		private InventorySlotWidget _makeSlot(Widget thePanel, uint theItemId, ulong theCount)
		{
			InventorySlotWidget slot = new InventorySlotWidget(this);
			thePanel.AddChild(slot);
			slot.setBaseItemId(theItemId, theCount);
			return slot;
		}

		private bool _isInCategory(ItemDesc item)
		{
			if (_category == AllTabName)
			{
				return true;
			}
			ItemDecl.ItemCategories category;
			if (!ItemDesc.tryParseEnum(_category, out category))
			{
				return true;
			}
			return item.category == category;
		}

		private void _onTabActivated(InventoryTabWidget theTab)
		{
			string category = theTab != null ? theTab.Name : AllTabName;
			if (category != _category)
			{
				_category = category;
				_updateGrid();
				_select(uint.MaxValue);
			}
		}

		#endregion

		#region selection and actions

		private void _select(uint theItemId)
		{
			_selectItemId = theItemId;
			InventorySlotWidget found = null;
			if (_grid != null && theItemId != uint.MaxValue)
			{
				found = _grid.slots.Find(s => s.baseItemId == theItemId);
				if (found == null)
				{
					found = _equipmentSlots.Find(s => s.baseItemId == theItemId);
				}
			}
			_setSelected(found);
		}

		private void _setSelected(InventorySlotWidget theSlot)
		{
			InventorySlotWidget old = selectedWidget;
			if (_grid != null)
			{
				_grid.selectedWidget = theSlot;
			}
			if (old != null)
			{
				old.update();
			}
			if (theSlot != null)
			{
				theSlot.update();
			}
			_showSelected();
		}

		private ItemDesc _selectedItem
		{
			get
			{
				InventorySlotWidget slot = selectedWidget;
				LogicSession session = GameCore.getSession();
				if (slot == null || slot.baseItemId == uint.MaxValue || session == null)
				{
					return null;
				}
				return session.itemsCollection.getItemDefaults(slot.baseItemId);
			}
		}

		private void _showSelected()
		{
			ItemDesc item = _selectedItem;
			InventorySlotWidget slot = selectedWidget;
			if (_itemName != null)
			{
				_itemName.Text = item != null ? TextManager.Singleton.GetText(item.name) : string.Empty;
			}
			if (_itemDesc != null)
			{
				_itemDesc.Text = item != null ? TextManager.Singleton.GetText(item.textDescription) : string.Empty;
			}
			bool isEquipment = item != null && item.category == ItemDecl.ItemCategories.Equipment;
			if (_useBtn != null)
			{
				_useBtn.Enabled = item != null && !isEquipment && _isUsable(item);
			}
			if (_wearBtn != null)
			{
				_wearBtn.Enabled = isEquipment;
				_wearBtn.TextId = slot != null && slot.isOnHero ? "IF_TakeOff" : "IF_PutOn";
			}
			if (_sellBtn != null)
			{
				_sellBtn.Enabled = isEquipment && slot != null && !slot.isOnHero;
			}
		}

		private static bool _isUsable(ItemDesc item)
		{
			// what the data gives a use (as the server reads it): a licence, a set's contents, a booster (opened from the
			// bag, BoosterOpenedResult.activatedFromInventary), a lottery box (LotteryBoxForm shows its draw); scrolls are
			// cast in battle, runes go into the rune book's slots, food feeds the army
			return item.type == ItemDecl.ItemTypes.License || item.itemContents.Count > 0 || item.type == ItemDecl.ItemTypes.FullBooster
				|| item.type == ItemDecl.ItemTypes.LotteryBox;
		}

		/// <summary>Puts the equipment of theSlot on (from the bag) or takes it off (from its equipment slot).</summary>
		private void _wearOrTakeOff(InventorySlotWidget theSlot)
		{
			LogicSession session = GameCore.getSession();
			if (theSlot == null || theSlot.baseItemId == uint.MaxValue || !theSlot.isEquipment || session == null)
			{
				return;
			}
			ItemDesc item = session.itemsCollection.getItemDefaults(theSlot.baseItemId);
			EquipmentDescription equipment = session.itemsCollection.getEquipmentDescription();
			EquipmentSlotDesc slotDesc = theSlot.SlotDesc ?? (equipment != null && item != null ? equipment.getSlotDesc(item.type) : null);
			if (slotDesc == null)
			{
				_Log.Error("InventoryForm: no equipment slot for item {0}", theSlot.baseItemId);
				return;
			}
			if (session.playerData.description.level < slotDesc.minLevel)
			{
				InfoMessageTask task = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess);
				task.setTitle("MT_Error");
				task.setText("IF_SlotLocked", slotDesc.minLevel);
				session.addTask(task);
				return;
			}
			// the slot is known by the type of the items it takes; no item (uint.MaxValue) takes the worn one off
			session.wearEquipmentItem((uint)slotDesc.type, theSlot.isOnHero ? uint.MaxValue : theSlot.baseItemId);
		}

		private void _useSelected()
		{
			ItemDesc item = _selectedItem;
			LogicSession session = GameCore.getSession();
			if (item == null || session == null)
			{
				return;
			}
			if (item.category == ItemDecl.ItemCategories.Equipment)
			{
				_wearOrTakeOff(selectedWidget);
			}
			else if (_isUsable(item))
			{
				session.askUseInventoryItem(item.uid, null);
			}
		}

		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent(theButton, theEvent, theParam);
			if (theEvent != ButtonEvent.Click)
			{
				return;
			}
			if (theButton == _closeBtn)
			{
				close();
			}
			else if (theButton == _useBtn)
			{
				_useSelected();
			}
			else if (theButton == _wearBtn)
			{
				_wearOrTakeOff(selectedWidget);
			}
			else if (theButton == _sellBtn)
			{
				ItemDesc item = _selectedItem;
				LogicSession session = GameCore.getSession();
				if (item != null && session != null)
				{
					session.askSellEquipmentItem(item.uid);
				}
			}
		}

		public override void KeyDown(KeyCode key)
		{
			if (key == KeyCode.Escape)
			{
				close();
				return;
			}
			base.KeyDown(key);
		}

		#endregion

		#region IInventoryContainer

		public InventorySlotWidget selectedWidget
		{
			get { return _grid != null ? _grid.selectedWidget : null; }
		}

		public void onSlotDown(InventorySlotWidget slotWidget, bool isClick, bool doubleClick)
		{
			if (!isClick)
			{
				return;
			}
			if (doubleClick)
			{
				_setSelected(slotWidget);
				_useSelected();
			}
			else
			{
				_setSelected(slotWidget.baseItemId != uint.MaxValue ? slotWidget : null);
			}
		}

		public void setMouseOver(IDragDropElement mouseOver)
		{
		}

		/// <summary>Equipment is dragged: from the bag to its equipment slot, or from the slot back to the bag.</summary>
		public void startDragging(IDragDropElement mouseOver)
		{
			InventorySlotWidget slot = mouseOver as InventorySlotWidget;
			if (slot == null || !slot.canStartDrag() || DragManager.Singleton.IsDrag)
			{
				return;
			}
			DragManager.Singleton.Start(slot, slot, slot.getIconId(), slot.getIconSize(), true);
		}

		public void onDragResult(IDragDropElement Widget, bool bDrop, object theData)
		{
			InventorySlotWidget target = Widget as InventorySlotWidget;
			InventorySlotWidget dragged = theData as InventorySlotWidget;
			if (!bDrop || target == null || dragged == null || dragged.baseItemId == uint.MaxValue || target.isOnHero == dragged.isOnHero)
			{
				return;
			}
			_wearOrTakeOff(dragged);
		}

		public bool isDragging()
		{
			return DragManager.Singleton.IsDrag;
		}

		public void onAction(IDragDropElement widget)
		{
			InventorySlotWidget slot = widget as InventorySlotWidget;
			if (slot != null)
			{
				onSlotDown(slot, true, true);
			}
		}

		/// <summary>While equipment is dragged, the slots where it can go take the drop.</summary>
		private void _onDragManagerEvent(DragEvent theEvent, object theData)
		{
			InventorySlotWidget dragged = theData as InventorySlotWidget;
			if (dragged == null)
			{
				return;
			}
			LogicSession session = GameCore.getSession();
			ItemDesc item = session != null ? session.itemsCollection.getItemDefaults(dragged.baseItemId) : null;
			bool start = theEvent == DragEvent.Start;
			foreach (InventorySlotWidget slot in _equipmentSlots)
			{
				slot.AllowDrop = start && !dragged.isOnHero && item != null && slot.SlotDesc != null && slot.SlotDesc.type == item.type && slot.Enabled;
				slot.update();
			}
			if (_grid != null)
			{
				foreach (InventorySlotWidget slot in _grid.slots)
				{
					slot.AllowDrop = start && dragged.isOnHero;
				}
			}
		}

		#endregion
	}
}
