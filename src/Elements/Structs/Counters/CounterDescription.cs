/*
 * Carries a named counter with a long value, stored in BSON as name and value, and sent in binary
 * form together with a change reason.
 */
using System.Security.AccessControl;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>
    /// Структура, описывающая определенный счетчик
    /// </summary>
    [BsonIgnoreExtraElements]
    public class CounterDescription : IDataStruct
    {
        [BsonElement("name", Order = 1)]
        //название счетчика
        public string           name;

        [BsonElement("value", Order = 2)]
        //текущее значение счетчика
        public long             value;

        /// <summary>
        /// BsonIgnore keeps reason out of the BSON document, yet serialize writes it after name and
        /// value, so it exists only in the binary data.
        /// </summary>
        [BsonIgnore]
        //Причина изменения счетчика, в случае успешного добавления HFM
        public byte             reason;

        public CounterDescription() { }

        public CounterDescription(string name, long value, byte reason)
        {
            this.name = name;
            this.value = value;
            this.reason = reason;
        }
        

        public void serialize(ISaver saver)
        {
            saver.Add(ref name);
            saver.Add(ref value);
            saver.Add(ref reason);
        }
    }
}
