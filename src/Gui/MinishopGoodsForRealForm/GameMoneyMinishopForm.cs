/*
 * Minishop form that lists game-money items: the constructor installs _findMoney as the item
 * filter used by the base MinishopGoodsForRealForm. A static _form field tracks the open instance;
 * the show overloads activate it and set an exit action or a close callback. OnDeactivate reports
 * an unsuccessful trade result to the session, calls the close callback and clears _form.
 * GameMoneyShopItem describes one item for the item widget, building its name, effect and count
 * texts through TextManager.
 */
using System;
using Common;
using DataStructs;
using Loot;
using Logic;
using SharedTypes;

namespace Gui
{
	public sealed class GameMoneyMinishopForm : MinishopGoodsForRealForm
	{
		public const string TypeName = "GameMoneyMinishopForm";

		public GameMoneyMinishopForm()
		{
			onFindItems = _findMoney;
			Reset();
		}
		
		public static GameMoneyMinishopForm show(Logic.IMinishopAction actionOnExit)
		{
			// This overload always activates the form and replaces the tracked instance.
			_form = Manager.Singleton.ActivateForm(TypeName) as GameMoneyMinishopForm;
			if (_form != null)
			{
				_form.actionOnExit = actionOnExit;
			}
			
			return _form;
		}
		
		public static GameMoneyMinishopForm show(System.Action onClose)
		{
			// Activates only when no instance is tracked; otherwise the existing form is returned
			// and its close callback is kept.
			if (_form == null)
			{
				_form = Manager.Singleton.ActivateForm(TypeName) as GameMoneyMinishopForm;
				_form._onClose = onClose;
			}
			
			return _form;
		}
		
		public static GameMoneyMinishopForm show()
		{
			// The cast picks the Action overload, since a bare null would be ambiguous between the
			// two delegate overloads.
			return show((System.Action)null);
		}
		
		/// <summary>
		/// Only Money items pass; with findAvaliableOnly the uid must also appear in
		/// gameMoneyMiniShopList, otherwise any money item passes once player data and
		/// itemsForCredits exist.
		/// </summary>
		bool _findMoney(ItemDesc desc, bool findAvaliableOnly)
		{
			var session = GameCore.getSession();
			if (desc.category == ItemDecl.ItemCategories.Money && session != null)
			{
				if (session.playerData != null && session.playerData.itemsForCredits != null) 
				{
					if (findAvaliableOnly)
					{
						foreach( uint itemUid in session.playerData.itemsForCredits.gameMoneyMiniShopList)
						{
							if (itemUid == desc.uid)
							{
								return true;
							}
						}
					}
					else
					{
						return true;
					}
				}
			}
			
			return false;
		}
		
		public override void OnDeactivate()
		{
			base.OnDeactivate ();
			if( _session!=null )
				_session.setTradeOperationResult(false);
			
			if (_onClose != null)
				_onClose();
			
			// Clearing the instance lets the next show(Action) activate a fresh form with a new
			// callback.
			_form = null;
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		private System.Action	_onClose;
		private static GameMoneyMinishopForm	_form;
		
		public class GameMoneyShopItem: MinishopForRealItemWidget.IShopItemDesc
		{
			public GameMoneyShopItem(ItemDesc itemDesc)
			{
				this.itemDesc = itemDesc;

				TextManager tm = TextManager.Singleton;
				
				itemNameText = itemDesc.name;
				// The effect text formats "MS_ItemEffectDesc" with "MS_GoldName", resolving its
				// parameters against this item and creditsInfo.
				itemEffectDescText = tm.ParseAndFormat("MS_ItemEffectDesc", _OnContextParam, "MS_GoldName");
			}
			
			private void _OnContextParam(string theName, ref string theValue, ref bool theResult)
			{
				ItemTooltipHelper.OnContextParam(itemDesc, null, creditsInfo, null, theName, ref theValue, ref theResult);
			}
			
			public ulong itemsCount					{get; set;}
			public string buyItemBtnTooltip			
			{
				get
				{
					return string.Empty;
				}
			}
			public string useItemBtnTooltip			
			{
				get
				{
					return string.Empty;
				}
			}
			public string itemNameText				{get; set;}
			public string itemEffectDescText		{get; set;}
			public string itemCountText				
			{
				get
				{
					// A zero count yields an empty string, so no count text is shown.
					if (itemsCount > 0)
					{
						return TextManager.Singleton.ParseAndFormat("MS_ItemsCount", itemsCount);
					}
					return string.Empty;
				}
			}
			public string itemDescIcon				{	get { return itemDesc.icon; }}
			public bool isHaveItem					{get; set;}
			public SharedTypes.ItemForCredits2 creditsInfo {get; set;}
			public ItemDesc itemDesc				{get; set;}
			public MinishopForRealItemWidget shopItemWidget	{get; set;}
		}
	}
}
