/*
 * Displays one component of an item collection as an icon with a have/need count, a background
 * that shows progress, an optional highlight animation and a tooltip. Setting itemId or collection
 * recomputes everything through update, which also stores whether the player's inventory holds
 * enough of the component so an owner can read isComponentCollected. While attached to a parent,
 * the widget subscribes to inventory changes and refreshes itself; hover over its tooltip area is
 * raised again as mouseEntered and mouseLeaved for the owner.
 */
using System;
using UnityEngine;

using Common;
using Logger = Common.Logger.Logger;
using Logic;
using Loot;
using RPG;
using SharedTypes;

using Geom2d;
using ItemsCollections;

namespace Gui
{
    public class WorkshopNotifierItemWidget : CustomWidget
    {
        #region Const values
        public const string TypeName = "WorkshopNotifierItemWidget";
        #endregion
        #region Fields
        #region Log
        private static Logger _Log = Logger.get(typeof (WorkshopNotifierItemWidget));
        #endregion
        #region View widget fields
        [BindWidget("icon_image")]
        protected ImageWidget _iconImage             = null;
        [BindWidget("icon_effect")]
        protected AnimationWidget _iconEffect        = null;
        [BindWidget("count_back")]
        protected ImageWidget _countBack             = null;
        [BindWidget("count_text")]
        protected RichTextWidget _countText          = null;
        [BindWidget("component_tooltip_text")]
        protected RichTextWidget _componentTooltipText = null;
        [BindWidget("component_tooltip_area")]
        protected CustomTooltipAreaWidget _componentTooltipArea = null;
        #endregion
        #region Class fields
        /// <summary>
        /// UInt32.MaxValue means "no item"; update does nothing until a real id and a collection
        /// are both set.
        /// </summary>
        private uint                            _itemId = UInt32.MaxValue;
        private ItemCollectionTemplate          _collection = null;
        /// <summary>
        /// Computed by update even when the widget has no parent, so it is valid right after itemId
        /// and collection are assigned.
        /// </summary>
        private bool                            _isComponentCollected = false;
        /// <summary>
        /// Only read by update, so changing it takes effect on the next refresh rather than
        /// immediately.
        /// </summary>
        private bool                            _isHighlighted      = false;
        #endregion
        #endregion
        #region Events
        public event Action<KeyCode, Vector, int>       clicked         = null;
        public event Action                             mouseEntered    = null;
        public event Action                             mouseLeaved     = null;
        #endregion
        #region Properties
        public uint itemId
        {
            get {return _itemId;}
            set
            {
                _itemId = value;
                update();
            }
        }
        public ItemCollectionTemplate collection
        {
            get {return _collection;}
            set
            {
                _collection = value;
                update();
            }
        }
        public bool isComponentCollected
        {
            get {return _isComponentCollected;}
            private set
            {
                _isComponentCollected = value;
            }
        }
        public bool isHiglighted
        {
            get {return _isHighlighted;}
            set {_isHighlighted = value;}
        }
        #endregion
        #region Public methods
        public WorkshopNotifierItemWidget()
        {
            // Reset runs only when the runtime type is exactly this class; a derived type does not
            // get it from this constructor.
            if (GetType() == typeof (WorkshopNotifierItemWidget))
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
            // Hover over the tooltip area is routed through this widget's MouseEnter and
            // MouseLeave, so listeners of this widget see it too.
            _componentTooltipArea.mouseEntered += MouseEnter;
            _componentTooltipArea.mouseLeaved += MouseLeave;
            Logic.LogicSession session = GameCore.getSession();
            if (session != null)
            {
                // Keeps the counts current while the widget is shown; it is paired with the
                // unsubscribe in OnRemovedFromParent, and without that the handler would stay
                // registered after removal.
                session.playerData.inventoryHelper.subscribeOnInventoryUpdated(update);
            }
            update();
        }

        /// <summary>Called after this widget removing from parent widget.</summary>
        public override void OnRemovedFromParent()
        {
            base.OnRemovedFromParent();
            Logic.LogicSession session = GameCore.getSession();
            if (session != null)
            {
                session.playerData.inventoryHelper.usubscribeFromInventoryUpdated(update);
            }
        }

        #region Events methods
        /// <summary>Mouse button cliked.</summary>
        public override void MouseButtonClick(KeyCode key, Vector pos, int clickCount)
        {
            base.MouseButtonClick(key, pos, clickCount);
            _raiseClickedEvent(key, pos, clickCount);
        }
        /// <summary>Mouse cursor enter in widget area.</summary>
        public override void MouseEnter()
        {
            base.MouseEnter();
            _raiseMouseEnteredEvent();
        }
        /// <summary>Mouse cursor leave widget area.</summary>
        public override void MouseLeave()
        {
            base.MouseLeave();
            _raiseMouseLeavedEvent();
        }
        #endregion
        #endregion
        #region Public/Internal methods
        public void update()
        {
            try
            {
                // Either value missing means the widget is not configured yet, for example while
                // an owner sets itemId before collection.
                if (itemId == UInt32.MaxValue || collection == null)
                {
                    return;
                }
                Logic.LogicSession session = GameCore.getSession();
                if (session == null)
                {
                    return;
                }
                ItemDesc item = GameCore.getSession().itemsCollection.getItemDefaults(itemId);
                // Finds the collection entry for this item to learn how many are required; a
                // failure in these lookups is caught below and logged rather than propagated.
                ComponentData component = collection.listItems.Find((ComponentData componentData) =>{ return componentData.itemId == itemId;});
                ulong countComponentInentory = session.playerData.inventoryHelper.countItems(component.itemId);
                // Example: 3 in the inventory against 5 required gives false; 5 or more gives
                // true.
                isComponentCollected = countComponentInentory >= component.countItems;
                // The collected flag is stored before this check so an owner can read it before
                // attaching the widget; only the visuals need a parent.
                if (Parent == null)
                {
                    return;
                }
                _countText.Format(countComponentInentory, component.countItems);
                // The icon path drops the file extension, so "items/ore.png" becomes
                // "textures/items/ore"; Math.Max clamps the -1 from a name without a dot to zero
                // so Substring does not throw.
                _iconImage.ImageId = String.Format("textures/{0}", item.icon.Substring(0, Math.Max(item.icon.IndexOf("."), 0)));
                // There are three states: nothing owned, enough owned, or some owned but not
                // enough.
                _countBack.ImageId = countComponentInentory == 0 ? "ws_back_notifier_component_count_empty" :
                    isComponentCollected ? "ws_back_notifier_component_count_collected" : "ws_back_notifier_component_count_in_progress";
                // The notifier sets this for the component that matches its own item; starting or
                // stopping on every refresh keeps the animation in step with the flag.
                if (_isHighlighted)
                {
                    _iconEffect.Visible = true;
                    _iconEffect.Start();
                }
                else
                {
                    _iconEffect.Visible = false;
                    _iconEffect.Stop();
                }
                _updateTooltip(session, item);
            }
            catch (Exception e)
            {
                _Log.Error("Error occured while updating widget. {0}\n", e.ToString());
            }
        }
        #endregion
        #region Private methods
        private void _updateTooltip(Logic.LogicSession session, ItemDesc item)
        {
            AbilityBase ability = null;
            string textId = "WS_ComponentTooltip";
            // Scrolls use their own tooltip text and resolve the ability they cast, preferring the
            // player's upgraded instance and falling back to the base ability by id.
            if (item.type == ItemDecl.ItemTypes.Scroll)
            {
                textId = "WS_ComponentTooltipScroll";
                ability = UpgradeSpellManager.getInstanceAbilityByCurrentPlayerData(item.abilityToCast) ?? AbilityBase.getAbilityById(item.abilityToCast);
            }
            // The resolver fills the tooltip placeholders from the item and ability while the text
            // is formatted.
            ContextKeyResolver etg = new ContextKeyResolver((string theName, ref string theValue, ref bool theResult) =>
            {
                ItemTooltipHelper.OnContextParam(item, ability, null, null, theName, ref theValue, ref theResult);
            });
            // Items in the collection category get an extra type line as a format argument; other
            // items get an empty one.
            _componentTooltipText.Text = TextManager.Singleton.ParseAndFormat(textId, etg, item.category == ItemDecl.ItemCategories.Collection ?
                "WS_ComponentTooltipTypeText" : string.Empty);
            // Resizes the text widget to fit the new tooltip text.
            _componentTooltipText.SetActualSize();
        }
        private void _raiseClickedEvent(KeyCode key, Vector pos, int clickCount)
        {
            // Each raiser checks for null, so an event with no subscribers is skipped quietly.
            if (clicked != null)
            {
                clicked(key, pos, clickCount);
            }
        }
        private void _raiseMouseEnteredEvent()
        {
            if (mouseEntered != null)
            {
                mouseEntered();
            }
        }
        private void _raiseMouseLeavedEvent()
        {
            if (mouseLeaved != null)
            {
                mouseLeaved();
            }
        }
        #endregion
    }
}
