using Common.Logger;

namespace Loot
{
    /// <summary>
    /// Даёт описания предметов по id предметов игрока (инвентарь, награды, магазин) из шаблонов ItemsCollection.
    /// </summary>
    public class ItemConstuctor
    {
        private static readonly Logger _log = Logger.get(typeof(ItemConstuctor));

        private readonly ItemsCollection _collection;

        public ItemConstuctor(ItemsCollection collection)
        {
            _collection = collection;
        }

        /// <summary>
        /// Шаблон, на котором основан предмет: шаблон с id baseItemId предмета (у обычного предмета - он сам).
        /// null, если предмета нет.
        /// </summary>
        public ItemDesc getBaseItemDesc(uint itemId)
        {
            if (_collection == null)
            {
                _log.Error("ItemConstuctor.getBaseItemDesc(): no items collection");
                return null;
            }
            ItemDesc desc = _collection.getItemDefaults(itemId);
            if (desc != null && desc.baseItemId != desc.uid && desc.baseItemId != uint.MaxValue)
            {
                ItemDesc baseDesc;
                if (_collection.dictItemDefaults.TryGetValue(desc.baseItemId, out baseDesc))
                {
                    return baseDesc;
                }
            }
            return desc;
        }
    }
}
