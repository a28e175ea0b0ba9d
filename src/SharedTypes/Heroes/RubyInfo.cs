using System;
using System.Collections.Generic;
using Network.Core.BinSaver;
using ZENRAVIA.Server.Times;

namespace SharedTypes
{
    /// <summary>
    /// The red brilliant (ruby) actor that visits the hero for a while: when it appeared and until when it
    /// stays (unix times; 0 when it is not there).
    /// </summary>
    public class RubyInfo : IDataStruct
    {
        public int startTime;
        public int endTime;

        public void serialize(ISaver saver)
        {
            saver.Add(ref startTime);
            saver.Add(ref endTime);
        }

        /// <summary>The ruby actor is there at the given (server) time.</summary>
        public bool isPresent(DateTime now)
        {
            return endTime > 0 && TimeManager.getDateTimeFromUnixTime(startTime) <= now && now < TimeManager.getDateTimeFromUnixTime(endTime);
        }

        /// <summary>Time until it leaves (zero when it is not there).</summary>
        public TimeSpan getRemainLifeTime(DateTime now)
        {
            if (!isPresent(now))
            {
                return TimeSpan.Zero;
            }
            return TimeManager.getDateTimeFromUnixTime(endTime) - now;
        }
    }
}
