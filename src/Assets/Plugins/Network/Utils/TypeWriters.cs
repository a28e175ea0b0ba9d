/*
 * Mirrors the readers with one writer interface for each of the same six primitive types. Each
 * write puts a value into the buffer at startPos, which is passed by ref so the caller's position
 * can move past the written bytes, and takes a ManagedUnions by ref whose overlapping fields can
 * split a value into bytes.
 */
namespace Network.Core.BinSaver.TypeWriters
{
    internal interface ICharWriter
    {
        void write(char value, byte[] buffer, ref int startPos, ref ManagedUnions unions);
    }

    internal interface IDoubleWriter
    {
        void write(double value, byte[] buffer, ref int startPos, ref ManagedUnions unions);
    }

    internal interface IFloatWriter
    {
        void write(float value, byte[] buffer, ref int startPos, ref ManagedUnions unions);
    }

    internal interface IIntWriter
    {
        void write(int value, byte[] buffer, ref int startPos, ref ManagedUnions unions);
    }

    internal interface ILongWriter
    {
        void write(long value, byte[] buffer, ref int startPos, ref ManagedUnions unions);
    }

    internal interface IShortWriter
    {
        void write(short value, byte[] buffer, ref int startPos, ref ManagedUnions unions);
    }
}
