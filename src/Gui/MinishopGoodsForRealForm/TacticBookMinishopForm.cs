/*
 * Shows a minishop form that lists only tactic books, packs of them, and the item whose uid equals
 * the session's tacticBookItemId. The static show methods activate the form through the GUI
 * manager and keep the instance in a static field. isShown reads that field and OnDeactivate
 * clears it. The constructor sets the item filter before calling Reset. TacticBookShopItem wraps
 * one ItemDesc for an item widget with its name, effect text and count text.
 */
using System;
using Common;
using Loot;
using Logic;
using SharedTypes;

namespace Gui
{
	/// <summary>
	/// The minishop of the books of tactics (and packs of them) that creature upgrades spend
	/// (UpgradeCreatureForm opens it when the hero has too few books).
	/// </summary>
	public sealed class TacticBookMinishopForm : MinishopGoodsForRealForm
	{
		public new const string TypeName = "TacticBookMinishopForm";

		public TacticBookMinishopForm()
		{
			onFindItems = _findTacticBooks;
			Reset();
		}

		public static TacticBookMinishopForm show(Logic.IMinishopAction actionOnExit)
		{
			// The result is cast with as, so activation that gives no form, or a form of another
			// type, leaves _form null. In that case actionOnExit is not set and null is returned.
			_form = Manager.Singleton.ActivateForm(TypeName, true) as TacticBookMinishopForm;
			if (_form != null)
			{
				_form.actionOnExit = actionOnExit;
			}
			return _form;
		}

		public static TacticBookMinishopForm show()
		{
			return show((Logic.IMinishopAction)null);
		}

		/// <summary>Whether the minishop is open now.</summary>
		public static bool isShown()
		{
			return _form != null;
		}

		private bool _findTacticBooks(ItemDesc desc, bool findAvaliableOnly)
		{
			if (desc.type == ItemDecl.ItemTypes.TacticBook || desc.type == ItemDecl.ItemTypes.TacticPack)
			{
				return true;
			}
			LogicSession session = GameCore.getSession();
			// Any other item matches only when a session and its baseCoefficients both exist and
			// the uid equals tacticBookItemId; with no session, only books and packs match.
			return session != null && session.baseCoefficients != null && desc.uid == session.baseCoefficients.tacticBookItemId;
		}

		public override void OnDeactivate()
		{
			base.OnDeactivate();
			if (_session != null)
			{
				// Closing the form reports an unsuccessful trade to the session, when the form has
				// one.
				_session.setTradeOperationResult(false);
			}
			// Cleared so that isShown turns false once the form is gone.
			_form = null;
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		private static TacticBookMinishopForm _form;

		public class TacticBookShopItem : MinishopForRealItemWidget.IShopItemDesc
		{
			public TacticBookShopItem(ItemDesc itemDesc)
			{
				this.itemDesc = itemDesc;
				itemNameText = itemDesc.name;
				// Context parameters in "MS_ItemEffectDesc" are resolved through _OnContextParam,
				// which passes this item's desc and creditsInfo to ItemTooltipHelper.
				itemEffectDescText = TextManager.Singleton.ParseAndFormat("MS_ItemEffectDesc", _OnContextParam, "MS_TacticBookName");
			}

			private void _OnContextParam(string theName, ref string theValue, ref bool theResult)
			{
				ItemTooltipHelper.OnContextParam(itemDesc, null, creditsInfo, null, theName, ref theValue, ref theResult);
			}

			public ulong itemsCount { get; set; }
			public string buyItemBtnTooltip
			{
				get { return string.Empty; }
			}
			public string useItemBtnTooltip
			{
				get { return string.Empty; }
			}
			public string itemNameText { get; set; }
			public string itemEffectDescText { get; set; }
			public string itemCountText
			{
				get
				{
					// A count of zero gives an empty text; 3 gives "MS_ItemsCount" formatted with
					// 3.
					return itemsCount > 0 ? TextManager.Singleton.ParseAndFormat("MS_ItemsCount", itemsCount) : string.Empty;
				}
			}
			public string itemDescIcon
			{
				get { return itemDesc.icon; }
			}
			public bool isHaveItem { get; set; }
			public SharedTypes.ItemForCredits2 creditsInfo { get; set; }
			public ItemDesc itemDesc { get; set; }
			public MinishopForRealItemWidget shopItemWidget { get; set; }
		}
	}
}
