/*
 * Each method makes a fresh ManagedWriter, adds the one list with the writer overload for its
 * element type and returns the writer's bytes, so no state carries over between calls. The layout
 * must match what ListDeserializer's Reader expects for the same type, for example
 * toArray(List<int>) with fromArray_Int32; changing one side alone makes _read report failure. A
 * null list is handed to the writer as it is.
 */
using System;
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace Network.Core.RClasses
{
    /// <summary>
    /// Turns a list argument or result into the byte[] that an RCALL carries: the ManagedWriter list format
    /// (count, -1 for null, then the items); ListDeserializer reads it back
    /// </summary>
    public static class ListSerializer
    {
        /// <summary>
        /// The list goes by ref only because ManagedWriter.Add takes it that way; the ref is to the
        /// parameter's own copy of the reference, so the caller's variable can't be changed.
        /// </summary>
        public static byte[] toArray(List<int> list)
        {
            ManagedWriter writer = new ManagedWriter();
            writer.Add(ref list);
            return writer.GetByteData();
        }

        public static byte[] toArray(List<uint> list)
        {
            ManagedWriter writer = new ManagedWriter();
            writer.Add(ref list);
            return writer.GetByteData();
        }

        public static byte[] toArray(List<long> list)
        {
            ManagedWriter writer = new ManagedWriter();
            writer.Add(ref list);
            return writer.GetByteData();
        }

        public static byte[] toArray(List<ulong> list)
        {
            ManagedWriter writer = new ManagedWriter();
            writer.Add(ref list);
            return writer.GetByteData();
        }

        public static byte[] toArray(List<short> list)
        {
            ManagedWriter writer = new ManagedWriter();
            writer.Add(ref list);
            return writer.GetByteData();
        }

        public static byte[] toArray(List<ushort> list)
        {
            ManagedWriter writer = new ManagedWriter();
            writer.Add(ref list);
            return writer.GetByteData();
        }

        public static byte[] toArray(List<byte> list)
        {
            ManagedWriter writer = new ManagedWriter();
            writer.Add(ref list);
            return writer.GetByteData();
        }

        public static byte[] toArray(List<sbyte> list)
        {
            ManagedWriter writer = new ManagedWriter();
            writer.Add(ref list);
            return writer.GetByteData();
        }

        public static byte[] toArray(List<float> list)
        {
            ManagedWriter writer = new ManagedWriter();
            writer.Add(ref list);
            return writer.GetByteData();
        }

        public static byte[] toArray(List<double> list)
        {
            ManagedWriter writer = new ManagedWriter();
            writer.Add(ref list);
            return writer.GetByteData();
        }

        public static byte[] toArray(List<bool> list)
        {
            ManagedWriter writer = new ManagedWriter();
            writer.Add(ref list);
            return writer.GetByteData();
        }

        public static byte[] toArray(List<string> list)
        {
            ManagedWriter writer = new ManagedWriter();
            writer.Add(ref list);
            return writer.GetByteData();
        }

        public static byte[] toArray(List<DateTime> list)
        {
            ManagedWriter writer = new ManagedWriter();
            writer.Add(ref list);
            return writer.GetByteData();
        }

        public static byte[] toArray(List<TimeSpan> list)
        {
            ManagedWriter writer = new ManagedWriter();
            writer.Add(ref list);
            return writer.GetByteData();
        }

        /// <summary>
        /// The non-generic overloads above are exact matches and win for their types, so this one
        /// serves IDataStruct lists.
        /// </summary>
        public static byte[] toArray<T>(List<T> list) where T : IDataStruct, new()
        {
            ManagedWriter writer = new ManagedWriter();
            writer.Add(ref list);
            return writer.GetByteData();
        }

        /// <summary>
        /// Has its own name because two generic toArray&lt;T&gt;(List&lt;T&gt;) methods that differ
        /// only in constraints can't both be declared; pairs with ListDeserializer.fromArray_RObj.
        /// </summary>
        public static byte[] toArrayOfRObjs<T>(List<T> list) where T : REntityBase
        {
            ManagedWriter writer = new ManagedWriter();
            writer.AddListOfRObjs(ref list);
            return writer.GetByteData();
        }
    }
}
