using System;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>
    /// Класс содержит данные одного предмета который можно запросить у
    /// друзей игрока. 
    /// </summary>
    public class ListAskCollectionItems : Network.Core.BinSaver.IDataStruct
    {
        /// <summary>
        /// Entry order is not kept, because removals move the last entry into the freed slot.
        /// </summary>
        public System.Collections.Generic.List<ListAskCollectionItems.Data> _requestsList =
                        new System.Collections.Generic.List<ListAskCollectionItems.Data>();

        public ListAskCollectionItems() { }

        /// <summary>
        /// Проверяет есть ли запрос уже в таком листе или нет. Если нет то помещает его. 
        /// </summary>
        public bool addRequest(uint itemId, long timeUnlockNextRequest)
        {
            if (this.containsItem(itemId))
                return false;
            // Only this path keeps itemIds unique in the list.
            this.addRequestUnsafe(itemId, timeUnlockNextRequest);
            return true;
        }

        /// <summary>
        /// Adds without checking for an existing itemId. Callers must rule out duplicates
        /// themselves, or one item can appear twice.
        /// </summary>
        public void addRequestUnsafe(uint itemId, long timeUnlockNextRequest)
        {
            this._requestsList.Add(new ListAskCollectionItems.Data(itemId, timeUnlockNextRequest));
        }

        /// <summary>
        /// Функция обеспечивает наличие или отсутствие выбранного предмета в листе.
        /// !!! НЕ ОТВЕЧАЕТ ЗА СОХРАНЯЕМОСТЬ ДАННЫХ В МОНГО, ЭТО ДОЛЖЕН УЧИТЫВАТЬ ВЫЗЫВАЮЩИЙ!!!
        /// </summary>
        public void removeRequestByIndex(int index)
        {
            int count = this._requestsList.Count;
            // Out-of-range indexes, including any index on an empty list, are ignored without
            // effect.
            if (count <= 0 || index < 0 || index >= count)
                return;
            this._removeRequestByIndexUnsafe(index);
        }

        /// <summary>
        /// Функция обеспечивает наличие или отсутствие выбранного предмета в листе.
        /// !!! НЕ ОТВЕЧАЕТ ЗА СОХРАНЯЕМОСТЬ ДАННЫХ В МОНГО, ЭТО ДОЛЖЕН УЧИТЫВАТЬ ВЫЗЫВАЮЩИЙ!!!
        /// </summary>
        public void removeRequestByClientId(uint itemId)
        {
            int count = this._requestsList.Count;
            if (count <= 0)
                return;
            // Stops at the first match. The swap-remove changes the list, so the cached count
            // would no longer hold if the loop went on.
            for (int index = 0; index < count; ++index)
            {
                if (itemId == this._requestsList[index].itemId)
                {
                    this._removeRequestByIndexUnsafe(index);
                    break;
                }
            }
        }

        /// <summary>
        /// Обеспечивает чистку листа от старых запросов (С учетом того что 
        /// кулдаун установлен единый (на данный момент))  
        /// </summary>
        /// <returns>Были ли произведен чистка листа. Нужно для вызывающегоЙ стороны,
        /// чтобы можно было отключить сохранение в монго, если не было изменений в листе.</returns>
        public bool cleanup(DateTime currTime)
        {
            bool anyCleared = false;

            int count = this._requestsList.Count;

            if (count > 0)
            {
                // timeUnlockNextRequest holds a DateTime.ToBinary value. Every entry whose unlock
                // time is at or before currTime is dropped.
                anyCleared = this._requestsList.RemoveAll((it) => (currTime >= DateTime.FromBinary(it.timeUnlockNextRequest))) > 0;
            }

            return anyCleared;
        }

        /// <summary>
        /// Удаляет запись из списка входящих запросов. Вместо удаленной записи 
        /// подставляет последнюю запись из списка. (нужно уже после того как будет точно 
        /// выполнено условие проверки на входной индекс).
        /// </summary>
        private void _removeRequestByIndexUnsafe(int index)
        {
            // Swap-remove: the last entry overwrites the slot, then the tail is cut, so removal is
            // O(1) but order is lost. When index is the last slot, the entry copies onto itself
            // before removal. The index must already be checked.
            int count = this._requestsList.Count - 1;
            this._requestsList[index] = this._requestsList[count];
            this._requestsList.RemoveAt(count);
        }

        public void serialize(Network.Core.BinSaver.ISaver saver)
        {
            saver.Add(ref this._requestsList);
        }

        public bool containsItem(uint itemId)
        {
            Data item = null;
            return this.containsItem(itemId, out item);
        }
        
        public bool containsItem(uint itemId, out Data item)
        {
            // Find gives null when nothing matches, which is what the bool reports. The first
            // match wins.
            item = this._requestsList.Find((it) => itemId == it.itemId);
            return (null != item);
        }
        
        public bool hasItems()
        {
            return (this._requestsList.Count > 0);
        }


        #region AskCollectionDataStruct
        /// <summary>
        /// Структура данных содержит Uid предмета и время разблокировки следующего запроса.
        /// </summary>
        public class Data : IDataStruct
        {
            public uint     itemId;
            /// <summary>
            /// A DateTime.ToBinary value, read back with DateTime.FromBinary in cleanup.
            /// </summary>
            public long     timeUnlockNextRequest;

            public Data() { }

            public Data(uint itemId, long timeUnlockNextRequest)
            {
                this.itemId = itemId;
                this.timeUnlockNextRequest = timeUnlockNextRequest;
            }

            public void serialize(Network.Core.BinSaver.ISaver saver)
            {
                saver.Add(ref itemId);
                saver.Add(ref timeUnlockNextRequest);
            }
        }
        #endregion
    }

    /// <summary>
    /// uint.MaxValue in itemId and -1 in collectionTemplateId mark unset values.
    /// </summary>
    public class AskCollectionItemData : IDataStruct
    {
        /// <summary>
        /// Содержит Item id (то есть конкретный предмет вообще, без вариаций).
        /// </summary>
        public uint itemId = uint.MaxValue;

        /// <summary>
        /// Не нужно на этапе создания запроса на распространение коллекции.
        /// </summary>
        public int clientId = 0;

        /// <summary>
        /// Содержит информацию о том какую коллекцию мы открыли для данного полученного предмета.
        /// </summary>
        public int collectionTemplateId = -1;

        public AskCollectionItemData() { }

        /// <summary>
        /// Метод сериализации структуры.
        /// </summary>
        public void serialize(ISaver saver)
        {
            // Wire order is itemId, collectionTemplateId, clientId, which differs from the
            // declaration order. Readers expect this order.
            saver.Add(ref itemId);
            saver.Add(ref collectionTemplateId);
            saver.Add(ref clientId);
        }

        /// <summary>
        /// Метод, копирующий структуру.
        /// </summary>
        public void copyFrom(AskCollectionItemData data)
        {
            // data must be non-null. All three fields are copied, so any new field must be added
            // here too.
            this.itemId = data.itemId;
            this.collectionTemplateId = data.collectionTemplateId;
            this.clientId = data.clientId;
        }
    }


    /// <summary>
    /// askData starts as an empty request rather than null, so a fresh instance can be written
    /// without setup.
    /// </summary>
    public class AcceptCollectionItemData : IDataStruct
    {

        /// <summary>
        /// Данные о запросе коллекции
        /// </summary>
        public AskCollectionItemData askData = new AskCollectionItemData();

        /// <summary>
        /// Точка входа в аддон(Почтовый, Мессенджер, Ленты)
        /// (SHARE_MAIL; SHARE_NEWS; SHARE_MESSAGING)
        /// </summary>
        private int _type;
        /// <summary>
        /// Stored as an int so the binary saver writes a plain int. The cast does not check that
        /// the value is a defined enum member.
        /// </summary>
        public  ExternalLinkEventType eventType {
            get { return (ExternalLinkEventType) (_type); }
            set { _type = (int)value; }
        }
        
        public AcceptCollectionItemData() { }

        public  void serialize(ISaver saver)
        {
            saver.Add(ref this.askData);
            saver.Add(ref this._type);
        }
        
    }

    public class CreateCollectionItem: IDataStruct 
    {
        private int _createItemResult;

        /// <summary>
        /// Uses the same int storage as eventType, so unknown numbers pass through the cast
        /// unchanged.
        /// </summary>
        public ItemsCollections.ItemCollectionConsts.CreateItemResult createItemResult 
        {
            get { return (ItemsCollections.ItemCollectionConsts.CreateItemResult) (_createItemResult); }
            set { _createItemResult = (int) value; }
        }

        /// <summary>
        /// Id созданного предмета
        /// </summary>
        public uint itemId = uint.MaxValue;

        /// <summary>
        /// Количество созданных предметов которое нужно уведомить клиенту
        /// </summary>
        public uint count;

        public void serialize(ISaver saver)
        {
            // Wire order is itemId, result, count, which differs from the declaration order.
            saver.Add(ref itemId);
            saver.Add(ref _createItemResult);
            saver.Add(ref count); // nolongerneeded - обратная совместимость
        }

        public CreateCollectionItem getCopy()
        {
            // Copies field by field, so any new field must be added here as well.
            return new CreateCollectionItem()
            {
                itemId = this.itemId,
                _createItemResult = this._createItemResult,
                count = this.count
            };
        }
    }

}
