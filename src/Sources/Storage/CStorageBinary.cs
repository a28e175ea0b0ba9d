/*
 * Keeps a raw byte buffer as a storage item tagged eSTAG_FILE. Its asString gives base64, which
 * the serializer writes and later turns back into bytes with Convert.FromBase64String.
 */
using System.IO;

namespace Storage
{
    /// <summary>
    /// Элемент хранилища с сырыми двоичными данными (в XML - base64).
    /// </summary>
    public class CStorageBinary : CStorageItem
    {
        private byte[] _data;

        public CStorageBinary(string name, byte[] data)
            : base(name, eStags.eSTAG_FILE)
        {
            // A null buffer becomes an empty one, so Length, GetRawReader and asString never meet
            // null.
            _data = data ?? new byte[0];
        }

        public byte[] Data
        {
            get { return _data; }
        }

        public int Length
        {
            get { return _data.Length; }
        }

        public BinaryReader GetRawReader()
        {
            return new BinaryReader(new MemoryStream(_data, false));
        }

        public override string asString()
        {
            return System.Convert.ToBase64String(_data);
        }
    }
}
