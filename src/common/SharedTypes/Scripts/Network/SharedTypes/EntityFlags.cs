/*
 * Defines a blocking record with a time and a reason, and a per-uid flag set whose serialize sends
 * the CFlags content as a single uint.
 */
using System;
using Network.Core.BinSaver;
using Protocol;

namespace SharedTypes
{
    public class Restrict : IDataStruct 
    {
        /// <summary>
        /// Время блокировки в секундах.
        /// </summary>
        public int time;
        /// <summary>
        /// Причина блокировки.
        /// </summary>
        public int reason;

        public Restrict() {
            // Both fields start at -1 rather than 0.
            this.time = this.reason = -1;
        }

        public void serialize(ISaver saver) 
        {
            saver.Add(ref time);
            saver.Add(ref reason);
        }
    }
    
    public class EntityFlags : IDataStruct
    {
        public uint uid;
        public CFlags flags = new CFlags();
        
        public EntityFlags()
        {
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref uid);
            // flagValue must be assigned before it can be passed by ref. On reading, the uint from
            // the stream is loaded into flags with Set; on writing, flags.Flags is copied out
            // first. This lets one method work in both directions.
            uint flagValue = 0;
            if (saver.isReader())
            {
                saver.Add(ref flagValue);
                flags.Set(flagValue);
            }
            else
            {
                flagValue = flags.Flags;
                saver.Add(ref flagValue);
            }
        }

        public static int sort(EntityFlags item1, EntityFlags item2)
        {
            return item1.uid.CompareTo(item2.uid);
        }
    }
}
