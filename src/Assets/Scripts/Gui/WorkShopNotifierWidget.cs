/*
 * Shows a sliding notice about an item collection. The static Notify method runs when loot belongs
 * to a collection: it picks a matching collection template, can add the loot to the local
 * inventory, fills the arena's notifier and starts the slide. notifyCrafted uses the same widget
 * to announce a crafted item. update builds the header, the result icon and, in collection mode, a
 * row of WorkshopNotifierItemWidget entries whose collected flags decide whether the result glows.
 * OnUpdate plays the animation as slide out, stand, slide back, measured from the position
 * captured when slide() starts, and raises updated on each animated frame; the close button skips
 * straight to the return phase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Logger = Common.Logger.Logger;
using UnityEngine;
using Vector = Geom2d.Vector;
using Logic;
using Loot;
using SharedTypes;
using RPG;

using ItemsCollections;

namespace Gui
{
    public class WorkshopNotifierWidget : CustomWidget
    {
        #region Const values
        public const string TypeName = "WorkshopNotifierWidget";
        #endregion
        #region Types
        /// <summary>
        /// Picks the axis and sign of the offset applied to the captured position; None leaves the
        /// position unchanged while the timer still runs to the end.
        /// </summary>
        public enum SlideDirection
        {
            None,
            Left,
            Right,
            Up,
            Down
        }
        #endregion
        #region Fields
        #region Log
        private static Logger _Log = Logger.get(typeof (WorkshopNotifierWidget));
        #endregion
        #region View widget fields
        [BindWidget("collection_name")]
        protected RichTextWidget _collectionName            = null;
        [BindWidget("craft_button")]
        protected ButtonWidget _goToInventory               = null;
        [BindWidget("close_button")]
        protected ButtonWidget _hideNotifier                = null;
        [BindWidget("result_icon")]
        protected ImageWidget _resultIcon                   = null;
        [BindWidget("result_border_glow")]
        protected ImageWidget _resultBorderGlow             = null;
        [BindWidget("icon_unavailable")]
        protected ImageWidget _unavailableIcon              = null;
        [BindWidget("icon_effect")]
        protected AnimationWidget _resultAccent             = null;
        [BindWidget("components_area")]
        protected AnchorWidget _componentsArea              = null;
        [BindWidget("result_tooltip_area")]
        protected CustomTooltipAreaWidget _resultTooltipArea = null;
        [BindWidget("result_tooltip_text")]
        protected RichTextWidget _resultTooltipText         = null;
        #endregion
        #region Class fields
        /// <summary>
        /// UInt32.MaxValue means "no item"; update returns early until it changes.
        /// </summary>
        private uint                            _itemId = UInt32.MaxValue;
        private ItemCollectionTemplate          _collection = null;
        /// <summary>
        /// Seconds elapsed in the current slide; OnUpdate compares it against the phase bounds.
        /// </summary>
        private float                           _timeAccumulator    = 0f;
        /// <summary>
        /// Equal to slideTime * 2 + standTime, fixed when slide() starts.
        /// </summary>
        private float                           _totalSlideTime     = 0f;
        /// <summary>
        /// The position when slide() started; every offset is applied to it, so the widget returns
        /// exactly there when the timer ends.
        /// </summary>
        private Vector                          _originalPosition   = Vector.Empty;
        private SlideDirection                  _slideDirection     = SlideDirection.Left;
        private bool                            _isSliding          = false;
        private float                           _slideTime          = 0f;
        private float                           _standTime          = 0f;
        /// <summary>
        /// Stored as a float for the ratio math; the slideDistance property exposes it truncated to
        /// an int, so 12.7 reads back as 12.
        /// </summary>
        private float                           _slideDistance      = 0f;
        [BindAttribute("items_offset")]
        public int                              itemsOffset         = 0;
        /// <summary>
        /// Switches update into crafted-item mode: the looked-up item is itemId itself, no
        /// component row is built, and both buttons are shown.
        /// </summary>
        private bool                            _isItemcrafted      = false;
        #endregion
        #endregion
        #region Events
        /// <summary>
        /// Raised after each animated frame so an owner can react to the moving position.
        /// </summary>
        public event Action<WorkshopNotifierWidget>          updated = null;
        #endregion
        #region Properties
        public ItemCollectionTemplate collection
        {
            get {return _collection;}
            set
            {
                _collection = value;
                // Every assignment reruns update; Notify clears both values first so that only the
                // last assignment does the real work.
                update();
            }
        }
        public uint itemId
        {
            get {return _itemId;}
            set
            {
                _itemId = value;
                update();
            }
        }
        /// <summary>
        /// True from slide() until the timer reaches the total time.
        /// </summary>
        public bool isSliding
        {
            get {return _isSliding;}
            private set {_isSliding = value;}
        }
        [BindAttribute("slide_direction")]
        public SlideDirection slideDirection
        {
            get {return _slideDirection;}
            set {_slideDirection = value;}
        }
        [BindAttribute("slide_time")]
        public float slideTime
        {
            get {return _slideTime;}
            set {_slideTime = value;}
        }
        [BindAttribute("stand_time")]
        public float standTime
        {
            get {return _standTime;}
            set {_standTime = value;}
        }
        [BindAttribute("slide_distance")]
        public int slideDistance
        {
            get {return (int)_slideDistance;}
            set {_slideDistance = value;}
        }
        #endregion
        #region Public methods
        public WorkshopNotifierWidget()
        {
            if (GetType() == typeof (WorkshopNotifierWidget))
            {
                Reset();
            }
        }

        /// <summary>Return widget type</summary>
        public override string GetTypeName()
        {
            return TypeName;
        }

        /// <summary>Called after this widget adding in parent widget.</summary>
        public override void OnAddedToParent()
        {
            base.OnAddedToParent();
            // Hover over the result tooltip is routed through this widget's MouseEnter and
            // MouseLeave.
            _resultTooltipArea.mouseEntered += MouseEnter;
            _resultTooltipArea.mouseLeaved += MouseLeave;
            _goToInventory.Listener += buttonListener;
            _hideNotifier.Listener += buttonListener;
            update();
        }

        /// <summary>
        /// The craft button closes the workshop and opens the place the item belongs to; the close
        /// button skips to the return slide.
        /// </summary>
        public void buttonListener(ButtonWidget theWidget, ButtonEvent theEvent, object theParam)
        {
            if (theEvent == ButtonEvent.Click)
            {
                if (theWidget == _goToInventory)
                {
                    WorkshopForm.Close();
                    Logic.LogicSession session = GameCore.getSession();
                    // In crafted mode the item is itemId itself; otherwise it is the collection's
                    // result item.
                    ItemDesc item = session.itemsCollection.getItemDefaults(_isItemcrafted ? itemId : collection.collectionItemId);
                    // Scrolls open the spellbook tab, runes open the runebook tab, and any other
                    // item opens the inventory focused on it.
                    if (item.type == ItemDecl.ItemTypes.Scroll)
                    {
                        session.location.form.onBookOpen(SpellbookForm.BookTabs.Spellbook);
                    }
                    else if (item.type == ItemDecl.ItemTypes.Rune)
                    {
                        session.location.form.onBookOpen(SpellbookForm.BookTabs.Runebook);
                    } else {
                        session.location.form.onInventoryButtonClick(item);
                    }
                }
                else if (theWidget == _hideNotifier)
                {
                    // Jumping the timer to total minus slideTime lands at the start of the return
                    // phase. Example: slideTime 0.5 and standTime 2 give a total of 3, so the
                    // timer becomes 2.5 and the widget slides back over the next half second.
                    _timeAccumulator = _totalSlideTime - _slideTime;
                }
            }
            else if (theEvent == ButtonEvent.MouseEnter)
            {
                // Hovering a button is forwarded so the notifier handles it as its own hover.
                MouseEnter();
            }
        }
        #region Actions methods
        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);
            // Nothing moves until slide() sets isSliding.
            if (!isSliding)
            {
                return;
            }
            // Kept so that hovering during the stand phase can undo this frame's advance.
            float prevTime = _timeAccumulator;
            _timeAccumulator += theDelta;
            int offset = 0;
            // The phases are checked in order: finished, sliding out, sliding back, standing. When
            // finished, offset stays 0, so the switch below puts the widget back at its original
            // position.
            if (_timeAccumulator >= _totalSlideTime)
            {
                isSliding = false;
                // Hide tooltip
                if (_resultTooltipArea != null)
                {
                    // Closes the result tooltip once the slide has ended.
                    _resultTooltipArea.MouseLeave();
                }
            }
            else if (_timeAccumulator <= _slideTime)
            {
                // Example: distance 200, slideTime 0.5 and timer 0.25 give an offset of 100.
                offset = (int)(_slideDistance * (_timeAccumulator / _slideTime));
            }
            else if (_timeAccumulator >= _totalSlideTime - _slideTime)
            {
                // This mirrors the first phase: with a total of 3 and a timer of 2.75 the offset
                // is 200 * 0.25 / 0.5 = 100.
                offset = (int)(_slideDistance * ((_totalSlideTime - _timeAccumulator) / _slideTime));
            }
            else
            {
                offset = (int) _slideDistance;
                // Restoring the previous time freezes the stand phase while the cursor is over the
                // widget, so the notice stays until the pointer leaves.
                if (IsMouseOver)
                {
                    _timeAccumulator = prevTime;
                }
            }
            switch (_slideDirection)
            {
                case SlideDirection.Left:
                    X = _originalPosition.X - offset;
                    break;
                case SlideDirection.Right:
                    X = _originalPosition.X + offset;
                    break;
                case SlideDirection.Up:
                    Y = _originalPosition.Y - offset;
                    break;
                case SlideDirection.Down:
                    Y = _originalPosition.Y + offset;
                    break;
            }
            if (updated != null)
            {
                updated(this);
            }
        }
        public void update()
        {
            try
            {
                // The view needs a parent and an item, and also a collection unless it is in
                // crafted mode; otherwise it waits for a later call.
                if (Parent == null || itemId == UInt32.MaxValue || (collection == null && !_isItemcrafted))
                {
                    return;
                }
                Logic.LogicSession session = GameCore.getSession();
                if (session == null)
                {
                    // This is thrown and then caught below, so a missing session only produces a
                    // log entry.
                    throw new Exception("Can't set up result widgets params. Session is null.");
                }
                // It stays true in crafted mode, so the glow and accent always show there; in
                // collection mode it becomes the AND of every component's collected flag.
                bool areAllComponentsCollected = true;
                ItemDesc item = session.itemsCollection.getItemDefaults(_isItemcrafted ? itemId : collection.collectionItemId);
                // The caption names the book a crafted scroll or rune goes to; collection mode and
                // other crafted items use the default caption.
                if (_isItemcrafted && item.type == ItemDecl.ItemTypes.Scroll)
                {
                    _goToInventory.TextId = "WS_CraftNotifyButtonSpellBook";
                }
                else if (_isItemcrafted && item.type == ItemDecl.ItemTypes.Rune)
                {
                    _goToInventory.TextId = "WS_CraftNotifyButtonRuneBook";
                } else {
                    _goToInventory.TextId = "WS_CraftNotifyButtonCaption";
                }
                string collectionzName = TextManager.Singleton.ParseAndFormat("WS_NotifierCollectionHeader", 
                    TextManager.Singleton.ParseAndFormat(item.name));
                // Newlines in the localized header are turned into spaces to keep the name on one
                // line.
                collectionzName = collectionzName.Replace("\n", " ");
                _collectionName.Text = collectionzName;
                // Strips the extension the same way the component icons do, clamping a missing dot
                // to an empty name.
                _resultIcon.ImageId = String.Format("textures/{0}", item.icon.Substring(0, Math.Max(item.icon.IndexOf("."), 0)));
                // If item is not crafted.
                if (!_isItemcrafted)
                {
                    // The component row is rebuilt from scratch on each update: old children are
                    // removed, then one item widget and one spacer of itemsOffset are added per
                    // component, including after the last one.
                    SizerWidget componentsSizer = new SizerWidget(SizerWidget.Type.Horizontal);
                    _componentsArea.RemoveChilds(child => {return true;}, true);
                    _componentsArea.AddChild(componentsSizer);
                    collection.listItems.ForEach((ComponentData component) =>
                    {
                        WorkshopNotifierItemWidget widget = new WorkshopNotifierItemWidget();
                        // Highlights the component that matches the notified item.
                        widget.isHiglighted = component.itemId == itemId;
                        // itemId is set before collection, so the item widget's first update
                        // returns early and the second computes its collected flag before the
                        // widget is added to the sizer.
                        widget.itemId = component.itemId;
                        widget.collection = collection;
                        widget.mouseEntered += MouseEnter;
                        widget.mouseLeaved += MouseLeave;
                        componentsSizer.AddChild(widget);
                        componentsSizer.AddSpacer(itemsOffset);
                        // This is read right after configuration and relies on the item widget
                        // computing the flag without a parent.
                        areAllComponentsCollected &= widget.isComponentCollected;
                    });
                }
                // The lock icon shows when the player's level is below the collection's minimum;
                // crafted mode never shows it.
                _unavailableIcon.Visible = _isItemcrafted ? false : collection.minPlayerLevel > session.playerData.description.level;
                _resultBorderGlow.Visible = areAllComponentsCollected;
                _resultAccent.Visible = areAllComponentsCollected;
                _resultAccent.IsPlay = areAllComponentsCollected;
                // Buttons are offered only for crafted items; collection notices have none.
                _goToInventory.Visible = _isItemcrafted;
                _hideNotifier.Visible = _isItemcrafted;
                _updateTooltip(item);
            }
            catch (Exception e)
            {
                _Log.Error("Error occured while updating notifier widget. {0}\n", e.ToString());
            }
        }
        #endregion
        #endregion
        #region Private methods
        private void _updateTooltip(ItemDesc item)
        {
            // Scrolls switch to a separate text id and resolve the ability as the component
            // tooltip does; the item's name is passed as the format argument.
            string textId = "WS_ResultTooltip";
            AbilityBase ability = null; 
            if (item.type == ItemDecl.ItemTypes.Scroll)
            {
                textId = "WS_ResultTooltipScroll";
                ability = UpgradeSpellManager.getInstanceAbilityByCurrentPlayerData(item.abilityToCast) ?? AbilityBase.getAbilityById(item.abilityToCast);
            }
            ContextKeyResolver etg = new ContextKeyResolver(delegate(string theName, ref string theValue, ref bool theResult)
            {
                ItemTooltipHelper.OnContextParam(item, ability, null, null, theName, ref theValue, ref theResult);
            });
            _resultTooltipText.Text = TextManager.Singleton.ParseAndFormat(textId, etg, TextManager.Singleton.GetText(item.name));
            _resultTooltipText.SetActualSize();
        }
        #endregion
        #region Internal methods
        /// <summary>
        /// Only stores the animation settings; calling slide() with no arguments starts the
        /// animation.
        /// </summary>
        public void slide(SlideDirection direction, int slideDistance, float slideTime, float standTime)
        {
            this.slideDistance = slideDistance;
            slideDirection = direction;
            this.slideTime = slideTime;
            this.standTime = standTime;
        }
        /// <summary>
        /// Refuses to restart while already sliding and returns false; otherwise it captures the
        /// position, computes the total time and starts from zero. Example: slideTime 0.5 and
        /// standTime 2 give a total of 3 seconds.
        /// </summary>
        public bool slide()
        {
            if (isSliding)
            {
                return false;
            }
            _totalSlideTime = slideTime * 2 + standTime;
            _originalPosition = Position;
            _timeAccumulator = 0f;
            return isSliding = true;
        }
        /// <summary>
        /// Returns true only when a notice starts. A missing loot item, session, arena form,
        /// notifier, initialized collection manager or hero returns false with no effect, and an
        /// exception is logged and also returns false.
        /// </summary>
        public static bool Notify(BattleClientProtocol.BattleLootInfo.Item lootItem,  bool incrementInventoryItemQuantity, Action<WorkshopNotifierWidget> onUpdatedCallback = null)
        {
            try
            {
                if (lootItem == null)
                {
                    return false;
                }
                Logic.LogicSession session = GameCore.getSession();
                if (session == null || session.arena == null || session.arena.arenaForm == null || session.playerData == null)
                {
                    return false;
                }
                WorkshopNotifierWidget notifier = session.arena.arenaForm.collectionNotifier;
                HeroDescription heroDesc = session.playerData.description;
                if (notifier == null || !ItemsCollections.Manager.isInit || heroDesc == null)
                {
                    return false;
                }
                // Find suitable collection template for this item.
                List<ItemCollectionTemplate> suitableByItem = new List<ItemCollectionTemplate>();
                List<ItemCollectionTemplate> suitableByItemAndLevel = new List<ItemCollectionTemplate>();
                ItemsCollections.Manager.StaticTemplates.ForEach(delegate(ItemCollectionTemplate template)
                    {
                        if (template != null)
                        {
                            bool isSuitable = false;
                            template.listItems.ForEach( delegate(ComponentData component)
                                {
                                    if (component.itemId == lootItem.id)
                                    {
                                        isSuitable = true;
                                    }
                                }
                            );
                            if (isSuitable)
                            {
                                suitableByItem.Add(template);
                                if (template.minPlayerLevel <= heroDesc.level)
                                {
                                    suitableByItemAndLevel.Add(template);
                                }
                            }
                        }
                    }
                );
                bool isSuitableByLevel = suitableByItemAndLevel.Count > 0;
                // Templates the hero's level allows take priority; only when there are none does
                // it fall back to every template that contains the item.
                List<ItemCollectionTemplate> suitables = isSuitableByLevel ? suitableByItemAndLevel : suitableByItem;
                if (suitables.Count < 1)
                {
                    return false;
                }
                InventoryDescription inventory = session.playerData.inventoryHelper.inventory;
                if (inventory == null || inventory.items == null)
                {
                    return false;
                }
                // Increments item count in inventory.
                if (incrementInventoryItemQuantity && inventory != null && inventory.items != null)
                {
                    InventoryItemDescription item = inventory.items.Find((InventoryItemDescription invItem)=>
                                    {return invItem != null && invItem.itemId == lootItem.id;});
                    if (item != null)
                    {
                        item.count += lootItem.count;
                    }
                    else
                    {
                        inventory.items.Add(new InventoryItemDescription(lootItem.id, lootItem.count));
                    }
                    session.playerData.inventoryHelper.raiseInventoryUpdatedEvent();
                }
                // If notifier is show, cancel notification.
                if (notifier.isSliding)
                {
                    return false;
                }
                // Holds the ids of inventory entries and ignores counts, so one owned unit counts
                // the same as many.
                HashSet<uint> items = new HashSet<uint>();
                inventory.items.ForEach((item) => {items.Add(item.itemId);});
                // Sort suitable collections by collected components
                suitables.Sort(delegate(ItemCollectionTemplate xTemplate, ItemCollectionTemplate yTemplate)
                    {
                        int xComponentsCount = 0;
                        if (isSuitableByLevel)
                        {
                            xTemplate.listItems.ForEach((item) =>
                                {
                                    if (items.Contains(item.itemId))
                                    {
                                        xComponentsCount++;
                                    }
                                }
                            );
                        }
                        int xWeigth = (int)(heroDesc.level - xTemplate.minPlayerLevel) + xComponentsCount;
                        int yComponentsCount = 0;
                        if (isSuitableByLevel)
                        {
                            yTemplate.listItems.ForEach((item) =>
                                {
                                    if (items.Contains(item.itemId))
                                    {
                                        yComponentsCount++;
                                    }
                                }
                            );
                        }
                        int yWeigth = (int)(heroDesc.level - yTemplate.minPlayerLevel) + yComponentsCount;
                        return xWeigth - yWeigth;
                    }
                );
                // Get random template by weight
                System.Random rand = new System.Random();
                // Taking the smaller of two uniform draws favours low indexes, and so lower
                // weights. With three templates the chances are 5/9, 3/9 and 1/9.
                int weight = Math.Min(rand.Next(suitables.Count), rand.Next(suitables.Count));
                // Without level-appropriate templates the first, lowest-weight template is taken;
                // since components are not counted then, that is the one with the highest minimum
                // level.
                ItemCollectionTemplate template_ = isSuitableByLevel ? suitables[weight] : suitables[0];
                // Init notifier params.
                notifier.collection = null;
                notifier.itemId = uint.MaxValue;
                // The callback is added to updated on every call; a null callback adds nothing.
                notifier.updated += onUpdatedCallback;
                notifier.collection = template_;
                notifier.itemId = lootItem.id;
                return notifier.slide();
            }
            catch (Exception e)
            {
                _Log.Error("Error occured while initializing colection notifier. {0}\n", e.ToString());
                return false;
            }
        }
        /// <summary>
        /// Switches to crafted mode, sets the item (which refreshes the view) and starts the slide.
        /// It returns false if a slide is already running, but the mode and item are changed
        /// anyway.
        /// </summary>
        public bool notifyCrafted(uint craftItemId)
        {
            _isItemcrafted = true;
            itemId = craftItemId;
            return slide();
        }
        #endregion
    }
}
