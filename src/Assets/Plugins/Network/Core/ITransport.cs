using System.Collections.Generic;

namespace Network.Core
{
    /// <summary>
    /// The boundary between the RPC runtime and the wire (the Photon peer in the client, a socket in a server).
    /// The runtime hands it whole operations: an OperationCode and its parameters keyed by ParametersCode, holding only
    /// null, byte, bool, short, int, long, float, double, string, byte[], int[] and nested Dictionary&lt;byte, object&gt; values.
    /// The owner of the transport passes every operation that arrives to NetworkBase.onOperation and calls
    /// NetworkBase.onTransportClosed when the connection ends.
    /// </summary>
    public interface ITransport
    {
        bool connected { get; }

        void sendOperation(byte operationCode, Dictionary<byte, object> parameters);

        /// <summary>
        /// Sends what was queued and delivers what arrived; called from NetworkBase.service
        /// </summary>
        void service();

        void disconnect();
    }
}
