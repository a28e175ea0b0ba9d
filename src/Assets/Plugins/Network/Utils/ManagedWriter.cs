/*
 * Builds the binary form of IDataStruct values and R-object references in a growable byte buffer.
 * Each Add overload first reserves room with _reserve, then writes at _pos. Single bytes and byte
 * blocks are written directly; 2-, 4- and 8-byte numbers go through the byte-order writers chosen
 * in the constructor. _pos moves forward by exactly the bytes written. Strings and lists go out as
 * a signed count followed by their items. Structs go out as a presence byte followed by whatever
 * their serialize method writes back through this same writer. GetByteData copies out the result,
 * and Clear lets the instance be reused.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Network.Core.BinSaver.TypeWriters;
using Network.Core.RClasses;

namespace Network.Core.BinSaver
{
    /// <summary>
    /// The writing ISaver: lays an IDataStruct out in the project's binary format, which Reader reads back.
    /// Numbers are little-endian; bool, byte, sbyte take 1 byte, char/short 2, int/uint/float 4, long/ulong/double 8;
    /// a string is its UTF-8 byte count (-1 for null) and the bytes; a list is its count (-1 for null) and the items;
    /// a nested struct is a presence byte (0 null, 1 present) and its fields; an R-object is its RObjSerializer data
    /// (4 ints); Guid is 16 bytes, DateTime its ToBinary() long, TimeSpan its ticks.
    /// </summary>
    public sealed class ManagedWriter : ISaver
    {
        /// <summary>
        /// Written in place of a count for a null string or list, so null (-1) stays distinct from
        /// empty (0).
        /// </summary>
        public const int NULL_COUNT = -1;

        /// <summary>
        /// Shared by every instance; the scratch value each write needs comes from the calling
        /// instance's _unions rather than from these writers.
        /// </summary>
        private static readonly HostOrderWriter _hostOrder = new HostOrderWriter();
        private static readonly SwappedOrderWriter _swappedOrder = new SwappedOrderWriter();

        private readonly ICharWriter _charWriter;
        private readonly IShortWriter _shortWriter;
        private readonly IIntWriter _intWriter;
        private readonly ILongWriter _longWriter;
        private readonly IFloatWriter _floatWriter;
        private readonly IDoubleWriter _doubleWriter;

        /// <summary>
        /// Bytes past _pos may be stale after Clear; only the first _pos bytes are ever output.
        /// </summary>
        private byte[] _buffer;
        private int _pos;
        /// <summary>
        /// Scratch passed by ref to the byte-order writers, which store the number in it and copy
        /// its bytes out into _buffer.
        /// </summary>
        private ManagedUnions _unions;

        public ManagedWriter()
            : this(64)
        {
        }

        public ManagedWriter(int capacity)
        {
            // At least 8 bytes because _reserve grows by doubling, and doubling a zero-length
            // buffer would never reach the needed size.
            _buffer = new byte[Math.Max(capacity, 8)];
            // The writers are picked once per instance from the host's byte order, so the output
            // is little-endian on either kind of host.
            if (BitConverter.IsLittleEndian)
            {
                _charWriter = _hostOrder;
                _shortWriter = _hostOrder;
                _intWriter = _hostOrder;
                _longWriter = _hostOrder;
                _floatWriter = _hostOrder;
                _doubleWriter = _hostOrder;
            }
            else
            {
                _charWriter = _swappedOrder;
                _shortWriter = _swappedOrder;
                _intWriter = _swappedOrder;
                _longWriter = _swappedOrder;
                _floatWriter = _swappedOrder;
                _doubleWriter = _swappedOrder;
            }
        }

        public int Length
        {
            get { return _pos; }
        }

        public void Clear()
        {
            // Keeps the grown buffer for reuse; later writes overwrite from the start, and
            // GetByteData copies only up to _pos.
            _pos = 0;
        }

        public byte[] GetByteData()
        {
            // A fresh copy of exactly Length bytes, so writes after this call don't change the
            // returned array.
            byte[] data = new byte[_pos];
            Buffer.BlockCopy(_buffer, 0, data, 0, _pos);
            return data;
        }

        public bool isReader()
        {
            // Lets serialize methods shared with Reader tell that they are writing.
            return false;
        }

        private void _reserve(int count)
        {
            if (_pos + count > _buffer.Length)
            {
                // Doubles until the request fits. With 64 bytes, _pos 60 and count 8, 68 > 64
                // gives 128. With count 300 at _pos 60, 360 is needed, so the size goes 64 → 128 →
                // 256 → 512.
                int newSize = _buffer.Length * 2;
                while (newSize < _pos + count)
                {
                    newSize *= 2;
                }
                Array.Resize(ref _buffer, newSize);
            }
        }

        private void _writeByte(byte v)
        {
            _reserve(1);
            _buffer[_pos++] = v;
        }

        private void _writeInt(int v)
        {
            _reserve(4);
            // Reserving comes first because the byte-order writers index _buffer directly and move
            // _pos by ref without growing the buffer.
            _intWriter.write(v, _buffer, ref _pos, ref _unions);
        }

        private void _writeLong(long v)
        {
            _reserve(8);
            _longWriter.write(v, _buffer, ref _pos, ref _unions);
        }

        private void _writeBytes(byte[] bytes)
        {
            _reserve(bytes.Length);
            Buffer.BlockCopy(bytes, 0, _buffer, _pos, bytes.Length);
            _pos += bytes.Length;
        }

        private bool _writeCount<T>(List<T> list)
        {
            // Writes -1 for null, else Count; the returned flag tells the caller whether items
            // follow.
            _writeInt(list == null ? NULL_COUNT : list.Count);
            return list != null;
        }

        public void Add(ref char v)
        {
            _reserve(2);
            _charWriter.write(v, _buffer, ref _pos, ref _unions);
        }

        public void Add(ref int v)
        {
            _writeInt(v);
        }

        public void Add(ref uint v)
        {
            // In the default unchecked context the cast keeps the bit pattern, so 4294967295 goes
            // out as the int -1.
            _writeInt((int)v);
        }

        public void Add(ref float v)
        {
            _reserve(4);
            _floatWriter.write(v, _buffer, ref _pos, ref _unions);
        }

        public void Add(ref double v)
        {
            _reserve(8);
            _doubleWriter.write(v, _buffer, ref _pos, ref _unions);
        }

        public void Add(ref string v)
        {
            if (v == null)
            {
                _writeInt(NULL_COUNT);
                return;
            }
            // The count is in UTF-8 bytes, not chars: "é" is one char but gives a count of 2, and
            // "" writes count 0 with no bytes after it.
            byte[] bytes = Encoding.UTF8.GetBytes(v);
            _writeInt(bytes.Length);
            _writeBytes(bytes);
        }

        public void Add(ref bool v)
        {
            _writeByte(v ? (byte)1 : (byte)0);
        }

        public void Add(ref short v)
        {
            _reserve(2);
            _shortWriter.write(v, _buffer, ref _pos, ref _unions);
        }

        public void Add(ref ushort v)
        {
            _reserve(2);
            // As with uint, the cast keeps the bits, so 65535 is written as the short -1.
            _shortWriter.write((short)v, _buffer, ref _pos, ref _unions);
        }

        public void Add(ref byte v)
        {
            _writeByte(v);
        }

        public void Add(ref sbyte v)
        {
            _writeByte((byte)v);
        }

        public void Add(ref long v)
        {
            _writeLong(v);
        }

        public void Add(ref ulong v)
        {
            _writeLong((long)v);
        }

        public void Add(ref Guid v)
        {
            // Exactly 16 bytes from ToByteArray, with no count before them.
            _writeBytes(v.ToByteArray());
        }

        public void Add(ref DateTime v)
        {
            // ToBinary keeps the Kind together with the ticks in one long.
            _writeLong(v.ToBinary());
        }

        public void Add(ref TimeSpan v)
        {
            _writeLong(v.Ticks);
        }

        public void Add(ref List<int> v)
        {
            if (_writeCount(v))
            {
                for (int i = 0; i < v.Count; ++i)
                {
                    _writeInt(v[i]);
                }
            }
        }

        public void Add(ref List<uint> v)
        {
            if (_writeCount(v))
            {
                for (int i = 0; i < v.Count; ++i)
                {
                    _writeInt((int)v[i]);
                }
            }
        }

        public void Add(ref List<float> v)
        {
            if (_writeCount(v))
            {
                for (int i = 0; i < v.Count; ++i)
                {
                    float item = v[i];
                    // Copied to a local because Add takes a ref, and a list element can't be
                    // passed by ref.
                    Add(ref item);
                }
            }
        }

        public void Add(ref List<double> v)
        {
            if (_writeCount(v))
            {
                for (int i = 0; i < v.Count; ++i)
                {
                    double item = v[i];
                    Add(ref item);
                }
            }
        }

        public void Add(ref List<string> v)
        {
            if (_writeCount(v))
            {
                for (int i = 0; i < v.Count; ++i)
                {
                    string item = v[i];
                    Add(ref item);
                }
            }
        }

        public void Add(ref List<bool> v)
        {
            if (_writeCount(v))
            {
                for (int i = 0; i < v.Count; ++i)
                {
                    _writeByte(v[i] ? (byte)1 : (byte)0);
                }
            }
        }

        public void Add(ref List<short> v)
        {
            if (_writeCount(v))
            {
                for (int i = 0; i < v.Count; ++i)
                {
                    short item = v[i];
                    Add(ref item);
                }
            }
        }

        public void Add(ref List<ushort> v)
        {
            if (_writeCount(v))
            {
                for (int i = 0; i < v.Count; ++i)
                {
                    ushort item = v[i];
                    Add(ref item);
                }
            }
        }

        public void Add(ref List<byte> v)
        {
            if (_writeCount(v))
            {
                // One block copy of the whole list instead of one write per byte.
                _writeBytes(v.ToArray());
            }
        }

        public void Add(ref List<sbyte> v)
        {
            if (_writeCount(v))
            {
                for (int i = 0; i < v.Count; ++i)
                {
                    _writeByte((byte)v[i]);
                }
            }
        }

        public void Add(ref List<long> v)
        {
            if (_writeCount(v))
            {
                for (int i = 0; i < v.Count; ++i)
                {
                    _writeLong(v[i]);
                }
            }
        }

        public void Add(ref List<ulong> v)
        {
            if (_writeCount(v))
            {
                for (int i = 0; i < v.Count; ++i)
                {
                    _writeLong((long)v[i]);
                }
            }
        }

        public void Add(ref List<DateTime> v)
        {
            if (_writeCount(v))
            {
                for (int i = 0; i < v.Count; ++i)
                {
                    _writeLong(v[i].ToBinary());
                }
            }
        }

        public void Add(ref List<TimeSpan> v)
        {
            if (_writeCount(v))
            {
                for (int i = 0; i < v.Count; ++i)
                {
                    _writeLong(v[i].Ticks);
                }
            }
        }

        public void Add<T>(ref List<T> v) where T : IDataStruct, new()
        {
            if (_writeCount(v))
            {
                for (int i = 0; i < v.Count; ++i)
                {
                    T item = v[i];
                    // Each element gets its own presence byte, so a null element inside a non-null
                    // list is written as a single 0.
                    Add(ref item);
                }
            }
        }

        public void Add<T>(ref T v) where T : IDataStruct, new()
        {
            // For a value-type T this is never true, so 1 is always written.
            if (v == null)
            {
                _writeByte(0);
                return;
            }
            _writeByte(1);
            // The struct writes its fields back through this writer in its own order, inline and
            // with no length, so reading it back needs the same field order.
            v.serialize(this);
        }

        public void AddRObj<T>(ref T v) where T : REntityBase
        {
            // No count is written before these ints, so every entity, null included, has to give
            // an array of the same length; a null entity gives RObjSerializer.nullArray.
            int[] pars = RObjSerializer.toArray(v);
            for (int i = 0; i < pars.Length; ++i)
            {
                _writeInt(pars[i]);
            }
        }

        public void AddListOfRObjs<T>(ref List<T> v) where T : REntityBase
        {
            if (_writeCount(v))
            {
                for (int i = 0; i < v.Count; ++i)
                {
                    T item = v[i];
                    // A null element is written as the invalid-entity array from RObjSerializer
                    // rather than failing.
                    AddRObj(ref item);
                }
            }
        }
    }
}
