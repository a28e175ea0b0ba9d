/*
 * Describes a valor medal reward as a node id, a count, money and a list of unit uid and count
 * pairs.
 */
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class ValorMedalReward : IDataStruct
    {
        /// <summary>
        /// Stays uint.MaxValue until a node id is assigned.
        /// </summary>
        public uint nodId = uint.MaxValue;
        public uint count;
        public uint money;
        public List<RewardUnit> units;
        public void serialize(ISaver saver)
        {
            saver.Add(ref nodId);
            saver.Add(ref count);
            saver.Add(ref money);
            saver.Add(ref units);
        }
        public class RewardUnit : IDataStruct
        {
            public uint uid;
            public uint count;

            public void serialize(ISaver saver)
            {
                saver.Add(ref uid);
                saver.Add(ref count);
            }
        }
    }
}
