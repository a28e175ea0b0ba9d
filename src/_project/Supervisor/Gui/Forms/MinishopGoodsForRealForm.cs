namespace Gui
{
	using System.Collections.Generic;
    using Common;
	using System;
	using Loot;
	using Logic;
    
    using Math = System.Math;
    using Common.Logger;
	
	public class MinishopGoodsForRealForm: Form,
    MinishopForRealWidget.IMinishopForRealFormGeneric<MinishopForRealItemWidget.IShopItemDesc>,
    MinishopForRealWidget.IMinishopForRealForm
	{
        public List<MinishopForRealItemWidget.IShopItemDesc> minishopItems { get; set; }
		#region metohds

		/// <summary>
		///  переопределения есть в наследнниках, тк формы представлены разными классами
		/// </summary>
		protected virtual void _update() {}

        /// <summary>
        /// Calls the per-frame _update hook after the base update on every frame.
        /// </summary>
        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);
            _update();
        }

        /// <summary>
        /// The slot list is rebuilt before the first slot is corrected, because the correction uses
        /// _forceShowFirstItemId, which _reinitMinishop has just computed.
        /// </summary>
        protected virtual void _updateForm()
        {
            _reinitMinishop();

            _correctFirstSlot();
            ShopHelper.onItemsForCreditsUpdated(this);
            
            var session = GameCore.getSession();

            SharedTypes.HeroDescription heroDescription = null;
            if (session != null && session.playerData != null)
                heroDescription = session.playerData.description;

            // Both numbers are cast to uint before formatting; the text is left as it was when
            // there is no session, player data or text widget.
            if(_txtCurrentPlayerGold != null && heroDescription != null)
                _txtCurrentPlayerGold.Text = TextManager.Singleton.ParseAndFormat("MS_CurrentPlayerCrystal", new object[] 
                    { 
                        "UCF_MoneyImageName", Helper.GetFormattedMoneyString((uint)heroDescription.GetMoney(SharedTypes.MoneyType.Money)), 
                        "UCF_CrystalImageName",  Helper.GetFormattedMoneyString((uint)heroDescription.GetMoney(SharedTypes.MoneyType.Crystal))
                    });
        }

        /// <summary>First slot related to a new jewel gift (iPhone 5)</summary>
        private void _correctFirstSlot()
        {
            // small protection
            if (minishopItems == null || minishopItems.Count == 0)
                return;

            // No replacement happens when the first slot is already owned or already shows the
            // forced item. No replacement happens either when _reinitMinishop found no forced
            // item, in which case the id is 0.
            var item = minishopItems[0]; // slot 1
            // means we have it in shop slot
            if (item.isHaveItem || item.itemDesc.baseItemId == _forceShowFirstItemId)
                return;

            if (_forceShowFirstItemId != 0) {
                var itemDefaults = _session.itemsCollection.getItemDefaults(_forceShowFirstItemId);
                var newItem = _createShopItem(itemDefaults);
                _replaceFirstItem(newItem);
            }
        }

        /// <summary>Change the first shop item</summary>
        private void _replaceFirstItem(MinishopForRealItemWidget.IShopItemDesc item)
        {
            // Updates both the backing list and the widget's first slot so the two stay in step; a
            // null item, which _createShopItem returns for an unknown subclass, is ignored.
            if (item != null && minishopItems.Count > 0) {
                minishopItems[0] = item; // replace for first shown item
                _minishopForReal.replaceFirstItemShopSlot(item);
            }
        }

		/// <summary>
		/// A linear search by uid, used by _reinitMinishop so that the same item description is not
		/// added twice.
		/// </summary>
		protected bool hasShopItem(uint uid)
		{
			foreach (var xItem in minishopItems)
			{
				if(xItem.itemDesc != null && xItem.itemDesc.uid == uid)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Taken once when the form is constructed; the sort and filter helpers use this session,
		/// while OnActivate fetches the session again.
		/// </summary>
		protected Logic.LogicSession _session = GameCore.getSession();
		
		/// <summary>
		/// Default value of onSortItems: orders offers by their item's value, lowest first, and
		/// treats a pair as equal when either item's defaults are missing.
		/// </summary>
		private int _sortShopItems(SharedTypes.ItemForCredits2 itm1, SharedTypes.ItemForCredits2 itm2)
		{
			var val1 = _session.itemsCollection.getItemDefaults(itm1.itemId);
			var val2 = _session.itemsCollection.getItemDefaults(itm2.itemId);

			if(val1 == null || val2 == null)
				return 0;

			return _sortItems(val1, val2);
		}

		private int _sortInventoryItems(SharedTypes.InventoryItemDescription itm1, SharedTypes.InventoryItemDescription itm2)
		{
			var val1 = _session.itemsCollection.getItemDefaults(itm1.itemId);
			var val2 = _session.itemsCollection.getItemDefaults(itm2.itemId);

			if(val1 == null || val2 == null)
				return 0;

			return val1.value.CompareTo(val2.value);
		}

		private int _sortItems(ItemDesc desc1, ItemDesc desc2)
		{
			return desc1.value.CompareTo(desc2.value);
		}

		public override void OnActivate()
		{
			base.OnActivate();

            var session = GameCore.getSession();

            _minishopForReal.setOwner(this);
			if(session != null)
			{
                session.updatingGuiState += _updateForm;
				session.itemMallUpdated +=	_updateForm;
				session.heroDescUpdated +=  _updateForm;
			}
			_init();
		}

		/// <summary>
		/// Removes the same three handlers that OnActivate added, so a deactivated form no longer
		/// rebuilds on session events.
		/// </summary>
		public override void OnDeactivate()
		{
			base.OnDeactivate();

			var session = GameCore.getSession();

			if(session != null)
			{
                session.updatingGuiState -= _updateForm;
				session.itemMallUpdated -=	_updateForm;
				session.heroDescUpdated -= _updateForm;
			}
		}
		
		/// <summary>
		/// Filter for server offers. It rejects offers whose item defaults are missing and accepts
		/// everything else when no onFindItems filter is set. Otherwise it rejects an offer whose
		/// category is unknown, unless the category is uint.MaxValue, and one whose category is
		/// hidden. An offer also needs a positive price and the subclass filter's approval.
		/// </summary>
		private bool _findItems(SharedTypes.ItemForCredits2 ifc, bool findOnlyAvaliableItems)
		{
			var val = _session.itemsCollection.getItemDefaults(ifc.itemId);
			
			if(val == null){
				_log.ErrorA("Item description {0} not found", ifc.itemId);
				return false;
			}
			
			if(onFindItems == null)
				return true;

			var cat = _session.playerData.itemsForCredits.categories.categories.Find
				(
				 	c => c.category == ifc.cat
				);
			

			if(ifc.cat != uint.MaxValue && cat == null)
			{
				_log.Error("Shop item category {0} not found", ifc.cat);
				return false;
			}

			if(cat != null && cat.isHidden)
			{
				return false;
			}
			
			return onFindItems(val, findOnlyAvaliableItems) && ifc.price > 0;
		}
		
		/// <summary>
		/// Filter for inventory items: it needs known defaults and a non-zero count, and the
		/// subclass filter where one is set.
		/// </summary>
		private bool _findItems(SharedTypes.InventoryItemDescription itm, bool findOnlyAvaliableItems)
		{
			var val = _session.itemsCollection.getItemDefaults(itm.itemId);
			
			if(val == null)
			{
				_log.ErrorA("Item description {0} not found", itm.itemId);
				return false;
			}
			
			if(itm.count == 0ul)
				return false; 
			
			if(onFindItems == null)
				return true;
			
			return  onFindItems(val, findOnlyAvaliableItems);
		}

		/// <returns>Returns true if <paramref name="desc"/> is alowed</returns>
		protected delegate bool _onFindItemsFunc(ItemDesc desc, bool filterItem); 				
		/// <summary>
		/// Supplied by subclasses; when it is null, offers pass the filter unchecked and the
		/// inventory candidate search is skipped.
		/// </summary>
		protected _onFindItemsFunc onFindItems;
		protected Comparison<SharedTypes.ItemForCredits2> onSortItems;
		
		#endregion

		public MinishopGoodsForRealForm() {
            // The initial capacity of 3 matches the default _maxItemShow.
            minishopItems = new List<MinishopForRealItemWidget.IShopItemDesc>(3);
			onSortItems = _sortShopItems;
		}
		
		/// <summary>
		/// Does nothing when the minishop widget is not bound; OnActivate calls this after
		/// setOwner.
		/// </summary>
		public virtual void _init()
		{
			if (_minishopForReal == null)
				return;
			
			_updateForm();
		}
		
		protected void _reinitMinishop()
		{
			// clear old items
			minishopItems.Clear();
			if(_session.playerData.itemsForCredits != null && !_session.playerData.itemsForCredits.isEmpty())
			{
				var ifcList = _session.playerData.itemsForCredits.findItems(if2 => _findItems(if2, true),
																			_session.playerData.description.level,
				                                          					_session.playerData.description.payLastUnixTime);

				if(ifcList == null || ifcList.Count == 0)
				{
					_log.Error("Awailable items for minishop not found");
					return;
				}

				// small hack (sometimes we have recieved many slot with the same item from the server)
				for(int i = 0; i < ifcList.Count; ++i)
				{
					// Keeps the first offer for each itemId and drops any later ones. For example,
					// item ids [5, 7, 5] become [5, 7] when i is 0.
					if(ifcList[i] != null)
						ifcList.RemoveAll(item => ifcList[i] != item && ifcList[i].itemId == item.itemId);
				}

				// sorting by value
				if(onSortItems != null)
				    ifcList.Sort(onSortItems);

				// cutting by max items
				if(ifcList.Count > _maxItemShow)
					ifcList.RemoveRange(_maxItemShow, ifcList.Count - _maxItemShow);

				// looking for little candidate into pocket

				List<SharedTypes.InventoryItemDescription> freeItems = new List<SharedTypes.InventoryItemDescription>();

				if (onFindItems != null)
				{
					freeItems = _session.playerData.description.inventory.items.
						FindAll(if2 => _findItems(if2, false));

					// sorting by value
					freeItems.Sort(_sortInventoryItems);
				}

				// Removes from the candidates any inventory item already offered in slots 2 and
				// later. Slot 1 is not checked, because the chosen candidate is the item that may
				// replace it.
				for(int i = 1; i < ifcList.Count; i++)
				{
					freeItems.RemoveAll(itm=>itm.itemId==ifcList[i].itemId);
				}

				_forceShowFirstItemId = 0;
				if (freeItems.Count > 0)
				{
					// The list is sorted by value ascending, so the last entry is the
					// highest-value candidate.
					_forceShowFirstItemId = freeItems[freeItems.Count - 1].itemId;
				}

				for(int i = 0; i < ifcList.Count; i++)
				{
					var itemDefaults = _session.itemsCollection.getItemDefaults(ifcList[i].itemId);

					// itemDefaults is not null-checked here; offers with missing defaults were
					// already dropped by _findItems.
					if(!hasShopItem(itemDefaults.uid))
					{
						var shopItem = _createShopItem(itemDefaults);

						if(shopItem != null)
							minishopItems.Add(shopItem);
					}
				}
			}

			// The widget is cleared and refilled even when there are no offers, so an empty list
			// leaves every slot empty.
			_minishopForReal.ClearItems();
				
			foreach(var item in minishopItems) {
                _minishopForReal.assignItemToShopSlot(item);
			}
		}

        /// <summary>
        /// The item type depends on the runtime subclass; any other subclass gets null, and such
        /// items are skipped by the callers.
        /// </summary>
        private MinishopForRealItemWidget.IShopItemDesc _createShopItem(ItemDesc desc) {
            MinishopForRealItemWidget.IShopItemDesc result = null;
            if (this is GameMoneyMinishopForm)
                result = new GameMoneyMinishopForm.GameMoneyShopItem(desc);
            else if (this is LicenseMinishopForm)
                result = new LicenseMinishopForm.LicenseShopItem(desc);
            else if (this is TacticBookMinishopForm)
                result = new TacticBookMinishopForm.TacticBookShopItem(desc);
            return result;
        }

        public Logic.IMinishopAction actionOnExit;

        /// <summary>
        /// Runs actionOnExit, if it is set, before the form is deactivated.
        /// </summary>
        protected void close() {
            if (actionOnExit != null)
                actionOnExit.run();

            Gui.Manager.Singleton.DeactivateForm(this);
        }

        #region IMinishopForRealForm
        public void closeForm() {
            close();
        }

        public void onBuyItemClick(MinishopForRealItemWidget sender) {
            MinishopForRealItemWidget.IShopItemDesc item = sender.shopItemDesc;

            // Builds a trade task for the clicked slot's item and credits entry and adds it to the
            // current session; a slot with no item does nothing.
            if (item != null) {
				var task = new SimpleItemMallTradeTask();
				GameCore.getSession().addTask(task);
				task.itemDesc = item.itemDesc;
				task.shopItem = item.creditsInfo;
			}
        }

        public void onUseItemClick(MinishopForRealItemWidget sender) {
            if (sender.shopItemDesc != null)
                ShopHelper.tryUseItem(sender.shopItemDesc);
        }
        #endregion

        #region providers
		[BindWidgetAttribute("minishopForReal")] protected MinishopForRealWidget _minishopForReal;
        [BindWidgetAttribute("txtCurrentPlayerGold")] internal RichTextWidget _txtCurrentPlayerGold;

        #endregion
        public const string TypeName = "MinishopGoodsForRealForm";

        private int _maxItemShow = 3;
        private uint _forceShowFirstItemId;
		private static Logger _log = Logger.@get(typeof(MinishopGoodsForRealForm));
	}
}
