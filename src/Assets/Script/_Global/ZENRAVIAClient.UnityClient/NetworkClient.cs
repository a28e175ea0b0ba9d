/*
 * Holds the client's server connection. connect reads the authorization JSON and builds a
 * ClientNetwork with the client id as its local node id. It then hosts the location, battle and
 * chat client objects on that network and connects to the given server with the location object's
 * data. service forwards to the network and does nothing before connect. Photon status changes and
 * server disconnects end in the lost-connection dialog, except status changes after
 * closeConnection started the close.
 */
using Common;
using Common.Logger;
using ExitGames.Client.Photon;
using Network.Client;
using Network.Core;
using Newtonsoft.Json.Linq;

namespace ZENRAVIAClient.UnityClient
{
    /// <summary>
    /// The game client's side of the server connection: it hosts the objects that the server calls (LocationClient,
    /// BattleClient, ChatClient), connects with what the web authorization answered, and reports a lost connection.
    /// </summary>
    public class NetworkClient : IPeerStateUser
    {
        private static readonly Logger _log = Logger.get(typeof(NetworkClient));

        private ClientNetwork _network;
        private RIChatClient _rChatClient;
        /// <summary>
        /// Set by closeConnection and reset by connect, so an intended close isn't reported as a
        /// lost connection.
        /// </summary>
        private bool _closing;

        public readonly LocationClient locationClient;
        public readonly BattleClient battleClient = new BattleClient();
        public readonly ChatClient chatClient = new ChatClient();

        public int clientId { get; private set; }
        public RIBattleClient rBattleClient { get; private set; }
        /// <summary>The game time of the server's last step that moved the client on (entering a location, a battle).</summary>
        public float lastKeyServerAction { get; private set; }

        public NetworkClient()
        {
            clientId = Consts.INVALID_CLIENT_ID;
            locationClient = new LocationClient(this);
        }

        /// <summary>
        /// Connects with the web authorization's answer: JSON with status_code (0 for success), client_id and
        /// server ("host:port"). Returns false when the answer does not allow it.
        /// </summary>
        public bool connect(string theAuthReply)
        {
            JObject reply;
            try
            {
                reply = JObject.Parse(theAuthReply);
            }
            catch (Newtonsoft.Json.JsonException e)
            {
                _log.Error("Bad authorization answer: {0}", e.Message);
                return false;
            }
            // A missing status_code casts to null, which is not 0, so it is refused like a failing
            // one.
            if ((int?)reply["status_code"] != 0 || reply["client_id"] == null || reply["server"] == null)
            {
                _log.Error("Authorization refused: {0}", theAuthReply);
                return false;
            }
            clientId = (int)reply["client_id"];
            // Reset here so status changes of the new connection are reported again after an
            // earlier close.
            _closing = false;
            _network = new ClientNetwork(this, new LocalEntityFactory());
            _network.localNodeId = clientId;
            LEntityBase location = _network.registerLocalObject(locationClient, RILocationClient._typeId);
            rBattleClient = (RIBattleClient)_network.publishLocalObject(battleClient, RIBattleClient._typeId);
            _rChatClient = (RIChatClient)_network.publishLocalObject(chatClient, RIChatClient._typeId);
            return _network.connect((string)reply["server"], location.info.toRObjData(), null);
        }

        public RIChatClient getRChatClient()
        {
            return _rChatClient;
        }

        public void service()
        {
            if (_network != null)
            {
                _network.service();
            }
        }

        public void closeConnection()
        {
            if (_network != null)
            {
                // Set before closing so the status callbacks caused by the close don't show the
                // lost-connection dialog.
                _closing = true;
                _network.closeConnection();
            }
        }

        public void startChatWithFriend(int theClientId)
        {
            locationClient.startChatWithFriend(theClientId);
        }

        public void onKeyServerAction()
        {
            // Time.time is the seconds since the game started.
            lastKeyServerAction = UnityEngine.Time.time;
            Gui.WaitingForm.Deactivate();
        }

        public void DebugReturn(DebugLevel level, string message)
        {
            // Photon's DebugLevel puts ERROR below WARNING, so only errors and warnings are
            // logged, both at warning level.
            if (level <= DebugLevel.WARNING)
            {
                _log.Warn("{0}", message);
            }
        }

        public void PeerStatusCallback(StatusCode statusCode)
        {
            // Connect and Disconnect are left alone; any other status shows the dialog unless a
            // close is under way.
            if (statusCode != StatusCode.Connect && statusCode != StatusCode.Disconnect && !_closing)
            {
                _log.Error("Connection lost: {0}", statusCode);
                GameCore.ShowDisconnectDialog(false, "MT_Template", TextManager.Singleton.ParseAndFormat("MT_ConnectionLost"));
            }
        }

        public void onReasonedDisconnect(CloseReason reason, int code, string data)
        {
            _log.Error("Disconnected by the server: {0} {1} {2}", reason, code, data);
            // Unlike PeerStatusCallback, this shows the dialog even during closeConnection.
            GameCore.ShowDisconnectDialog(false, "MT_Template", TextManager.Singleton.ParseAndFormat("MT_ConnectionLost"));
        }
    }
}
