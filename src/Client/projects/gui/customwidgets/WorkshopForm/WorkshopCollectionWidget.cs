/*
 * Lays out one workshop collection: a header, the result widget and, when the player's level
 * reaches minPlayerLevel, a row of component widgets. Setting collection or accented, or being
 * added to a parent, only marks the widget dirty. OnUpdate then rebuilds the children at most once
 * for each dirty mark.
 */
namespace Gui {
    using System;
    using Common;
    using ItemsCollections;

    public class WorkshopCollectionWidget : CustomWidget {
        public const string TypeName = "WorkshopCollectionWidget";

        private static Common.Logger.Logger _Log = Common.Logger.Logger.get(typeof(WorkshopCollectionWidget));

        private bool _needUpdate;
        private ItemCollectionTemplate _collection;
        private bool _accented;

        [BindWidgetAttribute("collection_accent")]
        protected ImageWidget _collectionAccent;
        [BindWidgetAttribute("collection_header_text")]
        protected RichTextWidget _collectionHeader;
        [BindWidgetAttribute("collection_unavailable_text")]
        protected RichTextWidget _collectionUnavailabeMessage;
        /// <summary>
        /// Bound from the layout attribute items_offset; it is the gap added after each component
        /// widget's width.
        /// </summary>
        [BindAttributeAttribute("items_offset")]
        public int itemsOffset;
        [BindWidgetAttribute("result_area")]
        protected AnchorWidget _resultArea;
        [BindWidgetAttribute("components_area")]
        protected AnchorWidget _componentsArea;

        public WorkshopCollectionWidget(ItemCollectionTemplate collection)
          : this() {
            this.collection = collection;
        }

        public WorkshopCollectionWidget() {
            if (this.GetType() == typeof(WorkshopCollectionWidget))
                this.Reset();
        }

        /// <summary>
        /// Assigning a collection does no layout itself; it marks the widget for rebuilding on the
        /// next OnUpdate.
        /// </summary>
        public ItemCollectionTemplate collection {
            get { return this._collection; }
            set {
                this._collection = value;
                this.requestUpdate();
            }
        }

        public bool accented {
            get { return this._accented; }
            set {
                this._accented = value;
                this.requestUpdate();
            }
        }

        public override string GetTypeName() {
            return WorkshopCollectionWidget.TypeName;
        }

        public override void OnAddedToParent() {
            base.OnAddedToParent();
            this.requestUpdate();
        }

        public override void OnRemovedFromParent() {
            base.OnRemovedFromParent();
            // Only collection item widgets are removed, which drops the result and component
            // widgets created by OnUpdate.
            this.RemoveChilds(widget => widget is WorkshopCollectionItemWidget);
        }

        public override void OnUpdate(float delta) {
            base.OnUpdate(delta);

            if (!this._needUpdate)
                return;

            // Cleared before the rebuild, so a failing rebuild is logged once and not repeated
            // each frame until the next requestUpdate.
            this._needUpdate = false;

            try {
                // Both areas are cleared before the null checks, so a null collection or missing
                // parent leaves them empty.
                this._resultArea.RemoveChilds(widget => true);
                this._componentsArea.RemoveChilds(widget => true);

                if (this.collection == null || this.Parent == null)
                    return;

                this._collectionAccent.Visible = this.accented;
                this._collectionHeader.Text = TextManager.Singleton.ParseAndFormat("WS_CollectionHeader", TextManager.Singleton.ParseAndFormat(string.Format("item_system_{0}_name", this.collection.collectionItemId)), this.collection.minPlayerLevel);

                // The collection is available once the player's level is at least minPlayerLevel;
                // the result widget is added either way.
                var isCollectionAvailable = GameCore.getSession().playerData.description.level >= this.collection.minPlayerLevel;
                var result = new WorkshopCollectionResultWidget(this.collection, this.collection.collectionItemId, this.collection.canBuy) { isAvailable = isCollectionAvailable };
                this._resultArea.AddChild(result);

                this._collectionUnavailabeMessage.Visible = !isCollectionAvailable;
                if (isCollectionAvailable) {
                    // Components are placed left to right: with widths of 64 and an itemsOffset of
                    // 8, the first sits at X 0 and the second at X 72.
                    var xOffset = 0;
                    this.collection.listItems.ForEach(component => {
                        var item = new WorkshopCollectionComponentWidget(this.collection, component.itemId) { isAvailable = isCollectionAvailable };
                        this._componentsArea.AddChild(item);
                        item.X = xOffset;
                        xOffset += item.Width + this.itemsOffset;
                    });
                }
                else {
                    this._collectionUnavailabeMessage.Text = TextManager.Singleton.ParseAndFormat("WS_CollectionUnavailable", this.collection.minPlayerLevel);
                }
            }
            catch (Exception ex) {
                // Exceptions from any step of the rebuild are logged together with the
                // collection's templateId.
                _Log.Error("Error occured while arranging collention template `{0}` items. {1}\n", this.collection.templateId, ex.ToString());
            }
        }

        public void requestUpdate() {
            this._needUpdate = true;
        }

    }
}
