/*
 * Implements the char, short, int, float, long and double readers by copying 2, 4 or 8 bytes from
 * buffer at bufferPos into the byte fields of the caller's ManagedUnions, then returning the typed
 * field of the union that covers those bytes. No bytes are swapped, and bufferPos moves forward by
 * the width read, so back-to-back calls read consecutive values.
 */
namespace Network.Core.BinSaver.TypeReaders
{
    /// <summary>
    /// Reads little-endian numbers on a little-endian host: the bytes fill the union in their memory order
    /// </summary>
    internal sealed class HostOrderReader : ICharReader, IShortReader, IIntReader, ILongReader, IFloatReader, IDoubleReader
    {
        char ICharReader.read(byte[] buffer, ref int bufferPos, ref ManagedUnions unions)
        {
            _read2(buffer, ref bufferPos, ref unions);
            return unions.charValue;
        }

        short IShortReader.read(byte[] buffer, ref int bufferPos, ref ManagedUnions unions)
        {
            _read2(buffer, ref bufferPos, ref unions);
            return unions.shortValue;
        }

        int IIntReader.read(byte[] buffer, ref int bufferPos, ref ManagedUnions unions)
        {
            _read4(buffer, ref bufferPos, ref unions);
            return unions.intValue;
        }

        float IFloatReader.read(byte[] buffer, ref int bufferPos, ref ManagedUnions unions)
        {
            _read4(buffer, ref bufferPos, ref unions);
            return unions.floatValue;
        }

        long ILongReader.read(byte[] buffer, ref int bufferPos, ref ManagedUnions unions)
        {
            _read8(buffer, ref bufferPos, ref unions);
            return unions.longValue;
        }

        double IDoubleReader.read(byte[] buffer, ref int bufferPos, ref ManagedUnions unions)
        {
            _read8(buffer, ref bufferPos, ref unions);
            return unions.doubleValue;
        }

        /// <summary>
        /// Example: bytes 0x01 0x00 at pos 5 set byte0 to 1 and byte1 to 0 and leave pos at 7; on a
        /// little-endian host shortValue is then 1.
        /// </summary>
        private static void _read2(byte[] buffer, ref int pos, ref ManagedUnions u)
        {
            u.byte0 = buffer[pos++];
            u.byte1 = buffer[pos++];
        }

        private static void _read4(byte[] buffer, ref int pos, ref ManagedUnions u)
        {
            u.byte0 = buffer[pos++];
            u.byte1 = buffer[pos++];
            u.byte2 = buffer[pos++];
            u.byte3 = buffer[pos++];
        }

        /// <summary>
        /// There is no bounds check: a buffer shorter than pos plus 8 throws
        /// IndexOutOfRangeException, with pos already advanced past the bytes copied.
        /// </summary>
        private static void _read8(byte[] buffer, ref int pos, ref ManagedUnions u)
        {
            u.byte0 = buffer[pos++];
            u.byte1 = buffer[pos++];
            u.byte2 = buffer[pos++];
            u.byte3 = buffer[pos++];
            u.byte4 = buffer[pos++];
            u.byte5 = buffer[pos++];
            u.byte6 = buffer[pos++];
            u.byte7 = buffer[pos++];
        }
    }
}
