using System;
using Network.Core.BinSaver;
using Network.Core.RClasses;

namespace Common.Serialization
{
    /// <summary>
    /// Reads a data struct that the server keeps as a string (for instance each clan's ClanTop.Data in the clan top):
    /// the string is the Base64 of the struct's binary form (what StructSerializer.toArray writes). A string that is
    /// not Base64 or does not hold exactly one T gives default(T) (null for a class), and the error is logged.
    /// </summary>
    public class StringDeserializer
    {
        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(StringDeserializer));

        public T deserialize<T>(string data) where T : IDataStruct, new()
        {
            if (string.IsNullOrEmpty(data))
            {
                return default(T);
            }

            byte[] bytes;
            try
            {
                bytes = System.Convert.FromBase64String(data);
            }
            catch (FormatException e)
            {
                _log.Error("Can't read {0}: the data is not Base64 ({1})", typeof(T).Name, e.Message);
                return default(T);
            }

            bool success;
            T result = StructDeserializer.fromArray<T>(null, bytes, out success);
            return success ? result : default(T);
        }
    }
}
