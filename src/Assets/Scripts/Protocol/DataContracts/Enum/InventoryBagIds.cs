/*
 * Container id bounds; IB_MANDATORY_LAST and IB_BAG_FIRST share 3, and equipment spans 14 to 114.
 */
namespace Protocol
{
	internal enum InventoryBagIds
	{
		IB_MANDATORY_FIRST = 0,
		
		IB_QUEST = 0,
		
		IB_BAGS = 1,
		IB_BELT = 2,
		
		IB_MANDATORY_LAST = 3,
		
						
		IB_BAG_FIRST = 3,
		IB_BAG_LAST = 13,
		
		IB_EQUIP_FIRST = 14,
		IB_EQUIP_LAST = 114
	}
}
