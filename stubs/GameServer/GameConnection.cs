// Stand-in for the game's servers: one game connection. The frames are those of the Photon stand-in
// (stubs/Photon/Protocol.cs); the calls are carried by the program's own RPC runtime (Network.Core.NetworkBase) on
// the server side: the answers to the client's requests go back as Response frames, the server's own calls to the
// client (RCALLs through RILocationClient) as Event frames; the client's ClientNetwork hands both to
// NetworkBase.onOperation.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using AI;
using Network.Core;
using Network.Core.Operations;
using Protocol;
using SharedTypes;
using ZENRAVIA.Server.Location;
using ZENRAVIA.Server.Location.ArmyManager;
using ZENRAVIA.Server.Location.CastleManager;
using ZENRAVIA.Server.Location.Neighbours;
using ZENRAVIAClient.UnityClient;
using Wire = ExitGames.Client.Photon.Protocol;

namespace GameServer
{
    public sealed partial class GameConnection : ITransport
    {
        /// <summary>The node id of the server (the host node of the entities it gives the client).</summary>
        public const int SERVER_NODE_ID = 1;

        /// <summary>The id of the welcome message box (sendMessage MB_RESULT_* answers it).</summary>
        public const int WELCOME_MESSAGE_BOX_ID = 1;
        public const string WELCOME_TEXT_ID = "MT_WelcomeToTheRealm";

        private readonly Server _server;
        private readonly TcpClient _tcp;
        private readonly Stream _stream;
        private readonly object _writeLock = new object();
        private readonly string _peer;
        private bool _acknowledged;
        private volatile bool _closed;

        /// <summary>Every call into the runtime and the player's state of this connection holds it.</summary>
        public readonly object sync = new object();
        public readonly NetworkBase network;
        public PlayerState player { get; private set; }
        public RILocationClient client { get; private set; }

        private LocationEntity _location;
        private RAILocation _rLocation;
        private readonly List<object> _entities = new List<object>();

        public GameConnection(Server server, TcpClient tcp)
        {
            _server = server;
            _tcp = tcp;
            _tcp.NoDelay = true;
            _stream = tcp.GetStream();
            _peer = tcp.Client.RemoteEndPoint != null ? tcp.Client.RemoteEndPoint.ToString() : "?";
            network = new NetworkBase(null);
            network.localNodeId = SERVER_NODE_ID;
            network.transport = this;
            network.registerREntityTypes(typeof(RAILocation).Assembly);
        }

        public Server server
        {
            get { return _server; }
        }

        public World world
        {
            get { return _server.world; }
        }

        /// <summary>Who the log lines are about: the player, or the address before the acknowledge.</summary>
        public string who
        {
            get { return player != null ? player.ToString() : _peer; }
        }

        public void log(string format, params object[] args)
        {
            Log.line(who, format, args);
        }

        public void run()
        {
            log("connected from {0}", _peer);
            try
            {
                while (!_closed)
                {
                    Wire.Message m = Wire.ReadMessage(_stream);
                    if (m == null)
                    {
                        break;
                    }
                    if (m.Kind != Wire.Request)
                    {
                        log("ignored a frame of kind {0} code {1}", m.Kind, m.Code);
                        continue;
                    }
                    lock (sync)
                    {
                        _onRequest(m.Code, m.Parameters ?? new Dictionary<byte, object>());
                    }
                }
            }
            catch (Exception e)
            {
                if (!_closed)
                {
                    log("connection failed: {0}", e.Message);
                }
            }
            close("the client left");
        }

        private void _onRequest(byte code, Dictionary<byte, object> pars)
        {
            if (code == (byte)OperationCode.NODE_ACKNOWLEDGE)
            {
                _onAcknowledge(pars);
                return;
            }
            if (!_acknowledged)
            {
                log("{0} before the acknowledge: closed", (OperationCode)code);
                kick(CloseReason.INVALID_OPERATION, 0, "operation before the acknowledge");
                return;
            }
            if (code != (byte)OperationCode.RCALL && code != (byte)OperationCode.BATCH_RCALL && code != (byte)OperationCode.RCALL_RESPONSE)
            {
                log("unknown operation {0}", code);
                return;
            }
            network.onOperation(code, pars);
            network.service();
        }

        /// <summary>
        /// The client introduces itself: CLIENT_ID (its node id, the client id of the auth answer) and CLIENT_EIDS (the
        /// R-object data of its LocationClient). The answer opens the connection; then the server drives the client
        /// into its location.
        /// </summary>
        private void _onAcknowledge(Dictionary<byte, object> pars)
        {
            object cid, eids;
            pars.TryGetValue((byte)ParametersCode.CLIENT_ID, out cid);
            pars.TryGetValue((byte)ParametersCode.CLIENT_EIDS, out eids);
            int clientId = cid is int ? (int)cid : Network.Core.Consts.INVALID_CLIENT_ID;
            int[] clientEntity = eids as int[];
            log("NODE_ACKNOWLEDGE client_id={0} eids={1}", clientId, clientEntity != null ? string.Join(",", clientEntity) : "null");
            if (_acknowledged)
            {
                kick(CloseReason.DOUBLE_ACKNOWLEDGE, 0, "acknowledged twice");
                return;
            }
            if (clientId < Players.FIRST_CLIENT_ID || clientEntity == null)
            {
                kick(CloseReason.BAD_CLIENT_ACKNOWLEDGE, 0, "bad client id or entity");
                return;
            }

            PlayerState p = _server.players.byClientId(clientId);
            if (p == null)
            {
                p = _server.players.adopt(clientId);
                Log.line("server", "client id {0} was not given by this run: new player {1}", clientId, p);
            }
            if (p.isNpc)
            {
                kick(CloseReason.BAD_CLIENT_ACKNOWLEDGE, 0, "not a player");
                return;
            }
            GameConnection old;
            lock (_server.players.sync)
            {
                old = p.connection;
                p.connection = this;
            }
            player = p;
            if (old != null && old != this)
            {
                old.kick(CloseReason.KICK_CLIENT, (int)ServerKick.SERVER_CONNECTED_FROM_OTHER_PLACE, "connected from another place");
            }

            _acknowledged = true;
            _send(Wire.Response, (byte)OperationCode.NODE_ACKNOWLEDGE, new Dictionary<byte, object>
            {
                { (byte)ParametersCode.NODE_ID, SERVER_NODE_ID },
                { (byte)ParametersCode.CLIENT_ID, clientId }
            });

            client = network.createREntity(clientEntity) as RILocationClient;
            if (client == null)
            {
                kick(CloseReason.BAD_CLIENT_ACKNOWLEDGE, 0, "CLIENT_EIDS is not a LocationClient");
                return;
            }
            // the client's language, money type and platform first: the hero's description carries the language
            log("-> getExtraConnectionParameters()");
            client.getExtraConnectionParameters(_onExtraConnectionParameters);
        }

        private void _onExtraConnectionParameters(ExtraConnectionParams result, int status)
        {
            if (_closed)
            {
                return;
            }
            if (status != Network.Core.Consts.S_CALLBACK || result == null)
            {
                log("<- getExtraConnectionParameters failed with status {0}: language '{1}' of the settings", status, _server.settings.language);
            }
            else
            {
                log("<- getExtraConnectionParameters => lng={0} money={1} platform={2} device={3}", result.lng, result.moneyType, result.socNetOrPlatform, result.deviceType);
            }
            lock (_server.players.sync)
            {
                player.language = result != null && !string.IsNullOrEmpty(result.lng) ? result.lng : _server.settings.language;
            }
            _enter();
        }

        /// <summary>Registers a server-hosted entity of this connection and gives its proxy (what the client gets).</summary>
        private T _publish<T>(LEntityBase entity) where T : Network.Core.RClasses.REntityBase
        {
            network.registerLocalEntity(entity);
            T proxy = (T)network.createLocalREntity(entity);
            _entities.Add(entity);
            _entities.Add(proxy);
            return proxy;
        }

        /// <summary>
        /// setManagers, setHeroDescription, serverTimeSync, setHeroNodesVisible, playerInited, enterToLocation
        /// (LocationClient then loads the location's scene); a walk that was under way goes on; the first entering
        /// gets the welcome message and the welcome mail.
        /// </summary>
        private void _enter()
        {
            PlayerState p = player;
            LocationMap map;
            lock (_server.players.sync)
            {
                p.updateMove(DateTime.UtcNow);
                map = world.getMap(p.locationId);
                if (map == null)
                {
                    map = world.startLocation;
                    p.locationId = map.locationId;
                    p.nodeId = map.firstNodeId;
                    p.destNodeId = uint.MaxValue;
                }
            }

            _location = new LocationEntity(this, map);
            _rLocation = _publish<RAILocation>(_location);
            RINeighbourManager neighbours = _publish<RINeighbourManager>(new NeighbourManagerEntity(this));
            RIArmyManager armies = _publish<RIArmyManager>(new ArmyManagerEntity(this));
            RICastleManager castles = _publish<RICastleManager>(new CastleManagerEntity(this));
            RICustomSettings settings = _publish<RICustomSettings>(new CustomSettingsEntity(this));
            RIChatService chat = _publish<RIChatService>(new ChatServiceEntity(this));

            if (_closed)
            {
                return;
            }
            string hash = _server.versionHash;
            log("-> setManagers(neighbours, armies, castles, settings, chat, version hash {0})", hash);
            client.setManagers(neighbours, armies, castles, settings, chat, hash);

            sendHeroDescription();

            log("-> onSetItemsForCredits({0} lots)", world.mall.items.Count);
            client.onSetItemsForCredits(world.mall, new List<CustomLotteryBox>(), new LocalizeCustomLotteryBox());

            int now = unixTime();
            log("-> serverTimeSync({0})", now);
            client.serverTimeSync(now);

            List<uint> visible = new List<uint>();
            foreach (uint id in map.graph.nodes)
            {
                visible.Add(map.toGlobalNodeId(id));
            }
            visible.Sort();
            log("-> setHeroNodesVisible({0})", string.Join(",", visible));
            client.setHeroNodesVisible(visible);

            log("-> playerInited({0})", p.heroId);
            client.playerInited(new ObjectId(p.heroId));

            log("-> enterToLocation({0}, {1}) scene '{2}'", _rLocation.entityId, map.locationId, map.description.clientName);
            client.enterToLocation(_rLocation, map.locationId);
            if (_closed)
            {
                return;
            }

            _location.restoreMove();

            _enterArmy();
            _enterShop();
            _enterOffer();
            _enterBattle();
            _enterPvp();
            _enterSocial();
            _enterClan();
            _enterQuest();
            _enterTutorial();

            bool first;
            lock (_server.players.sync)
            {
                first = !p.welcomed;
                p.welcomed = true;
            }
            if (first)
            {
                _welcome();
            }
        }

        // What each part of the game sends when the client enters its location (GameConnection.<Part>.cs).
        partial void _enterArmy();
        partial void _enterShop();
        partial void _enterOffer();
        partial void _enterBattle();
        partial void _enterPvp();
        partial void _enterSocial();
        partial void _enterClan();
        partial void _enterQuest();
        partial void _enterTutorial();

        /// <summary>The welcome message box (a text id of the texts file) and the welcome mail (a gift of the courier).</summary>
        private void _welcome()
        {
            log("-> onShowMessageBox({0}, question=false, template=true, id={1})", WELCOME_TEXT_ID, WELCOME_MESSAGE_BOX_ID);
            client.onShowMessageBox(WELCOME_TEXT_ID, false, true, WELCOME_MESSAGE_BOX_ID);

            PlayerState courier = _server.players.courier;
            if (courier == null || world.itemIds.Count == 0)
            {
                log("no courier or no item: no welcome mail");
                return;
            }
            giveGift(courier, player, world.itemIds[0]);
        }

        public void sendHeroDescription()
        {
            HeroDescription d;
            lock (_server.players.sync)
            {
                d = player.toHeroDescription(world);
            }
            log("-> setHeroDescription(level={0} gold={1} crystals={2} leadership={3} army={4} node={5} gifts={6})",
                d.level, d.gold, d.crystal, d.leadership, _armyText(d.activeArmyDescription), d.currentNodeId, d.gifts.Count);
            client.setHeroDescription(d);
        }

        private static string _armyText(ArmyDescription army)
        {
            List<string> parts = new List<string>();
            foreach (StackDescription s in army.stacks)
            {
                parts.Add(s.creature_id + "x" + s.count);
            }
            return "[" + string.Join(",", parts) + "]";
        }

        public static int unixTime()
        {
            return (int)(DateTime.UtcNow - PlayerState.UnixEpoch).TotalSeconds;
        }

        /// <summary>Runs a deferred step of this connection (a walk's arrival) under its lock, unless it closed.</summary>
        public void later(double seconds, Action action)
        {
            System.Threading.Timer timer = null;
            timer = new System.Threading.Timer(_ =>
            {
                timer.Dispose();
                lock (sync)
                {
                    if (_closed)
                    {
                        return;
                    }
                    try
                    {
                        action();
                        network.service();
                    }
                    catch (Exception e)
                    {
                        log("deferred step failed: {0}", e);
                    }
                }
            }, null, TimeSpan.FromSeconds(Math.Max(0.0, seconds)), Timeout.InfiniteTimeSpan);
        }

        /// <summary>Closes the connection with a reason the client shows (ClientNetwork: KICK_CLIENT).</summary>
        public void kick(CloseReason reason, int code, string text)
        {
            log("-> KICK_CLIENT {0} {1} {2}", reason, code, text);
            _send(Wire.Event, (byte)OperationCode.KICK_CLIENT, new Dictionary<byte, object>
            {
                { (byte)ParametersCode.CLOSE_REASON, (byte)reason },
                { (byte)ParametersCode.CLOSE_REASON_CODE, code },
                { (byte)ParametersCode.CLOSE_REASON_DATA, text }
            });
            close(text);
        }

        public void close(string why)
        {
            if (_closed)
            {
                return;
            }
            _closed = true;
            try
            {
                _tcp.Close();
            }
            catch (Exception)
            {
            }
            lock (sync)
            {
                network.onTransportClosed();
            }
            if (player != null)
            {
                lock (_server.players.sync)
                {
                    if (player.connection == this)
                    {
                        player.connection = null;
                    }
                }
            }
            log("disconnected ({0}): {1}", _peer, why);
            _server.forget(this);
        }

        private void _send(byte kind, byte code, Dictionary<byte, object> pars)
        {
            if (_closed)
            {
                return;
            }
            try
            {
                lock (_writeLock)
                {
                    Wire.WriteMessage(_stream, new Wire.Message { Kind = kind, Code = code, Parameters = pars });
                }
            }
            catch (Exception e)
            {
                log("send of {0} failed: {1}", (OperationCode)code, e.Message);
                close("send failed");
            }
        }

        // ---- ITransport: the runtime's operations to the client

        bool ITransport.connected
        {
            get { return _acknowledged && !_closed; }
        }

        void ITransport.sendOperation(byte operationCode, Dictionary<byte, object> parameters)
        {
            // the answer to a request of the client is a response; what the server starts is an event
            byte kind = operationCode == (byte)OperationCode.RCALL_RESPONSE || operationCode == (byte)OperationCode.NODE_ACKNOWLEDGE
                ? Wire.Response : Wire.Event;
            _send(kind, operationCode, parameters);
        }

        void ITransport.service()
        {
        }

        void ITransport.disconnect()
        {
            ThreadPool.QueueUserWorkItem(_ => close("closed by the runtime"));
        }
    }
}
