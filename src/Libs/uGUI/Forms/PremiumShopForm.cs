/*
 * Shows item lots that are bought for credits, grouped into category tabs and laid out three per
 * row on a scrollable panel. A single static instance is opened or toggled through Show.
 * OnActivate subscribes to session events, builds a ShopTabs strip from numbered tab widgets,
 * fills TabContent lists from the session's item mall and then picks the first tab from a
 * requested item, a requested category or the remembered LastState. Selecting a tab, by click or
 * from code, raises selectTabListener, which rebuilds the item grid and restores that category's
 * saved scroll offset. LastState is static, so the selection, the first visible tab and the scroll
 * offsets outlive each form instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Common.Logger;

using Logic;

using Loot;

using SharedTypes;

namespace Gui {
	public class PremiumShopForm : Form {
		public const string TypeName = "PremiumShopForm";

		/// <summary>
		/// Sentinel for "nothing requested or remembered"; it also serves as the empty value of the
		/// pending item id, so an item or category with this id can never be requested.
		/// </summary>
		private const uint NOT_SET_CATEGORY = uint.MaxValue;

		private const int _slotsColumns = 3;
		/// <summary>
		/// Used as the scroll bar's button step, so one click scrolls by this many units.
		/// </summary>
		private const int _shopItemHeight = 200;



		[BindWidget("itemsPanel")]
		private PanelWidget _itemsPanel;

		[BindWidget("itemsScroll")]
		private ScrollBarWidget _itemsScroll;

		private static readonly Logger _log = Logger.get(typeof(PremiumShopForm));

		/// <summary>
		/// Taken when the form object is built; if it is null, OnActivate returns early and the
		/// shop stays empty.
		/// </summary>
		private LogicSession _session = GameCore.getSession();

		/// <summary>
		/// Pending start requests, kept static so ShowByItemId and ShowByCategoryName can set them
		/// before the instance exists; OnActivate uses one and then clears it.
		/// </summary>
		private static uint          _selectItemOnStart;
		private static string        _selectCategoryOnStart;
		private static LastState     _lastState;
		private List<TabContent>     _tabContentList = new List<TabContent>();
		private List<ShopItemPremiumWidget> _itemWidgets = new List<ShopItemPremiumWidget>();

		/// <summary>
		/// The open instance, set by Show and cleared by _Clear when the form is deactivated.
		/// </summary>
		private static PremiumShopForm _form;

		private ShopTabs    _shopTabs;
		private TabContent  _selectedContent;

		static PremiumShopForm() {
			_selectItemOnStart          = NOT_SET_CATEGORY;
			_selectCategoryOnStart      = null;
			_lastState                  = null;

			_lastState                  = new LastState();
		}

		public PremiumShopForm() {
			if (GetType() == typeof(PremiumShopForm))
				Reset();
		}

		public override string GetTypeName() {
			return TypeName;
		}

		/// <summary>
		/// If the form is already open, Show closes it instead, and the item id stays pending until
		/// the next activation.
		/// </summary>
		public static PremiumShopForm ShowByItemId(uint itemId) {
			_selectItemOnStart          = itemId;
			return Show();
		}

		/// <summary>
		/// Acts as a toggle: the first call opens the form, and a call while it is open closes it
		/// and returns null.
		/// </summary>
		public static PremiumShopForm Show() {
			if (_form == null) {
				_form = Manager.Singleton.ActivateForm(TypeName, true) as PremiumShopForm;
				return _form;
			}
			_form.close();
			return null;
		}

		public static PremiumShopForm ShowByCategoryName(string categoryName) {
			_selectCategoryOnStart      = categoryName;
			return Show();
		}

		/// <summary>
		/// Undoes what OnActivate subscribed and clears the static instance, so the next Show
		/// builds a new form instead of closing one.
		/// </summary>
		public override void OnDeactivate() {
			base.OnDeactivate();

			_shopTabs.selectTabListener -= _onSelectTab;

			if (_session != null) {
				_session.updatingGuiState -= _updateGuiState;
				_session.itemMallUpdated  -= _updateItemMall;
			}

			_Clear();
		}

		/// <summary>
		/// The tab listener is attached before any selection is made, because selecting a tab is
		/// what fills the item grid.
		/// </summary>
		public override void OnActivate() {
			base.OnActivate();
			if (_session == null)
				return;

			_itemsScroll.ButtonSpeed    = _shopItemHeight;

			_session.updatingGuiState   += _updateGuiState;
			_session.itemMallUpdated    += _updateItemMall;


			_shopTabs                   = new ShopTabs(this);
			_shopTabs.selectTabListener += _onSelectTab;


			_fillContent();

			// An item request wins over a category request, which wins over the remembered state;
			// each request is reset after use so it applies to one opening only.
			if (_selectItemOnStart != NOT_SET_CATEGORY) {
				_selectByItemId(_selectItemOnStart);
				_selectItemOnStart      = NOT_SET_CATEGORY;
			} else if (!string.IsNullOrEmpty(_selectCategoryOnStart)) {
				_selectByCategoryName(_selectCategoryOnStart);
				_selectCategoryOnStart  = null;
			} else {
				_showLastState();
			}
		}

		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam) {
			base.OnButtonEvent(theButton, theEvent, theParam);
			if (theEvent == ButtonEvent.Click) {
				// Any other clicked button goes to the tab strip, which ignores buttons that are
				// neither its scroll buttons nor its tabs.
				if (theButton.Name == "globalCloseBtn" || theButton.Name == "closeBtn2") {
					Close();
				} else {
				    _shopTabs.onClickButton(theButton);
				}
			}
		}

		public override void OnScrollEvent(ScrollBarWidget theSlider, ScrollBarEvent theEvent, object theParam) {
			base.OnScrollEvent(theSlider, theEvent, theParam);

			// Saving the offset on each change lets a category come back at the same place when
			// its tab is selected again.
			if (theEvent == ScrollBarEvent.Change && theSlider == _itemsScroll && _selectedContent != null) {
				_lastState.updateScrollPos(_selectedContent.category.category, theSlider.ScrollPos);
			}
		}

		/// <summary>
		/// Both close methods deactivate the static instance, not necessarily the object they are
		/// called on.
		/// </summary>
		public static void Close() {
			Manager.Singleton.DeactivateForm(_form);
		}

		public void close() {
			Manager.Singleton.DeactivateForm(_form);
		}



		//-------------------------------------------------
		//  privates
		//-------------------------------------------------

		private static void _Clear() {
			_form = null;
		}

		private void _setFocusToPanel() {
			Manager.Singleton.SetFocus(_itemsPanel);
		}

		/// <summary>
		/// Handler for selectTabListener: rebuilds the grid, records the category, and restores its
		/// saved offset (0 if none was saved). When called through _selectInternal, the scroll that
		/// method sets afterwards replaces this one.
		/// </summary>
		private void _onSelectTab(TabContent content) {
			_selectedContent = content;
			_refillPanelContent(content);

			_lastState.updateSelectedCategory(_selectedContent.category.category);
			_setPanelScroll(_lastState.getScrollPos(_selectedContent.category.category));

			_setFocusToPanel();
		}

		/// <summary>
		/// Unbinds every tab, hides the scroll buttons and empties the category list; the item
		/// widgets on the panel stay until the next grid rebuild.
		/// </summary>
		private void _reset() {
			_selectedContent = null;

			_shopTabs.reset();
			_tabContentList.ForEach(x => x.clear());
			_tabContentList.Clear();
		}

		/// <summary>
		/// Runs on item mall updates: if the mall data is complete, rebuilds all tabs and contents
		/// and reselects from the remembered state, which refills the grid.
		/// </summary>
		private void _updateItemMall() {
			if (_session == null || _session.playerData.itemsForCredits == null ||
					_session.playerData.itemsForCredits.categories == null ||
					_session.playerData.itemsForCredits.categories.categories == null)
				return;

			_reset();
			_fillContent();

			_showLastState();
		}

		/// <summary>
		/// Builds _tabContentList: copies the session's categories, drops hidden ones and those
		/// whose maxLevel the player has reached (level 10 drops maxLevel 10, keeps 11), orders
		/// them, then files each lot under its category.
		/// </summary>
		private void _fillContent() {
			uint currentPlayerLevel = _session.playerData.description.level;

			List<ItemCategory> rawCategories = new List<ItemCategory>(_session.playerData.itemsForCredits.categories.categories);

			rawCategories.RemoveAll(x => x.isHidden || currentPlayerLevel >= x.maxLevel);
			rawCategories.Sort((x, y) => (int)(x.order - y.order));

			// Count is read before Add, so each TabContent's index equals its position in the
			// list; GetRange calls and scroll-button states depend on that.
			rawCategories.ForEach(x => _tabContentList.Add(new TabContent(x, _tabContentList.Count)));
			var lotList = _session.playerData.itemsForCredits.getLotsWithDiscountsForBuy(_session.playerData.description.level, _session.playerData.description.payLastUnixTime);
			foreach (var lot in lotList) {
				ItemDesc itemDefaults = _session.itemsCollection.getItemDefaults(lot.itemId);
				ItemForCredits2 itemLot = lot.Clone();
				if (itemDefaults == null)
					_log.Error("{0}._updateItemMall(): Can't find item description for itemId = {1}", TypeName, lot.itemId);
				else{
					itemLot.icon = itemDefaults.icon;
					// A lot whose category was filtered out or does not exist is dropped without a
					// log entry.
					TabContent targetCategoryContent = _tabContentList.Find(it => itemLot.cat == it.category.category);
					if (targetCategoryContent != null)
						targetCategoryContent.listItems.Add(new TabContent.Item(itemLot, itemDefaults));
				}
			}
		}

		/// <summary>
		/// Rebuilds the grid for one tab: keeps lots that pass the level check and then the pay
		/// check, and places them row by row. Rows round up: 7 items give (7 + 2) / 3 = 3 rows, the
		/// last holding one widget in column 0. Widget states are refreshed at the end.
		/// </summary>
		private void _refillPanelContent(TabContent content) {
			_itemWidgets.Clear();
			_itemsPanel.RemoveAllChilds();
			var itemList = content.listItems.Where(_isAvalibleForBuy).Where(_isAvalibleByPayCondition).ToList();

			uint rows = (uint)((itemList.Count + _slotsColumns - 1) / _slotsColumns);
			for (var i = 0; i < rows; ++i) {

				for (var j = 0; j < _slotsColumns; ++j) {
					ItemForCredits2 itemLot = null;
					ItemDesc itemDesc = null;
					int lotIndex = _slotsColumns * i + j;
					TabContent.Item tabContentItem = null;
					if (lotIndex < itemList.Count)
						tabContentItem = itemList[lotIndex];

					if (tabContentItem != null) {
						itemLot = tabContentItem.lot;
						itemDesc = tabContentItem.itemDesc;
						_addItem(j, i, itemLot, itemDesc);
					}
				}
			}

			_updateGuiState();
		}

		/// <summary>
		/// A player counts as oldPayer when the stored last pay time, read as a binary DateTime, is
		/// later than the logic's defaultLastPayTime. A lot is shown when its condition matches
		/// that status, or when it is one of the two "everyone" values; the values of two different
		/// enums are compared as plain numbers.
		/// </summary>
		private bool _isAvalibleByPayCondition(TabContent.Item item) {
			var logicCoefs = BattleLogic1.BattleLogic.getBaseCoefficients();
			bool oldPayer = DateTime.FromBinary(_session.playerData.description.payLastTime) > logicCoefs.defaultLastPayTime;

			return (oldPayer && item.lot.payConditionType == (uint)CreditItemPay.OldPayer)
				|| (!oldPayer && item.lot.payConditionType == (uint)CreditItemPay.NewPayer)
				|| item.lot.payConditionType == (uint)CreditItemPay.AllPayer
				|| item.lot.payConditionType == (uint)CreditBonusVisible.bonusAllPlayer;
		}

		/// <summary>
		/// A MaxShopLevel of zero or below means no upper bound: with MinShopLevel 5, a level 30
		/// player sees the lot if the maximum is 0 but not if it is 20.
		/// </summary>
		private bool _isAvalibleForBuy(TabContent.Item item) {
			uint level = _session.playerData.description.level;
			return (level >= item.lot.MinShopLevel && (item.lot.MaxShopLevel <= 0 || level <= item.lot.MaxShopLevel));
		}

		private ShopItemPremiumWidget _addItem(int col, int row, ItemForCredits2 itm, ItemDesc itemDesc) {
			if (_itemsPanel == null)
				return null;

			// With both gaps zero, widgets touch: column 2, row 1 sits at (2 * width, height).
			int xgap = 0, ygap = 0;
			var itemPanel = new ShopItemPremiumWidget();
			int width = itemPanel.Width;
			int height = itemPanel.Height;

			itemPanel.Position = new Geom2d.Vector(col * (width + xgap), row * (height + ygap));
			_itemsPanel.AddChild(itemPanel);
			itemPanel.setItem(itm, itemDesc);
			_itemWidgets.Add(itemPanel);
			return itemPanel;
		}

		/// <summary>
		/// Falls back to the default tab when nothing is remembered, when the remembered category
		/// is no longer listed, or when the player is below its minLevel. If only the remembered
		/// first visible tab is gone, the window starts at the selected category instead.
		/// </summary>
		private void _showLastState() {
			if (_lastState.selectedCategory == NOT_SET_CATEGORY || _lastState.firstVisibleCategory == NOT_SET_CATEGORY) {
				_selectDefault();
			} else {
				var selectedContent   = _tabContentList.Find(x => _lastState.selectedCategory == x.category.category);
				if (selectedContent == null || _session.playerData.description.level < selectedContent.category.minLevel) {
					_selectDefault();
				} else {
					TabContent firstTabCategory = _tabContentList.Find(x => _lastState.firstVisibleCategory == x.category.category);
					if (firstTabCategory == null)
						firstTabCategory = selectedContent;

					_selectInternal(selectedContent, firstTabCategory, _lastState.getScrollPos(selectedContent.category.category));
				}
			}
		}

		/// <summary>
		/// Picks the first category in sort order whose minLevel the player meets, at scroll 0; if
		/// none qualifies, no tab is selected and the grid is left as it was.
		/// </summary>
		private void _selectDefault() {
			if (_tabContentList.Count > 0) {
				var selectedContent = _tabContentList.Find(x => _session.playerData.description.level >= x.category.minLevel);

				if (selectedContent != null) {
					_selectInternal(selectedContent, selectedContent, 0);
				}
			}
		}

		private void _selectByItemId(uint itemId) {
			// Matches on the item description's uid, not on a lot field; the first category
			// containing it wins.
			var selectCotent  = _tabContentList.Find(x => null != x.listItems.Find(y => itemId == y.itemDesc.uid));

			if (selectCotent == null || _session.playerData.description.level < selectCotent.category.minLevel) {
				_selectDefault();
			} else {
				_selectInternal(selectCotent, selectCotent, 0);

				// The widget is missing when the item failed the level or pay filters, and the
				// panel then stays at the top.
				var widget  = _itemWidgets.Find(x => itemId == x.itemDesc.uid);
				if (widget != null) {
					// Origin is reset first so that scrolling by the negated widget position moves
					// from the top of the panel.
					_itemsPanel.Origin = new Geom2d.Vector(0, 0);
					_itemsPanel.Scroll(-widget.Position);
					widget.Selected = true;
				}
			}
		}

		private void _selectByCategoryName(string categoryName) {
			// Exact, case-sensitive match on the category name.
			TabContent selectContent = _tabContentList.Find(x => categoryName == x.category.name);
			if (selectContent == null || _session.playerData.description.level < selectContent.category.minLevel) {
				_selectDefault();
			} else {
				_selectInternal(selectContent, selectContent, 0);
			}
		}

		/// <summary>
		/// Adjusts where the tab window starts, binds up to one category per tab from there,
		/// selects the tab (which notifies and rebuilds the grid) and then applies scrollPos.
		/// Callers pass a content that is in _tabContentList, so the list is not empty.
		/// </summary>
		private void _selectInternal(TabContent selectedContent, TabContent firstTabCategory, int scrollPos) {
			firstTabCategory = _correctFirstVisibleCategory(firstTabCategory);
			int count = Math.Min(_tabContentList.Count, _shopTabs.getTabsCount());
			_shopTabs.bindContent(
					_tabContentList.GetRange(firstTabCategory.index, count));
			_shopTabs.selectTabByContent(selectedContent);
			_setPanelScroll(scrollPos);
		}

		/// <summary>
		/// Keeps the window full and in range. With 8 categories and 5 tabs, a requested start
		/// index 6 gives 6 + 5 &gt; 8, so the window moves back to index 3 and shows 3 to 7; with 5
		/// or fewer categories it starts at 0.
		/// </summary>
		private TabContent _correctFirstVisibleCategory(TabContent firstTabCategory) {
			TabContent result = firstTabCategory;
			int tabCount = _shopTabs.getTabsCount();

			if (tabCount >= _tabContentList.Count) {
				result = _tabContentList[0];
			} else if (firstTabCategory.index + tabCount > _tabContentList.Count) {
				result = _tabContentList[_tabContentList.Count - tabCount];
			}

			return result;
		}

		/// <summary>
		/// Negative offsets clamp to 0; the panel origin moves up by the offset.
		/// </summary>
		private void _setPanelScroll(int scrollPos) {
			if (scrollPos < 0)
				scrollPos = 0;
			_itemsPanel.Origin = new Geom2d.Vector(0, -scrollPos);
		}

		private void _updateGuiState() {
			_itemWidgets.ForEach(x => x.updateGuiState());
		}

		/// <summary>
		/// Selection memory kept in a static instance; scroll offsets are stored per category in a
		/// list that is searched linearly.
		/// </summary>
		public class LastState {
			public LastState() {
				selectedCategory = NOT_SET_CATEGORY;
				firstVisibleCategory = NOT_SET_CATEGORY;
				_scrollPos = new List<ScrollPos>();
			}

			public uint selectedCategory {
				get;
				private set;
			}

			public uint firstVisibleCategory {
				get;
				private set;
			}

			public void updateSelectedCategory(uint newCategory) {
				selectedCategory = newCategory;
			}

			public void updateFirstVisibleCategory(uint newCategory) {
				firstVisibleCategory = newCategory;
			}

			public int getScrollPos(uint category) {
				var pos = _scrollPos.Find(x => category == x.category);
				return null == pos ? 0 : pos.position;
			}

			/// <summary>
			/// The sentinel category is ignored; otherwise an existing entry is updated or a new
			/// one added, so each category has at most one entry.
			/// </summary>
			public void updateScrollPos(uint category, int position) {
				if (NOT_SET_CATEGORY != category) {
					var pos = _scrollPos.Find(x => category == x.category);
					if (null == pos) {
						_scrollPos.Add(new ScrollPos(category, position));
					} else {
						pos.position = position;
					}
				}
			}

			private class ScrollPos {
				public uint category = 0xFFFFFFFF;
				public int position;
				public ScrollPos(uint category, int position) {
					this.category = category;
					this.position = position;
				}
			};

			private List<ScrollPos> _scrollPos;
		}

		/// <summary>
		/// Pairs a tab button with its lock image; a tab without content is hidden and disabled.
		/// </summary>
		public class ShopTab {
			private ButtonWidget _tabButtonWidget;
			private ImageWidget _lockImageWidget;
			private LogicSession _session = GameCore.getSession();

			public ShopTab(ButtonWidget tabButtonWidget, ImageWidget lockImageWidget) {
				_tabButtonWidget = tabButtonWidget;
				_lockImageWidget = lockImageWidget;
				_resetState();
			}

			public TabContent content {
				get;
				private set;
			}

			public bool isBindContent() {
				return null != content;
			}

			public ButtonWidget getButton() {
				return _tabButtonWidget;
			}

			public void setContent(TabContent newContent) {
				if (content != newContent) {   // reference comparison
					// A new content clears the pressed state, so a tab that is rebound must be
					// selected again to look active; rebinding the same content changes nothing.
					_resetState();

					if (newContent != null) {
						content = newContent;

						var widget = _tabButtonWidget;

						widget.Visible = true;
						// A locked category still shows, but the button stays disabled from
						// _resetState, so select and unselect only log an error for it.
						if (_session.playerData.description.level < content.category.minLevel) {
							widget.Text = TextManager.Singleton.ParseAndFormat("PS_TabName", "TabColorDisabled", content.category.name);
							widget.ToolTip.Text = TextManager.Singleton.ParseAndFormat("PS_TabUnavaliableTooltip", content.category.minLevel);
							_lockImageWidget.Visible = true;
						} else {
							widget.Enabled = true;
							widget.Text = TextManager.Singleton.ParseAndFormat("PS_TabName", "TabColorInactive", content.category.name);
							widget.ToolTip.Text = string.Empty;
							_lockImageWidget.Visible = false;
						}
					}
				}
			}

			/// <summary>
			/// Only a bound, enabled tab can be pressed; otherwise the call logs an error and
			/// changes nothing.
			/// </summary>
			public void select() {
				if (content == null) {
					_log.Error("ShopTab.select(): try select not intialized tab");
				} else if (!_tabButtonWidget.Enabled) {
					_log.Error("ShopTab.select(): try select disabled tab");
				} else {
					_tabButtonWidget.Pressed = true;
					_tabButtonWidget.Text = TextManager.Singleton.ParseAndFormat("PS_TabName", "TabColorActive", content.category.name);
					_tabButtonWidget.ToolTip.Text = string.Empty;
				}
			}

			public void unselect() {
				if (content == null) {
					_log.Error("ShopTab.unselect(): try unselect not intialized tab");
				} else if (!_tabButtonWidget.Enabled) {
					_log.Error("ShopTab.unselect(): try unselect disabled tab");
				} else {
					_tabButtonWidget.Pressed = false;
					_tabButtonWidget.Text = TextManager.Singleton.ParseAndFormat("PS_TabName", "TabColorInactive", content.category.name);
					_tabButtonWidget.ToolTip.Text = string.Empty;
				}
			}

			private void _resetState() {
				content = null;

				_lockImageWidget.Visible = false;
				_tabButtonWidget.Visible = false;
				_tabButtonWidget.Enabled = false;
				_tabButtonWidget.Pressed = false;
				_tabButtonWidget.Text = string.Empty;
				_tabButtonWidget.ToolTip.Text = string.Empty;
			}
		}
		/// <summary>
		/// Drives the fixed set of tab widgets as a sliding window over the form's category list,
		/// with left and right buttons that move it.
		/// </summary>
		public class ShopTabs {
			private const string _shopTabNamePrefix   = "shop_tab_";
			private const string _lockImageNamePrefix = "lock_tab_";
			private const string _leftScrollBtnName   = "leftScrollBtn";
			private const string _rightScrollBtnName  = "rightScrollBtn";
			private const int    SCROLL_LEFT          = -1;
			private const int    SCROLL_RIGHT         = 1;

			public event Action<TabContent> selectTabListener;

			private PremiumShopForm   _parent;
			private ButtonWidget      _leftScrollBtn;
			private ButtonWidget      _rightScrollBtn;
			private List<ShopTab>     _tabs;

			public ShopTabs(PremiumShopForm form) {
				_parent         = form;
				_tabs           = _getTabsWidget(form);
				_leftScrollBtn  = _findWidget<ButtonWidget>(form, _leftScrollBtnName);
				_rightScrollBtn = _findWidget<ButtonWidget>(form, _rightScrollBtnName);
			}

			public void reset() {
				_resetTabs();
				_leftScrollBtn.Visible  = false;
				_rightScrollBtn.Visible = false;
			}

			public ShopTab findSelectedTab() {
				return _tabs.Find(x => x.isBindContent() && x.getButton().Pressed);
			}

			/// <summary>
			/// Gives the contents to tabs in order and unbinds (hides) any spare tabs, then
			/// refreshes the scroll buttons and records the first tab's category, or the sentinel
			/// if it has none, as the first visible category. Null or oversized lists are logged
			/// and ignored.
			/// </summary>
			public void bindContent(List<TabContent> listContent) {
				if (listContent == null) {
					_log.Error("ShopTabs.bindContent(): try set empty content");
				}else if(listContent.Count > _tabs.Count) {
					_log.Error("ShopTabs.bindContent(): 'list content count={0}' greate 'tabs count={1}'", listContent.Count, _tabs.Count);
				} else {
					for (int i = 0; i < _tabs.Count; i++) {
						TabContent content      = null;
						if (i < listContent.Count) {
							content = listContent[i];
						}
						_tabs[i].setContent(content);
					}

					_updateScrollBtnState();

					uint firstTabCategory   = NOT_SET_CATEGORY;
					if (_tabs[0].isBindContent()) {
						firstTabCategory    = _tabs[0].content.category.category;
					}
					_lastState.updateFirstVisibleCategory(firstTabCategory);
				}
			}

			public void onClickButton(ButtonWidget theButton) {
				if (theButton == _leftScrollBtn) {
					_onClickScrollBtn(SCROLL_LEFT);
				} else if (theButton == _rightScrollBtn) {
					_onClickScrollBtn(SCROLL_RIGHT);
				} else {
					for (int i = 0; i < _tabs.Count; i++){
						if (theButton == _tabs[i].getButton()) {
							_onClickTab(_tabs[i]);
							break;
						}
					}
				}
			}

			public int getTabsCount() {
				return _tabs.Count;
			}

			/// <summary>
			/// Whatever tab was pressed is released first; listeners are notified even when the
			/// content has no visible tab, so the grid is still rebuilt.
			/// </summary>
			public void selectTabByContent(TabContent content) {
				_unselectTab();

				var selectedTab = _tabs.Find(x => x.isBindContent() && content == x.content);
				if (selectedTab != null) {
					selectedTab.select();
				}

				_notifySelect(content);
			}

			private void _resetTabs() {
				_tabs.ForEach(x => x.setContent(null));
			}

			/// <summary>
			/// Scroll buttons appear only when there are more categories than tabs, and then every
			/// tab is bound. With 8 categories, 5 tabs and the window at 3 to 7, left is enabled
			/// and right is disabled.
			/// </summary>
			private void _updateScrollBtnState() {
				_leftScrollBtn.Visible  = false;
				_rightScrollBtn.Visible = false;
				if (_parent._tabContentList.Count > _tabs.Count) {
					_leftScrollBtn.Visible  = true;
					_rightScrollBtn.Visible = true;

					_leftScrollBtn.Enabled  = _tabs[0].content.index > 0;
					_rightScrollBtn.Enabled = _tabs[_tabs.Count - 1].content.index < _parent._tabContentList.Count - 1;
				}
			}

			/// <summary>
			/// Finds shop_tab_0 and lock_tab_0, then index 1 and so on, stopping at the first index
			/// where either widget is missing; five complete pairs make five tabs.
			/// </summary>
			private List<ShopTab> _getTabsWidget(Form form) {
				var tabs = new List<ShopTab>();

				while (true) {
					int index   = tabs.Count;
					ButtonWidget button;
					if (!_findWidget<ButtonWidget>(form, _shopTabNamePrefix + index, out button)) {
						break;
					}

					ImageWidget lockImage;
					if (!_findWidget<ImageWidget>(form, _lockImageNamePrefix + index, out lockImage)) {
						break;
					}
					tabs.Add(new ShopTab(button, lockImage));
				}

				return tabs;
			}

			private T _findWidget<T>(Form form, string widgetName) where T: class{
				return form.FindWidget(widgetName) as T;
			}

			/// <summary>
			/// Returns false when the widget is absent or is not of type T.
			/// </summary>
			private bool _findWidget<T>(Form form, string widgetName, out T widget) where T : class {
				widget  = form.FindWidget(widgetName) as T;
				return widget != default(T);
			}

			/// <summary>
			/// Moves the window by one category; the button is enabled only when that shift stays
			/// within the list. Every tab gets new content, which clears the pressed state, so the
			/// selected category's tab is pressed again if it is still visible. Listeners are not
			/// notified, so the grid is not rebuilt.
			/// </summary>
			private void _onClickScrollBtn(int direction) {
				int indexBegin  = _tabs[0].content.index + direction;
				bindContent(_parent._tabContentList.GetRange(indexBegin, _tabs.Count));

				if (_parent._selectedContent != null) {
					uint categoryId = _parent._selectedContent.category.category;
					var selectedTab = _tabs.Find(x => x.isBindContent() && categoryId == x.content.category.category);
					if (selectedTab != null) {
						selectedTab.select();
					}
				}
			}

			/// <summary>
			/// Listeners are notified even if select refused the tab.
			/// </summary>
			private void _onClickTab(ShopTab shopTab) {
				_unselectTab();
				shopTab.select();

				_notifySelect(shopTab.content);
			}

			private void _unselectTab() {
				var selectedWidget = findSelectedTab();
				if (selectedWidget != null) {
					selectedWidget.unselect();
				}
			}

			private void _notifySelect(TabContent content) {
				if (null != selectTabListener) {
					selectTabListener(content);
				}
			}
		}
		/// <summary>
		/// One category tab's data: the category, its position in the form's list and the lots
		/// filed under it.
		/// </summary>
		public class TabContent {
			public int                      scrollPos     = int.MinValue;
			public int                      index         = int.MinValue;
			public ItemCategory             category;
			public List<Item>               listItems;

			public TabContent(ItemCategory category, int index) {
				this.category   = category;
				this.index      = index;
				listItems       = new List<Item>();
			}

			/// <summary>
			/// Drops the category and items; afterwards listItems is null, so the object cannot be
			/// filled again.
			/// </summary>
			public void clear() {
				if (category != null) {
					category    = null;
				}
				if (listItems != null) {
					listItems.ForEach((it) => it.clear());
					listItems   = null;
				}
			}

			public class Item {
				public ItemForCredits2  lot;
				public ItemDesc         itemDesc;

				public Item(ItemForCredits2 lot, ItemDesc itemDesc) {
					this.lot        = lot;
					this.itemDesc   = itemDesc;
				}

				public void clear() {
					lot         = null;
					itemDesc    = null;
				}
			}
		}
	}
}
