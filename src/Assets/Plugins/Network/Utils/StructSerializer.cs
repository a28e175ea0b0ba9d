using Network.Core.BinSaver;

namespace Network.Core.RClasses
{
    /// <summary>
    /// Turns an IDataStruct argument or result into the byte[] that an RCALL carries (ManagedWriter format)
    /// </summary>
    public static class StructSerializer
    {
        public static byte[] toArray<T>(ref T value) where T : IDataStruct, new()
        {
            ManagedWriter writer = new ManagedWriter();
            writer.Add(ref value);
            return writer.GetByteData();
        }
    }
}
