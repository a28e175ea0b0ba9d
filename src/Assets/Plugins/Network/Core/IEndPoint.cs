/*
 * Models one network connection: its connected state, sending remote calls and responses as
 * byte-keyed dictionaries, closing, and looking up nodes, ports, IPs and the owning network.
 */
using System.Collections.Generic;
using Network.Types;

namespace Network.Core
{
    public interface IEndPoint
    {
        bool connected { get; }

        void makeRCall(Dictionary<byte, object> data);
        void makeRCallResponse(Dictionary<byte, object> data);

        /// <summary>
        /// Packs the method id, target node, entity, call number and payload into one byte-keyed
        /// dictionary, the type makeRCall accepts.
        /// </summary>
        Dictionary<byte, object> prepareRCallData(byte methodId, int remoteNodeId, EntityId entityId,
                                                  int callNumber, Dictionary<byte, object> data);
        void service();
        void closeConnection();

        Node getNodeById(int nodeId);

        int getLocalPort();
        string getRemoteIP();
        NetworkBase getNetwork();
    }
}
