/*
 * One purchasable row of the crystal mini shop, made of an icon, a name, a price and a buy button.
 * The itemId setter stores the id and shows the item's description text if a session and the item
 * exist. The Price setter writes preformatted text. On a buy click, CrystalMinishopForm is asked
 * whether purchases are allowed; the stored id is then bought, or an alert explains that purchases
 * are disabled.
 */
using System;

namespace Gui
{
	public class CrystalMiniShopRowWidget : CustomWidget
	{
		public new const String TypeName = "CrystalMiniShopRow";

		[BindWidget("Icon")]
		protected ImageWidget mIcon;

		[BindWidget("Name")]
		protected RichTextWidget mItemName;

		[BindWidget("Price")]
		protected RichTextWidget mPrice;

		[BindWidget("Buy")]
		protected ButtonWidget mBuy;

		protected UInt32 mItemId;

        public CrystalMiniShopRowWidget()
        {
            if (GetType() == typeof(CrystalMiniShopRowWidget))
				Reset();
        }

		public override String GetTypeName()
		{
			return TypeName;
		}

		public override void OnAddedToParent()
		{
			base.OnAddedToParent();
			mBuy.Listener += OnButtonEvent;
		}

		public void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			switch (theEvent)
			{
				case ButtonEvent.Click:
					if (theButton == mBuy)
					{
						if (CrystalMinishopForm.canPurchase())
							CrystalMinishopForm.purchase(mItemId);
						else
							CrystalMinishopForm.alertPurchasesDisabled();
					}
					break;
			}
		}

		public UInt32 itemId
		{
			set
			{
				// The id is stored before the session check, so a buy click still uses it even if
				// the name could not be shown.
				mItemId = value;
				Logic.LogicSession session = GameCore.getSession();
				if (session != null)
				{
					Loot.ItemDesc itemDesc = session.itemsCollection.getItemDefaults(mItemId);
					if (itemDesc != null && mItemName != null)
					{
						mItemName.Format(itemDesc.textDescription);
					}
				}
			}
		}

		public String Price
		{
			set
			{
				// The price binding is optional in the layout, so a missing price label is simply
				// skipped.
				if (mPrice == null)
					return;
				mPrice.Format(value);
			}
		}
	}
}
