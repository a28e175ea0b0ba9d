using System;
using Common;
using Logic;
using Loot;
using SharedTypes;
using UnityEngine;

namespace Gui
{
	/// <summary>
	/// The offer of the power rune (the aura strengthening) before a hard PvE battle (ArmyInfoForm's start of
	/// battle). It is offered when the hero has no power rune, has reached BaseCoefficients.powerRune_minUserLevel,
	/// the enemy is at least powerRune_minArmyPower strong and powerRune_freqOffer battles went by since the last
	/// offer (iBattleCount, which ArenaForm counts). "Activate" gets the rune (the server gives the first one free,
	/// else it is bought in the item mall); the callback is told true once the rune is active, false when the player
	/// closes the offer.
	/// </summary>
	public sealed class ActivateAuraStrengtheningForm : Form
	{
		public const string TypeName = "ActivateAuraStrengtheningForm";

		private static readonly Common.Logger.Logger _Log = Common.Logger.Logger.get(typeof(ActivateAuraStrengtheningForm));

		/// <summary>Battles fought since the last offer (ArenaForm adds one per battle).</summary>
		public static int iBattleCount = 0;

		[BindWidget("title")]
		private RichTextWidget _title = null;
		[BindWidget("text")]
		private RichTextWidget _text = null;
		[BindWidget("runeImage")]
		private ImageWidget _runeImage = null;
		[BindWidget("price")]
		private RichTextWidget _price = null;
		[BindWidget("priceIcon")]
		private ImageWidget _priceIcon = null;
		[BindWidget("activateBtn")]
		private ButtonWidget _activateBtn = null;
		[BindWidget("cancelBtn")]
		private ButtonWidget _cancelBtn = null;
		[BindWidget("globalCloseBtn")]
		private ButtonWidget _closeBtn = null;

		private Action<bool> _onResult;
		private bool _requestSent;

		public ActivateAuraStrengtheningForm()
		{
			if (GetType() == typeof(ActivateAuraStrengtheningForm))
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
			return new ActivateAuraStrengtheningForm().Copy(this);
		}

		#region static

		/// <summary>Whether the power rune is to be offered now before a battle against an enemy of enemyPower.</summary>
		public static bool isOfferNeeded(Helper.ArmyPower enemyPower)
		{
			LogicSession session = GameCore.getSession();
			if (session == null || session.playerData == null || session.playerData.description == null || session.baseCoefficients == null)
			{
				return false;
			}
			HeroDescription hero = session.playerData.description;
			BaseCoefficients coefs = session.baseCoefficients;
			// A power-rune id whose data is uint.MaxValue means no rune. A missing runesData or id
			// also counts as none.
			bool hasRune = hero.runesData != null && hero.runesData.powerRuneItemId != null && hero.runesData.powerRuneItemId.data != uint.MaxValue;
			return !hasRune
				&& coefs.powerRune_itemId != 0
				&& hero.level >= coefs.powerRune_minUserLevel
				&& (uint)enemyPower >= coefs.powerRune_minArmyPower
				&& iBattleCount >= (int)coefs.powerRune_freqOffer;
		}

		/// <summary>
		/// Offers the power rune when isOfferNeeded; returns the form, or null when there is no offer (the caller
		/// goes on with the battle). onResult(true): the rune is active now; onResult(false): the player declined.
		/// </summary>
		public static ActivateAuraStrengtheningForm show(Helper.ArmyPower enemyPower, Action<bool> onResult)
		{
			if (!isOfferNeeded(enemyPower))
			{
				return null;
			}
			ActivateAuraStrengtheningForm form = Manager.Singleton.ActivateForm(TypeName, true) as ActivateAuraStrengtheningForm;
			if (form == null)
			{
				_Log.Error("ActivateAuraStrengtheningForm: create failure");
				return null;
			}
			// The counter restarts only when the form really opened, so a failed creation keeps
			// counting battles.
			iBattleCount = 0;
			form._init(enemyPower, onResult);
			return form;
		}

		#endregion

		private void _init(Helper.ArmyPower enemyPower, Action<bool> onResult)
		{
			_onResult = onResult;
			_requestSent = false;

			LogicSession session = GameCore.getSession();
			uint runeItemId = session.baseCoefficients.powerRune_itemId;
			ItemDesc rune = session.itemsCollection.getItemDefaults(runeItemId);
			ItemForCredits2 shopItem = ShopHelper.getPremiumShopItem(runeItemId);

			if (_title != null)
			{
				_title.TextId = "AAST_OfferTitle";
			}
			if (_text != null)
			{
				_text.Format("AAST_OfferContent", "AAST_ArmyPower_" + enemyPower, rune != null ? rune.getNameTag() : string.Empty);
			}
			if (_runeImage != null && rune != null && !string.IsNullOrEmpty(rune.icon))
			{
				int dot = rune.icon.LastIndexOf('.');
				// The extension is cut: "rune.png" gives "textures/rune". A name that starts with
				// its dot is kept whole.
				_runeImage.ImageId = "textures/" + (dot > 0 ? rune.icon.Substring(0, dot) : rune.icon);
			}
			// The price is shown only when the premium shop item is the rune itself.
			bool hasPrice = shopItem != null && shopItem.itemId == runeItemId;
			if (_price != null)
			{
				_price.Visible = hasPrice;
				if (hasPrice)
				{
					_price.Format(shopItem.actualPrice);
				}
			}
			if (_priceIcon != null)
			{
				_priceIcon.Visible = hasPrice;
				if (hasPrice)
				{
					_priceIcon.ImageId = ShopHelper.getPriceIconId(shopItem.credits);
				}
			}
			if (_activateBtn != null)
			{
				_activateBtn.Enabled = true;
			}
		}

		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent(theButton, theEvent, theParam);
			if (theEvent != ButtonEvent.Click)
			{
				return;
			}
			if (theButton == _activateBtn)
			{
				_activate();
			}
			else if (theButton == _cancelBtn || theButton == _closeBtn)
			{
				_finish(false);
			}
		}

		public override void KeyDown(KeyCode key)
		{
			// Escape closes the offer only while no request is under way; otherwise the key goes
			// to the base form.
			if (key == KeyCode.Escape && !_requestSent)
			{
				_finish(false);
				return;
			}
			base.KeyDown(key);
		}

		/// <summary>Asks the server for the free first rune; when it isn't given, buys one.</summary>
		private void _activate()
		{
			LogicSession session = GameCore.getSession();
			// _requestSent keeps a second click from sending a second request.
			if (_requestSent || session == null || session.serverLocation == null)
			{
				return;
			}
			_requestSent = true;
			if (_activateBtn != null)
			{
				_activateBtn.Enabled = false;
			}
			session.serverLocation.givePowerRuneFirstTime((bool given, int status) =>
			{
				// _finish clears _requestSent, so a reply that comes after the form was closed is
				// dropped.
				if (!_requestSent)
				{
					return;
				}
				// Any nonzero status, or a rune not given, leads to buying one.
				if (status == 0 && given)
				{
					_finish(true);
				}
				else
				{
					_buy();
				}
			});
		}

		private void _buy()
		{
			LogicSession session = GameCore.getSession();
			uint runeItemId = session.baseCoefficients.powerRune_itemId;
			ItemDesc rune = session.itemsCollection.getItemDefaults(runeItemId);
			ItemForCredits2 shopItem = ShopHelper.getPremiumShopItem(runeItemId);
			if (rune == null || shopItem == null || shopItem.itemId != runeItemId)
			{
				_Log.Error("ActivateAuraStrengtheningForm: the power rune {0} is not sold", runeItemId);
				_finish(false);
				return;
			}
			PowerRuneTradeTask task = new PowerRuneTradeTask();
			task.itemDesc = rune;
			task.shopItem = shopItem;
			task.count = 1;
			task.stateChanged += (TradeTask.State state) =>
			{
				if (state == TradeTask.State.Completed)
				{
					_finish(true);
				}
				else if (state == TradeTask.State.Canceled || state == TradeTask.State.Failed)
				{
					// On a cancel or a failure the form stays open and the button is enabled
					// again, so the player can retry.
					_requestSent = false;
					if (_activateBtn != null)
					{
						_activateBtn.Enabled = true;
					}
				}
			};
			session.addTask(task);
		}

		private void _finish(bool isActive)
		{
			// The callback is cleared before it runs, so it runs at most once. The form is closed
			// first, so the callback may open another form.
			Action<bool> onResult = _onResult;
			_onResult = null;
			_requestSent = false;
			Manager.Singleton.DeactivateForm(this);
			if (onResult != null)
			{
				onResult(isActive);
			}
		}

		/// <summary>The purchase of the power rune in the item mall (its own trade context).</summary>
		private sealed class PowerRuneTradeTask : ItemMallTradeTask
		{
			protected override void _execute(Action<bool> callback)
			{
				// The trade context is asked for first; the buy request is sent with it.
				GameCore.getSession().serverLocation.getBuyPowerRuneTradeContext((string context, int status) =>
				{
					_sendBuyRequest(context, status, callback);
				});
			}
		}
	}
}
