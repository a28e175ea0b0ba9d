/*
 * Shows one component of a workshop collection: its icon, how many the player holds against how
 * many are needed, and, while it is not yet collected, ask and buy buttons. update builds a
 * CollectionComponentInfo on first use and then refreshes the icon, quantity fills, tooltip and
 * getters area from it on every call. Clicks go through buttonListener to _tryAskItem or
 * _tryBuyItem. Both set the shared WorkshopForm.IsLocked flag and clear it only when the server
 * callback or the trade task finishes, so workshop buttons that check the flag stay disabled
 * meanwhile. The ask button is also recomputed whenever the session reports a collection cooldown
 * update, through the subscription made in OnAddedToParent.
 */
namespace Gui {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Common;
    using ItemsCollections;
    using Loot;
    using Logic;
    using Runes;
    using UnityEngine;

    class WorkshopCollectionComponentWidget : WorkshopCollectionItemWidget {
        public const string TypeName = "WorkshopCollectionComponentWidget";

        private Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(WorkshopCollectionComponentWidget));

        /// <summary>
        /// Fields marked with BindWidgetAttribute are bound to child widgets of the given names;
        /// both buttons, getters_back and getters_spacer are re-parented on every pass of
        /// _updateGettersArea.
        /// </summary>
        [BindWidgetAttribute("icon_image")]
        protected ImageWidget _iconImage;
        [BindWidgetAttribute("icon_unavailable")]
        protected ImageWidget _iconUnavailable;
        [BindWidgetAttribute("item_tooltip")]
        protected HintAreaWidget _tooltipArea;
        [BindWidgetAttribute("quantity_text")]
        protected RichTextWidget _quantityText;
        [BindWidgetAttribute("quantity_fill_in_progress")]
        protected FillWidget _quantityFillInProgress;
        [BindWidgetAttribute("quantity_fill_collected")]
        protected FillWidget _quantityFillCollected;
        [BindWidgetAttribute("getters_area")]
        protected AnchorWidget _gettersArea;
        [BindWidgetAttribute("getters_back")]
        protected ImageWidget _gettersBack;
        [BindWidgetAttribute("ask_button")]
        protected ButtonExWidget _askButton;
        [BindWidgetAttribute("buy_button")]
        protected ButtonExWidget _buyButton;
        [BindWidgetAttribute("getters_spacer")]
        protected Widget _gettersSpacer;

        /// <summary>
        /// Built on the first update that has an item id, a collection, a parent and a session, and
        /// never rebuilt afterwards, because it is only assigned while null.
        /// </summary>
        private CollectionComponentInfo _componentInfo;

        /// <summary>
        /// Reset runs here only for direct instances of this class, not for subclasses.
        /// </summary>
        public WorkshopCollectionComponentWidget() {
            if (GetType() == typeof(WorkshopCollectionComponentWidget))
                Reset();
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so Reset runs before collection and
        /// itemId are assigned.
        /// </summary>
        public WorkshopCollectionComponentWidget(ItemCollectionTemplate collection, uint itemId)
          : this() {
            this.collection = collection;
            this.itemId = itemId;
        }

        public override string GetTypeName() {
            return TypeName;
        }

        /// <summary>
        /// One handler serves both buttons: only Click events act, and the sender is matched by
        /// reference to choose asking or buying.
        /// </summary>
        public void buttonListener(ButtonWidget theWidget, ButtonEvent theEvent, object theParam) {
            if (theEvent == ButtonEvent.Click) {
                if (theWidget == this._askButton)
                    this._tryAskItem();
                else if (theWidget == this._buyButton)
                    this._tryBuyItem();
            }
        }

        /// <summary>
        /// The cooldown subscription is made only when a session exists; OnRemovedFromParent
        /// removes it through the matching unsubscribe call.
        /// </summary>
        public override void OnAddedToParent() {
            base.OnAddedToParent();
            var session = GameCore.getSession();
            if (session != null)
                session.playerData.inventoryHelper.subscribeOnCollectionCooldownUpdated(this._updateAskButton);
            this._askButton.Listener += buttonListener;
            this._buyButton.Listener += buttonListener;
        }

        public override void OnRemovedFromParent() {
            base.OnRemovedFromParent();
            var session = GameCore.getSession();
            if (session != null)
                session.playerData.inventoryHelper.usubscribeOnCollectionCooldownUpdated(this._updateAskButton);
        }

        /// <summary>
        /// Returns early while itemId is uint.MaxValue, the collection is null, the widget has no
        /// parent, or there is no session.
        /// </summary>
        public override void update() {
            base.update();
            if (this.itemId == uint.MaxValue || this.collection == null || this.Parent == null)
                return;
            var session = GameCore.getSession();
            if (session == null)
                return;

            // A collection whose group is "event" is looked up as an event collection, which
            // changes the platform and language used to find its template.
            if (this._componentInfo == null)
                this._componentInfo = new CollectionComponentInfo(this._itemId, this.collection.templateId, this.collection.group == "event");
            // isCollected reads the inventory on every access, so it is read once and the same
            // value drives the fills and the getters area in this pass.
            var isCollected = this._componentInfo.isCollected;
            
            this._iconUnavailable.Visible = !this.isAvailable;
            // Buying needs the form unlocked, the collection available, the component marked
            // buyable and a premium shop entry for the item.
            this._buyButton.Enabled = !WorkshopForm.IsLocked && this.isAvailable && this._componentInfo.componentData.isBuyable && this._componentInfo.shopItem != null;

            // The extension is dropped from the icon name: for "gem.png" IndexOf gives 3 and the
            // id becomes "textures/gem"; a name with no dot gives -1, clamped to 0, leaving only
            // "textures/".
            this._iconImage.ImageId = "textures/" + this._componentInfo.item.icon.Substring(0, Math.Max(this._componentInfo.item.icon.IndexOf("."), 0));
            // Formatted with the held count first and the needed count second, for example 2 and
            // 5.
            this._quantityText.Format(this._componentInfo.inventoryQuantity, this._componentInfo.neededQuantity);
            this._quantityFillInProgress.Visible = !isCollected;
            this._quantityFillCollected.Visible = isCollected;
            
            InventoryHelper.setComponentTooltip(this._tooltipArea.ToolTip, this._componentInfo.item);

            this._updateGettersArea(isCollected);
        }

        /// <summary>
        /// Rebuilds the area under the icon on every call. The reusable buttons and background are
        /// detached first, so they are not among the children cleared out and can be added again. A
        /// fresh sizer is then filled.
        /// </summary>
        private void _updateGettersArea(bool isCollected) {
            bool vert = false;
            var hasBuyButton = false;
            var hasAskButton = false;
            this._buyButton.DetachSelf();
            this._askButton.DetachSelf();
            this._gettersBack.DetachSelf();
            this._gettersArea.RemoveChilds(widget => true, false);
            // vert is false here, so the sizer lays the buttons out horizontally and is centered.
            var sizer = new SizerWidget(vert ? SizerWidget.Type.Vertical : SizerWidget.Type.Horizontal) {
                HorzAnchor = vert ? WidgetHorzAnchor.Left : WidgetHorzAnchor.Center,
                VertAnchor = WidgetVertAnchor.Center
            };

            // Once the component is collected nothing is added back, so the area stays empty and
            // neither button is shown.
            if (!isCollected) {
                if (this._componentInfo.componentData.isAskable) {
                    sizer.AddChild(this._askButton);
                    hasAskButton = true;
                    // The ask button's state and tooltip are refreshed as soon as it is placed.
                    this._updateAskButton();
                }
                if (this._componentInfo.shopItem != null && this._componentInfo.componentData.isBuyable) {
                    // The spacer goes between the buttons only when the ask button is also
                    // present.
                    if (hasAskButton)
                        sizer.AddChild(this._gettersSpacer);
                    sizer.AddChild(this._buyButton);
                    hasBuyButton = true;
                    // The label is the shop item's actual price; shopItem is non-null in this
                    // branch, so the empty-string fallback is not reached.
                    this._buyButton.Format(this._componentInfo.shopItem != null ? this._componentInfo.shopItem.actualPrice.ToString() : string.Empty);
                    // The icon and tooltip text are set only when empty, so values already on the
                    // button are kept.
                    if (string.IsNullOrEmpty(this._buyButton.IconId))
                        this._buyButton.IconId = ShopHelper.getPriceIconId(this._componentInfo.shopItem.credits);
                    if (string.IsNullOrEmpty(this._buyButton.ToolTip.Text))
                        this._buyButton.ToolTip.Text = TextManager.Singleton.GetText("WS_BuyButtonEnabledTooltip");
                    // Tooltip parameters are resolved against the component's item and shop item
                    // when the tooltip is shown.
                    this._buyButton.ToolTip.Context = (string name, ref string value, ref bool result) => ItemTooltipHelper.OnContextParam(this._componentInfo.item, null, this._componentInfo.shopItem, null, name, ref value, ref result);
                }
                // The background is added only when there is at least one button; the sizer always
                // goes in, and Clip is then turned off on all descendants.
                if (hasAskButton || hasBuyButton)
                    this._gettersArea.AddChild(this._gettersBack);
                this._gettersArea.AddChild(sizer);
                this._gettersArea.ForEachChild(true, widget => widget.Clip = false);
            }
        }

        /// <summary>
        /// Sets the ask button's enabled state and tooltip from the player's list of pending ask
        /// requests. A request already listed for this item means it is on cooldown. Otherwise
        /// asking is capped by limitCountOfRequestAskCollectionComponent against the total number
        /// of listed requests.
        /// </summary>
        private void _updateAskButton() {
            var lastRequest = GameCore.getSession().playerData.description.listAskCollectionItems._requestsList.FirstOrDefault(data => data.itemId == this.itemId);
            // timeUnlockNextRequest holds a DateTime in binary form; long.MaxValue maps to
            // DateTime.MaxValue, and having no request maps to DateTime.MinValue.
            var lastResultDateTime = lastRequest == null ? DateTime.MinValue : lastRequest.timeUnlockNextRequest == long.MaxValue ? DateTime.MaxValue : DateTime.FromBinary(lastRequest.timeUnlockNextRequest);
            var isRequestedByCooldown = lastRequest != null;
            var limitCountRequest = (int)GameCore.getSession().baseCoefficients.limitCountOfRequestAskCollectionComponent;
            // Remaining slots are floored at zero: with a limit of 3 and 2 listed requests, 1
            // remains; with 4 listed, the result is 0 rather than -1.
            var availableRequestCount = Math.Max(0, limitCountRequest - GameCore.getSession().playerData.description.listAskCollectionItems._requestsList.Count);
            // Enabled only when the form is unlocked, the collection is available, a slot remains,
            // the component is not yet collected and this item has no pending request.
            this._askButton.Enabled = !WorkshopForm.IsLocked && this.isAvailable && availableRequestCount > 0 && !this._componentInfo.isCollected && !isRequestedByCooldown;

            var tooltip = string.Empty;
            // The enabled tooltip shows the remaining request count and the limit.
            if (this._askButton.Enabled && !isRequestedByCooldown) {
                tooltip = TextManager.Singleton.ParseAndFormat("WS_AskButtonEnabledTooltip", availableRequestCount, limitCountRequest);
            }
            else {
                // When asking is blocked, the tooltip shows the wait, measured from a current time
                // built from serverClientTimeDiff and the time since startup.
                var currentTime = GameCore.getSession().serverClientTimeDiff.AddSeconds(Time.realtimeSinceStartup - 59d);
                var diffTime = new TimeSpan();
                if (isRequestedByCooldown) {
                    diffTime = lastResultDateTime - currentTime;
                }
                else {
                    // When blocked by the limit, the wait runs until the earliest unlock time
                    // among all listed requests.
                    var nextLastResult = DateTime.MaxValue;
                    foreach (var request in GameCore.getSession().playerData.description.listAskCollectionItems._requestsList) {
                        var curLastResult = DateTime.FromBinary(request.timeUnlockNextRequest);
                        nextLastResult = DateTime.Compare(curLastResult, nextLastResult) < 0 ? curLastResult : nextLastResult;
                    }
                    diffTime = nextLastResult - currentTime;
                }
                var cooldown = string.Empty;
                // Only hours and minutes are shown, each only when positive: 1 h 30 min gives both
                // parts, 45 min gives the minutes part after a leading space, and under a minute
                // gives an empty string.
                if (diffTime.Hours > 0)
                    cooldown = TextManager.Singleton.ParseAndFormat("WS_AskButtonHours", new DigitsFormat(diffTime.Hours).OnContextParam, diffTime.Hours);
                if (diffTime.Minutes > 0)
                    cooldown += " " + TextManager.Singleton.ParseAndFormat("WS_AskButtonMinutes", new DigitsFormat(diffTime.Minutes).OnContextParam, diffTime.Minutes);
                // The cooldown wording is used when this item has its own pending request, and the
                // limit wording otherwise.
                if (isRequestedByCooldown)
                    tooltip = TextManager.Singleton.ParseAndFormat("WS_AskButtonDisabledTooltipByCooldown", cooldown);
                else
                    tooltip = TextManager.Singleton.ParseAndFormat("WS_AskButtonDisabledTooltipByLimit", cooldown);
            }
            this._askButton.ToolTip.Text = tooltip;
        }

        /// <summary>
        /// Records the request locally before the server answers, then locks the form until the
        /// callback runs.
        /// </summary>
        private void _tryAskItem() {
            if (WorkshopForm.IsLocked || this.collection == null || this.itemId == uint.MaxValue)
                return;
            var session = GameCore.getSession();
            if (session == null)
                return;
            var currentTime = session.serverTime;
            var dTime = TimeSpan.FromHours(session.baseCoefficients.timeoutActivateRequestAskCollectionComponent);
            // The unlock time is stored in ticks: for a timeout of 24 it is serverTime.Ticks plus
            // the tick count of 24 hours.
            session.playerData.description.listAskCollectionItems.addRequest(itemId, currentTime.Ticks + dTime.Ticks);
            WorkshopForm.IsLocked = true;
            // The finally block clears the lock on every callback path, including the early
            // returns for an error status and an empty result.
            session.serverLocation.askCollectionComponentRequest(this.itemId, this.collection.templateId, (result, status) => {
                try {
                    if (status != 0) {
                        this._log.Error(string.Format("Collection component ask request callback completed with error status `{0}`.", status));
                        return;
                    }

                    if (string.IsNullOrEmpty(result))
                        return;

                    // With a social network API present, publishes a sharing post that names the
                    // requested item.
                    var sn = GameCore.getSocialNetworkApi();
                    if (sn != null) {
                        var item = session.itemsCollection.getItemDefaults(this.itemId);
                        var album = new SharingInfo();
                        album.Image = string.Format("awards/resource_request.png");
                        album.Title = TextManager.Singleton.ParseAndFormat("WS_AskWallpostTitle");
                        album.Text = TextManager.Singleton.ParseAndFormat("WS_AskWallpostText");
                        album.Description = TextManager.Singleton.ParseAndFormat("WS_AskWallpostDescription", TextManager.Singleton.GetText(item.name));
                        album.Actions = new List<PublishAction>();
                        album.Actions.Add(new PublishAction(TextManager.Singleton.GetText("WS_AskWallpostAction")));
                        album.StatProperties = new List<PublishProperty>();
                        album.Properties = new List<PublishProperty>();
                        album.SharingType = SharingInfo.Type.Sharing;
                        sn.Publish(album);
                    }
                } finally {
                    WorkshopForm.IsLocked = false;
                }
            });
        }

        /// <summary>
        /// Hands the purchase to a SimpleItemMallTradeTask added to the session. The form lock is
        /// released only when the task reaches Completed, Canceled or Failed; any other state
        /// leaves it set.
        /// </summary>
        private void _tryBuyItem() {
            if (WorkshopForm.IsLocked || this.collection == null || this.itemId == uint.MaxValue)
                return;
            var session = GameCore.getSession();
            if (session == null)
                return;
            WorkshopForm.IsLocked = true;
            var buyTask = new SimpleItemMallTradeTask();
            session.addTask(buyTask);
            buyTask.itemDesc = session.itemsCollection.getItemDefaults(this.itemId);
            buyTask.shopItem = ShopHelper.getPremiumShopItem(this.itemId);
            buyTask.stateChanged += newState => {
                switch (newState) {
                case Logic.TradeTask.State.Completed:
                case Logic.TradeTask.State.Canceled:
                case Logic.TradeTask.State.Failed:
                    WorkshopForm.IsLocked = false;
                    break;
                }
            };
        }


        /// <summary>
        /// Looks up the item description, its premium shop entry and the collection's ComponentData
        /// for one item. A failed lookup is logged and leaves its property null.
        /// </summary>
        class CollectionComponentInfo {
            private Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(CollectionComponentInfo));

            public CollectionComponentInfo(uint itemId, int collectionTemplateId, bool isEventCollection) {
                var session = GameCore.getSession();
                this.item = session.itemsCollection.getItemDefaults(itemId);
                if (this.item == null)
                    this._log.Error("Failed to get item by id {0}.", itemId);
                this.shopItem = ShopHelper.getPremiumShopItem(itemId);
                var platform = SharedTypes.SocialNetworkOrPlatformIDs.unknown;
                var language = string.Empty;
                // Event collections are looked up with the item mall platform and the current
                // language; other collections pass the unknown platform and no language.
                if (isEventCollection) {
                    platform = GameCore.getItemMallType();
                    language = ItemsCollections.Manager.getCurrentLanguage();
                }
                // The player's current level is also passed to the template lookup.
                var collection = ItemsCollections.Manager.getCollectionTemplate(collectionTemplateId, isEventCollection, platform, language, session.playerData.description.level);
                if (collection == null)
                    this._log.Error("Failed to get collection template by id {0}.", collectionTemplateId);
                // Takes the first list entry whose itemId matches, or null when there is none or
                // the template is missing.
                this.componentData = collection == null ? null : collection.listItems.Find(cd => cd.itemId == itemId);
                if (this.componentData == null)
                    this._log.Error("Failed to identify item {0} as collection {1} component", itemId, collectionTemplateId);
            }

            public uint itemId { get; private set; }

            public ItemDesc item { get; private set; }

            public SharedTypes.ItemForCredits2 shopItem { get; private set; }

            public ComponentData componentData { get; private set; }

            /// <summary>
            /// Counted from the inventory on every read, using the item's baseItemId.
            /// </summary>
            public uint inventoryQuantity { get { return (uint)GameCore.getSession().playerData.inventoryHelper.countItems(this.item.baseItemId); } }

            public uint neededQuantity { get { return this.componentData.countItems; } }

            /// <summary>
            /// True once the held count reaches the needed count, for example 5 held of 5 needed.
            /// </summary>
            public bool isCollected { get { return this.inventoryQuantity >= this.neededQuantity; } }
        }

    }
}
