/*
 * Draws one inventory cell for an item id and stack count, and sends its mouse input to the
 * inventory container that encloses it. setBaseItemId looks the item up in the session's item
 * collection and stores it with the count. It then calls update, which decides which border,
 * stack-count, blink and icon child widgets are visible. That choice depends on whether the slot
 * holds an item, whether the item stacks, whether the container has it selected and whether it
 * sits on the hero. The container is found lazily by walking up the parent chain, and it receives
 * slot presses, clicks, drag starts and drag results. The tooltip is built on first use and
 * discarded by every update, so it always reflects the current item.
 */
using System;
using Common;
using UnityEngine;
using RPG;
using SharedTypes;
using Loot;
using Logic;
using Runes;

namespace Gui
{
    /// <summary>
    /// Acts as a drag source through MouseDrag and MouseButtonUp, as a drop target through
    /// IDragDropElement, and as a tooltip owner through the explicit IToolTipOwner members.
    /// </summary>
    public sealed class InventorySlotWidget : CustomWidget, IDragDropElement, IToolTipOwner
    {
        public const bool ALLOW_ITEM_USE_ON_DBL_CLICK = true;
        public const String TypeName = "inventorySlotWidget";
        /// <summary>
        /// Distance the pointer must move from the press position before MouseDrag asks the
        /// container to start dragging. For a press at (0,0), a move to (6,8) has magnitude 10 and
        /// starts the drag, but (6,7) does not.
        /// </summary>
        private const int DRAG_THRESHOLD = 10;
        private static Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(InventorySlotWidget));

        /// <summary>
        /// Cached container. It is set by the constructor or setInventoryForm, or filled on the
        /// first read of inventoryForm.
        /// </summary>
        public IInventoryContainer _inventoryForm;

        ToolTipData IToolTipOwner.ToolTip
        {
            get { return toolTip; }
        }

        bool IToolTipOwner.IsMouseOver
        {
            get { return IsMouseOver; }
        }

        /// <summary>
        /// Returns the cached container. If none is cached, it walks the ancestors from the direct
        /// parent upward and caches the first one that implements IInventoryContainer. If no
        /// ancestor qualifies, the value stays null and the search repeats on the next read. Every
        /// caller in this class skips its container call when the value is null.
        /// </summary>
        public IInventoryContainer inventoryForm
        {
            get
            {
                if (_inventoryForm == null)
                {
                    for (Widget parent = Parent; parent != null; parent = parent.Parent)
                    {
                        IInventoryContainer form = parent as IInventoryContainer;
                        if (form != null)
                        {
                            _inventoryForm = form;
                            break;
                        }
                    }
                }
                return _inventoryForm;
            }
            private set { _inventoryForm = value; }
        }

        /// <summary>
        /// UInt32.MaxValue marks an empty slot, both here and as the argument to setBaseItemId, and
        /// isHasItem tests against it.
        /// </summary>
        public uint baseItemId
        {
            get { return (_item != null) ? _item.baseItemId : UInt32.MaxValue; }
        }

        public EquipmentSlotDesc SlotDesc { get; set; }

        public bool isHasItem
        {
            get { return baseItemId != uint.MaxValue; }
        }

        /// <summary>
        /// isHasItem is false whenever _item is null, so the short-circuit keeps _item from being
        /// dereferenced on an empty slot.
        /// </summary>
        public bool isStackingAllowed
        {
            get { return isHasItem && _item.isCanBeStacked; }
        }

        /// <summary>
        /// Compares by reference with the container's selectedWidget. With no container, the slot
        /// counts as unselected.
        /// </summary>
        public bool isSlotSelected
        {
            get
            {
                bool result = false;
                if (inventoryForm != null)
                {
                    result = this == inventoryForm.selectedWidget;
                }
                return result;
            }
        }

        /// <summary>
        /// Written whenever setBaseItemId receives a real id, even if the lookup fails. Emptying
        /// the slot leaves the old count in place, but update only reads it together with isHasItem
        /// or the stacking flag.
        /// </summary>
        public UInt64 itemsInStackCount { get; private set; }

        public int gridRowNumber;
        public int gridColumnNumber;

        /// <summary>
        /// Child widgets are bound by name from the layout, and _setVisible and the null checks in
        /// update tolerate missing ones. _slotBlinkAnimation is the exception, because update calls
        /// Stop and Start on it directly, so the layout must provide it.
        /// </summary>
        [BindWidget("empty_back")] private ImageWidget _inventorySlotEmpty;
        [BindWidget("inventorySlotItem")] private ImageWidget _inventorySlotItem;
        [BindWidget("inventorySlotBorderSingle")] private ImageWidget _inventorySlotBorderSingle;
        [BindWidget("inventorySlotBorderStack")] private ImageWidget _inventorySlotBorderStack;

        [BindWidget("inventorySlotSelectedBorderSingle")] private ImageWidget _inventorySlotSelectedBorderSingle;
        [BindWidget("inventorySlotSelectedBorderStack")] private ImageWidget _inventorySlotSelectedBorderStack;
        [BindWidget("inventorySlotBorderOnHero")] private ImageWidget _inventorySlotOnHeroBorder;
        [BindWidget("slotBlink")] private AnimationWidget _slotBlinkAnimation;
        [BindWidget("inventorySlotStackSize")] private RichTextWidget _inventorySlotStackSizeText;

        private ItemDesc _item = null;
        /// <summary>
        /// Press position recorded in MouseButtonDown; MouseDrag measures the drag distance from
        /// here.
        /// </summary>
        private Geom2d.Vector _pressedPos;
        /// <summary>
        /// MouseButtonUp checks this flag before dropping onto a hovered drag-drop element. update
        /// also combines it with isOnHero to show the blink animation.
        /// </summary>
        public bool AllowDrop { get; set; }
        public bool isOnHero { get; set; }

        public bool isEquipment
        {
            get
            {
                if (_item != null)
                {
                    return _item.category == ItemDecl.ItemCategories.Equipment;
                }
                return false;
            }
        }

        /// <summary>
        /// Cached tooltip, set back to null by update so that the next read rebuilds it for the
        /// current item.
        /// </summary>
        private ToolTipData _toolTip = null;

        /// <summary>
        /// An empty slot gets a ToolTipData with no text and no context. For a scroll consumable,
        /// the tooltip's ability is the player's upgraded instance when UpgradeSpellManager returns
        /// one, and the base ability by id otherwise. For every other item, the ability is null.
        /// </summary>
        private ToolTipData toolTip
        {
            get
            {
                if (_toolTip == null)
                {
                    _toolTip = new ToolTipData();
                    if (_item != null)
                    {
                        _toolTip.Text = getToolTip();

                        AbilityBase ability = null;
                        //если это свиток, нужно попробовать взять способность, улучшенную в кузнице
                        if (_item.category == ItemDecl.ItemCategories.Consumable
                            && _item.type == ItemDecl.ItemTypes.Scroll)
                        {
                            AbilityBase abilityDb = AbilityBase.getAbilityById(_item.abilityToCast);
                            AbilityBase abilityInstanse = UpgradeSpellManager.getInstanceAbilityByCurrentPlayerData(_item.abilityToCast);
                            ability = abilityInstanse ?? abilityDb;
                        }

                        // The delegate reads the _item field when it is called, but the ability it
                        // uses is fixed at build time. Clearing _toolTip in update is what makes
                        // the next read pick up a new ability.
                        _toolTip.Context = delegate(string theName, ref string theValue, ref bool theResult)
                        {
                            ItemTooltipHelper.OnContextParam(
                                _item,
                                ability,
                                null,
                                null,
                                theName,
                                ref theValue,
                                ref theResult
                            );
                        };
                    }
                }
                return _toolTip;
            }
        }

        public InventorySlotWidget()
        {
            Reset();
        }

        /// <summary>
        /// Chaining to this() makes Reset run before the container is stored.
        /// </summary>
        public InventorySlotWidget(IInventoryContainer inventoryForm)
            : this()
        {
            this.inventoryForm = inventoryForm;
        }

        /// <summary>
        /// Both drag callbacks report to the container with this slot and the drag payload. The
        /// flag is true for a completed drop and false for a cancel.
        /// </summary>
        public void OnDragDrop(object theData)
        {
            if (inventoryForm != null)
            {
                inventoryForm.onDragResult(this, true, theData);
            }
        }

        public void OnDragCancel(object theData)
        {
            if (inventoryForm != null)
            {
                inventoryForm.onDragResult(this, false, theData);
            }
        }

        public void setInventoryForm(IInventoryContainer form)
        {
            inventoryForm = form;
        }

        /// <summary>
        /// Only equipment can be dragged; an empty slot or any other category returns false.
        /// </summary>
        public bool canStartDrag()
        {
            if (_item != null && _item.category == ItemDecl.ItemCategories.Equipment)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Passing UInt32.MaxValue empties the slot. Any other id is resolved through the session's
        /// item collection. An unknown id logs an error and leaves _item null, so the slot renders
        /// as empty, but the count is still stored. Name is changed to the item's uid only when the
        /// item is found. update runs in every case.
        /// </summary>
        public void setBaseItemId(uint baseItemId, UInt64 count)
        {
            if (baseItemId != UInt32.MaxValue)
            {
                _item = GameCore.getSession().itemsCollection.getItemDefaults(baseItemId);
                if (_item == null)
                {
                    _log.ErrorA("Item id {0} not found", baseItemId);
                }
                itemsInStackCount = count;
                if (_item != null)
                {
                    Name = _item.uid.ToString();
                }
            }
            else
            {
                _item = null;
            }
            update();
        }

        /// <summary>
        /// Records the press for drag detection and reports a press to the container, with the
        /// click and double-click flags both false. While a tutorial is running, it also closes the
        /// tutorial tooltip.
        /// </summary>
        public override void MouseButtonDown(KeyCode theKey, Geom2d.Vector thePos)
        {
            _pressedPos = thePos;
            if (inventoryForm != null)
            {
                inventoryForm.onSlotDown(this, false, false);

                if (TutorialManager.Singleton.Started)
                {
                    TutorialToolTipForm.Close();
                }
            }
            base.MouseButtonDown(theKey, thePos);
        }

        public override void MouseDrag(Geom2d.Vector thePos)
        {
            // startDragging is called on every drag event beyond the threshold, not only on the
            // first one.
            Geom2d.Vector delta = thePos - _pressedPos;
            if (inventoryForm != null && delta.Magnitude() >= DRAG_THRESHOLD)
            {
                inventoryForm.startDragging(this);
            }
            base.MouseMove(thePos);
        }

        /// <summary>
        /// Releasing over the slot itself stops the drag without a drop. Releasing over another
        /// widget drops onto it only when that widget is an IDragDropElement with AllowDrop set; in
        /// every other case the drag is stopped.
        /// </summary>
        public override void MouseButtonUp(KeyCode theKey, Geom2d.Vector thePos)
        {
            // Propagate event to overwidget intead of this element.
            if (Manager.Singleton.OverWidget == this)
            {
                DragManager.Singleton.Stop();
            }
            else
            {
                IDragDropElement element = Manager.Singleton.OverWidget as IDragDropElement;
                if (element != null && element.AllowDrop)
                {
                    DragManager.Singleton.Drop(element);
                }
                else
                {
                    DragManager.Singleton.Stop();
                }
            }
            base.MouseButtonUp(theKey, thePos);
        }

        /// <summary>
        /// Only the left button is forwarded. The double-click flag is true only when theClickCount
        /// is exactly 2, so a third click in a row is reported as a plain click.
        /// </summary>
        public override void MouseButtonClick(KeyCode theKey, Geom2d.Vector thePos, int theClickCount)
        {
            base.MouseButtonClick(theKey, thePos, theClickCount);
            switch (theKey)
            {
                case KeyCode.Mouse0:
                    if (inventoryForm != null)
                    {
                        inventoryForm.onSlotDown(this, true, theClickCount == 2);
                    }
                    break;
            }
        }

        /// <summary>
        /// Returning early when already hovered prevents repeated enter events from showing the
        /// tooltip again. base.MouseEnter runs before the drag check, so hover state is still
        /// tracked while a drag is in progress, even though the tooltip is suppressed.
        /// </summary>
        public override void MouseEnter()
        {
            if (IsMouseOver)
            {
                return;
            }

            base.MouseEnter();

            // без tool tip, когда что-то перетаскивается
            if (inventoryForm != null && inventoryForm.isDragging())
            {
                return;
            }

            ToolTip.Show(this, form.ToolTipName, form.ToolTipDelay);
        }

        public override void MouseLeave()
        {
            base.MouseLeave();
            // Reading the ToolTip property here builds the tooltip if it was not built yet.
            ToolTip.Hide(((IToolTipOwner) this).ToolTip.Form);
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public void update()
        {
            // The tooltip is cleared before the session check, so it is discarded even when the
            // visuals cannot be refreshed.
            _toolTip = null;
            LogicSession session = GameCore.getSession();
            if (session == null)
            {
                return;
            }
            bool isStack = isStackingAllowed;
            bool isSelected = isSlotSelected;

            // An unselected stack of 5 in the bag shows the single border, the stack border and
            // the count text together. With a count of 1, only the single border remains. Once
            // selected, the selected-stack border replaces both normal borders. On the hero, a
            // stackable item shows neither normal border, and the empty background, selected
            // borders and count text are all hidden.
            _setVisible(_inventorySlotEmpty, !isOnHero && !isHasItem);
            _setVisible(_inventorySlotBorderSingle, isHasItem && !isSelected && (!isOnHero || !isStack));
            _setVisible(_inventorySlotBorderStack,
                isHasItem && !isSelected && isStack && !isOnHero && itemsInStackCount > 1);
            _setVisible(_inventorySlotSelectedBorderSingle,
                !isOnHero && ((isSelected && !isStack) || (isSelected && isStack && itemsInStackCount == 1)));
            _setVisible(_inventorySlotSelectedBorderStack, !isOnHero && isSelected && isStack && itemsInStackCount > 1);
            _setVisible(_inventorySlotStackSizeText, isStackingAllowed && !isOnHero && itemsInStackCount > 1);
            _setVisible(_inventorySlotOnHeroBorder, isOnHero);
            _setVisible(_slotBlinkAnimation, (isSelected && isEquipment) || (AllowDrop && isOnHero));

            // Stopping first and starting only when visible restarts the animation on each update
            // and leaves a hidden one stopped.
            _slotBlinkAnimation.Stop();
            if (_slotBlinkAnimation.Visible)
            {
                _slotBlinkAnimation.Start();
            }

            _setVisible(_inventorySlotItem, isHasItem);
            if (isHasItem)
            {
                if (_inventorySlotStackSizeText != null && isStackingAllowed)
                {
                    _inventorySlotStackSizeText.Format(itemsInStackCount);
                }
                // The path is "textures/" plus the icon name cut at its first '.', so "sword.png"
                // becomes "textures/sword". An item with no icon gets an empty image id. The item
                // is looked up again by baseItemId instead of being taken from _item.
                String iconId = string.Empty;
                ItemDesc item = session.itemsCollection.getItemDefaults(baseItemId);
                if (item != null && !string.IsNullOrEmpty(item.icon))
                {
                    iconId = "textures/" + item.icon.Substring(0, item.icon.IndexOf("."));
                }
                if (_inventorySlotItem != null)
                {
                    _inventorySlotItem.ImageId = iconId;
                }
            }
        }

        /// <summary>
        /// Reads the icon widget directly, so the layout must bind inventorySlotItem.
        /// </summary>
        public string getIconId()
        {
            return _inventorySlotItem.ImageId;
        }

        public Geom2d.Size getIconSize()
        {
            return _inventorySlotItem.Size;
        }

        /// <summary>
        /// Skips missing optional child widgets, so layouts without some borders still work.
        /// </summary>
        private static void _setVisible(Widget widget, bool value)
        {
            if (widget != null)
            {
                widget.Visible = value;
            }
        }

        /// <summary>
        /// Formats the localized tooltip key with the item's name and description; an empty slot
        /// yields an empty string.
        /// </summary>
        public String getToolTip()
        {
            LogicSession session = GameCore.getSession();
            if (_item != null)
            {
                return TextManager.Singleton.ParseAndFormat("InventoryForm_ItemTooltip", _item.name, _item.textDescription);
            }
            return String.Empty;
        }
    }
}
