/*
 * Shows one lottery box prize: an item icon, the item name and, for counts above 1, a count badge.
 * setItem resolves the id through the session's item collection and then sets the image and name.
 * _setItemImage always hides the item animation.
 */
using System;
using DataStructs;
using Loot;
using SharedTypes;
using UnityEngine;
using Common;
using RPG;
using Logic;

namespace Gui
{
	public class LotteryBoxItemWidget : CustomWidget
	{
		private static readonly Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(LotteryBoxItemWidget));
		public const String TypeName = "lotteryBoxItem";
		
		[BindWidget("itemAnimation")] protected AnimationWidget _itemAnimation;
		[BindWidget("itemImage")] protected ImageWidget _itemImage;
		[BindWidget("itemNameText")] protected RichTextWidget _itemNameText;
		[BindWidget("itemCountText")] protected RichTextWidget _itemCountText;
		[BindWidget("itemImageCount")] protected Widget _itemImageCount;

		protected ItemDesc _itemDesc;

		public bool isHasItem
		{
			get
			{
				return null != _itemDesc;
			}
		}

		public LotteryBoxItemWidget()
			:base()
		{
			if (this.GetType() == typeof(LotteryBoxItemWidget))
			{
				this.Reset();
			}
		}

		public override String GetTypeName()
		{
			return TypeName;
		}

		/// <summary>
		/// A count of 1 or less leaves the count badge as it was. UInt32.MaxValue clears the item,
		/// which hides the image. The name text changes only when an item is found; otherwise it
		/// keeps its previous text.
		/// </summary>
		public void setItem(UInt32 itemId, int count)
		{
			_log.Debug("LotteryBoxItemWidget.setItem(): itemId={0}; count={1}", itemId, count);
			
			if (count > 1)
			{
				_itemCountText.Format(count);
				_itemImageCount.Visible = true;
			}
	
			if (itemId != UInt32.MaxValue)
			{
				_itemDesc = GameCore.getSession().itemsCollection.getItemDefaults(itemId);
			}
			else
			{
				_itemDesc = null;
			}
			
			_setItemImage();
	
			if (isHasItem && _itemNameText != null && _itemDesc != null)
			{
				_itemNameText.Visible = isHasItem;
				_itemNameText.Format(_itemDesc.name);
			}
		}

		protected void _setItemImage()
		{
			if (_itemImage != null)
			{
				if (_itemDesc != null)
				{
					_itemImage.Visible = true;
					// The extension after the last '.' is stripped only when that dot is past the
					// first character. So "gem.big.png" becomes "textures/gem.big", while an icon
					// with no dot, or one like ".png", is used whole.
					int extensionPos = _itemDesc.icon.LastIndexOf('.');
					string imageId = "textures/" + (extensionPos > 0 ? _itemDesc.icon.Substring(0, extensionPos) : _itemDesc.icon);
					_itemImage.ImageId = imageId;
				}
				else
				{
					_itemImage.Visible = false;
				}
			}
			_itemAnimation.Visible = false;
		}
	}
}
