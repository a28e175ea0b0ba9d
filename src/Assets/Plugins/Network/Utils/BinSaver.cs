/*
 * Defines a two-way serialization contract: a data struct describes its fields by calling
 * ISaver.Add for each one, and the saver either writes them or reads them back, as isReader
 * reports. Each Add takes its value by ref, so a reading saver can assign straight into the
 * caller's field. ManagedUnions overlays numeric types on eight bytes for converting values to and
 * from raw bytes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Network.Core.BinSaver.TypeReaders;
using Network.Core.BinSaver.TypeWriters;
using Network.Core.RClasses;

namespace Network.Core.BinSaver
{
    public interface IDataStruct
    {
        /// <summary>
        /// The same serialize method runs whether the saver reads or writes, so the order of its
        /// Add calls is the field order in both directions.
        /// </summary>
        void serialize(ISaver saver);
    }

    /// <summary>
    /// Every numeric field starts at offset 0, so writing one member and reading another
    /// reinterprets the same memory; for example, on a little-endian machine intValue = 0x01020304
    /// leaves byte0 = 0x04 and byte3 = 0x01.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct ManagedUnions
    {
        [FieldOffset(0)]
        public char charValue;
        [FieldOffset(0)]
        public short shortValue;
        [FieldOffset(0)]
        public ushort ushortValue;
        [FieldOffset(0)]
        public int intValue;
        [FieldOffset(0)]
        public uint uintValue;
        [FieldOffset(0)]
        public long longValue;
        [FieldOffset(0)]
        public ulong ulongValue;
        [FieldOffset(0)]
        public float floatValue;
        [FieldOffset(0)]
        public double doubleValue;

        /// <summary>
        /// byte0 to byte7 expose the eight bytes of longValue or doubleValue one at a time, while
        /// an int or float covers only byte0 to byte3.
        /// </summary>
        [FieldOffset(0)]
        public byte byte0;
        [FieldOffset( 1)]
        public byte byte1;
        [FieldOffset( 2)]
        public byte byte2;
        [FieldOffset( 3)]
        public byte byte3;
        [FieldOffset( 4)]
        public byte byte4;
        [FieldOffset( 5)]
        public byte byte5;
        [FieldOffset( 6)]
        public byte byte6;
        [FieldOffset( 7)]
        public byte byte7;
    }

    public interface ISaver
    {
        void Add(ref char    v);
        void Add(ref int     v);
        void Add(ref uint    v);
        void Add(ref float   v);
        void Add(ref double  v);
        void Add(ref string  v);
        void Add(ref bool    v);
        void Add(ref short   v);
        void Add(ref ushort  v);
        void Add(ref byte    v);
        void Add(ref sbyte   v);
        void Add(ref long    v);
        void Add(ref ulong   v);
        void Add(ref Guid    v);
        void Add(ref DateTime v);
        void Add(ref TimeSpan v);
        

        void Add(ref List<int>    v);
        void Add(ref List<uint>   v);
        void Add(ref List<float>  v);
        void Add(ref List<double> v);
        void Add(ref List<string> v);
        void Add(ref List<bool>   v);
        void Add(ref List<short>  v);
        void Add(ref List<ushort> v);
        void Add(ref List<byte>   v);
        void Add(ref List<sbyte>  v);
        void Add(ref List<long>   v);
        void Add(ref List<ulong>  v);
        void Add(ref List<DateTime> v);
        void Add(ref List<TimeSpan> v);
        /// <summary>
        /// The new() constraint lets a saver construct T items itself, for example when filling a
        /// list during a read.
        /// </summary>
        void Add<T>(ref List<T>   v) where T : IDataStruct,
                                            new();
        void Add<T>(ref T        v) where T : IDataStruct,
                                              new();
		/// <summary>
		/// Remote entities go through their own methods, constrained to REntityBase, rather than
		/// through the IDataStruct overloads.
		/// </summary>
		void AddRObj<T>(ref T v) where T : REntityBase;

        void AddListOfRObjs<T>(ref List<T> v) where T : REntityBase;

        bool isReader();
    }
}
