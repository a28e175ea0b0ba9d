// Stand-in for the Photon client library (ExitGames.Client.Photon): a peer that carries operations, their responses
// and events as length-prefixed frames over TCP. Service() hands what arrived to the listener on the caller's thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace ExitGames.Client.Photon
{
    public enum StatusCode
    {
        Connect = 1024,
        Disconnect = 1025,
        Exception = 1026,
        ExceptionOnConnect = 1023,
        TimeoutDisconnect = 1040,
        DisconnectByServer = 1041
    }

    public enum DebugLevel : byte { OFF = 0, ERROR = 1, WARNING = 2, INFO = 3, ALL = 5 }

    public enum ConnectionProtocol : byte { Udp = 0, Tcp = 1 }

    public enum PeerStateValue : byte { Disconnected = 0, Connecting = 1, Connected = 3, Disconnecting = 4 }

    public interface IPhotonPeerListener
    {
        void DebugReturn(DebugLevel level, string message);
        void OnOperationResponse(OperationResponse operationResponse);
        void OnStatusChanged(StatusCode statusCode);
        void OnEvent(EventData eventData);
    }

    public class OperationRequest
    {
        public byte OperationCode;
        public Dictionary<byte, object> Parameters;
    }

    public class OperationResponse
    {
        public byte OperationCode;
        public short ReturnCode;
        public string DebugMessage;
        public Dictionary<byte, object> Parameters;
        public object this[byte key] { get { object v; return Parameters != null && Parameters.TryGetValue(key, out v) ? v : null; } }
    }

    public class EventData
    {
        public byte Code;
        public Dictionary<byte, object> Parameters;
        public object this[byte key] { get { object v; return Parameters != null && Parameters.TryGetValue(key, out v) ? v : null; } }
    }

    /// <summary>Delays the frames of a peer by a lag plus a random jitter, in milliseconds.</summary>
    public class NetworkSimulationSettings
    {
        public bool IsSimulationEnabled;
        public int IncomingLag, IncomingJitter, OutgoingLag, OutgoingJitter;
    }

    public class PhotonPeer
    {
        private readonly IPhotonPeerListener _listener;
        private readonly Queue<Action> _incoming = new Queue<Action>();
        private readonly System.Random _random = new System.Random();
        private TcpClient _tcp;
        private Stream _stream;

        public DebugLevel DebugOut = DebugLevel.ERROR;
        public NetworkSimulationSettings NetworkSimulationSettings = new NetworkSimulationSettings();
        public PeerStateValue PeerState { get; private set; }
        public IPhotonPeerListener Listener { get { return _listener; } }

        /// <summary>
        /// The protocol argument is ignored and the peer always uses TCP, whereas Photon picks UDP
        /// or TCP by it.
        /// </summary>
        public PhotonPeer(IPhotonPeerListener listener, ConnectionProtocol protocol)
        {
            _listener = listener;
        }

        /// <summary>Connects to "host:port" in the background; Service() reports StatusCode.Connect or ExceptionOnConnect.</summary>
        public bool Connect(string serverAddress, string applicationName)
        {
            if (PeerState != PeerStateValue.Disconnected)
            {
                return false;
            }
            string[] hp = serverAddress.Split(':');
            PeerState = PeerStateValue.Connecting;
            Thread t = new Thread(() => _run(hp[0], int.Parse(hp[1]))) { IsBackground = true, Name = "PhotonPeer" };
            t.Start();
            return true;
        }

        private void _run(string host, int port)
        {
            try
            {
                _tcp = new TcpClient();
                _tcp.Connect(host, port);
                _tcp.NoDelay = true;
                _stream = _tcp.GetStream();
            }
            catch (Exception e)
            {
                _enqueue(() =>
                {
                    PeerState = PeerStateValue.Disconnected;
                    _listener.DebugReturn(DebugLevel.ERROR, "connect to " + host + ":" + port + " failed: " + e.Message);
                    _listener.OnStatusChanged(StatusCode.ExceptionOnConnect);
                }, 0);
                return;
            }
            _enqueue(() =>
            {
                PeerState = PeerStateValue.Connected;
                _listener.OnStatusChanged(StatusCode.Connect);
            }, 0);
            try
            {
                while (true)
                {
                    Protocol.Message m = Protocol.ReadMessage(_stream);
                    if (m == null)
                    {
                        break;
                    }
                    // Only incoming frames are delayed, by sleeping the reading thread, so later
                    // frames wait too; OutgoingLag and OutgoingJitter are never read, whereas
                    // Photon delays both directions.
                    int delay = NetworkSimulationSettings.IsSimulationEnabled
                        ? NetworkSimulationSettings.IncomingLag + _random.Next(NetworkSimulationSettings.IncomingJitter + 1) : 0;
                    if (m.Kind == Protocol.Response)
                    {
                        OperationResponse r = new OperationResponse { OperationCode = m.Code, ReturnCode = m.ReturnCode, DebugMessage = m.Text, Parameters = m.Parameters };
                        _enqueue(() => _listener.OnOperationResponse(r), delay);
                    }
                    else if (m.Kind == Protocol.Event)
                    {
                        EventData ev = new EventData { Code = m.Code, Parameters = m.Parameters };
                        _enqueue(() => _listener.OnEvent(ev), delay);
                    }
                }
            }
            catch (Exception)
            {
            }
            _enqueue(() =>
            {
                if (PeerState != PeerStateValue.Disconnected)
                {
                    bool byServer = PeerState == PeerStateValue.Connected;
                    PeerState = PeerStateValue.Disconnected;
                    _listener.OnStatusChanged(byServer ? StatusCode.DisconnectByServer : StatusCode.Disconnect);
                }
            }, 0);
        }

        private void _enqueue(Action a, int delayMs)
        {
            if (delayMs > 0)
            {
                Thread.Sleep(delayMs);
            }
            lock (_incoming)
            {
                _incoming.Enqueue(a);
            }
        }

        /// <summary>Hands the status changes, responses and events that arrived to the listener.</summary>
        public void Service()
        {
            while (true)
            {
                Action a;
                lock (_incoming)
                {
                    if (_incoming.Count == 0)
                    {
                        return;
                    }
                    a = _incoming.Dequeue();
                }
                a();
            }
        }

        /// <summary>
        /// sendReliable is ignored and the frame is written at once on the caller's thread, whereas
        /// Photon queues operations until SendOutgoingCommands or Service sends them.
        /// </summary>
        public bool OpCustom(byte customOpCode, Dictionary<byte, object> customOpParameters, bool sendReliable)
        {
            if (PeerState != PeerStateValue.Connected)
            {
                return false;
            }
            Protocol.Message m = new Protocol.Message { Kind = Protocol.Request, Code = customOpCode, Parameters = customOpParameters };
            try
            {
                lock (_stream)
                {
                    Protocol.WriteMessage(_stream, m);
                }
                return true;
            }
            catch (Exception e)
            {
                // DebugOut is never checked, so this reaches the listener at any level, unlike
                // Photon, which filters DebugReturn calls by it.
                _listener.DebugReturn(DebugLevel.ERROR, "send failed: " + e.Message);
                return false;
            }
        }

        public void Disconnect()
        {
            if (PeerState == PeerStateValue.Disconnected)
            {
                return;
            }
            PeerState = PeerStateValue.Disconnected;
            if (_tcp != null)
            {
                _tcp.Close();
            }
            lock (_incoming)
            {
                _incoming.Clear();
            }
            _enqueue(() => _listener.OnStatusChanged(StatusCode.Disconnect), 0);
        }
    }
}
