/*
 * One minishop slot: a complex button whose inner content widget shows the item. A click buys or
 * uses the item through the owner, and hovering shows a tooltip. Setting shopItemDesc, or the
 * session's updatingGuiState event, runs updateShopSlot. updateShopSlot picks the button image,
 * sets whether the button is enabled and pushes the state into the content widget. The event is
 * subscribed on attach and unsubscribed in OnRelease. IShopItemDesc is the contract a shop item
 * must supply.
 */
using System;
using UnityEngine;
using Graphics;

using Gui;


namespace Gui
{
	
		public sealed class MinishopForRealItemWidget : CustomWidget, IToolTipOwner
		{
		
		public const string TypeName = "minishopForRealItemWidget";
		private const string _template_Tooltip = "MS_TooltipText";
		private const string _template_LockedTooltip = "PS_ItemUnavaliableTooltip";

		/*
		 * Widgets
		 */
		[BindWidget("buyItemButton")] private ButtonComplexWidget _buyItemButton;
		
		public MinishopForRealWidget owner;
		
		private bool mItemLocked = false;
		private bool isHaveItem = false;
		
		private IShopItemDesc _shopItemDesc;
		
		public MinishopForRealItemWidget()
		{
			if(this.GetType() == typeof(MinishopForRealItemWidget))
				Reset();
		}
		
		public IShopItemDesc shopItemDesc
		{
			get{return _shopItemDesc;}
			set
			{
				_shopItemDesc = value;
				updateShopSlot();
			}
		}
		
		public override void OnAddedToParent()
		{
			base.OnAddedToParent();
			_buyItemButton.Listener += OnButtonEvent;
			Logic.LogicSession _session = GameCore.getSession();
			if (_session!=null)
			_session.updatingGuiState += updateShopSlot;
		}
		
		public override void OnRelease()
		{
			Logic.LogicSession _session = GameCore.getSession();
			if (_session!=null)
			_session.updatingGuiState -= updateShopSlot;
			base.OnRelease();
		}
		
		
		public void updateShopSlot()
		{
			Logic.LogicSession _session = GameCore.getSession();
			if (shopItemDesc != null)
			{
				// With a null descriptor, isHaveItem and mItemLocked keep their previous values.
				isHaveItem = shopItemDesc.isHaveItem;
				if (shopItemDesc.creditsInfo != null)
				{
					mItemLocked = false;
				}
			}
			
			_buyItemButton.ImageId = isHaveItem ? "textures/interface/shop/bg_item_big_have_btn" : "textures/interface/shop/bg_item_big_btn";
			// The button image is split into a grid of 4 columns and 1 row.
			_buyItemButton.Image.Cols = 4;
			_buyItemButton.Image.Rows = 1;
			// An owned item stays clickable so it can be used. Otherwise the item must be unlocked
			// and no trade operation may be pending.
			_buyItemButton.Enabled = (isHaveItem || (!mItemLocked && !_session.waitingForTradeOperationResult));
			if(getContentWidget()!=null)
				getContentWidget().updateShopSlot(shopItemDesc,isHaveItem,mItemLocked);
		}

		public override string GetTypeName()
		{
			return TypeName;
		}
		
		public void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			if (theEvent == ButtonEvent.Click)
			{
				// A click on an unowned item asks the owner to buy it, and on an owned one to use
				// it. Without an owner a click does nothing.
				if( !isHaveItem )
				{
					if (owner != null) owner.onBuyItemClick(this);
				}
				else
				{
					if (owner != null) owner.onUseItemClick(this);
				}
			}
			else if (theEvent == ButtonEvent.MouseEnter)
			{
				// A locked item that is not owned gets the unavailable tooltip; everything else
				// gets the normal item tooltip.
				if (mItemLocked && !isHaveItem)
				{
					_showTooltip(_template_LockedTooltip);
				}else
				{
					_showTooltip(_template_Tooltip);
				}
			}
			else if (theEvent == ButtonEvent.MouseLeave)
			{ if(_mIsMouseOverTooltipOwner) _hideTooltip(); }
		}
		
		private void _hideTooltip()
		{
			_mIsMouseOverTooltipOwner = false;
			Gui.ToolTip.Hide(mToolTipName);
		}
	
		private void _showTooltip(string template)
		{
			// This guard stops repeated MouseEnter events from showing the tooltip again.
			// _hideTooltip clears it on MouseLeave.
			if( _mIsMouseOverTooltipOwner )	{ return; }
			_mIsMouseOverTooltipOwner = true;
			
			// Tooltip placeholders are filled from the current descriptor through _OnContextParam.
			mToolTip.Context = _OnContextParam;
			mToolTip.TextId = template;
			ToolTipForm td = Gui.ToolTip.Show(this, mToolTipName, ToolTipDelay);
			td.HorzAlign = Graphics.HorzAlign.center;
			td.Invalidate();
		}

		private void _OnContextParam(string theName,ref string theValue,ref bool theResult)
		{
			if(shopItemDesc!=null)
			Common.ItemTooltipHelper.OnContextParam(shopItemDesc.itemDesc,null,shopItemDesc.creditsInfo,null,theName,ref theValue,ref theResult);
		}
		
		#region ToolTip
		public bool 			IsMouseOver { get { return _mIsMouseOverTooltipOwner; } }
		public ToolTipData		ToolTip { get { return mToolTip; } }

		ToolTipData mToolTip = new ToolTipData();
		string mToolTipName = string.Empty;
		public String 			ToolTipName { get { return mToolTipName; } set { mToolTipName = value; } }
		float mToolTipDelay = 0.3f;
		public float			ToolTipDelay { get { return mToolTipDelay; } set { mToolTipDelay = value; } }
		#endregion ToolTip
		
		// Methods
		public MinishopForRealItemContentWidget getContentWidget()
		{
			// Returns null when the button is unbound or its inner widget is a different type.
			if(_buyItemButton != null)
				return _buyItemButton.internalWidget as MinishopForRealItemContentWidget;
			else return null;
		}
		
		bool _mIsMouseOverTooltipOwner = false;
		
		/// <summary>
		/// Describes an item for the slot: display texts and icon, owned state and count, credit
		/// price, item data and a back reference to the slot widget.
		/// </summary>
		public interface IShopItemDesc
		{
			ulong itemsCount{get;set;}
			string buyItemBtnTooltip{get;}
			string useItemBtnTooltip{get;}
			string itemNameText{get;}
			string itemEffectDescText{get;}
			string itemCountText{get;}
			string itemDescIcon{get;}
			bool isHaveItem{get;set;}
			SharedTypes.ItemForCredits2 creditsInfo{get;set;}
			Loot.ItemDesc itemDesc{get;set;}
			MinishopForRealItemWidget shopItemWidget{get;set;}
		}
	}
	
	
}
