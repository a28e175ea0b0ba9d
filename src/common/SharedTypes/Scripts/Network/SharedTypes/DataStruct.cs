/*
 * Wraps single values and small fixed groups of values as IDataStruct objects, so they can be
 * passed to code that works with IDataStruct and ISaver. Each type has a parameterless
 * constructor, a constructor taking the values, and a serialize that passes each field by ref in
 * declaration order. Numeric fields start at zero, while StringDataStruct.data starts null.
 */
using System;
using Network.Core.BinSaver;
using Protocol;

namespace SharedTypes
{ 
    /// <summary>
    /// A long wrapper; the parameterless constructor sets 0, so data has a defined value before a
    /// reader fills it.
    /// </summary>
    public class Int64DataStruct : IDataStruct 
    {
        public long data;

        public Int64DataStruct()
        {
            data = 0;
        }

        public Int64DataStruct(long _data)
        {
            data = _data;
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref data);
        }
    }

    /// <summary>
    /// Unsigned counterpart of Int64DataStruct; the constructor parameter shares the field name,
    /// hence this.data.
    /// </summary>
    public class UInt64DataStruct : IDataStruct 
    {
        public ulong data;

        public UInt64DataStruct() 
        {
            data = 0;
        }

        public UInt64DataStruct(ulong data) 
        {
            this.data = data;
        }

        public void serialize(ISaver saver) 
        {
            saver.Add(ref data);
        }
    }

    public class Int32DataStruct : IDataStruct 
    {
        public int data;

        public Int32DataStruct() 
        {
            data = 0;
        }

        public Int32DataStruct(int _data) 
        {
            data = _data;
        }

        public void serialize(ISaver saver) 
        {
            saver.Add(ref data);
        }
    }
    public class UInt32DataStruct : IDataStruct 
    {
        public uint data;

        public UInt32DataStruct() 
        {
            data = 0;
        }

        public UInt32DataStruct(uint data) 
        {
            this.data = data;
        }

        public void serialize(ISaver saver) 
        {
            saver.Add(ref data);
        }
    }
    public class ByteDataStruct : IDataStruct 
    {
        public byte data;

        public ByteDataStruct() 
        {
            data = 0;
        }

        public ByteDataStruct(byte data) 
        {
            this.data = data;
        }

        public void serialize(ISaver saver) 
        {
            saver.Add(ref data);
        }
    }

    /// <summary>
    /// Two bytes sent one after the other, data1 first; the default constructor zeros both in one
    /// chained assignment.
    /// </summary>
    public class BytePairDataStruct : IDataStruct 
    {
        public byte data1;
        public byte data2;

        public BytePairDataStruct() 
        {
            data1 = data2 = 0;
        }

        public BytePairDataStruct(byte data1, byte data2) 
        {
            this.data1 = data1;
            this.data2 = data2;
        }

        public void serialize(ISaver saver) 
        {
            saver.Add(ref data1);
            saver.Add(ref data2);
        }
    }

    /// <summary>
    /// Same layout as BytePairDataStruct but with two ints, data1 before data2.
    /// </summary>
    public class Int32PairDataStruct : IDataStruct 
    {
        public int data1;
        public int data2;

        public Int32PairDataStruct() 
        {
            data1 = data2 = 0;
        }

        public Int32PairDataStruct(int _data1, int _data2) 
        {
            data1 = _data1;
            data2 = _data2;
        }

        public void serialize(ISaver saver) 
        {
            saver.Add(ref data1);
            saver.Add(ref data2);
        }
    }



    /// <summary>
    /// The times are plain ints, sent after licenseId in the order start, finish.
    /// </summary>
    public class ClanAuraActivateDataStruct : IDataStruct 
    {
        public uint  licenseId;
        
        public int   startTime;
        public int   finishTime;

        public ClanAuraActivateDataStruct() 
        {
            licenseId = 0;
            
            startTime = 0;
            finishTime = 0;
        }

        public ClanAuraActivateDataStruct(uint licenseId, int startTime, int finishTime) 
        {
            this.licenseId = licenseId;
            
            this.startTime = startTime;
            this.finishTime = finishTime;
        }

        public void serialize(ISaver saver) 
        {
            saver.Add(ref licenseId);
            
            saver.Add(ref startTime);
            saver.Add(ref finishTime);
        }
    }

    /// <summary>
    /// Unlike the numeric wrappers, the default constructor leaves data null until it is set or
    /// read.
    /// </summary>
    public class StringDataStruct : IDataStruct 
    {
        public String data;

        public StringDataStruct() 
        {
        }

        public StringDataStruct(string _data) 
        {
            data = _data;
        }

        public void serialize(ISaver saver) 
        {
            saver.Add(ref data);
        }
    }

    /// <summary>
    /// Carries a level change: level, levelDiff and leadershipDiff as ints, plus a reward uid and
    /// count, serialized in that order. The default constructor zeros all five.
    /// </summary>
    public class LevelUpData : IDataStruct 
    {
        public int level;
        public int levelDiff;
        public int leadershipDiff;
        public uint rewardUid;
        public uint rewardCount;

        public LevelUpData() 
        {
            leadershipDiff = 0;
            levelDiff = level = 0;
            rewardUid = 0;
            rewardCount = 0;
        }

        public LevelUpData(int level, int levelDiff, int leadershipDiff, uint rewardUid, uint rewardCount) 
        {
            this.level = level;
            this.levelDiff = levelDiff;
            this.leadershipDiff = leadershipDiff;
            this.rewardUid = rewardUid;
            this.rewardCount = rewardCount;
        }

        public void serialize(ISaver saver) 
        {
            saver.Add(ref level);
            saver.Add(ref levelDiff);
            saver.Add(ref leadershipDiff);
            saver.Add(ref rewardUid);
            saver.Add(ref rewardCount);
        }
    }

}
