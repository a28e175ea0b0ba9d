/*
 * Holds a 64-bit entity id as a value type that splits into two 32-bit halves for the wire and is
 * rebuilt from them. Equality, hashing and text all use the whole value, and zero marks an invalid
 * id.
 */
using System;

namespace Network.Types
{
    /// <summary>
    /// 64-bit identifier of an entity inside its host node; travels as two ints (RObjectDataIndexes.ENTITY_ID_LOW/HI)
    /// </summary>
    public struct EntityId : IEquatable<EntityId>
    {
        public static readonly EntityId Invalid = new EntityId(0L);

        private readonly long _value;

        public EntityId(long value)
        {
            _value = value;
        }

        public EntityId(int low, int hi)
        {
            // Casting low through uint keeps its sign from spreading into the upper bits: low -1
            // with hi 1 gives 0x1FFFFFFFF, while a plain long cast would give -1.
            _value = ((long)hi << 32) | (uint)low;
        }

        public long value
        {
            get { return _value; }
        }

        public int low
        {
            get { return (int)(_value & 0xffffffffL); }
        }

        public int hi
        {
            // The arithmetic shift keeps the sign of the upper half, so hi of a negative value is
            // negative.
            get { return (int)(_value >> 32); }
        }

        public bool isValid
        {
            get { return _value != 0L; }
        }

        public bool Equals(EntityId other)
        {
            return _value == other._value;
        }

        public override bool Equals(object obj)
        {
            return obj is EntityId && Equals((EntityId)obj);
        }

        public override int GetHashCode()
        {
            return _value.GetHashCode();
        }

        public static bool operator ==(EntityId a, EntityId b)
        {
            return a._value == b._value;
        }

        public static bool operator !=(EntityId a, EntityId b)
        {
            return a._value != b._value;
        }

        public override string ToString()
        {
            return _value.ToString();
        }
    }
}
