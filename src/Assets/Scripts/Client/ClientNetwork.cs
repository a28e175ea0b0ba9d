/*
 * Bridges a Photon peer to the RPC runtime in NetworkBase. The constructor makes this object the
 * runtime's transport and the static instance, connect stores what the handshake needs, and
 * OnStatusChanged sends that handshake once the socket is up. Calls count as possible only after
 * the server answers NODE_ACKNOWLEDGE, which sets _acknowledged; any other status change or a kick
 * clears it. Responses and events both go into onOperation, and the acknowledge and kick codes are
 * handled in onOtherOperation.
 */
using System.Collections.Generic;
using Common;
using Common.Logger;
using ExitGames.Client.Photon;
using Network.Core;
using Network.Core.Operations;

namespace Network.Client
{
    /// <summary>
    /// The client's connection to the game server: the RPC runtime carried by a Photon peer. After the peer connects
    /// it introduces the client (NODE_ACKNOWLEDGE with its client id and the entities it hosts); the server's answer
    /// opens the connection for calls. Operations and events that arrive go to the runtime, status changes and kicks
    /// to the peer-state user.
    /// </summary>
    public class ClientNetwork : NetworkBase, IPhotonPeerListener, ITransport
    {
        private static readonly Logger _log = Logger.get(typeof(ClientNetwork));

        public static ClientNetwork the { get; private set; }

        private readonly PhotonPeer _peer;
        private readonly IPeerStateUser _user;
        private int[] _clientEntities;
        private bool _acknowledged;
        private onAcknowlede _onAcknowledge;

        public readonly VersionChecking versionCheck = new VersionChecking();

        /// <summary>
        /// Each new instance replaces the static one, and the remote entity types of this assembly
        /// are registered with the runtime before any connection is made.
        /// </summary>
        public ClientNetwork(IPeerStateUser user, ILocalEntityFactory factory) : base(factory)
        {
            the = this;
            _user = user;
            _peer = new PhotonPeer(this, ConnectionProtocol.Tcp);
            transport = this;
            registerREntityTypes(typeof(ClientNetwork).Assembly);
        }

        public PhotonPeer getPhotonPeer()
        {
            return _peer;
        }

        /// <summary>Connects to "host:port" and introduces this client with the entities it hosts.</summary>
        public bool connect(string address, int[] clientEntities, onAcknowlede onAcknowledge)
        {
            // Stored before connecting because the handshake in OnStatusChanged reads them when
            // the peer reports Connect.
            _clientEntities = clientEntities;
            _onAcknowledge = onAcknowledge;
            return _peer.Connect(address, Consts.RELAY_SERVER_NAME);
        }

        public void closeConnection()
        {
            _acknowledged = false;
            _peer.Disconnect();
        }

        /// <summary>
        /// True only from the server's acknowledge until the next status change or disconnect; a
        /// connected peer alone is not enough.
        /// </summary>
        bool ITransport.connected
        {
            get { return _acknowledged && _peer.PeerState == PeerStateValue.Connected; }
        }

        void ITransport.sendOperation(byte operationCode, Dictionary<byte, object> parameters)
        {
            _peer.OpCustom(operationCode, parameters, true);
        }

        void ITransport.service()
        {
            _peer.Service();
        }

        void ITransport.disconnect()
        {
            closeConnection();
        }

        public void DebugReturn(DebugLevel level, string message)
        {
            _user.DebugReturn(level, message);
        }

        public void OnStatusChanged(StatusCode statusCode)
        {
            // Connect sends the introduction with localNodeId and the hosted entity ids, reliably.
            // Every other status drops the acknowledge and tells the runtime the transport closed.
            // The peer-state user hears every status after that.
            if (statusCode == StatusCode.Connect)
            {
                _peer.OpCustom((byte)OperationCode.NODE_ACKNOWLEDGE, new Dictionary<byte, object>
                {
                    { (byte)ParametersCode.CLIENT_ID, localNodeId },
                    { (byte)ParametersCode.CLIENT_EIDS, _clientEntities }
                }, true);
            }
            else
            {
                _acknowledged = false;
                onTransportClosed();
            }
            _user.PeerStatusCallback(statusCode);
        }

        public void OnOperationResponse(OperationResponse response)
        {
            onOperation(response.OperationCode, response.Parameters);
        }

        public void OnEvent(EventData eventData)
        {
            onOperation(eventData.Code, eventData.Parameters);
        }

        /// <summary>The server's acknowledge opens the connection; a kick closes it with its reason.</summary>
        protected override bool onOtherOperation(byte operationCode, Dictionary<byte, object> parameters)
        {
            switch ((OperationCode)operationCode)
            {
                case OperationCode.NODE_ACKNOWLEDGE:
                    _acknowledged = true;
                    _log.Info("Connected as client {0}", localNodeId);
                    if (_onAcknowledge != null)
                    {
                        _onAcknowledge();
                    }
                    return true;
                case OperationCode.KICK_CLIENT:
                    // Every kick parameter is optional: a missing or wrongly typed reason falls
                    // back to KICK_CLIENT, the code to 0 and the data to null. The connection is
                    // closed before the user is told, so connected is already false in the
                    // callback.
                    object reason, code, data;
                    parameters.TryGetValue((byte)ParametersCode.CLOSE_REASON, out reason);
                    parameters.TryGetValue((byte)ParametersCode.CLOSE_REASON_CODE, out code);
                    parameters.TryGetValue((byte)ParametersCode.CLOSE_REASON_DATA, out data);
                    closeConnection();
                    _user.onReasonedDisconnect(reason is byte ? (CloseReason)(byte)reason : CloseReason.KICK_CLIENT,
                        code is int ? (int)code : 0, data as string);
                    return true;
            }
            // false tells the caller this code was not handled here.
            return false;
        }
    }
}
