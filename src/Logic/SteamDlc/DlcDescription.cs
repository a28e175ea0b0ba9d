/*
 * Reads one DLC entry from its storage folder. Deserialize takes the name from a name value or
 * else from the folder's own name, and fails only when that is empty. It derives default text ids
 * from the name and rebuilds the item list from each subfolder of items. DlcContainer relies on
 * the false result to skip nameless entries.
 */
using System;
using System.Collections.Generic;
using Storage;

namespace SteamDlc
{
    /// <summary>
    /// Дополнение Steam (DLC) из rpg_params.xml/steam_dlc: имя (так его называет сервер при активации),
    /// id приложения Steam, тексты и картинка для формы SteamDlcForm, предметы, которые получает герой.
    /// </summary>
    public class DlcDescription
    {
        /// <summary>Предмет дополнения и его количество.</summary>
        public class Item
        {
            public uint itemId = uint.MaxValue;
            public uint count = 1;
        }

        private const string AD_NAME = "name";
        private const string AD_APP_ID = "appId";
        private const string AD_TITLE = "title";
        private const string AD_TEXT = "text";
        private const string AD_IMAGE = "image";
        private const string AD_ITEMS = "items";
        private const string AD_ITEM_ID = "itemId";
        private const string AD_COUNT = "count";

        public string name = string.Empty;
        public uint appId;
        /// <summary>Id текстов заголовка и описания (по умолчанию steam_dlc_{name}_title/_text).</summary>
        public string titleId = string.Empty;
        public string textId = string.Empty;
        public string image = string.Empty;
        public readonly List<Item> items = new List<Item>();

        public bool Deserialize(CStorageFolder node)
        {
            // Example: a folder named pack1 with no name value gets the name pack1, titleId
            // steam_dlc_pack1_title and textId steam_dlc_pack1_text.
            name = node.GetItemAsString(AD_NAME, node.Name);
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            // No default is passed here, so a missing appId takes whatever GetItemAsUInt returns
            // by default.
            appId = node.GetItemAsUInt(AD_APP_ID);
            titleId = node.GetItemAsString(AD_TITLE, "steam_dlc_" + name + "_title");
            textId = node.GetItemAsString(AD_TEXT, "steam_dlc_" + name + "_text");
            image = node.GetItemAsString(AD_IMAGE);

            // Clearing first means a repeated Deserialize call replaces the list instead of
            // appending to it.
            items.Clear();
            CStorageFolder itemsFolder = node.GetFolder(AD_ITEMS);
            if (itemsFolder != null)
            {
                foreach (CStorageItem storageItem in itemsFolder.Items)
                {
                    // Non-folder values inside items are skipped.
                    CStorageFolder itemNode = storageItem as CStorageFolder;
                    if (itemNode == null)
                    {
                        continue;
                    }
                    // A missing itemId gives uint.MaxValue and a missing count gives 1, the same
                    // as the Item field defaults.
                    items.Add(new Item
                    {
                        itemId = itemNode.GetItemAsUInt(AD_ITEM_ID, uint.MaxValue),
                        count = itemNode.GetItemAsUInt(AD_COUNT, 1)
                    });
                }
            }
            return true;
        }
    }
}
