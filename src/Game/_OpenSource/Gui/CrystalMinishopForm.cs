/*
 * Builds and shows the shop form that sells crystal packs for real money. show stores an optional
 * close callback and asks INAPP for store products, handing it showNow as the callback. showNow
 * opens RedBrilliantForm instead when the player's rubyInfo is present at server time; otherwise
 * it activates this form once and invalidates it. The static items list is rebuilt by _updateData
 * from the session's crystalForReal offers and the formatted prices fetched in the static
 * constructor. It is then sorted by cent price and trimmed by correctRange to the lot window for
 * novice or regular payers. The open form draws one row widget per item, and purchase finds an
 * item by id and opens the payment prompt for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using BattleLogic1;
using Geom2d;
using Common.Statistics;
using Common.Logger;
using Logic;
using SharedTypes;
using Gui;
using RPG;
using Common;
using Loot;

namespace Gui
{
	/* Класс формы покупки кристаллов за реальную валюту */
	public class CrystalMinishopForm : Form
	{
		/// <summary>
		/// One shop row. actualPrice and centPrice are both set from the offer's centPrice in
		/// _updateData, and strPrice is the store-formatted price text shown in the row.
		/// </summary>
		public class CrystalMinishopItem
		{
			public CrystalMinishopItem(uint itemId, int actualPrice, string strPrice, int centPrice)
			{ 
				this.itemId = itemId;
				this.actualPrice = actualPrice;
				this.strPrice = strPrice;
				this.centPrice = centPrice;
			}

			public uint itemId { get; set; }
			public int actualPrice { get; set; }
			public string strPrice { get; set; }
			public int centPrice { get; set; }
		}

		// Имя типа формы
		public const	string TypeName = "CrystalMinishopForm";
		private static Logger _log = Logger.@get(typeof(CrystalMinishopForm));
		private static CrystalMinishopForm _form = null;
		/// <summary>
		/// Read once, when the class is first used; _updateData calls GameCore.getSession again
		/// while this is still null.
		/// </summary>
		private static LogicSession _session = GameCore.getSession ();

		// Панель кристал
		[BindWidget("CrystalPanel")]
		private PanelWidget mPanel;
		// Общее кол-во кристаллов
		[BindWidget("AllCristalNumber")]
		private RichTextWidget mAllCrystal;

		// текст "корея"
		[BindWidget("koreaText")]
		private Widget mKoreaText;
		//Mobile Prices CheckBox
		[BindWidget("CbMobilePrices")]
		private CheckboxWidget wMobilePrices;
		/// <summary>
		/// True only while a form is open and its mobile-prices checkbox is both visible and
		/// checked; purchase passes this flag to OpenPaymentPrompt.
		/// </summary>
		protected static bool AreMobilePricesEnabled
		{
			get{ return _form != null && _form.wMobilePrices != null && _form.wMobilePrices.Visible && _form.wMobilePrices.Checked; }
		}

		/// <summary>
		/// Shared by all callers: rebuilt by _updateData, and read by purchase and
		/// _updateListOfCrystalls.
		/// </summary>
		public static List<CrystalMinishopItem> items = new List<CrystalMinishopItem> ();
		private System.Action _onClose;

		/// <summary>
		/// Maps store product ids to formatted price strings. It is filled once in the static
		/// constructor, and while it is null every rebuild in _updateData leaves items empty.
		/// </summary>
		private static Dictionary<string, string> _formattedPrices = null;
		public static Dictionary<string, string> FormattedPrices{ get { return _formattedPrices; } }

		public CrystalMinishopForm ()
		{
			Reset();
		}

		static CrystalMinishopForm ()
		{
			_formattedPrices = TalvaZa.Singleton.GetProductsFormattedPrices();
		}

		/// <summary>
		/// Close callback captured by show, copied onto a newly activated form in showNow, and
		/// cleared in OnDeactivate.
		/// </summary>
		private static System.Action _onCloseAction = null;

		// Показать форму
		public static void show()
		{
			show (null);
		}

		public static void show(System.Action onClose)
		{
			Debug.Log ("CrystalMinishopForm show\n");
			_onCloseAction = onClose;
			// The form itself is opened only from showNow, which is passed here as the callback of
			// the product request.
			INAPP.RequestAppleProducts(showNow);
		}

		public static void showNow()
		{
			OSXNative.LogStr("--> CrystallMinishopForm.showNow()");
			DateTime now = GameCore.getSession().serverTime;
			// When ruby info is present at the current server time, the player is sent to
			// RedBrilliantForm with the same close callback and this form is not opened.
			if (GameCore.getSession().playerData.description.rubyInfo.isPresent(now)) {
				RedBrilliantForm.show(_onCloseAction);
			} else {
				// An already open form keeps its original close callback; only a new activation
				// takes _onCloseAction.
				if (_form == null) {
					_form = (Manager.Singleton.ActivateForm (TypeName) as CrystalMinishopForm);
					_form._onClose = _onCloseAction;
				}
				_form.Invalidate ();
			}
		}

		/// <summary>
		/// Opens the payment prompt for one red-brilliant offer at its social-currency price, with
		/// mobile prices off. _updateData(false) only fills items when the list is empty. A TryBuy
		/// statistics event is sent only when RedBrilliantForm reports that the purchase was made
		/// from that form.
		/// </summary>
		public static void purchaseRedBrilliant(CrystalForReal crystalForReal) {
			_updateData (false);
			SocialNetworkApi snApi = GameCore.getSocialNetworkApi();
			ItemsStoreApi itemsStoreApi = GameCore.getItemsStoreApi ();
			if (snApi != null && itemsStoreApi != null && _session != null)
			{
				ItemDesc id = _session.itemsCollection.getItemDefaults (crystalForReal.itemId);
				if (RedBrilliantForm.PurchaseMadeFromThisForm)
				{
					snApi.SendCustomEventStatisticsJS(id.statName, "RedBrilliantOffer", "TryBuy", id.statCategory, crystalForReal.socCurrencyPrice.ToString(), _session.playerData.description.level.ToString());
				}
				itemsStoreApi.OpenPaymentPrompt(id, crystalForReal.socCurrencyPrice, 1, false);
			}
			else
				_log.Error("Social Network Missing when try purchase Crystals");
		}
		// Метод покупки
		public static void purchase(uint  itemId)
		{
			// Refills items only when the list is empty, then opens the prompt for the first item
			// whose id matches. An unknown id does nothing beyond the warning log.
			_updateData (false);
			_log.Warn("CrystalMiniform.purchese, itemID: " + itemId);
			foreach(CrystalMinishopItem item in items)
			{
				if(item.itemId == itemId)
				{
					SocialNetworkApi snApi = GameCore.getSocialNetworkApi();
					ItemsStoreApi itemsStoreApi = GameCore.getItemsStoreApi ();
					if (snApi != null && itemsStoreApi != null && _session != null)
					{
						ItemDesc id = _session.itemsCollection.getItemDefaults (item.itemId);
						// The price passed is actualPrice, the offer's cent price widened to
						// ulong; the mobile-price flag comes from the checkbox state.
						itemsStoreApi.OpenPaymentPrompt(id, (ulong)item.actualPrice, 1, AreMobilePricesEnabled);
					}
					else
						_log.Error("Social Network Missing when try purchase Crystals");
					break;
				}
			}
		}
			

		// Закрытие формы
		internal static void Close()
		{
			Manager.Singleton.DeactivateForm(_form);
		}


        // Обновление информации на форме
        protected void _updateData()
        {
            _updateData(true);
        }



        /// <summary>
        /// With fullUpdate false, an existing list is kept and only an empty list is rebuilt. A
        /// rebuild clears items first, so missing prices, session data or social network API leave
        /// the list empty.
        /// </summary>
        protected static void _updateData(bool fullUpdate)
        {
            if (_session == null)
                _session = GameCore.getSession();
            // Подготовка - очистка
			if(fullUpdate || items.Count == 0)
			{
				items.Clear();

				if(_formattedPrices == null)
				{
					return;
				}
			
				if (_session != null && _session.playerData != null && _session.playerData.itemsForCredits != null && _session.playerData.itemsForCredits.crystalForReal != null)
				{
					SocialNetworkApi snApi = GameCore.getSocialNetworkApi();
					ItemsStoreApi itemsStoreApi = GameCore.getItemsStoreApi ();
					if (snApi != null)
					{
						foreach (CrystalForReal crystalForReal in _session.playerData.itemsForCredits.crystalForReal)
						{
							int actualPrice = 0;
							int centPrice = 0;
							string strPrice = String.Empty;

							actualPrice = (int)crystalForReal.centPrice;
							centPrice = (int)crystalForReal.centPrice;

							// An offer is listed only if its item id maps to a product id in
							// CrystalPacks.ItemId2ProductId and that product has a formatted
							// price; any other offer is logged and skipped.
							if(Loot.CrystalPacks.ItemId2ProductId.ContainsKey(crystalForReal.itemId) && _formattedPrices.ContainsKey(Loot.CrystalPacks.ItemId2ProductId[crystalForReal.itemId]))
							{
								strPrice = _formattedPrices[Loot.CrystalPacks.ItemId2ProductId[crystalForReal.itemId]];
							}
							else
							{
								Debug.LogError(string.Format("Product with id = {0} not found", crystalForReal.itemId));
								continue;
							}

							CrystalMinishopItem item = new CrystalMinishopItem(crystalForReal.itemId, actualPrice, strPrice, centPrice);
							items.Add (item);
						}
					}
				}
				// Sorted cheapest first, so the index window in correctRange counts lots by
				// ascending cent price.
				items.Sort((CrystalMinishopItem it1, CrystalMinishopItem it2)=>{return it1.centPrice.CompareTo(it2.centPrice);});
				correctRange(_session.playerData.description, items);
			}
		}

		/// <summary>
		/// Trims a cent-price-sorted list of CrystalMinishopItem or CrystalForReal to a window of
		/// lots. A player whose payLastTime is later than defaultLastPayTime counts as regular and
		/// gets the regular start and count, plus the item priced exactly
		/// buyCrystal_lotPackForRegular at the front; others get the novice window without that
		/// item. Example: with start 1 and count 3, seven items minus the regular one leave six;
		/// items 4 and 5 are cut, then items 0, giving original 1 to 3, and the regular item is
		/// inserted first, four in all.
		/// </summary>
		public static void correctRange<T>(SharedTypes.HeroDescription hd, List<T> list)
		{
			if (hd == null || list == null || list.Count == 0) { return; }

			bool isRegularLow = false;

			BaseCoefficients bc = BattleLogic.getBaseCoefficients();
			int startLotIndex;
			int lotCount;
			if(System.DateTime.FromBinary(hd.payLastTime) > bc.defaultLastPayTime)
			{
				startLotIndex = bc.buyCrystal_startLotForRegular;
				lotCount = bc.buyCrystal_lotCountForRegular;
				isRegularLow = true;
			}
			else
			{
				startLotIndex = bc.buyCrystal_startLotForNovice;
				lotCount = bc.buyCrystal_lotCountForNovice;
			}

			// Only logs the id and cent price of each element; the list is not changed here.
			foreach(var elem in list)
			{
				if(elem is CrystalMinishopItem)
				{
					UnityEngine.Debug.LogWarning("CRYSTALL::: " + (elem as CrystalMinishopItem).itemId + "   " + (elem as CrystalMinishopItem).centPrice);
					continue;
				}
				if(elem is CrystalForReal)
				{
					UnityEngine.Debug.LogWarning("CRYSTALL::: " + (elem as CrystalForReal).itemId + "   " + (elem as CrystalForReal).centPrice);
					continue;
				}
			}

			int maxIndex = startLotIndex + lotCount;

			var regularLowItem = list.FirstOrDefault (arg => {
				bool result = false;
				if (arg is CrystalMinishopItem) {
					var crystalLotElement = arg as CrystalMinishopItem;
					result = crystalLotElement.centPrice == bc.buyCrystal_lotPackForRegular;
				} else if (arg is CrystalForReal) {
					var crystalElement = arg as CrystalForReal;
					result = crystalElement.centPrice == bc.buyCrystal_lotPackForRegular;
				}
				return result;
			});

			// Taking the regular pack out first keeps it from counting toward the index window.
			list.Remove (regularLowItem);

			if(list.Count > maxIndex)
			{
				list.RemoveRange(maxIndex, list.Count - maxIndex);
			}

			// The front is trimmed only when more than startLotIndex items remain; with
			// startLotIndex items or fewer, nothing is removed here.
			if(list.Count > startLotIndex)
			{
				list.RemoveRange(0, startLotIndex);
			}

			// Regular payers get the regular pack back at the front even if it lay outside the
			// window; for novices the earlier removal is repeated.
			if(!list.Exists (obj => obj.Equals(regularLowItem)) && isRegularLow)
			{
				list.Insert(0, regularLowItem);
			}
			else if(!isRegularLow)
			{
				list.Remove(regularLowItem);
			}

			// When no item matched the regular price, regularLowItem is the default value, so the
			// insert above added a null, which is removed here.
			list.RemoveAll(e=>e == null);
		}

		/// <summary>
		/// Runs the close callback and removes the handlers added in OnActivate. It then clears the
		/// static form and callback, so the next showNow activates a new form.
		/// </summary>
		public override void OnDeactivate()
		{
			base.OnDeactivate();
			if (_onClose != null)
			{
				_onClose();
			}


			if (_session != null)
			{
				_session.heroDescUpdated -= _updateHeroDescription;
				_session.updatingGuiState -= this._updateData;
				_session.itemMallUpdated -= this._updateData;
			}

			
			_form = null; _onCloseAction = null;
		}

		/// <summary>
		/// Rebuilds items fully and redraws the crystal count and rows. It then subscribes to
		/// session events: hero updates refresh the count, while GUI and item-mall updates rebuild
		/// items. OnDeactivate removes the same handlers.
		/// </summary>
		public override void OnActivate ()
		{
			base.OnActivate ();
			mPanel.RemoveAllChilds();

			RedBrilliantForm.PurchaseMadeFromThisForm = false;

			// The checkbox is shown only where the store API supports mobile payments, and
			// AreMobilePricesEnabled also requires it to be visible.
			wMobilePrices.Visible = GameCore.getItemsStoreApi().IsSupportedMobilePayments();

			_updateData();
			_updateHeroDescription();
			_updateListOfCrystalls();
			if (_session != null)
			{
				_session.heroDescUpdated += _updateHeroDescription;
				_session.updatingGuiState += this._updateData;
				_session.itemMallUpdated += this._updateData;
			}
			if (mKoreaText != null)
			{
                mKoreaText.Visible = (GameCore.gameLanguage == "ko");
			}
		}

		// Обновление информации об игроке
		internal void _updateHeroDescription()
		{
			if (mAllCrystal != null)
			{
				if(_session.playerData.description != null )
					mAllCrystal.Format(_session.playerData.description.GetMoney(SharedTypes.MoneyType.Crystal));
			}
		}
		/// <summary>
		/// Rows are stacked vertically: each new row's Y is its height times the number of rows
		/// already in the panel, so the first row sits at 0.
		/// </summary>
		internal void _updateListOfCrystalls()
		{
			mPanel.RemoveAllChilds();

            foreach (CrystalMinishopItem crystalItem in items)
            {
                if (crystalItem == null)
                    continue;
				CrystalMiniShopRowWidget row = new CrystalMiniShopRowWidget ();
				row.Position = new Vector(0, row.Height * mPanel.ChildCount);
				mPanel.AddChild (row);
				row.itemId = crystalItem.itemId;
				row.Price = crystalItem.strPrice;
			}
		}
  		// К имени формы
        public override string GetTypeName()
        {
            return TypeName;
        }

		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent (theButton, theEvent, theParam);
			
			switch (theEvent)
			{
			case ButtonEvent.Click:
				// Either close button deactivates the form and reports a failed trade operation to
				// the session.
				if (theButton.Name == "globalCloseBtn" || theButton.Name == "closeBtnBig")
				{
					Close();
					if (_session != null)
					{
						_session.setTradeOperationResult(false);
					}
				}
				break;
			}
		}

		public override void OnCheckboxEvent(CheckboxWidget theCheckBox, CheckboxEvent theEvent)
		{
			base.OnCheckboxEvent(theCheckBox, theEvent);
			
			switch (theEvent)
			{
			case CheckboxEvent.Changed:
				// Toggling mobile prices rebuilds items and redraws the rows.
				if (theCheckBox == wMobilePrices) {
					_updateData();
					_updateListOfCrystalls();
				}
				break;
			}
		}

		/// <summary>
		/// Reports purchases as allowed; it returns true for every call.
		/// </summary>
		public static bool canPurchase()
		{
            return true;
        }

		/// <summary>
		/// Queues an OK-only info message on the session rather than opening a form directly.
		/// </summary>
		public static void alertPurchasesDisabled()
		{
			InfoMessageTask infoTask = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess);
			infoTask.setTitle("Error");
			infoTask.setText("Sorry, transaction can not be completed.");
			GameCore.getSession().addTask(infoTask);
		}
	}
}
