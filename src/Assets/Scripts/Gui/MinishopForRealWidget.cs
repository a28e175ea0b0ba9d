/*
 * Builds a row of at most three shop slots inside the bound item panel and passes slot clicks on
 * to an owner form. The owner is set through setOwner and is cast to Form whenever a slot is
 * filled, so it must be set first and must be a Form. Each slot widget and its item description
 * point at each other. Buy clicks are passed on only for items not yet owned, and use clicks only
 * for owned ones. The OK and close buttons both ask the owner to close.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Common;

namespace Gui
{
	public sealed class MinishopForRealWidget : CustomWidget
	{
		public interface IMinishopForRealForm
		{
			void closeForm();
			void onBuyItemClick(MinishopForRealItemWidget sender);
			void onUseItemClick(MinishopForRealItemWidget sender);
		}

		public interface IMinishopForRealFormGeneric<T> where T : MinishopForRealItemWidget.IShopItemDesc
		{
			List<T> minishopItems { get; set; }
		}

		private const int				_maxItemCount = 3;
		private const int				_itemsGap = 8;
		static Common.Logger.Logger		_log = Common.Logger.Logger.get(typeof(MinishopForRealItemWidget));
		
		public const string 			TypeName = "minishopForRealWidget";
		
		/// <summary>
		/// Left and top offsets of the first slot, computed from the first slot added and kept
		/// across ClearItems; zero means not yet computed.
		/// </summary>
		private int						_startItemsShiftX;
		private int						_startItemsShiftY;
	
		private List<MinishopForRealItemWidget> _minishopItems = new List<MinishopForRealItemWidget>();
		
		[BindWidget("globalCloseBtn")]	private ButtonWidget _btnClose;
		[BindWidget("btnOk")]			public ButtonWidget btnOk { get; private set; }
		[BindWidget("minishopItemWidget")] private PanelWidget _itemPanel;
		
		
		
		
		private IMinishopForRealForm				_owner;
		//-------------------
		public MinishopForRealWidget()
		{
			if (GetType() == typeof(MinishopForRealWidget))
			{
				Reset();
			}
		}
		
		//-------------------
		public int minishopItemSlots
		{
			get{	return _minishopItems.Count;}
		}
		//-------------------
		public override string GetTypeName()
		{
			return TypeName;
		}
		
		public void setOwner(IMinishopForRealForm owner)
		{
			_owner = owner;
		}
		
		/// <summary>
		/// Adds a new slot only while fewer than _maxItemCount exist and ignores further calls.
		/// Slots are laid out in one row, left to right, in the order they are added.
		/// </summary>
		public void assignItemToShopSlot(MinishopForRealItemWidget.IShopItemDesc shopItemDesc)
		{
			if(_minishopItems.Count < _maxItemCount)
			{
				MinishopForRealItemWidget minishopItem = new MinishopForRealItemWidget();
				if (minishopItem != null)
				{
					_itemPanel.AddChild(minishopItem);
					minishopItem.owner = this;
					minishopItem.shopItemDesc = shopItemDesc;
					shopItemDesc.shopItemWidget = minishopItem;
					minishopItem.ToolTipName = ((Form)_owner).ToolTipName;
					
					if(_startItemsShiftX == 0)
					{
						// Centres a row of three slots with two gaps: a 400-wide panel with
						// 100-wide items gives (400 - 300 - 16) / 2 = 42.
						_startItemsShiftX = (_itemPanel.Width - minishopItem.Width * _maxItemCount - _itemsGap * 2)/2;
					}
					
					if(_startItemsShiftY == 0)
					{
						_startItemsShiftY = (_itemPanel.Height - minishopItem.Height)/2;
					}
					
					// The nth slot, counting from zero, goes at shift + n * (width + gap); with
					// the numbers above the slots land at X = 42, 150 and 258.
					minishopItem.Position = new Geom2d.Vector(_startItemsShiftX + (minishopItem.Width + _itemsGap)*_minishopItems.Count, _startItemsShiftY);
					_minishopItems.Add(minishopItem);
				}
			}
		}

		/// <summary>
		/// Rebinds the existing first slot to a new description instead of creating a widget, so
		/// its position is kept; on an empty shop it only logs an error.
		/// </summary>
		public void replaceFirstItemShopSlot(MinishopForRealItemWidget.IShopItemDesc shopItemDesc)
		{
			if (_minishopItems.Count > 0)
			{
				MinishopForRealItemWidget minishopItem = _minishopItems[0];
				minishopItem.shopItemDesc = shopItemDesc;
				shopItemDesc.shopItemWidget = minishopItem;
				minishopItem.ToolTipName = ((Form)_owner).ToolTipName;
			}
			else
			{
				_log.Error("Can't replace item in first minishop slot - minishop is empty.");
			}
		}
		
		/// <summary>
		/// Passed to the owner only when an owner is set and the slot's item is not yet owned, so
		/// an owned item never starts a purchase.
		/// </summary>
		public void onBuyItemClick(MinishopForRealItemWidget sender)
		{
			if (_owner != null)
			{
                if (sender != null && sender.shopItemDesc != null && !sender.shopItemDesc.isHaveItem)
				{
					_owner.onBuyItemClick(sender);
				}
			}
		}
		
		public void onUseItemClick(MinishopForRealItemWidget sender)
		{
			if (_owner != null && sender != null && sender.shopItemDesc != null && sender.shopItemDesc.isHaveItem)
			{
				_owner.onUseItemClick(sender);
			}
		}
		
		public override void OnAddedToParent()
		{
			base.OnAddedToParent();
			
			_btnClose.Listener += OnButtonEvent;
			btnOk.Listener += OnButtonEvent;
		}

		//-------------------
		public void OnButtonEvent(
			ButtonWidget		theButton,
			ButtonEvent			theEvent,
			object				theParam)
		{
			switch(theEvent)
			{
				case ButtonEvent.Click:
				{
					// OK and close behave the same: each asks the owner to close the form, and
					// nothing happens without an owner.
					if( theButton == btnOk || theButton == _btnClose )
					{
						if(_owner != null)
							_owner.closeForm();
					}
				
					break;
				}
			}
		}
		
		/// <summary>
		/// Removes every slot widget from the panel and empties the list, so minishopItemSlots
		/// drops to zero and new slots start again at the first position; the computed offsets
		/// stay.
		/// </summary>
		internal void ClearItems()
		{
			_itemPanel.RemoveAllChilds();
			_minishopItems.Clear();
		}
	}
}
