/*
 * Runebook panel UI that binds its child widgets by name and collects every rune item widget into
 * one list. It routes clicks and drops on those items to RunebookManager. Clicking a slot while a
 * book item holding runes is selected opens MovingRunesForm and applies the chosen count through
 * setRunes, and a multi-click on a filled slot takes its rune off. The currentItem setter tells
 * every item about the selection and refreshes the info pane. While the widget is attached to a
 * parent, it listens to the manager and reinitializes all items on each panel change.
 */
using System.Collections.Generic;
using Gui;
using Logic;
using UnityEngine;
using Loot;
using SharedTypes;
using AI;
using Common;

namespace Gui
{
    public class RunebookWidget : CustomWidget
    {
        public new const string TypeName = "RunebookWidget";

        [BindWidget("runeAttack")]
        protected PanelWidget _runeAttack;

        [BindWidget("runeCastle")]
        protected PanelWidget _runeCastle;

        [BindWidget("btnBuy")]
        protected ButtonWidget _btnBuy;

        [BindWidget("btnAttackHelp")]
        protected ButtonWidget _btnAttackHelp;

        [BindWidget("btnCastleHelp")]
        protected ButtonWidget _btnCastleHelp;

        [BindWidget("runeInfo")]
        protected Widget _runeInfo;

        [BindWidget("runeInfoTitle")]
        protected RichTextWidget _runeInfoTitle;

        [BindWidget("runeInfoContent")]
        protected RichTextWidget _runeInfoContent;

        [BindWidget("buyBtnImage")]
        protected ImageWidget _buyBtnImage;

        [BindWidget("buyBtnPrice")]
        protected RichTextWidget _buyBtnPrice;

        private IRuneItem _currentItem;

        /// <summary>
        /// Setting a different item notifies every collected item and redraws the info pane;
        /// setting the same item again does nothing.
        /// </summary>
        public IRuneItem currentItem
        {
            get { return _currentItem; }

            private set
            {
                if (value != _currentItem)
                {
                    _currentItem = value;

                    foreach (IRuneItem item in _iRuneItemCollection)
                    {
                        item.onSelectionChanged(_currentItem);
                    }

                    _updateRuneInfo();
                }
            }
        }

        private SpellbookForm _spellbookForm;

        /// <summary>
        /// Walks up from this widget, itself included, to the nearest SpellbookForm and caches it.
        /// If none exists it stays null and the search repeats on the next read.
        /// </summary>
        private SpellbookForm spellbookForm
        {
            get
            {
                if (_spellbookForm == null)
                {
                    for (Widget w = this; w != null; w = w.Parent)
                    {
                        if (w is SpellbookForm == true)
                        {
                            _spellbookForm = w as SpellbookForm;
                            break;
                        }
                    }
                }
                return _spellbookForm;
            }
        }

        public RunebookWidget()
        {
            // Reset runs only when the object is exactly this type, not a derived type.
            if (GetType() == typeof(RunebookWidget))
            {
                Reset();
            }
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        /// <summary>
        /// Buttons get OnButtonEvent as their listener. Both kinds of rune item are initialized and
        /// added to _iRuneItemCollection, which every later loop walks.
        /// </summary>
        public override void OnBindWidget(Widget theChild)
        {
            base.OnBindWidget(theChild);

            if (theChild is ButtonWidget)
            {
                ButtonWidget btnWidget = theChild as ButtonWidget;
                btnWidget.Listener += OnButtonEvent;
            }
            else if (theChild is QuickRuneItemWidget)
            {
                QuickRuneItemWidget iRuneItem = theChild as QuickRuneItemWidget;
                iRuneItem.Init();
                _iRuneItemCollection.Add(iRuneItem);
            }
            else if (theChild is RuneItemWidget)
            {
                RuneItemWidget iRuneItem = theChild as RuneItemWidget;
                iRuneItem.Init();
                _iRuneItemCollection.Add(iRuneItem);
            }
        }

        /// <summary>
        /// Only clicks are handled. Each help button queues an OK-only info message with fixed text
        /// keys.
        /// </summary>
        public void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            if (theEvent == ButtonEvent.Click)
            {
                if (theButton == _btnBuy)
                {
                    if (currentItem != null)
                        _onBuy(currentItem);
                }
                else if (theButton == _btnAttackHelp)
                {
                    InfoMessageTask task = new InfoMessageTask(Gui.InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess);
                    task.setText("SpellbookRBAttackContent");
                    task.setTitle("SpellbookRBAttackTitle");
                    GameCore.getSession().addTask(task);
                }
                else if (theButton == _btnCastleHelp)
                {
                    InfoMessageTask task = new InfoMessageTask(Gui.InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess);
                    task.setText("SpellbookRBCastleContent");
                    task.setTitle("SpellbookRBCastleTitle");
                    GameCore.getSession().addTask(task);
                }
            }
        }

        /// <summary>
        /// Gets the rune's description according to its widget type and looks up its shop offer by
        /// baseItemId, then queues a trade task for one unit. A missing description or offer ends
        /// the call with no message.
        /// </summary>
        protected void _onBuy(IRuneItem item)
        {
            if (item == null)
            {
                return;
            }

            Loot.ItemDesc itemDesc = null;
            switch (item.RuneType)
            {
                case RuneTypes.RT_BOOK:
                    RuneItemWidget runeItem = item as RuneItemWidget;
                    if (runeItem != null)
                    {
                        itemDesc = runeItem.ItemDesc;
                    }
                    break;
                case RuneTypes.RT_ATTACK:
                case RuneTypes.RT_CASTLE:
                    QuickRuneItemWidget runeAttackItem = item as QuickRuneItemWidget;
                    if (runeAttackItem != null)
                    {
                        itemDesc = runeAttackItem.ItemDesc;
                    }
                    break;
            }

            if (itemDesc == null)
            {
                return;
            }

            SharedTypes.ItemForCredits2 shopItem = RunebookManager.instance.getRuneItemForCredit(itemDesc.baseItemId);
            if (shopItem == null) {
                return;
            }

            // The task is added to the session first, and its fields are filled afterwards.
            SimpleItemMallTradeTask itemTask = new SimpleItemMallTradeTask();
            GameCore.getSession().addTask(itemTask);
            itemTask.itemDesc = itemDesc;
            itemTask.shopItem = shopItem;
            itemTask.count = 1;
        }

        /// <summary>
        /// A click on a book item only selects it. A click on a slot while a book item with runes
        /// is selected acts as a drop from that item onto the slot. Otherwise the slot becomes the
        /// selection, and a multi-click on a filled slot drops it with no destination, which
        /// removes its rune.
        /// </summary>
        public void onItemClick(IRuneItem item, int theClickCount)
        {
            switch (item.RuneType)
            {
                case RuneTypes.RT_BOOK:
                    {
                        currentItem = item;
                    }
                    break;

                case RuneTypes.RT_ATTACK:
                case RuneTypes.RT_CASTLE:
                    {
                        if ((currentItem != null) && (currentItem.RuneType == RuneTypes.RT_BOOK) && currentItem.hasItems)
                        {
                            // выбран источник с рунами
                            // клик на слоте руны
                            // надо взять одну руну
                            onDragResult(currentItem, item, true);
                        }
                        else
                        {
                            currentItem = item;
                            if (currentItem.hasItems && theClickCount > 1)
                            {
                                // снять руну
                                onDragResult(currentItem, null, true);
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// With nothing selected, the buy button hides and the default title shows. Otherwise the
        /// title and text come from the item's ItemDesc, and the buy button shows only when the
        /// rune has a shop offer. An item without an ItemDesc leaves the pane as it was.
        /// </summary>
        protected void _updateRuneInfo()
        {
            if (currentItem == null)
            {
                _btnBuy.Visible = false;
                _runeInfoTitle.Format("SpellbookRBRuneInfoTitleDefault");
                _runeInfoContent.Format(string.Empty);
                return;
            }

            ItemForCredits2 _buyItem;
            if (currentItem.RuneType == RuneTypes.RT_BOOK)
            {
                RuneItemWidget runeItem = currentItem as RuneItemWidget;
                if (runeItem.ItemDesc != null)
                {
                    // Only book items set this context, which lets ItemTooltipHelper resolve keys
                    // in the formatted text from the item description and the rune.
                    _runeInfoContent.Context = (string key, ref string value, ref bool result) => ItemTooltipHelper.OnContextParam(runeItem.ItemDesc, (RPG.AbilityBase)null, (ItemForCredits2)null, runeItem.Rune, key, ref value, ref result);
                    _runeInfoTitle.Format(runeItem.ItemDesc.name);
                    _runeInfoContent.Format(runeItem.ItemDesc.textDescription);

                    _buyItem = RunebookManager.instance.getRuneItemForCredit(runeItem.ItemDesc.baseItemId);
                    _btnBuy.Visible = _buyItem != null;
                    if (_buyItem != null)
                    {
                        _buyBtnImage.ImageId = ShopHelper.getPriceIconId(_buyItem.credits);
                        _buyBtnPrice.Format(_buyItem.actualPrice);
                    }
                }
            }
            else
            {
                QuickRuneItemWidget runeItem = currentItem as QuickRuneItemWidget;
                if (runeItem.ItemDesc != null)
                {
                    _runeInfoTitle.Format(runeItem.ItemDesc.name);
                    _runeInfoContent.Format(runeItem.ItemDesc.textDescription);

                    _buyItem = RunebookManager.instance.getRuneItemForCredit(runeItem.ItemDesc.baseItemId);
                    _btnBuy.Visible = _buyItem != null;
                    if (_buyItem != null)
                    {
                        _buyBtnImage.ImageId = ShopHelper.getPriceIconId(_buyItem.credits);
                        _buyBtnPrice.Format(_buyItem.actualPrice);
                    }
                }
            }
        }

        /// <summary>
        /// Any drop clears the selection first. A slot source always means taking its rune off: the
        /// matching book item is looked up when none is given, and setRunes is called with count 0
        /// for that slot. For a book source with a slot destination, the value confirmed in
        /// MovingRunesForm becomes the count for setRunes.
        /// </summary>
        public void onDragResult(IRuneItem src, IRuneItem dest, bool bDrop)
        {
            if (bDrop == true)
            {
                currentItem = null;
            }

            if (src != null && bDrop == true)
            {
                if (src.RuneType == RuneTypes.RT_ATTACK ||
                    src.RuneType == RuneTypes.RT_CASTLE)
                {
                    // если клик был на слоте, нужно найти источник
                    if (dest == null)
                    {
                        dest = _getDestination(src);
                        if (dest == null)
                        {
                            // No book item holds this rune, so nothing changes.
                            return;
                        }
                    }

                    QuickRuneItemWidget destItem = src as QuickRuneItemWidget;
                    RuneItemWidget srcItem = dest as RuneItemWidget;
                    // Here destItem is the source slot, and both the rune id and the slot index
                    // come from it.
                    RunebookManager.instance.setRunes(destItem.RuneType, destItem.ItemDesc.baseItemId, destItem.RuneIndex, 0);
                }
                else if (dest != null)
                {
                    QuickRuneItemWidget quickRuneItem = dest as QuickRuneItemWidget;
                    RuneItemWidget runeItem = src as RuneItemWidget;

                    MovingRunesForm.show(src, dest, (MovingRunesForm actionResult) =>
                    {
                        // Items are refreshed only when setRunes succeeds.
                        if (RunebookManager.instance.setRunes(quickRuneItem.RuneType, runeItem.ItemDesc.baseItemId, quickRuneItem.RuneIndex, actionResult.iCurrentValue) == true)
                        {
                            updateItems();
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Returns the book item whose InventoryItem id equals the slot's RuneItem id. A book
        /// source, or no match, yields null.
        /// </summary>
        protected IRuneItem _getDestination(IRuneItem src)
        {
            IRuneItem result = null;
            if (src.RuneType != RuneTypes.RT_BOOK)
            {
                QuickRuneItemWidget quickRuneItem = src as QuickRuneItemWidget;
                foreach (IRuneItem item in _iRuneItemCollection)
                {
                    if (item.RuneType != RuneTypes.RT_BOOK)
                    {
                        continue;
                    }
                    RuneItemWidget runeItem = item as RuneItemWidget;
                    if (runeItem.InventoryItem != null && runeItem.InventoryItem.id == quickRuneItem.RuneItem.id)
                    {
                        result = item;
                        break;
                    }
                }
            }
            return result;
        }

        public override void OnAddedToParent()
        {
            base.OnAddedToParent();
            // Subscribes on the manager instance current at this moment; the handler is removed
            // again when the widget leaves its parent.
            RunebookManager.instance.onUpdatePanelListener += onUpdatePanelListener;
            _updateRuneInfo();
        }

        public override void OnRemovedFromParent()
        {
            base.OnRemovedFromParent();
            RunebookManager.instance.onUpdatePanelListener -= onUpdatePanelListener;
        }

        private void onUpdatePanelListener(RunebookManager manager)
        {
            updateItems();
            // состояние активной панели рун было обновлено
            // надо обновить инфу у рун
        }

        /// <summary>
        /// Runs Init again on every item so each shows the current panel and store.
        /// </summary>
        public void updateItems()
        {
            foreach (IRuneItem item in _iRuneItemCollection)
            {
                if (item.RuneType == RuneTypes.RT_BOOK)
                {
                    RuneItemWidget runeItem = item as RuneItemWidget;
                    runeItem.Init();
                }
                else
                {
                    QuickRuneItemWidget runeItem = item as QuickRuneItemWidget;
                    runeItem.Init();
                }
            }
        }

        public void setFormTitle()
        {
            Gui.SpellbookForm.setFormTitle("SpellbookRunebookTitle");
        }

        public enum RuneTypes
        {
            /// <summary>
            /// RT_LOCKED is -1, so RT_BOOK starts the following values at 0.
            /// </summary>
            RT_LOCKED = -1,
            RT_BOOK,
            RT_ATTACK,
            RT_CASTLE
        }

        static Common.Logger.Logger _Log = Common.Logger.Logger.get(typeof(RunebookWidget));

        /// <summary>
        /// Every rune item widget provides its type, its slot index, whether it holds runes, and a
        /// callback for selection changes.
        /// </summary>
        public interface IRuneItem
        {
            RuneTypes RuneType { get; }

            void onSelectionChanged(IRuneItem selection);

            short RuneIndex { get; }
            bool hasItems { get; }
        }

        /// <summary>
        /// Filled only by OnBindWidget, with both slot items and book items.
        /// </summary>
        private List<IRuneItem> _iRuneItemCollection = new List<IRuneItem>();
    }
}
