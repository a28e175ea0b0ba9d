/*
 * Reads values back from a byte range in the order they were written, and each Add overload
 * overwrites its ref argument with the next value. The data carries no tags, so the calls must
 * follow the writer's sequence exactly. Numbers go through host-order or swapped-order readers,
 * chosen once per Reader by BitConverter.IsLittleEndian, so the byte layout on the wire is the
 * same on any host. Strings and lists start with an int length or count, where NULL_COUNT means
 * null. Nested structs start with a presence byte, and R-objects are COUNT ints that the network
 * turns into proxies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Network.Core.BinSaver.TypeReaders;
using Network.Core.RClasses;

namespace Network.Core.BinSaver
{
    /// <summary>
    /// The reading ISaver: fills an IDataStruct back from the bytes that ManagedWriter wrote (the format is described there).
    /// R-objects are made through the network (NetworkBase.createREntity). Reading past the end or a bad count throws
    /// EndOfStreamException / InvalidDataException; StructDeserializer and ListDeserializer turn that into a failed result.
    /// </summary>
    public sealed class Reader : ISaver
    {
        /// <summary>
        /// These two readers are shared by every Reader. Each Reader keeps its own scratch in
        /// _unions and passes it in by ref.
        /// </summary>
        private static readonly HostOrderReader _hostOrder = new HostOrderReader();
        private static readonly SwappedOrderReader _swappedOrder = new SwappedOrderReader();

        private readonly NetworkBase _network;
        private readonly byte[] _buffer;
        private readonly int _end;
        private int _pos;
        /// <summary>
        /// This is scratch storage for the number readers. It is passed by ref into every char and
        /// numeric read.
        /// </summary>
        private ManagedUnions _unions;

        private readonly ICharReader _charReader;
        private readonly IShortReader _shortReader;
        private readonly IIntReader _intReader;
        private readonly ILongReader _longReader;
        private readonly IFloatReader _floatReader;
        private readonly IDoubleReader _doubleReader;

        /// <summary>
        /// If data is null, the reader is empty: count is 0, so isEnd is true at once and any read
        /// throws EndOfStreamException.
        /// </summary>
        public Reader(NetworkBase network, byte[] data)
            : this(network, data, 0, data == null ? 0 : data.Length)
        {
        }

        /// <summary>
        /// Only the range from offset up to offset+count is read. For example, offset 10 and count
        /// 6 allow positions 10 through 15, and remaining starts at 6.
        /// </summary>
        public Reader(NetworkBase network, byte[] data, int offset, int count)
        {
            _network = network;
            _buffer = data ?? new byte[0];
            _pos = offset;
            _end = offset + count;
            if (BitConverter.IsLittleEndian)
            {
                _charReader = _hostOrder;
                _shortReader = _hostOrder;
                _intReader = _hostOrder;
                _longReader = _hostOrder;
                _floatReader = _hostOrder;
                _doubleReader = _hostOrder;
            }
            else
            {
                _charReader = _swappedOrder;
                _shortReader = _swappedOrder;
                _intReader = _swappedOrder;
                _longReader = _swappedOrder;
                _floatReader = _swappedOrder;
                _doubleReader = _swappedOrder;
            }
        }

        public NetworkBase network
        {
            get { return _network; }
        }

        public int position
        {
            get { return _pos; }
        }

        public int remaining
        {
            get { return _end - _pos; }
        }

        public bool isEnd
        {
            get { return _pos >= _end; }
        }

        public bool isReader()
        {
            return true;
        }

        private void _need(int count)
        {
            // The check compares against the bytes left rather than computing _pos+count, and it
            // also refuses negative counts. For example, with _pos 14 and _end 16, a request for 4
            // bytes fails because 4 > 2.
            if (count < 0 || count > _end - _pos)
            {
                throw new EndOfStreamException(string.Format("Reader: {0} bytes needed at position {1}, {2} left", count, _pos, _end - _pos));
            }
        }

        private byte _readByte()
        {
            _need(1);
            return _buffer[_pos++];
        }

        private int _readInt()
        {
            _need(4);
            return _intReader.read(_buffer, ref _pos, ref _unions);
        }

        private long _readLong()
        {
            _need(8);
            return _longReader.read(_buffer, ref _pos, ref _unions);
        }

        private short _readShort()
        {
            _need(2);
            return _shortReader.read(_buffer, ref _pos, ref _unions);
        }

        private float _readFloat()
        {
            _need(4);
            return _floatReader.read(_buffer, ref _pos, ref _unions);
        }

        private double _readDouble()
        {
            _need(8);
            return _doubleReader.read(_buffer, ref _pos, ref _unions);
        }

        private string _readString()
        {
            // The prefix counts UTF-8 bytes, not characters. For example, "é" is stored as length
            // 2 followed by two bytes.
            int length = _readInt();
            if (length == ManagedWriter.NULL_COUNT)
            {
                return null;
            }
            if (length < 0)
            {
                throw new InvalidDataException("Reader: bad string length " + length);
            }
            _need(length);
            string s = Encoding.UTF8.GetString(_buffer, _pos, length);
            _pos += length;
            return s;
        }

        /// <summary>
        /// Reads a list count; -1 is a null list. itemSize is the least byte size of one item, to refuse counts the data can't hold.
        /// </summary>
        private int _readCount(int itemSize)
        {
            int count = _readInt();
            if (count == ManagedWriter.NULL_COUNT)
            {
                return count;
            }
            // The count is multiplied as a long so that it cannot wrap. For example, 0x40000000 *
            // 4 is 2^32, which would be 0 as an int and pass the check. itemSize is only the
            // smallest size of one item: strings use 4 for their length prefix, structs use 1 for
            // their presence byte.
            if (count < 0 || (long)count * itemSize > _end - _pos)
            {
                throw new InvalidDataException(string.Format("Reader: bad list count {0} at position {1}", count, _pos));
            }
            return count;
        }

        private bool _readList<T>(ref List<T> v, int itemSize, Func<T> readItem)
        {
            // A null list sets v to null and returns false. A count of 0 gives an empty list, not
            // null.
            int count = _readCount(itemSize);
            if (count == ManagedWriter.NULL_COUNT)
            {
                v = null;
                return false;
            }
            // The count has already been checked against the remaining bytes, so a corrupt count
            // cannot reserve a huge capacity here.
            List<T> list = new List<T>(count);
            for (int i = 0; i < count; ++i)
            {
                list.Add(readItem());
            }
            v = list;
            return true;
        }

        public void Add(ref char v)
        {
            _need(2);
            v = _charReader.read(_buffer, ref _pos, ref _unions);
        }

        public void Add(ref int v)
        {
            v = _readInt();
        }

        public void Add(ref uint v)
        {
            // The cast keeps the int's bits, so -1 on the wire reads back as 4294967295.
            v = (uint)_readInt();
        }

        public void Add(ref float v)
        {
            v = _readFloat();
        }

        public void Add(ref double v)
        {
            v = _readDouble();
        }

        public void Add(ref string v)
        {
            v = _readString();
        }

        public void Add(ref bool v)
        {
            // Any non-zero byte reads as true, not only 1.
            v = _readByte() != 0;
        }

        public void Add(ref short v)
        {
            v = _readShort();
        }

        public void Add(ref ushort v)
        {
            v = (ushort)_readShort();
        }

        public void Add(ref byte v)
        {
            v = _readByte();
        }

        public void Add(ref sbyte v)
        {
            v = (sbyte)_readByte();
        }

        public void Add(ref long v)
        {
            v = _readLong();
        }

        public void Add(ref ulong v)
        {
            v = (ulong)_readLong();
        }

        public void Add(ref Guid v)
        {
            // The 16 bytes are copied into a new array and passed to the Guid(byte[]) constructor,
            // so they must be in that constructor's byte layout.
            _need(16);
            byte[] bytes = new byte[16];
            Buffer.BlockCopy(_buffer, _pos, bytes, 0, 16);
            _pos += 16;
            v = new Guid(bytes);
        }

        public void Add(ref DateTime v)
        {
            // The long is the DateTime's ToBinary form, so the Kind comes back with the value. A
            // TimeSpan is stored as plain ticks.
            v = DateTime.FromBinary(_readLong());
        }

        public void Add(ref TimeSpan v)
        {
            v = new TimeSpan(_readLong());
        }

        public void Add(ref List<int> v)
        {
            _readList(ref v, 4, _readInt);
        }

        public void Add(ref List<uint> v)
        {
            _readList(ref v, 4, () => (uint)_readInt());
        }

        public void Add(ref List<float> v)
        {
            _readList(ref v, 4, _readFloat);
        }

        public void Add(ref List<double> v)
        {
            _readList(ref v, 8, _readDouble);
        }

        public void Add(ref List<string> v)
        {
            _readList(ref v, 4, _readString);
        }

        public void Add(ref List<bool> v)
        {
            _readList(ref v, 1, () => _readByte() != 0);
        }

        public void Add(ref List<short> v)
        {
            _readList(ref v, 2, _readShort);
        }

        public void Add(ref List<ushort> v)
        {
            _readList(ref v, 2, () => (ushort)_readShort());
        }

        public void Add(ref List<byte> v)
        {
            _readList(ref v, 1, _readByte);
        }

        public void Add(ref List<sbyte> v)
        {
            _readList(ref v, 1, () => (sbyte)_readByte());
        }

        public void Add(ref List<long> v)
        {
            _readList(ref v, 8, _readLong);
        }

        public void Add(ref List<ulong> v)
        {
            _readList(ref v, 8, () => (ulong)_readLong());
        }

        public void Add(ref List<DateTime> v)
        {
            _readList(ref v, 8, () => DateTime.FromBinary(_readLong()));
        }

        public void Add(ref List<TimeSpan> v)
        {
            _readList(ref v, 8, () => new TimeSpan(_readLong()));
        }

        public void Add<T>(ref List<T> v) where T : IDataStruct, new()
        {
            // Each item takes at least its presence byte, hence an item size of 1. Items go
            // through Add<T>(ref T), so a list can hold default items where presence was 0.
            _readList(ref v, 1, () =>
            {
                T item = default(T);
                Add(ref item);
                return item;
            });
        }

        public void Add<T>(ref T v) where T : IDataStruct, new()
        {
            // A presence byte of 0 gives default(T), and 1 builds a new T and lets its serialize
            // read the fields back through this reader. Any other value throws, and _pos-1 points
            // back at that byte.
            byte present = _readByte();
            if (present == 0)
            {
                v = default(T);
                return;
            }
            if (present != 1)
            {
                throw new InvalidDataException(string.Format("Reader: bad presence byte {0} of {1} at position {2}", present, typeof(T).Name, _pos - 1));
            }
            T item = new T();
            item.serialize(this);
            v = item;
        }

        public void AddRObj<T>(ref T v) where T : REntityBase
        {
            // All COUNT ints are read before the null check, so the position advances by the same
            // amount whether or not the object is null.
            int[] pars = new int[(int)RObjectDataIndexes.COUNT];
            for (int i = 0; i < pars.Length; ++i)
            {
                pars[i] = _readInt();
            }
            if (RObjSerializer.isNull(pars))
            {
                v = null;
                return;
            }
            // A network is needed only for a non-null R-object, because only that one is turned
            // into a proxy.
            if (_network == null)
            {
                throw new InvalidDataException("Reader: an R-object can't be read without a network");
            }
            REntityBase entity = _network.createREntity(pars);
            // If createREntity returns a proxy that is not a T, the cast gives null and the read
            // throws.
            v = entity as T;
            if (v == null)
            {
                throw new InvalidDataException(string.Format("Reader: R-object of type id {0} is not a {1}", pars[(int)RObjectDataIndexes.TYPE], typeof(T).Name));
            }
        }

        public void AddListOfRObjs<T>(ref List<T> v) where T : REntityBase
        {
            // Each R-object is COUNT ints on the wire, so one item takes at least 4*COUNT bytes.
            _readList(ref v, 4 * (int)RObjectDataIndexes.COUNT, () =>
            {
                T item = null;
                AddRObj(ref item);
                return item;
            });
        }
    }
}
