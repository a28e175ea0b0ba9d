using System;

namespace Protocol
{
    /// <summary>
    /// Идентификатор игрового объекта на сервере: героя (его heroId) или моба (uid узла карты с признаком MOB_ID_FLAG).
    /// Передаётся как 64-битное значение (RAILocation.sendMessage, RBattleInstance, PawnOwner.serialize пишут value).
    /// </summary>
    public struct ObjectId : IEquatable<ObjectId>, IComparable<ObjectId>
    {
        /// <summary>Старший бит отличает мобов (объекты узлов карты) от героев.</summary>
        public const ulong MOB_ID_FLAG = 0x8000000000000000UL;

        /// <summary>
        /// Бит "поддельного" игрока: копия героя, против которой идёт асинхронный PvP (без бита это id настоящего героя).
        /// </summary>
        public const ulong FAKE_PLAYER_FLAG = 0x0000000200000000UL;

        /// <summary>Нет объекта (значение по умолчанию у полей и параметров).</summary>
        public static readonly ObjectId invalidId = new ObjectId(ulong.MaxValue);

        public ulong value;

        public ObjectId(ulong value)
        {
            this.value = value;
        }

        /// <summary>Объект-моб, стоящий на узле карты с этим uid (адресат сообщений актёрам узла).</summary>
        public static ObjectId getObjectIdByMobUid(uint mobUid)
        {
            return new ObjectId(MOB_ID_FLAG | mobUid);
        }

        /// <summary>Копия героя для асинхронного PvP (FAKE_PLAYER_FLAG), а не сам герой.</summary>
        public bool isFakePlayer
        {
            get { return this != invalidId && (value & MOB_ID_FLAG) == 0 && (value & FAKE_PLAYER_FLAG) != 0; }
        }

        public static bool operator ==(ObjectId lhs, ObjectId rhs)
        {
            return lhs.value == rhs.value;
        }

        public static bool operator !=(ObjectId lhs, ObjectId rhs)
        {
            return lhs.value != rhs.value;
        }

        /// <summary>Сравнение с id героя в виде числа (HeroDescription.heroId).</summary>
        public static bool operator ==(ObjectId lhs, ulong rhs)
        {
            return lhs.value == rhs;
        }

        public static bool operator !=(ObjectId lhs, ulong rhs)
        {
            return lhs.value != rhs;
        }

        public static bool operator ==(ulong lhs, ObjectId rhs)
        {
            return lhs == rhs.value;
        }

        public static bool operator !=(ulong lhs, ObjectId rhs)
        {
            return lhs != rhs.value;
        }

        public bool Equals(ObjectId other)
        {
            return value == other.value;
        }

        public override bool Equals(object obj)
        {
            return obj is ObjectId && Equals((ObjectId)obj);
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }

        public int CompareTo(ObjectId other)
        {
            return value.CompareTo(other.value);
        }

        public override string ToString()
        {
            return value.ToString();
        }
    }
}
