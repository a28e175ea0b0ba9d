/*
 * Holds shop rules and small dialogs used by the GUI: choosing a purchase count, checking whether
 * a node-shop or premium item can be bought, finding premium lots and crystal offers for items and
 * units, refreshing minishop items from the inventory, and picking price icons and money types.
 * Methods that need player data read the session from GameCore.getSession() and return a neutral
 * value when it is absent. The money check in canBuy goes through getMoneyType to the player's
 * balance for that money type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Common.Logger;

using Gui;

using Loot;

using ZENRAVIA.Server.Times;

using SharedTypes;

namespace Logic
{
	public static class ShopHelper
	{
		private static Logger _log = Logger.get( typeof( ShopHelper ) );

		private const string _realMoney = "textures/interface/common/icons/real_30x30";
		private const string _gameMoney = "textures/interface/common/icons/money_30x30";
		private const string _crystalMoney = "textures/interface/common/icons/crystal_30x30";

		private const string _realMoney_small = "textures/interface/common/icons/real_22x22";
		private const string _gameMoney_small = "textures/interface/common/icons/money_22x22";
		private const string _crystalMoney_small = "textures/interface/common/icons/crystal_22x22";

		/// <summary>
		/// Shared across the whole game. The property returns this same set, so callers add and
		/// remove ids on it directly.
		/// </summary>
		private static HashSet<uint> _SilentPurchaseList = new HashSet<uint>();

		public static HashSet<uint> SilentPurchasesList
		{
			get
			{
				return _SilentPurchaseList;
			}
		}

		public static void SelectCountDialog( ItemDesc item, uint price, uint limit, Action<bool, uint> callback )
		{
			// Creature items open the form in unit mode; every other category uses building mode.
			UnitCountForm.ObjectType objectType = ( item.category == ItemDecl.ItemCategories.Creature ) ? UnitCountForm.ObjectType.Unit : UnitCountForm.ObjectType.Building;
			UnitCountForm selectCountForm = UnitCountForm.Show();
			selectCountForm.setBuyData( item.uid, objectType, limit, 1, price, UnitCountForm.BuyType.Money );
			// The callback runs on each Deactivate event of the form with its OK flag and first
			// count, and GotoManager is told after the callback.
			selectCountForm.Listener = delegate( Form form, FormEvent formEvent, System.Object eventParam )
			{
				if( formEvent == FormEvent.Deactivate )
				{
					callback( selectCountForm.isOk, selectCountForm.count1 );

					Goto.GotoManager.instance.onCloseSelectCountDialog( selectCountForm.isOk );
				}
			};

			// GotoManager is notified only after the listener is attached.
			Goto.GotoManager.instance.onShowSelectCountDialog( selectCountForm );
		}

		/// <summary>
		/// True only for a discount with a non-zero percent that still has units left or has not
		/// reached its end time. Example: remainingCount 0 and an endTime an hour ago gives false.
		/// </summary>
		public static bool haveDiscount( ItemForCredits2 premiumShopItem )
		{
			if( premiumShopItem.discount == null || premiumShopItem.discount.percent == 0 )
				return false;

			return premiumShopItem.discount.remainingCount != 0 || premiumShopItem.discount.endTime > TimeManager.getUnixTime();
		}

		public static bool canBuy( uint globalNodeId, ItemDesc itemDesc, NodeShopItemDescription nodeShopItem, ItemForCredits2 premiumShopItem, bool checkMoney = true )
		{
			bool result = false;

			if( itemDesc == null ) 
				return result;

			// Exactly one of nodeShopItem and premiumShopItem must be given; both or neither
			// returns false.
			if( ( nodeShopItem == null && premiumShopItem == null ) || ( nodeShopItem != null && premiumShopItem != null ) )
				return result;

			LogicSession session = GameCore.getSession();
			if (session == null)
				return result;

			bool isDiscountAvaliable = true;
			bool isUnitCountAvaliable = true;
			bool isMoneyRequired = true;

			if( nodeShopItem != null )
			{
				// A node-shop item needs a real node id that matches the id computed for the
				// current location and node.
				if( globalNodeId == uint.MaxValue || Location.instance == null || Location.instance.currentNode == null )
					return false;

				// Check current nodes compatible
				uint itemGlobalNodeId = PlayerPersistentData.getGlobalNodeId( Location.instance.uid, Location.instance.currentNode.uid );
				if( itemGlobalNodeId != globalNodeId  )
					return false;

				// Check unit count
				isUnitCountAvaliable = nodeShopItem.isInfinite || (nodeShopItem.actualCount != 0);

				// Get price type ( gold - true, credits - false )
				isMoneyRequired = nodeShopItem.actualPrice.isGold;		
			} 
			else if( premiumShopItem != null ) 
			{
				// Premium items are accepted only with globalNodeId equal to uint.MaxValue, the
				// value node-shop items reject.
				if( globalNodeId != uint.MaxValue )
					return false;

				// Check unit count
				isUnitCountAvaliable = premiumShopItem.discount == null ? true : ( premiumShopItem.discount.remainingCount != 0 );

				isMoneyRequired = premiumShopItem.credits;
				// An endTime of zero or less means the discount has no end. Node-shop items skip
				// this check and stay discount-available.
				isDiscountAvaliable = premiumShopItem.discount == null ? true : ( premiumShopItem.discount.endTime <= 0 || premiumShopItem.discount.endTime > TimeManager.getUnixTime() );
			}

			result = isUnitCountAvaliable && isDiscountAvaliable;

			if( checkMoney )
			{
				// The price is the node item's money price or the premium item's actual price;
				// with checkMoney false the balance is not checked at all.
				UInt64 price = 0;
				if( nodeShopItem != null )
					price = nodeShopItem.actualPrice.moneyPrice;
				else if( premiumShopItem != null )
					price = (UInt64)premiumShopItem.actualPrice;

				// Check avaliable money
				result &= _hasEnoughMoney( price, isMoneyRequired );
			}

			return result;
		}

		public static ItemForCredits2 getPremiumShopItemForLotId(string lotId)
		{
			var session = GameCore.getSession();
			// Returns an empty ItemForCredits2, not null, when the session or its shop data is
			// missing. The lot lookup also takes the player's level and last payment time.
			if (session == null || session.playerData == null || session.playerData.itemsForCredits == null)
				return new ItemForCredits2();

			return session.playerData.itemsForCredits.getLotData(lotId, session.playerData.description.level, session.playerData.description.payLastUnixTime);

		}

		public static ItemForCredits2 getPremiumShopItem(uint itemId)
		{
			var session = GameCore.getSession();
			if (session == null || session.playerData == null || session.playerData.itemsForCredits == null)
				return new ItemForCredits2();
			
			return session.playerData.itemsForCredits.getLotDataByItemId(itemId, session.playerData.description.level, session.playerData.description.payLastUnixTime);
		}

		public static CrystalForReal getCrystalInfoByItemId( uint itemId )
		{
			var session = GameCore.getSession();
			// crystalForReal is searched before crystalForRedBrilliant, so an item id in both
			// returns the crystalForReal entry. Null comes back when nothing matches.
			if (session != null && session.playerData.itemsForCredits != null)
			{
				foreach ( var cfr in session.playerData.itemsForCredits.crystalForReal )
				{
					if ( cfr.itemId == itemId )
						return cfr;
				}
				
				return session.playerData.itemsForCredits.crystalForRedBrilliant.FirstOrDefault(cfr=>cfr.itemId==itemId);
			}
			return null;			
		}

		public static ItemForCredits2 getPremiumShopItemFromUnit( uint unitId )
		{
			var session = GameCore.getSession();
			if ( session != null && session.itemsCollection != null )
			{
				// Finds the first item default whose contents include a Unit entry with this uid,
				// then returns that item's premium lot. Returns null, not an empty lot, when no
				// such item or no session is found.
				ItemDesc desc = session.itemsCollection.itemDefaults.Find( x =>
				{
					if ( x.itemContents != null )
					{
						if ( x.itemContents.Count > 0 )
						{
							foreach ( var check in x.itemContents )
							{
								if ( check.type == ItemDecl.ContentType.Unit )
								{
									if ( check.uid == unitId )
									{
										return true;
									}
								}
							}
						}
					}

					return false;
				} );

				if ( desc != null )
				{
					return getPremiumShopItem( desc.uid );
				}
			}

			return null;
		}

		private static bool _hasEnoughMoney( UInt64 price, bool isGold )
		{
			var session = GameCore.getSession();
			if( session == null )
				return false;

			long moneys = session.playerData.description.GetMoney( getMoneyType( isGold ) );

			// A zero or negative balance always fails, even for a price of 0, and the positive
			// check keeps the cast to UInt64 from turning a negative balance into a huge number.
			// Example: balance 50 and price 50 passes; balance 0 and price 0 fails.
			return moneys > 0 && (UInt64)moneys >= price;
		}

		public static void tryUseItem( Gui.MinishopForRealItemWidget.IShopItemDesc item )
		{
			if( item == null ) 
				return;

			// call "use item" method
			var session = GameCore.getSession();
			if( session != null && session.serverLocation != null )
			{
				// Sends the item's base id to the server location; nothing happens without a
				// session or server location.
				session.serverLocation.useInventoryItem( item.itemDesc.baseItemId );
			}
		}

		public static void onItemsForCreditsUpdated<T>(Gui.MinishopForRealWidget.IMinishopForRealFormGeneric<T> minishopForm) where T:Gui.MinishopForRealItemWidget.IShopItemDesc
		{
			// update shop items count
			LogicSession session = GameCore.getSession();
			if( session != null && session.playerData != null && session.playerData.description != null && session.playerData.description.inventory != null )
			{
				var inventory = session.playerData.description.inventory;
				foreach( T shopItem in minishopForm.minishopItems )
				{
					// Counts are summed over every inventory entry with the same base id and a
					// positive count. Entries of 3 and 2 give itemsCount 5 and isHaveItem true.
					var itemList = inventory.items.FindAll( (iid) => { return iid.itemId == shopItem.itemDesc.baseItemId && iid.count > 0; } );
					shopItem.isHaveItem = itemList != null && (itemList.Count > 0);
                    shopItem.itemsCount = 0;
					if(shopItem.isHaveItem)
					{
						foreach (var item in itemList)
						{
							shopItem.itemsCount += item.count;
						}
					}

					// creditsInfo is set to null when the player's shop data is missing or empty.
					if(session.playerData.itemsForCredits != null && !session.playerData.itemsForCredits.isEmpty())
						shopItem.creditsInfo = session.playerData.itemsForCredits.getLotDataByItemId(shopItem.itemDesc.baseItemId, session.playerData.description.level, session.playerData.description.payLastUnixTime);
					else
						shopItem.creditsInfo = null;

					if(shopItem.shopItemWidget != null)
						shopItem.shopItemWidget.updateShopSlot();

				}
			}
		}

		public static uint getMaxLevelLimit( ItemForCredits shopItem )
		{
			if( shopItem == null )
				return 0;

			// Returns the larger of the item's own minimum level and the first matching category's
			// minimum. Example: item 5 with category 10 gives 10.
			uint maxLevel = (uint)shopItem.minLevel;

			foreach( var category in GameCore.getSession().playerData.itemsForCredits.categories.categories )
			{
				if( category.category == shopItem.category )
				{
					maxLevel = Math.Max( maxLevel, category.minLevel );
					break;
				}
			}

			return maxLevel;
		}

		public static string getPriceIconId( bool isReal )
		{
			return getPriceIconId( isReal, false );
		}

		public static string getPriceIconId( bool isReal, bool needSmall )
		{
			// Only real-money prices in a Crystal session get the crystal icon; every other case
			// gets the game money icon.
			if( isReal )
			{
				LogicSession session = GameCore.getSession();
				if( session != null )
				{
					switch( session.moneyType )
					{
					case MoneyType.Crystal:
						{
							return needSmall ? _crystalMoney_small : _crystalMoney;
						}
					}
				}
			}

			return needSmall ? _gameMoney_small : _gameMoney;
		}

		public static MoneyType getMoneyType( bool isGold )
		{
			// Gold prices use the session's money type, which may be Crystal. Non-gold prices and
			// a missing session give MoneyType.Money.
			if( isGold )
			{
				LogicSession session = GameCore.getSession();
				if( session != null )
				{
					return session.moneyType;
				}
			}

			return MoneyType.Money;
		}
	}
}
