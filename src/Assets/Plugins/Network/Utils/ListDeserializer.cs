/*
 * Each fromArray_ method wraps one Reader overload in a ReadFunc and hands it to _read, which
 * reads one list from the bytes and accepts it only if the reader then stands at the end. Null
 * data, bytes left over and any exception are logged and give a null result with success false.
 * The list starts as null and is returned as the reader left it, so a null result alone doesn't
 * tell a failure from a list read as null; success does.
 */
using System;
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace Network.Core.RClasses
{
    /// <summary>
    /// Reads back the lists that ListSerializer wrote; fromArray_&lt;type name&gt; as the generated proxies call them.
    /// success is false when the bytes don't hold exactly one list
    /// </summary>
    public static class ListDeserializer
    {
        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(ListDeserializer));

        /// <summary>
        /// The ref parameter lets the lambdas forward straight to the Reader methods, which take
        /// the list by ref and fill or replace it.
        /// </summary>
        private delegate void ReadFunc<T>(Reader reader, ref List<T> list);

        private static List<T> _read<T>(NetworkBase network, byte[] data, ReadFunc<T> read, out bool success)
        {
            // Set before any check so that every early return and the catch report failure without
            // setting it again.
            success = false;
            if (data == null)
            {
                _log.ErrorA("Can't read a list of {0} from null data", typeof(T).FullName);
                return null;
            }
            try
            {
                Reader reader = new Reader(network, data);
                List<T> list = null;
                read(reader, ref list);
                // Leftover bytes mean the data was not exactly one list of T, so the list just
                // read is dropped; the log shows reader.remaining against data.Length.
                if (!reader.isEnd)
                {
                    _log.ErrorA("Reading a list of {0} left {1} of {2} bytes unread", typeof(T).FullName, reader.remaining, data.Length);
                    return null;
                }
                success = true;
                return list;
            }
            catch (Exception e)
            {
                _log.ErrorA("Can't read a list of {0} from {1} bytes: {2}", typeof(T).FullName, data.Length, e.Message);
                return null;
            }
        }

        /// <summary>
        /// The fixed-type methods differ only in T; overload resolution on the ref List&lt;T&gt;
        /// picks the Reader.Add for that element type, matching the ListSerializer.toArray overload
        /// that wrote it.
        /// </summary>
        public static List<int> fromArray_Int32(NetworkBase network, byte[] data, out bool success)
        {
            return _read<int>(network, data, (Reader r, ref List<int> l) => r.Add(ref l), out success);
        }

        public static List<uint> fromArray_UInt32(NetworkBase network, byte[] data, out bool success)
        {
            return _read<uint>(network, data, (Reader r, ref List<uint> l) => r.Add(ref l), out success);
        }

        public static List<long> fromArray_Int64(NetworkBase network, byte[] data, out bool success)
        {
            return _read<long>(network, data, (Reader r, ref List<long> l) => r.Add(ref l), out success);
        }

        public static List<ulong> fromArray_UInt64(NetworkBase network, byte[] data, out bool success)
        {
            return _read<ulong>(network, data, (Reader r, ref List<ulong> l) => r.Add(ref l), out success);
        }

        public static List<short> fromArray_Int16(NetworkBase network, byte[] data, out bool success)
        {
            return _read<short>(network, data, (Reader r, ref List<short> l) => r.Add(ref l), out success);
        }

        public static List<ushort> fromArray_UInt16(NetworkBase network, byte[] data, out bool success)
        {
            return _read<ushort>(network, data, (Reader r, ref List<ushort> l) => r.Add(ref l), out success);
        }

        public static List<byte> fromArray_Byte(NetworkBase network, byte[] data, out bool success)
        {
            return _read<byte>(network, data, (Reader r, ref List<byte> l) => r.Add(ref l), out success);
        }

        public static List<sbyte> fromArray_SByte(NetworkBase network, byte[] data, out bool success)
        {
            return _read<sbyte>(network, data, (Reader r, ref List<sbyte> l) => r.Add(ref l), out success);
        }

        public static List<float> fromArray_Single(NetworkBase network, byte[] data, out bool success)
        {
            return _read<float>(network, data, (Reader r, ref List<float> l) => r.Add(ref l), out success);
        }

        public static List<double> fromArray_Double(NetworkBase network, byte[] data, out bool success)
        {
            return _read<double>(network, data, (Reader r, ref List<double> l) => r.Add(ref l), out success);
        }

        public static List<bool> fromArray_Boolean(NetworkBase network, byte[] data, out bool success)
        {
            return _read<bool>(network, data, (Reader r, ref List<bool> l) => r.Add(ref l), out success);
        }

        public static List<string> fromArray_String(NetworkBase network, byte[] data, out bool success)
        {
            return _read<string>(network, data, (Reader r, ref List<string> l) => r.Add(ref l), out success);
        }

        public static List<DateTime> fromArray_DateTime(NetworkBase network, byte[] data, out bool success)
        {
            return _read<DateTime>(network, data, (Reader r, ref List<DateTime> l) => r.Add(ref l), out success);
        }

        public static List<TimeSpan> fromArray_TimeSpan(NetworkBase network, byte[] data, out bool success)
        {
            return _read<TimeSpan>(network, data, (Reader r, ref List<TimeSpan> l) => r.Add(ref l), out success);
        }

        /// <summary>
        /// Takes the struct lists that ListSerializer's generic toArray&lt;T&gt; writes; the new()
        /// constraint matches that method's.
        /// </summary>
        public static List<T> fromArray_IDataStruct<T>(NetworkBase network, byte[] data, out bool success) where T : IDataStruct, new()
        {
            return _read<T>(network, data, (Reader r, ref List<T> l) => r.Add(ref l), out success);
        }

        /// <summary>
        /// Proxy lists go through AddListOfRObjs, the counterpart of ListSerializer.toArrayOfRObjs,
        /// not through Add.
        /// </summary>
        public static List<T> fromArray_RObj<T>(NetworkBase network, byte[] data, out bool success) where T : REntityBase
        {
            return _read<T>(network, data, (Reader r, ref List<T> l) => r.AddListOfRObjs(ref l), out success);
        }
    }
}
