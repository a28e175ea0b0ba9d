/*
 * Decodes packed short achievement ids and pairs one with a gift id for binary transfer.
 * AchievementId keeps the raw value and derives the visible id, the index within its type and the
 * type from its decimal digits, treating the 2000 block differently from every other value;
 * AchievementData wraps one AchievementId and exposes its decoded id.
 */
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class AchievementId : IDataStruct
    {
        private short _achievementId;

        public AchievementId() { }
        public AchievementId(short id)
        {
            this._achievementId = id;
        }

        /// <summary>
        /// Values in the 2000 block drop their last two digits, so 2345 reads as 2300; any other
        /// value, such as 1523, comes back unchanged.
        /// </summary>
        public short id
        {
            get
            {
                if (this._achievementId / 1000 * 1000 == 2000)
                {
                    return (short) (this._achievementId / 100 * 100);
                }
                return this._achievementId;
            }
        }

        /// <summary>
        /// In the 2000 block the hundreds digit is the index (2345 gives 3); elsewhere the last two
        /// digits are the index (1523 gives 23).
        /// </summary>
        public int idByType
        {
            get
            {
                if ((this._achievementId / 1000 * 1000) == 2000)
                {
                    return this._achievementId / 100 % 10;
                }
                return this._achievementId % 100;
            }
        }

        /// <summary>
        /// Every value in the 2000 block maps to type 2000 (2345 gives 2000); elsewhere the type is
        /// the value rounded down to hundreds (1523 gives 1500).
        /// </summary>
        public GlobalImpacts.AchievementIds achievementType
        {
            get
            {
                if ((this._achievementId / 1000 * 1000) == 2000)
                {
                    return (GlobalImpacts.AchievementIds) (this._achievementId / 1000 * 1000);
                }
                return (GlobalImpacts.AchievementIds) (this._achievementId / 100 * 100);
            }
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref this._achievementId);
        }
    }

    public class AchievementData : IDataStruct
    {
        private AchievementId _achievementId;
        public uint           giftId;

        public AchievementData() { }

        /// <summary>
        /// Reading goes through the decoder, so setting 2345 and reading back gives 2300, and an
        /// unset id reads as 0; setting always replaces the wrapped AchievementId.
        /// </summary>
        public short id {
            get { return (_achievementId != null) ? _achievementId.id : (short)0; }
            set { _achievementId = new AchievementId(value); }
        }

        public AchievementId achievementId {
            get {  return _achievementId; }
        }
        
        public void serialize(ISaver saver)
        {
            saver.Add(ref _achievementId);
            saver.Add(ref giftId);
        }
    }
}
