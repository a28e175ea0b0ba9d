/*
 * Reads one T from a byte array with Reader and reports through success whether it worked. Null
 * data, bytes left over after the struct, and any exception from reading each log an error and
 * give default(T) with success false.
 */
using System;
using Network.Core.BinSaver;

namespace Network.Core.RClasses
{
    /// <summary>
    /// Reads back an IDataStruct that StructSerializer wrote; success is false when the bytes don't hold exactly one T
    /// </summary>
    public static class StructDeserializer
    {
        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(StructDeserializer));

        public static T fromArray<T>(NetworkBase network, byte[] data, out bool success) where T : IDataStruct, new()
        {
            T result = default(T);
            success = false;
            if (data == null)
            {
                _log.ErrorA("Can't read " + typeof(T).FullName + " from null data");
                return result;
            }
            try
            {
                Reader reader = new Reader(network, data);
                reader.Add(ref result);
                // Leftover bytes mean the data doesn't match T's layout, so the partly read value
                // is dropped.
                if (!reader.isEnd)
                {
                    _log.ErrorA("Reading " + typeof(T).FullName + " left " + reader.remaining + " of " + data.Length + " bytes unread");
                    return default(T);
                }
                success = true;
            }
            catch (Exception e)
            {
                _log.ErrorA("Can't read " + typeof(T).FullName + " from " + data.Length + " bytes: " + e.Message);
                result = default(T);
            }
            return result;
        }
    }
}
