/*
 * Shows the item a workshop collection produces, with a make button that is enabled once the
 * inventory holds every component in its needed count. When components are missing and buying is
 * allowed, a buy button takes the make button's place. update recomputes the icons, quantity,
 * button states and tooltips from the session each time it runs, and logs any exception it
 * catches. Make sets WorkshopForm.IsLocked, sends a create request and clears the lock in the
 * callback's finally block; buy opens the premium shop for the item.
 */
namespace Gui {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Common;
    using ItemsCollections;
    using Loot;
    using Logic;
    using RPG;
    using Runes;
    using UnityEngine;

    public class WorkshopCollectionResultWidget : WorkshopCollectionItemWidget {
        public const string TypeName = "WorkshopCollectionResultWidget";

        private static Common.Logger.Logger _Log = Common.Logger.Logger.get(typeof(WorkshopCollectionResultWidget));

        /// <summary>
        /// Set from the constructor; allows the buy button to replace the make button while
        /// components are missing.
        /// </summary>
        private bool _canBuy;

        [BindWidgetAttribute("icon_image")]
        protected ImageWidget _iconImage;
        [BindWidgetAttribute("icon_special")]
        protected ImageWidget _iconSpecial;
        [BindWidgetAttribute("icon_special_tooltip")]
        protected HintAreaWidget _iconSpecialHintArea;
        [BindWidgetAttribute("icon_unavailable")]
        protected ImageWidget _iconUnavailable;
        [BindWidgetAttribute("quantity_text")]
        protected RichTextWidget _quantityText;
        [BindWidgetAttribute("quantity_fill")]
        protected FillWidget _quantityFill;
        [BindWidgetAttribute("item_tooltip")]
        protected HintAreaWidget _tooltipArea;
        [BindWidgetAttribute("make_button")]
        protected ButtonExWidget _makeButton;
        [BindWidgetAttribute("buy_button")]
        protected ButtonExWidget _buyButton;
        [BindWidgetAttribute("effect_final")]
        protected ParticleEmitterWidget _effectFinal;

        /// <summary>
        /// Reset runs here only for direct instances of this class, not for subclasses.
        /// </summary>
        public WorkshopCollectionResultWidget() {
            if (this.GetType() == typeof(WorkshopCollectionResultWidget)) {
                this.Reset();
            }
        }

        public WorkshopCollectionResultWidget(ItemCollectionTemplate collection, uint itemId, bool canBuy)
          : this() {
            this.collection = collection;
            this.itemId = itemId;
            // The widget is named after the item id as text, for example "1042".
            this.Name = itemId.ToString();
            this._canBuy = canBuy;
        }

        public override string GetTypeName() {
            return WorkshopCollectionResultWidget.TypeName;
        }

        /// <summary>
        /// New click handlers are attached each time the widget is added to a parent.
        /// </summary>
        public override void OnAddedToParent() {
            base.OnAddedToParent();
            this._makeButton.Listener += (button, ev, param) => {
                if (ev == ButtonEvent.Click)
                    this._tryMakeItem();
            };
            this._buyButton.Listener += (widget, ev, param) => {
                if (ev == ButtonEvent.Click)
                    PremiumShopForm.ShowByItemId(this.itemId);
            };
        }

        /// <summary>
        /// Clears _needUpdate, then uses the same early-return guards as the component widget.
        /// </summary>
        public override void update() {
            this._needUpdate = false;
            if (this.itemId == uint.MaxValue || this.collection == null || this.Parent == null)
                return;

            try {
                var session = GameCore.getSession();

                this._iconUnavailable.Visible = !this.isAvailable;

                var item = session.itemsCollection.getItemDefaults(this.itemId);
                if (item == null) {
                    _Log.Error("Item description not found, itemId = {0}", itemId);
                    return;
                }
                // The icon id is the name without its extension, and the icon is left unchanged
                // when the item has no icon.
                if (!string.IsNullOrEmpty(item.icon))
                    this._iconImage.ImageId = string.Format("textures/{0}", item.icon.Substring(0, Math.Max(item.icon.IndexOf("."), 0)));

                // A specialCollectionItemId of uint.MaxValue means there is no special item, which
                // hides the special icon and its chance text.
                var specialItem = this.collection.specialCollectionItemId != uint.MaxValue ? session.itemsCollection.getItemDefaults(this.collection.specialCollectionItemId) : null;
                this._iconSpecial.Visible = specialItem != null;

                // The quantity text and fill appear only when the collection yields more than one
                // item.
                this._quantityFill.Visible = this.collection.collectionItemCount > 1;
                this._quantityText.Visible = this.collection.collectionItemCount > 1;
                this._quantityText.Format(this.collection.collectionItemCount);

                // Each component needs countItems of its itemId in the inventory; All returns true
                // for an empty component list.
                var areAllComponentsAvailable = this.collection.listItems.All(component => session.playerData.inventoryHelper.countItems(component.itemId) >= component.countItems);
                this._makeButton.Enabled = !WorkshopForm.IsLocked && areAllComponentsAvailable && this.isAvailable;

                // Buy replaces make only while the form is unlocked, some component is short and
                // _canBuy is set; in every other case make is shown, enabled or not.
                if (!WorkshopForm.IsLocked && !areAllComponentsAvailable && this._canBuy) {
                    this._makeButton.Visible = false;
                    this._buyButton.Visible = true;
                }
                else {
                    this._makeButton.Visible = true;
                    this._buyButton.Visible = false;
                }

                // The chance is scaled by 100 for display, so 0.05 appears as 5.
                this._iconSpecialHintArea.ToolTip.Text = TextManager.Singleton.ParseAndFormat("WS_SpecialIconTooltip", this.collection.specialCollectionItemChance * 100);

                string tooltipKey = "WS_ResultTooltip";
                RPG.AbilityBase ability = null;
                Runes.Rune rune = null;
                // Scrolls use their own tooltip key and resolve their ability, preferring the
                // instance from the player's data; runes resolve a rune instance from item.value.
                if (item.type == Loot.ItemDecl.ItemTypes.Scroll) {
                    tooltipKey = "WS_ResultTooltipScroll";
                    ability = UpgradeSpellManager.getInstanceAbilityByCurrentPlayerData(item.abilityToCast) ?? AbilityBase.getAbilityById(item.abilityToCast);
                } else if (item.type == Loot.ItemDecl.ItemTypes.Rune) {
                    rune = Runes.RuneManager.instance.getRuneInstance(item.value);
                }

                this._tooltipArea.ToolTip.Text = TextManager.Singleton.ParseAndFormat(tooltipKey, TextManager.Singleton.GetText(item.name));
                if (specialItem != null)
                    this._tooltipArea.ToolTip.Text += TextManager.Singleton.ParseAndFormat("WS_ResultTooltipChanceText", this.collection.specialCollectionItemChance * 100);
                // Tooltip parameters are resolved against the special item when there is one, and
                // the result item otherwise.
                this._tooltipArea.ToolTip.Context = (string theName, ref string theValue, ref bool theResult) => ItemTooltipHelper.OnContextParam(specialItem ?? item, ability, null, rune, theName, ref theValue, ref theResult);

                // The tooltip key covers three cases: enabled, disabled while available, and
                // unavailable; each is given minPlayerLevel.
                this._makeButton.ToolTip.Text = TextManager.Singleton.ParseAndFormat(this._makeButton.Enabled ? "WS_MakeButtonEnabledTooltip" : this.isAvailable ? "WS_MakeButtonDisabledTooltip" : "WS_MakeButtonUnavailableTooltip", this.collection.minPlayerLevel);
            }
            catch (Exception ex) {
                _Log.Error("Error occured while updating widget. {0}\n", ex.ToString());
            }
        }

        /// <summary>
        /// Event collections send the client's event version for the platform and language; other
        /// collections send uint.MaxValue.
        /// </summary>
        private void _tryMakeItem() {
            if (WorkshopForm.IsLocked || this.collection == null || this.itemId == uint.MaxValue)
                return;
            var session = GameCore.getSession();
            if (session == null)
                return;
            WorkshopForm.IsLocked = true;

            var platform = GameCore.getItemMallType();
            var isEventCollection = this.collection.group == "event";
            var eventVersion = uint.MaxValue;
            if (isEventCollection)
                eventVersion = ItemsCollections.Manager.getEventVersion(platform, ItemsCollections.Manager.getCurrentLanguage(), this.collection.textEventId);
            // Read before the request is sent, so it reflects whether the item had been crafted
            // before this attempt.
            var isFistCraft = !session.playerData.description.craftedItems.Contains(this.collection.collectionItemId);

            session.serverLocation.createCollectionItemRequest(this.collection.templateId, isEventCollection, eventVersion, (int)platform, (result, status) => {
                try {
                    if (status != 0) {
                        _Log.Error(string.Format("Collection item {0} make request completed with error status {1}.", itemId, status));
                        return;
                    }
                    if (result == null) {
                        _Log.Error(string.Format("Failed to create item {0}.", itemId));
                        return;
                    }

                    // A result itemId of uint.MaxValue for an event collection is handled as a
                    // version mismatch. It shows a warning, and its OK button closes and reopens
                    // the workshop if the workshop is shown.
                    if (result.itemId == uint.MaxValue && isEventCollection) {
                        // вполне возможно что данные в клиенте и на сервере расходятся
                        _Log.Debug("Can't create item {0} because client event version {1} differs from server event version.", itemId, eventVersion);
                        var infoMsg = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess, button => {
                            if (WorkshopForm.isShown) {
                                WorkshopForm.Close();
                                WorkshopForm.Show(ItemsCollections.Manager.isWorkshopEventTabEnabled(platform, ItemsCollections.Manager.getCurrentLanguage()));
                            }
                        });
                        infoMsg.setTitle(new object[] { "MT_Warning" });
                        infoMsg.setText(new object[] { "MT_GameDataUpdatingText" });
                        session.addTask(infoMsg);
                        return;
                    }

                    WorkshopForm.Form.showMakeItemNotify(result.itemId);

                    var sn = GameCore.getSocialNetworkApi();
                    var item = GameCore.getSession().itemsCollection.getItemDefaults(result.itemId);

                    // On the first craft of this item, a sharing dialog is queued in addition to
                    // the notify.
                    if (isFistCraft) {
                        var collectedItem = new InfoMessageTask(InfoMessageForm.DialogMode.Sharing, InfoMessageForm.BackType.Princess, new SharingInfo {
                            Actions = new List<PublishAction>() { new PublishAction("WS_AskWallpostAction") },
                            StatProperties = new List<PublishProperty>(),
                            Properties = new List<PublishProperty>(),
                            Description = TextManager.Singleton.GetText("AD_UniqueCraft_WallPost_description"),
                            Text = TextManager.Singleton.GetText("AD_UniqueCraft_WallPost_text"),
                            Title = TextManager.Singleton.ParseAndFormat("AD_UniqueCraft_WallPost_title", TextManager.Singleton.GetText(item.name)),
                            SharingType = SharingInfo.Type.Sharing,
                            Image = "awards/craft_objects.png",
                        });
                        collectedItem.setTitle(new[] { "MT_CraftUniqueCaption" });
                        collectedItem.setText(new[] { "MT_CraftUniqueText" });
                        session.addTask(collectedItem);
                    }

                    // An implicit open-graph post with the created item id is also published when
                    // a social network API exists.
                    if (sn != null) {
                        sn.Publish(new SharingInfo() {
                            OpenGraphType = "craft?item",
                            OpenGraphEventUID = result.itemId.ToString(),
                            OpenGraphCallback = (string json_result) => {
                                Debug.Log(json_result);
                            },
                            SharingType = SharingInfo.Type.Implicit
                        });
                    }

                    this._effectFinal.StartEffectEx();
                } finally {
                    WorkshopForm.IsLocked = false;
                }
            });
        }
    }
}
