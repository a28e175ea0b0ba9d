/*
 * Holds one FeatureItem per FeatureBuyType. The table is rebuilt from a storage folder in which
 * each child folder describes one paid feature. Lookups by type return the item, or null when the
 * type is absent.
 */
using System.Collections.Generic;
using Common.Logger;
using Storage;

namespace Logic
{
    /// <summary>
    /// Таблица feature_shop_items: по папке на платную возможность (type - FeatureBuyType, itemId - предмет магазина).
    /// </summary>
    public class FeatureItemsContainer
    {
        private static readonly Logger _log = Logger.get(typeof(FeatureItemsContainer));

        /// <summary>
        /// Keyed by the type each item reads from its own folder, so a later folder with the same
        /// type replaces an earlier one.
        /// </summary>
        private readonly Dictionary<FeatureBuyType, FeatureItem> _items = new Dictionary<FeatureBuyType, FeatureItem>();

        public FeatureItemsContainer()
        {
        }

        public void Deserialize(CStorageFolder from)
        {
            // The table is cleared first, so a null source or a source with no valid child folders
            // leaves it empty instead of keeping old entries.
            _items.Clear();
            if (from == null)
            {
                return;
            }
            foreach (CStorageItem item in from.Items)
            {
                CStorageFolder folder = item as CStorageFolder;
                // Children that are not folders are skipped without logging; only folders that
                // fail to parse are logged.
                if (folder == null)
                {
                    continue;
                }
                FeatureItem feature = new FeatureItem();
                if (!feature.deserialize(folder))
                {
                    _log.Error("FeatureItemsContainer: bad feature item '{0}'", folder.Name);
                    continue;
                }
                _items[feature.type] = feature;
            }
        }

        /// <summary>Предмет возможности; null, если её нет в таблице.</summary>
        public FeatureItem getFeature(FeatureBuyType type)
        {
            FeatureItem item;
            return _items.TryGetValue(type, out item) ? item : null;
        }
    }
}
