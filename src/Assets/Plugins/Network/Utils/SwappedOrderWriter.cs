/*
 * Each write stores the value in the caller's ManagedUnions, then copies its 2, 4 or 8 bytes into
 * the buffer from the highest-numbered byte field down to byte0. startPos advances by that many
 * bytes. The union is only scratch: any field set before is overwritten. The type keeps no state
 * of its own, so one instance serves every writer.
 */
namespace Network.Core.BinSaver.TypeWriters
{
    /// <summary>
    /// Writes numbers little-endian on a big-endian host: the union's bytes go out in reverse memory order
    /// </summary>
    internal sealed class SwappedOrderWriter : ICharWriter, IShortWriter, IIntWriter, ILongWriter, IFloatWriter, IDoubleWriter
    {
        public void write(char value, byte[] buffer, ref int startPos, ref ManagedUnions unions)
        {
            // char and short share _write2, int and float share _write4, and long and double share
            // _write8; only the union field that is set differs.
            unions.charValue = value;
            _write2(buffer, ref startPos, ref unions);
        }

        public void write(short value, byte[] buffer, ref int startPos, ref ManagedUnions unions)
        {
            unions.shortValue = value;
            _write2(buffer, ref startPos, ref unions);
        }

        public void write(int value, byte[] buffer, ref int startPos, ref ManagedUnions unions)
        {
            unions.intValue = value;
            _write4(buffer, ref startPos, ref unions);
        }

        public void write(float value, byte[] buffer, ref int startPos, ref ManagedUnions unions)
        {
            unions.floatValue = value;
            _write4(buffer, ref startPos, ref unions);
        }

        public void write(long value, byte[] buffer, ref int startPos, ref ManagedUnions unions)
        {
            unions.longValue = value;
            _write8(buffer, ref startPos, ref unions);
        }

        public void write(double value, byte[] buffer, ref int startPos, ref ManagedUnions unions)
        {
            unions.doubleValue = value;
            _write8(buffer, ref startPos, ref unions);
        }

        /// <summary>
        /// The buffer is not grown here: the caller must have reserved room, or indexing past its
        /// end throws IndexOutOfRangeException.
        /// </summary>
        private static void _write2(byte[] buffer, ref int pos, ref ManagedUnions u)
        {
            buffer[pos++] = u.byte1;
            buffer[pos++] = u.byte0;
        }

        private static void _write4(byte[] buffer, ref int pos, ref ManagedUnions u)
        {
            buffer[pos++] = u.byte3;
            buffer[pos++] = u.byte2;
            buffer[pos++] = u.byte1;
            buffer[pos++] = u.byte0;
        }

        private static void _write8(byte[] buffer, ref int pos, ref ManagedUnions u)
        {
            buffer[pos++] = u.byte7;
            buffer[pos++] = u.byte6;
            buffer[pos++] = u.byte5;
            buffer[pos++] = u.byte4;
            buffer[pos++] = u.byte3;
            buffer[pos++] = u.byte2;
            buffer[pos++] = u.byte1;
            buffer[pos++] = u.byte0;
        }
    }
}
