using System;
using System.Collections.Generic;
using Common;
using DataStructs;
using Geom2d;
using Logic;
using Loot;
using SharedTypes;
using UnityEngine;
using ZENRAVIA.Server.Times;

namespace Gui
{
	/// <summary>
	/// The "big offer" window (a text event's button, the advertisement event of the server): the best special offer
	/// of the item mall that suits the player now (ItemForCreditList2.specialOffers: actual by time, level and payer
	/// status, the highest priority), its main lot with the creature's abilities it sells, the other lots of the
	/// offer and a buy button with the old and new price. A purchase from here is marked
	/// (PurchaseMadeFromThisForm) so that the payment statistics name the special offer.
	/// </summary>
	public sealed class SpecialOfferForm : Form
	{
		public const string TypeName = "SpecialOfferForm";

		private static readonly Common.Logger.Logger _Log = Common.Logger.Logger.get(typeof(SpecialOfferForm));

		/// <summary>A purchase was made from this form and its payment is not reported yet (StoredEventProcessor).</summary>
		public static bool PurchaseMadeFromThisForm = false;

		[BindWidget("title")]
		private RichTextWidget _title = null;
		[BindWidget("timeLeft")]
		private RichTextWidget _timeLeft = null;
		[BindWidget("mainItemPanel")]
		private Widget _mainItemPanel = null;
		[BindWidget("abilitiesPanel")]
		private Widget _abilitiesPanel = null;
		[BindWidget("secondaryPanel")]
		private Widget _secondaryPanel = null;
		[BindWidget("buyBtn")]
		private ButtonWidget _buyBtn = null;
		[BindWidget("buyBtnContent")]
		private SpecialOfferBuyButtonContentWidget _buyBtnContent = null;
		[BindWidget("globalCloseBtn")]
		private ButtonWidget _closeBtn = null;

		private SpecialOffer _offer;
		private ItemForCredits2 _shopItem;
		private ItemDesc _itemDesc;
		private float _timeToUpdate;

		public SpecialOfferForm()
		{
			if (GetType() == typeof(SpecialOfferForm))
			{
				Reset();
			}
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		public override Widget Clone()
		{
			return new SpecialOfferForm().Copy(this);
		}

		#region static

		/// <summary>The special offer to show now (null: none suits the player).</summary>
		public static SpecialOffer getActualOffer()
		{
			LogicSession session = GameCore.getSession();
			if (session == null || session.playerData == null || session.playerData.itemsForCredits == null || session.playerData.description == null)
			{
				return null;
			}
			ItemForCreditList2 shop = session.playerData.itemsForCredits;
			if (shop.specialOffers == null)
			{
				return null;
			}
			int now = TimeManager.getUnixTime();
			HeroDescription hero = session.playerData.description;
			SpecialOffer best = null;
			foreach (SpecialOffer offer in shop.specialOffers)
			{
				if (offer == null || !offer.isActual(now, hero.level, hero.payLastUnixTime, shop.payerStatusThreshold))
				{
					continue;
				}
				if (best == null || offer.priority > best.priority)
				{
					best = offer;
				}
			}
			return best;
		}

		public static SpecialOfferForm Show()
		{
			SpecialOffer offer = getActualOffer();
			if (offer == null)
			{
				_Log.Warn("SpecialOfferForm: no actual special offer");
				return null;
			}
			SpecialOfferForm form = Manager.Singleton.FindForm(TypeName) as SpecialOfferForm;
			if (form == null)
			{
				form = Manager.Singleton.ActivateForm(TypeName, true) as SpecialOfferForm;
			}
			if (form == null)
			{
				_Log.Error("SpecialOfferForm: create failure");
				return null;
			}
			if (!form._init(offer))
			{
				form.close();
				return null;
			}
			return form;
		}

		#endregion

		public void close()
		{
			Manager.Singleton.DeactivateForm(this);
		}

		private bool _init(SpecialOffer offer)
		{
			LogicSession session = GameCore.getSession();
			HeroDescription hero = session.playerData.description;
			ItemForCreditList2 shop = session.playerData.itemsForCredits;

			_offer = offer;
			_shopItem = shop.getLotData(offer.primaryLotID, hero.level, hero.payLastUnixTime);
			_itemDesc = _shopItem != null ? session.itemsCollection.getItemDefaults(_shopItem.itemId) : null;
			if (_shopItem == null || _itemDesc == null)
			{
				_Log.Error("SpecialOfferForm: the lot {0} of the offer is not sold", offer.primaryLotID);
				return false;
			}

			if (_title != null)
			{
				_title.Format("SOF_Title", _itemDesc.getNameTag());
			}

			// the main lot
			_clear(_mainItemPanel);
			if (_mainItemPanel != null)
			{
				_mainItemPanel.AddChild(_makeItemWidget(_shopItem, _itemDesc));
			}

			// the abilities of the creature that the main lot gives
			_clear(_abilitiesPanel);
			ArmyUnit creature = _findCreature(_itemDesc);
			if (_abilitiesPanel != null && creature != null && offer.saleAbilities != null)
			{
				int x = 0;
				foreach (uint abilityId in offer.saleAbilities)
				{
					SpecialOfferAbilityWidget ability = new SpecialOfferAbilityWidget();
					ability.init(creature, abilityId);
					ability.Position = new Vector(x, 0);
					_abilitiesPanel.AddChild(ability);
					x += ability.Width;
				}
			}

			// the other lots of the offer
			_clear(_secondaryPanel);
			if (_secondaryPanel != null && offer.secondaryLotId != null)
			{
				int x = 0;
				foreach (string lotId in offer.secondaryLotId)
				{
					ItemForCredits2 lot = shop.getLotData(lotId, hero.level, hero.payLastUnixTime);
					ItemDesc desc = lot != null ? session.itemsCollection.getItemDefaults(lot.itemId) : null;
					if (desc == null)
					{
						_Log.Error("SpecialOfferForm: the lot {0} of the offer is not sold", lotId);
						continue;
					}
					SpecialOfferShopItemButtonContentWidget item = _makeItemWidget(lot, desc);
					item.Position = new Vector(x, 0);
					_secondaryPanel.AddChild(item);
					x += item.Width;
				}
			}

			if (_buyBtnContent != null)
			{
				_buyBtnContent.initShopItem(_shopItem, Math.Max(1u, offer.count));
			}
			if (_buyBtn != null)
			{
				_buyBtn.Enabled = true;
			}
			_updateTimeLeft();
			return true;
		}

		private static SpecialOfferShopItemButtonContentWidget _makeItemWidget(ItemForCredits2 theShopItem, ItemDesc theItemDesc)
		{
			SpecialOfferShopItemButtonContentWidget item = new SpecialOfferShopItemButtonContentWidget();
			item.shopItem = theShopItem;
			item.itemDesc = theItemDesc;
			return item;
		}

		private static ArmyUnit _findCreature(ItemDesc theItem)
		{
			if (theItem.itemContents == null)
			{
				return null;
			}
			foreach (ItemDesc.ItemContent content in theItem.itemContents)
			{
				if (content != null && content.type == ItemDecl.ContentType.Unit)
				{
					return ArmyUnit.getDescByCreatureId(content.uid);
				}
			}
			return null;
		}

		private static void _clear(Widget thePanel)
		{
			if (thePanel != null)
			{
				thePanel.RemoveAllChilds();
			}
		}

		/// <summary>The time left of the offer (an offer with endTime 0 lasts for ever); the form closes when it ends.</summary>
		private void _updateTimeLeft()
		{
			if (_offer == null)
			{
				return;
			}
			bool endless = _offer.endTime == 0;
			int left = endless ? 0 : (int)_offer.endTime - TimeManager.getUnixTime();
			if (_timeLeft != null)
			{
				_timeLeft.Visible = !endless;
				if (!endless)
				{
					TimeSpan span = TimeSpan.FromSeconds(Math.Max(0, left));
					_timeLeft.Format("SOF_TimeLeft", (int)span.TotalHours, span.Minutes, span.Seconds);
				}
			}
			if (!endless && left <= 0)
			{
				close();
			}
		}

		public override void OnUpdate(float theDelta)
		{
			base.OnUpdate(theDelta);
			_timeToUpdate -= theDelta;
			if (_timeToUpdate <= 0f)
			{
				_timeToUpdate = 1f;
				_updateTimeLeft();
			}
		}

		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent(theButton, theEvent, theParam);
			if (theEvent != ButtonEvent.Click)
			{
				return;
			}
			if (theButton == _buyBtn)
			{
				_buy();
			}
			else if (theButton == _closeBtn)
			{
				close();
			}
		}

		public override void KeyDown(KeyCode key)
		{
			if (key == KeyCode.Escape)
			{
				close();
				return;
			}
			base.KeyDown(key);
		}

		/// <summary>Buys the main lot of the offer (its count at once) through the item mall.</summary>
		private void _buy()
		{
			LogicSession session = GameCore.getSession();
			if (session == null || _shopItem == null || _itemDesc == null)
			{
				return;
			}
			SpecialOfferTradeTask task = new SpecialOfferTradeTask();
			task.itemDesc = _itemDesc;
			task.shopItem = _shopItem;
			task.count = Math.Max(1u, _offer.count);
			task.stateChanged += (TradeTask.State state) =>
			{
				if (state == TradeTask.State.Pending)
				{
					PurchaseMadeFromThisForm = true;
				}
				else if (state == TradeTask.State.Completed)
				{
					close();
				}
				else if (state == TradeTask.State.Canceled || state == TradeTask.State.Failed)
				{
					PurchaseMadeFromThisForm = false;
					if (_buyBtn != null)
					{
						_buyBtn.Enabled = true;
					}
				}
			};
			if (_buyBtn != null)
			{
				_buyBtn.Enabled = false;
			}
			session.addTask(task);
		}

		/// <summary>The purchase of the offer's lot: the count is the offer's, no count dialog.</summary>
		private sealed class SpecialOfferTradeTask : ItemMallTradeTask
		{
			protected override void _execute(Action<bool> callback)
			{
				GameCore.getSession().serverLocation.getItemMallTradeContext(itemDesc.uid, 0, (int)count, (string context, int status) =>
				{
					_sendBuyRequest(context, status, callback);
				});
			}
		}
	}
}
