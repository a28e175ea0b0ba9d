/*
 * Declares one reader interface for each of six primitive types: char, double, float, int, long
 * and short. Each read takes the buffer, the position by ref so the caller's position can be moved
 * past the consumed bytes, and a ManagedUnions scratch value by ref.
 */
namespace Network.Core.BinSaver.TypeReaders
{
    internal interface ICharReader
    {
        char read(byte[] buffer, ref int bufferPos, ref ManagedUnions unions);
    }

    internal interface IDoubleReader
    {
        double read(byte[] buffer, ref int bufferPos, ref ManagedUnions unions);
    }

    internal interface IFloatReader
    {
        float read(byte[] buffer, ref int bufferPos, ref ManagedUnions unions);
    }

    internal interface IIntReader
    {
        int read(byte[] buffer, ref int bufferPos, ref ManagedUnions unions);
    }

    internal interface ILongReader
    {
        long read(byte[] buffer, ref int bufferPos, ref ManagedUnions unions);
    }

    internal interface IShortReader
    {
        short read(byte[] buffer, ref int bufferPos, ref ManagedUnions unions);
    }
}
