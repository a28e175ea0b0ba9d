/*
 * Holds the item collection data file names, the event group name, an invalid template id of -1
 * and the result kinds for item creation.
 */
namespace ItemsCollections
{
	public static class ItemCollectionConsts
	{
		public const string STR_ITEM_COLLECTION_TEMPLATES_FILE_NAME = "item_collection_templates.xml";
		public const string STR_ITEM_COLLECTION_GROUPS_FILE_NAME = "item_collection_groups.xml";

		public 	const string EVENT_GROUP = "event";
		public 	const int ITEM_COLLECTION_TEMPLATE_INVALID_ID = -1;
		
		public enum CreateItemResult
		{
			Error,
			Normal,
			Special
		}
	}
}
