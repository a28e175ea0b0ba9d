/*
 * Lets the player choose equipment items to donate to the clan, send them to the server for clan
 * points, or buy clan points from the shop. _allInventory holds the working state: for each
 * inventory entry, a pair of the count still in the inventory grid and the count placed in
 * sacrifice slots. OnUpdateData rebuilds this state from the session, then _initSacrifice,
 * _updateGrid and _updateButtonSend redraw the slots and the send button from it. Clicks and drops
 * go through onDragResult, which moves units between the two counts and redraws. The show() call
 * must come before use, because _init creates the grid view and wires the scroll buttons.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
 
using Common;
using Common.Logger;

using Loot;
using SharedTypes;

using Logic;
using AI;
using Geom2d;

namespace Gui
{
    //---------------------------------------------------------------------	
    public class ClanProgressForm : Form, 
        IDragDropRuler,     // drag&drop between sacrifice slots
        IInventoryContainer // custom inventory
    {
        public const string TypeName = "ClanProgressForm";
        /// <summary>
        /// The grid is padded with empty slots up to this many, then to a whole number of rows or
        /// columns, so a nearly empty inventory still shows a full-looking grid.
        /// </summary>
        public const int MIN_INVENTORY_SLOTS = 27;

        [BindWidget("globalCloseBtn")]       protected ButtonWidget _closeBtn;
        [BindWidget("btnSend")]              protected ButtonWidget _btnSend;
        [BindWidget("btnSacrifice")]         protected ButtonWidget _btnSacrifice;
        [BindWidget("progress")]             protected ClanAnimatedProgressWidget _progress;
        [BindWidget("btnLeft")]              protected ScrollButtonWidget _btnLeft;
        [BindWidget("btnRight")]             protected ScrollButtonWidget _btnRight;        
        [BindWidget("sacrificePanel")]       protected PanelWidget _sacrificePanel;
        [BindWidget("inventoryPanel")]       protected PanelWidget _inventoryPanel;        
        [BindWidget("helpBtn")]              protected ButtonWidget _helpBtn;

        /// <summary>
        /// Created in _init, so it stays null until show() has run; selectedWidget checks for that.
        /// </summary>
        protected InventoryForm.InventoryGridView _inventoryGridView;

        /// <summary>
        /// Refreshed on every OnUpdateData; the form closes itself when the session has no clan
        /// description.
        /// </summary>
        SharedTypes.ClanDescription _clanDescription;


        //---------------------------------------------------------------------
        // Gui management
        public ClanProgressForm() 
        {
            // Reset runs only when the instance is exactly this class, not a derived one.
            if(this.GetType() == typeof(ClanProgressForm)) 
            {
                Reset();
            }
        }

        //---------------------------------------------------------------------	
        public override string GetTypeName()
        {
            return TypeName;
        }

        //---------------------------------------------------------------------	
        public void close()
        {
            Manager.Singleton.DeactivateForm(GetTypeName());
        }

        //---------------------------------------------------------------------	
        public static ClanProgressForm show()
        {
            // ActivateForm's result is cast with 'as', so a form of another type yields null and
            // _init is skipped.
            ClanProgressForm clanProgressForm = Manager.Singleton.ActivateForm(ClanProgressForm.TypeName, true) as ClanProgressForm;
            if(clanProgressForm != null)
                clanProgressForm._init();
            return clanProgressForm;
        }

        //---------------------------------------------------------------------
        protected void _init()
        {
            // Cells are 57x57; the scroll buttons below use this cell width as their step, so each
            // click scrolls the panel by one column.
            _inventoryGridView = new InventoryForm.InventoryGridView(_inventoryPanel.Size, Vector.Empty, new Size(57, 57));

            _inventoryPanel.panelListener += (panel, panelEvent, eventParam) => 
            {
                // Scrolling changes what the left and right buttons can do, so both are redrawn on
                // each scroll.
                if(panelEvent == PanelEvent.Scroll)
                {
                    _btnLeft.Invalidate();
                    _btnRight.Invalidate();
                }
            };

            _btnLeft.scrollStep = new Vector(- _inventoryGridView.CELL_SIZE.Width, 0);
            _btnRight.scrollStep = new Vector(_inventoryGridView.CELL_SIZE.Width, 0);

            _btnLeft.panel = _inventoryPanel;
            _btnRight.panel = _inventoryPanel;

            _session.heroDescUpdated += () =>
            {
                InvalidateData();
            };
        }

        //---------------------------------------------------------------------	
        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);
            
            if(theEvent == ButtonEvent.Click)
            {
                if(theButton == _closeBtn)
                {
                    close();
                }
                else if( theButton == _helpBtn )
                {
                    // The title and text are localization keys; the dialog is queued as a session
                    // task instead of being opened here.
                    Logic.InfoMessageTask task = new Logic.InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess);
                    task.setTitle("CIFT_HelpTitle");
                    task.setText("CIFT_HelpContent");
                    GameCore.getSession().addTask(task);
                }
                else if(theButton == _btnSacrifice) // buy clan points
                {
                    // The shop lot depends on the player's level and last payment time, so the
                    // same item id can map to different lots.
                    ItemForCredits2 itemForCredits = _session.playerData.itemsForCredits.getLotDataByItemId(
                        _session.baseCoefficients.clan_itemIdBuyPoints,
                        _session.playerData.description.level, 
                        _session.playerData.description.payLastUnixTime);

                    ItemDesc itemDesc = _session.itemsCollection.dictItemDefaults.ContainsKey(_session.baseCoefficients.clan_itemIdBuyPoints) 
                        ? _session.itemsCollection.dictItemDefaults[_session.baseCoefficients.clan_itemIdBuyPoints] : null;

                    // Both the shop lot and the item defaults are needed to build the purchase; if
                    // either is missing, the click only logs an error.
                    if(itemForCredits == null || itemDesc == null)
                    {
                        _log.Error("don't have item data! {0} {1}", itemForCredits == null, itemDesc == null);
                        return;
                    }

                    BuyClanPointsTradeTask task = new BuyClanPointsTradeTask();
                    GameCore.getSession().addTask(task);
                    task.itemDesc = itemDesc;
                    task.shopItem = itemForCredits;
                    // A count of 1 buys a single lot of clan points.
                    task.count = 1;
                }
                else if(theButton == _btnSend)
                {                  
                    // Only entries with a nonzero sacrifice count are sent; uint.MaxValue is the
                    // id used for empty slots and is skipped.
                    List<DonateItemData> donateList = new List<DonateItemData>(5);

                    foreach(KeyValuePair<InventoryItemDescription, Pair<ulong, ulong>> kp in _allInventory)
                    {
                        if(kp.Key.itemId == uint.MaxValue || kp.Value.second == 0)
                        {
                            continue;
                        }

                        DonateItemData donateItemData = new DonateItemData(kp.Key.itemId, (uint)kp.Value.second);
                        donateList.Add(donateItemData);
                    }

                    if(donateList.Count > 0)
                    {                        
                        // Disabled so a second click cannot send the same list again; the refresh
                        // that follows the reply recomputes the state.
                        _btnSend.Enabled = false;
                        _session.serverLocation.donateItems(donateList, (result, status)=>
                        {
                            // Only a result of 1 counts as success for statistics, but the form is
                            // refreshed either way so it reloads the inventory from the session.
                            if(result == 1)
                            {
                                _sendDonateStatistics(donateList);
                            }

                            _log.Debug("donate result: ({0}, {1})", result, status);
                            InvalidateData();
                        });
                    }
                }
            }
        }

        //---------------------------------------------------------------------
        protected void _sendDonateStatistics(List<DonateItemData> donateList)
        {
            // Sends one statistics event per donated item, and only when a social network API is
            // available.
            if(donateList != null)
            {
                SocialNetworkApi socApi = GameCore.getSocialNetworkApi();

                if(socApi != null)
                {
                    foreach(DonateItemData itemData in donateList)
                    {
                        ItemDesc itemDesc = _session.itemsCollection.dictItemDefaults.ContainsKey(itemData.itemId)
                            ? _session.itemsCollection.dictItemDefaults[itemData.itemId] : null;

                        ItemForCredits2 itemForCredits = _session.playerData.itemsForCredits.getLotDataByItemId(
                            itemData.itemId, 
                            _session.playerData.description.level, 
                            _session.playerData.description.payLastUnixTime);

                        ClanDescription clanDescription = _session.playerData.clanDescription;

                        
                        // The stat name comes from the shop lot's st1, then the item's statName,
                        // then the item uid; it stays empty when neither the lot nor the item is
                        // found.
                        string statName = string.Empty;
                        if(itemForCredits != null)
                        {
                            statName = itemForCredits.st1;
                        }

                        if(string.IsNullOrEmpty(statName))
                        {
                            if(itemDesc != null)
                            {
                                if(!string.IsNullOrEmpty(itemDesc.statName))
                                {
                                    statName = itemDesc.statName;
                                }
                                else
                                {
                                    statName = itemDesc.uid.ToString();
                                }
                            }
                        }

                        int clanPoints = 0;
                        // The clan level is looked up from the clan's total points through the
                        // level table.
                        uint clanLevel = _session.baseCoefficients.clanLevelTable.getLevelByPoints(clanDescription.points);
                        // Doubled braces are literal braces in string.Format, so the result is a
                        // JSON-like object; the clanName field takes the clan's chevron value.
                        string customParam = string.Format("{{\"clientId\":{0},\"clanLevel\":{1},\"clanCount\":{2},\"clanId\":{3},\"clanName\":\"{4}\", \"itemName\":\"{5}\"}}",
                                                           _session.playerData.description.clientId,
                                                           clanLevel.ToString(),
                                                           clanDescription.members.Count,
                                                           clanDescription.clanId,
                                                           clanDescription.chevron,
                                                           statName);

                        // An item whose point cost cannot be computed sends no event.
                        if(DonateItemData.calcItemPointsCost(itemData, out clanPoints))
                        {
                            socApi.SendCustomEventStatisticsJS("ItemSpent", 
                                                               "Clan", 
                                                               "Clan_donation",
                                                               "Goods_donation", 
                                                               clanPoints.ToString(), 
                                                               _session.playerData.description.level.ToString(),
                                                               customParam);
                        }
                    }
                }
            }
        }

        //---------------------------------------------------------------------
        public override void OnUpdateData()
        {
            base.OnUpdateData();

            if(_session == null)
            {
                return;
            }

            // Reloaded on every refresh so the form follows clan changes; without a clan there is
            // nothing to show, so the form closes.
            _clanDescription = _session.playerData.clanDescription;
            if(_clanDescription == null)
            {
                close();
                _log.Error("don't have clan descriptin!");
                return;
            }

            // The order matters: local counts are rebuilt first, then the sacrifice slots, grid
            // and button are drawn from them. _fillLocalData starts every sacrifice count at 0, so
            // _initSacrifice empties all sacrifice slots on this path.
            _btnSend.Format(0); // set sent clan points to 0
            _btnSend.Enabled = false;
            
            _fillLocalData();
            _initSacrifice();

            _updateGrid();
            _updateButtonSend();
        }
        //---------------------------------------------------------------------
        private void _updateGrid()
        {
            // Every refresh starts from nothing: the grid, the panel's children and the reused
            // buffer are all cleared.
            _inventoryGridView.clear();
            _inventoryPanel.RemoveAllChilds();
            _bufferWidgets.Clear();
            
            if(_session != null)
            {
                foreach(KeyValuePair<InventoryItemDescription, Pair<ulong, ulong>> kp in _allInventory)
                {
                    // Entries whose units have all moved to sacrifice slots get no grid slot.
                    if(kp.Value.first == 0)
                    {
                        continue;
                    }

                    ItemDesc desc = _session.itemsCollection.getItemDefaults(kp.Key.itemId);

                    // Stackable items take one slot showing the full count; others get one slot
                    // per unit, so 3 unstackable swords make 3 slots of 1.
                    if(desc.isCanBeStacked)
                    {
                        _bufferWidgets.Add(_makeSlotWidget(kp.Key.itemId, kp.Value.first));
                    }
                    else
                    {
                        for(ulong k = 0; k < kp.Value.first; k++)
                        {
                            _bufferWidgets.Add(_makeSlotWidget(kp.Key.itemId, 1));
                        }
                    }
                }
            }

            int emptySlots = 0;
            // Example: 10 item slots gain 17 empty ones to reach 27.
            while(_bufferWidgets.Count < MIN_INVENTORY_SLOTS)
            {
                _bufferWidgets.Add(_makeSlotWidget());
                ++emptySlots;
            }
            
            // The padding then reaches a multiple of the fill dimension: with 28 slots and 3 rows
            // in column-first order, 2 more are added for 30. It uses rowsCount as it stands
            // before the assignment below.
            switch(_inventoryGridView.fillOrder)
            {
                case InventoryForm.InventoryGridView.FillOrder.FillColumnFirst:
                {
                    while((_bufferWidgets.Count % _inventoryGridView.rowsCount) != 0)
                    {
                        _bufferWidgets.Add(_makeSlotWidget());
                    }
                }
                break;

                case InventoryForm.InventoryGridView.FillOrder.FillRowFirst:
                {
                    while((_bufferWidgets.Count % _inventoryGridView.columnsCount) != 0)
                    {
                        _bufferWidgets.Add(_makeSlotWidget());
                    }
                }
                break;
            }

            // The grid is frozen while slots are added in bulk and unfrozen when all are in.
            _inventoryGridView.gridFrozen  = true;
            _inventoryGridView.selectedWidget = null;
            _inventoryGridView.rowsCount = 3;
            
            foreach(InventorySlotWidget slotWidget in _bufferWidgets)
            {
                _inventoryGridView.addSlot(slotWidget);
            }
            
            _inventoryGridView.gridFrozen  = false;
        }

        //---------------------------------------------------------------------
        private InventorySlotWidget _makeSlotWidget(uint baseItemId, ulong count)
        {
            // The form is the slot's drag-and-drop ruler, so drops onto it come back through
            // onDragResult.
            InventorySlotWidget slotWidget = new InventorySlotWidget(this); // custom drag&drop logic
            _inventoryPanel.AddChild(slotWidget);

            // uint.MaxValue marks an empty slot, which gets no slot description.
            if(baseItemId != uint.MaxValue)
            {
                ItemDesc itemDsc = _session.itemsCollection.getItemDefaults(baseItemId);
                
                EquipmentDescription desc = _session.itemsCollection.getEquipmentDescription(); 
                slotWidget.SlotDesc = desc.getSlotDesc(itemDsc.type);
            }

            slotWidget.setBaseItemId(baseItemId, count);

            return slotWidget;
        }

        //---------------------------------------------------------------------
        private InventorySlotWidget _makeSlotWidget()
        {
            // Creates an empty grid slot: id uint.MaxValue with count 0.
            return _makeSlotWidget(uint.MaxValue, 0);
        }

        //---------------------------------------------------------------------
        public override void OnBindWidget(Widget theChild)
        {
            // Each InventorySlotWidget bound into the form is collected as a sacrifice slot.
            base.OnBindWidget(theChild);

            InventorySlotWidget slotWidget = theChild as InventorySlotWidget;
            if(slotWidget != null)
            {
                _sacrificeCollection.Add(slotWidget);
            }
        }

        //---------------------------------------------------------------------
        private void _fillLocalData()
        {
            // Only equipment goes in; each entry starts with its available count and a sacrifice
            // count of 0.
            _allInventory.Clear();

            foreach(InventoryItemDescription desc in _session.playerData.description.inventory.items)
            {
                ItemDesc itemDesc = GameCore.getSession().itemsCollection.getItemDefaults(desc.itemId);
                if(itemDesc != null && itemDesc.category == ItemDecl.ItemCategories.Equipment)
                {
                    // A worn item keeps one unit on the hero: a count of 2 worn leaves 1, and a
                    // count of 1 worn leaves 0 and the entry is skipped.
                    ulong count = desc.wearing ? desc.count - 1 : desc.count; // remove worn items
                    if(count > 0)
                    {
                        _allInventory.Add(desc, new Pair<ulong, ulong>(count, 0)); 
                        // pair< count, count_to_send >
                    }
                }
            }
        }

        //---------------------------------------------------------------------
        void _initSacrifice()
        {
            // One enumerator is shared across all sacrifice slots, so each slot takes the next
            // entry with a nonzero sacrifice count; once entries run out, the remaining slots are
            // emptied.
            var enumerator = _allInventory.GetEnumerator();
            foreach(InventorySlotWidget slot in _sacrificeCollection)
            {
                slot.setInventoryForm(this);
                // isOnHero marks sacrifice slots; the drag logic uses it to tell them from grid
                // slots.
                slot.isOnHero = true;

                bool assigned = false;
                while(enumerator.MoveNext())
                {
                    if(enumerator.Current.Value.second > 0)
                    {
                        slot.setBaseItemId(enumerator.Current.Key.itemId, enumerator.Current.Value.second);
                        assigned = true;
                        break;
                    }
                }

                if(!assigned)
                {
                    slot.setBaseItemId(uint.MaxValue, 0);
                }
            }
        }

        //---------------------------------------------------------------------
        private void _setAllowDrop(Widget panel, InventorySlotWidget draggedWidget, bool bSet)
        {
            // Sets AllowDrop on every child of the panel and redraws each one; every child is
            // treated as a slot.
            for(LinkedListNode<Widget> iter = panel.FirstChild; iter != null; iter = iter.Next)
            {
                InventorySlotWidget slotWidget = iter.Value as InventorySlotWidget;

                slotWidget.AllowDrop = bSet;
                slotWidget.update();
            }
        }

        //---------------------------------------------------------------------	
        public override void OnActivate()
        {
            base.OnActivate();

            // Kept in a static field so onUpdateClanDescription can reach the active form;
            // OnDeactivate clears it.
            _clanProgressForm = this;

            // Each subscription here is undone in OnDeactivate, which keeps events from reaching
            // an inactive form.
            DragManager.Singleton.Listener += this.OnDragManagerEvent;

            _session.heroDescUpdated += _onUpdateHeroDescription;

            // init button text
            string creditsName = string.Empty;
            uint clanPointsItemId = _session.baseCoefficients.clan_itemIdBuyPoints;
            ItemForCredits2 clanPointsItemInShop = _session.playerData.itemsForCredits.getLotDataByItemId(
                clanPointsItemId,
                _session.playerData.description.level, 
                _session.playerData.description.payLastUnixTime);

            if(clanPointsItemInShop != null)
            {
                // The label key depends on whether the clan points lot is priced in credits; if
                // the lot is missing, the label is formatted with an empty string.
                creditsName = clanPointsItemInShop.credits ? "CPF_SacrificeBtnTextCrystal" : "CPF_SacrificeBtnTextGold";
            }

            _btnSacrifice.Format(creditsName);
        }

        //---------------------------------------------------------------------	
        public override void OnDeactivate()
        {
            base.OnDeactivate();

            _clanProgressForm = null;

            DragManager.Singleton.Listener -= this.OnDragManagerEvent;

            _session.heroDescUpdated -= _onUpdateHeroDescription;
        }

        //---------------------------------------------------------------------
        void _onUpdateHeroDescription()
        {
            InvalidateData();
        }

        //---------------------------------------------------------------------
        // Drag Events
        public void OnDragManagerEvent(DragEvent theEvent, object theData)
        {
            // Drags whose data is not an inventory slot are ignored.
            InventorySlotWidget draggedSlot = theData as InventorySlotWidget;
            if(draggedSlot == null)
            {
                return;
            }

            switch(theEvent)
            {
                case DragEvent.Start:
                {
                    // On drag start, the opposite panel accepts drops and the dragged slot's own
                    // panel refuses them, so items only move between the grid and the sacrifice
                    // slots.
                    _setAllowDrop(!draggedSlot.isOnHero? _sacrificePanel : _inventoryPanel, draggedSlot, true);
                    _setAllowDrop(draggedSlot.isOnHero? _sacrificePanel : _inventoryPanel, draggedSlot, false);
                    
                    // A drag from the grid also selects that slot in the grid.
                    if(!draggedSlot.isOnHero)
                    {
                        _inventoryGridView.selectedWidget = draggedSlot;
                        draggedSlot.update();
                    }
                }
                break;

                case DragEvent.Cancel: 
                case DragEvent.Drop: 
                {
                    // Once the drag ends, either way, neither panel accepts drops.
                    _setAllowDrop(_sacrificePanel, draggedSlot, false);
                    _setAllowDrop(_inventoryPanel, draggedSlot, false);
                }
                break;
            }

            // A drag from a sacrifice slot clears any grid selection.
            if(draggedSlot != null && draggedSlot.isOnHero) // reset grid
            {
                _inventoryGridView.selectedWidget = null;
            }
        }
        
        //---------------------------------------------------------------------	
        public static void onUpdateClanDescription()
        {
            // Static hook for clan updates; it does nothing unless the form is active.
            if(_clanProgressForm != null)
            {
                _clanProgressForm.InvalidateData();
            }
        }


        //---------------------------------------------------------------------
        protected void _updateButtonSend()
        {
            // Sums the point cost of every entry with a nonzero sacrifice count; entries whose
            // cost cannot be computed add 0. Two entries costing 5 and 7 give 12 and enable the
            // button.
            int clanPoints = 0;
            foreach(KeyValuePair<InventoryItemDescription, Pair<ulong, ulong>> kp in _allInventory)
            {
                if(kp.Key.itemId == uint.MaxValue || kp.Value.second == 0)
                {
                    continue;
                }

                int points = 0;
                DonateItemData data = new DonateItemData(kp.Key.itemId, (uint)kp.Value.second);
                
                if(DonateItemData.calcItemPointsCost(data, out points))
                {
                    clanPoints += points;
                }
            }
            _btnSend.Format(clanPoints);
            _btnSend.Enabled = clanPoints > 0;
        }

        //---------------------------------------------------------------------
        // inventory launcher events
        public InventorySlotWidget selectedWidget 
        {
            get
            {
                // Returns null before _init has created the grid view.
                InventorySlotWidget tempWidget = null;
                
                if(_inventoryGridView != null)
                {
                    tempWidget =_inventoryGridView.selectedWidget;
                }
                
                return tempWidget;
            }
        }
                
        //---------------------------------------------------------------------
        public void onSlotDown(InventorySlotWidget slotWidget, bool isClick, bool doubleClick)
        {
            // A click on a different slot while a non-empty slot is selected acts as a drop of the
            // selected slot onto the clicked one; otherwise the click selects the slot.
            if(isClick && !doubleClick)
            {
                if(_inventoryGridView.selectedWidget != null && 
                   _inventoryGridView.selectedWidget.baseItemId != uint.MaxValue &&
                   _inventoryGridView.selectedWidget != slotWidget)
                {
                    onDragResult(slotWidget, true, _inventoryGridView.selectedWidget);
                    
                    _inventoryGridView.selectedWidget = null; // deselect
                    // After the move, drops are refused on both panels.
                    _setAllowDrop(!slotWidget.isOnHero ? _sacrificePanel : _inventoryPanel, slotWidget, false);
                    _setAllowDrop(slotWidget.isOnHero ? _sacrificePanel : _inventoryPanel, slotWidget, false);
                }
                else
                {
                    _inventoryGridView.selectedWidget = slotWidget; // select
                    
                    if(slotWidget.baseItemId != uint.MaxValue)
                    {
                        // A selected slot with an item lets only the opposite panel accept drops;
                        // an empty selection refuses drops on both.
                        _setAllowDrop(slotWidget.isOnHero ? _inventoryPanel: _sacrificePanel, slotWidget, true);
                        _setAllowDrop(!slotWidget.isOnHero ? _inventoryPanel: _sacrificePanel, slotWidget, false);
                    }
                    else
                    {
                        _setAllowDrop(!slotWidget.isOnHero ? _sacrificePanel : _inventoryPanel, slotWidget, false);
                        _setAllowDrop(slotWidget.isOnHero ? _sacrificePanel : _inventoryPanel, slotWidget, false);
                    }
                }
            }
            else if(doubleClick)
            {
                // A double-click on a sacrifice slot returns its stack to the grid through the
                // first grid slot. A double-click on a grid slot moves one unit into the first
                // empty sacrifice slot, or does nothing if none is empty.
                if(slotWidget.isOnHero)
                {
                    if(_inventoryGridView.slots.Count > 0)
                    {
                        onDragResult(_inventoryGridView.slots[0], true, slotWidget);
                    }
                }
                else
                {
                    foreach(InventorySlotWidget slot in _sacrificeCollection)
                    {
                        if(slot.baseItemId == uint.MaxValue)
                        {
                            onDragResult(slot, true, slotWidget);
                            break;
                        }
                    }
                }
            }
        }

        //---------------------------------------------------------------------
        public void setMouseOver(IDragDropElement mouseOver)
        {

        }
        
        //---------------------------------------------------------------------
        public void startDragging(IDragDropElement mouseOver)
        {
            // The slot is passed both as the drag element and as the drag data, and
            // OnDragManagerEvent later reads it back as the data.
            if((mouseOver as InventorySlotWidget).canStartDrag())
            {
                if(DragManager.Singleton.Start(mouseOver, mouseOver, (mouseOver as InventorySlotWidget).getIconId(), (mouseOver as InventorySlotWidget).getIconSize(), true))
                {
                    
                }
            }
        }

        //---------------------------------------------------------------------
        public void onDragResult(IDragDropElement Widget, bool bDrop, object theData)
        {
            // Widget is the target slot
            // theData is the dragged InventorySlotWidget
            if(!bDrop || Widget == null || theData == null)
            {
                return;
            }

            InventorySlotWidget draggedSlot = theData as InventorySlotWidget;
            InventorySlotWidget slot = Widget as InventorySlotWidget;
            
            // Drops within one side, and drags of an empty slot, change nothing.
            if(slot.isOnHero == draggedSlot.isOnHero || draggedSlot.baseItemId == uint.MaxValue)
            {
                return;
            }
            
            if(slot.isOnHero) // restore item to inventory
            {
                // Dropping onto a filled sacrifice slot first returns that slot's whole stack to
                // the inventory count. Each loop breaks right after writing the dictionary, so the
                // enumerator is not advanced after the change.
                if(slot.baseItemId != uint.MaxValue && slot.itemsInStackCount > 0)
                {
                    foreach(KeyValuePair<InventoryItemDescription, Pair<ulong, ulong>> kp in _allInventory)
                    {
                        if(slot.baseItemId == kp.Key.itemId)
                        {
                            _allInventory[kp.Key] = new Pair<ulong, ulong>(kp.Value.first + slot.itemsInStackCount, kp.Value.second - slot.itemsInStackCount);
                            slot.setBaseItemId(uint.MaxValue, 0);
                            break;
                        }
                    }
                }

                foreach(KeyValuePair<InventoryItemDescription, Pair<ulong, ulong>> kp in _allInventory)
                {
                    if(draggedSlot.baseItemId == kp.Key.itemId)
                    {
                        // One unit moves per drop: an entry at (3, 0) becomes (2, 1), and the slot
                        // shows 1.
                        slot.setBaseItemId(kp.Key.itemId, 1);
                        _allInventory[kp.Key] = new Pair<ulong, ulong>(kp.Value.first - 1, kp.Value.second + 1);
                        break;
                    }
                }
            }
            else // move from hero to inventory
            {
                foreach(KeyValuePair<InventoryItemDescription, Pair<ulong, ulong>> kp in _allInventory)
                {
                    if(draggedSlot.baseItemId == kp.Key.itemId)
                    {
                        // A sacrifice slot dropped on the grid returns its whole stack: (2, 1)
                        // with a stack of 1 becomes (3, 0), and the slot is emptied.
                        _allInventory[kp.Key] = new Pair<ulong, ulong>(kp.Value.first + draggedSlot.itemsInStackCount, kp.Value.second - draggedSlot.itemsInStackCount);
                        break;
                    }
                }

                draggedSlot.setBaseItemId(uint.MaxValue, 0);
            }

            // The grid and send button are redrawn from the updated counts after every accepted
            // drop.
            _updateGrid();
            _updateButtonSend();
        }

        //---------------------------------------------------------------------
        public bool isDragging()
        {
            // True only while the drag manager is dragging and its data equals this form.
            return DragManager.Singleton.IsDrag && DragManager.Singleton.DragData.Equals(this);
        }
        
        //---------------------------------------------------------------------	
        public void onAction(IDragDropElement widget)
        {
        }

        //---------------------------------------------------------------------
        // local data
        private static ClanProgressForm _clanProgressForm = null;
        private readonly static Logger _log = Logger.get(typeof(ClanProgressForm));

        /// <summary>
        /// Captured when the form is constructed and used for all session data afterwards.
        /// </summary>
        private Logic.LogicSession _session = GameCore.getSession();

        /// <summary>
        /// Filled by OnBindWidget; slots are checked in list order when looking for a free one.
        /// </summary>
        private List<InventorySlotWidget> _sacrificeCollection = new List<InventorySlotWidget>(5);
        /// <summary>
        /// Value pair: first is the count still in the grid, second is the count placed in
        /// sacrifice slots; a unit moved one way is taken from the other count.
        /// </summary>
        private Dictionary<InventoryItemDescription, Pair<ulong, ulong>> _allInventory = new Dictionary<InventoryItemDescription, Pair<ulong, ulong>>(100); // <inventory count, sacrifice count>
        /// <summary>
        /// Reused by each grid rebuild and cleared at its start.
        /// </summary>
        private List<InventorySlotWidget> _bufferWidgets = new List<InventorySlotWidget>(512);
    }
}
