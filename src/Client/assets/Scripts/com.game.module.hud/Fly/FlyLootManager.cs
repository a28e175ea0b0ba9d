namespace HelperData
{
    /// <summary>
    /// The data that the arena's flying loot (ArenaFlyLootWidget) shows for an item dropped in a battle: the item's
    /// icon and the text id of its name, from the item's static description.
    /// </summary>
    public static class FlyLootManager
    {
        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(FlyLootManager));

        /// <summary>The folder of the item icons among the images ("textures/" + ItemDesc.icon without its extension).</summary>
        public const string IconFolder = "textures/";

        /// <summary>
        /// The icon image id and the name text id of the item. An item that the session does not know gets no icon
        /// and the default name id ("item_system_&lt;id&gt;_name").
        /// </summary>
        public static void getLootItemData(uint itemId, out string iconId, out string textId)
        {
            iconId = string.Empty;
            textId = Loot.ItemDesc.getDefaultNameId(itemId);

            Logic.LogicSession session = GameCore.getSession();
            Loot.ItemDesc itemDesc = session == null || session.itemsCollection == null ? null : session.itemsCollection.getItemDefaults(itemId);
            if (itemDesc == null)
            {
                _log.Warn("getLootItemData: unknown item {0}", itemId);
                return;
            }

            if (!string.IsNullOrEmpty(itemDesc.name))
            {
                textId = itemDesc.name;
            }
            if (!string.IsNullOrEmpty(itemDesc.icon))
            {
                int extensionPos = itemDesc.icon.LastIndexOf('.');
                iconId = IconFolder + (extensionPos > 0 ? itemDesc.icon.Substring(0, extensionPos) : itemDesc.icon);
            }
        }
    }
}
