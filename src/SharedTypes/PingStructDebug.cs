using System;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>
    /// The debug ping of the location server (RAILocation.__debugPing): the client sends a numbered ping with its
    /// send time and a payload of the size it wants to measure; the server answers with the same struct, its own
    /// time filled in. The round trip is the time of the answer minus clientTime.
    /// </summary>
    public struct PingStructDebug : IDataStruct
    {
        /// <summary>Number of the ping (echoed back).</summary>
        public int id;
        /// <summary>When the client sent the ping (UTC; echoed back).</summary>
        public DateTime clientTime;
        /// <summary>When the server answered (UTC; set by the server).</summary>
        public DateTime serverTime;
        /// <summary>Payload (echoed back).</summary>
        public string data;

        public PingStructDebug(int id, string data)
        {
            this.id = id;
            this.clientTime = DateTime.UtcNow;
            this.serverTime = DateTime.MinValue;
            this.data = data ?? string.Empty;
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref id);
            saver.Add(ref clientTime);
            saver.Add(ref serverTime);
            saver.Add(ref data);
        }

        public override string ToString()
        {
            return string.Format("PingStructDebug(id={0}, clientTime={1:o}, serverTime={2:o}, data={3} chars)",
                id, clientTime, serverTime, data == null ? 0 : data.Length);
        }
    }
}
