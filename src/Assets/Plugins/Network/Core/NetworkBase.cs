/*
 * The RPC runtime of one process, routing every operation between this side and its peers.
 * Outgoing calls reach sendOperation, which holds operations for localNodeId in a queue and hands
 * all others to the transport. Incoming operations enter onOperation: RCALL and BATCH_RCALL go
 * through _dispatch to the LEntityBase registered under the entity id, and RCALL_RESPONSE goes to
 * the responding Node, which holds the waiting call. service() must be called repeatedly, since it
 * pumps the transport, delivers the queued local operations, lets each Node time out its waiting
 * calls and now and then prunes the proxy table. The node, factory, proxy, local entity and queue
 * tables are guarded by one lock, and listeners are called on copies of the listener list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using Network.Core.Operations;
using Network.Core.RClasses;
using Network.Types;

namespace Network.Core
{
    /// <summary>
    /// The RPC runtime of one process: the nodes it talks to, the R-proxies it makes (createREntity), the local
    /// entities others call (LEntityBase, made by an ILocalEntityFactory) and the operations on the wire:
    ///   RCALL          { RCALL_METHOD: byte, RCALL_ENTITY: int[] {low, hi}, RCALL_TARGET_NODE_ID: int (host of the entity),
    ///                    RCALL_NODE_ID: int (caller), RCALL_NUMBER: short, INVOCATION_ID: int (0 = no result wanted),
    ///                    RCALL_DATA: Dictionary&lt;byte, object&gt; (the proxy's parameters) }
    ///   RCALL_RESPONSE { INVOCATION_ID: int, RCALL_RESPONSE_EVENT_DATA: the encoded result, RCALL_NODE_ID: int (responder),
    ///                    RCALL_TARGET_NODE_ID: int (the caller) }
    ///   BATCH_RCALL    { RCALL_METHOD, RCALL_ENTITY: int[] {low0, hi0, low1, hi1, ...}, RCALL_TARGET_NODE_ID, RCALL_NODE_ID, RCALL_DATA }
    /// Calls to entities of this very node (localNodeId) don't reach the transport: they are queued and delivered by service().
    /// </summary>
    public class NetworkBase
    {
        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(NetworkBase));

        /// <summary>
        /// Key of the proxy reuse table: the host node plus the entity id, so the same entity id on
        /// two nodes gives two proxies. The type id is not part of the key; createREntity compares
        /// it separately.
        /// </summary>
        private struct ProxyKey : IEquatable<ProxyKey>
        {
            public int nodeId;
            public EntityId entityId;

            public bool Equals(ProxyKey other)
            {
                return nodeId == other.nodeId && entityId == other.entityId;
            }

            public override bool Equals(object obj)
            {
                return obj is ProxyKey && Equals((ProxyKey)obj);
            }

            public override int GetHashCode()
            {
                // Both fields feed the hash, so keys that Equals calls equal always hash the same.
                return entityId.GetHashCode() * 31 + nodeId;
            }
        }

        /// <summary>
        /// An operation addressed to this node itself, held until service() passes it to
        /// onOperation.
        /// </summary>
        private struct QueuedOperation
        {
            public byte code;
            public Dictionary<byte, object> parameters;
        }

        /// <summary>
        /// Guards _nodes, _rFactories, _proxies, _localEntities and _localQueue.
        /// </summary>
        private readonly object _lock = new object();
        private readonly Dictionary<int, Node> _nodes = new Dictionary<int, Node>();
        private readonly Dictionary<int, RemoteEntityFactory> _rFactories = new Dictionary<int, RemoteEntityFactory>();
        /// <summary>
        /// Weak references, so this table alone does not keep a proxy alive; dead or destroyed
        /// entries leave on the next lookup of their key or in _pruneProxies.
        /// </summary>
        private readonly Dictionary<ProxyKey, WeakReference> _proxies = new Dictionary<ProxyKey, WeakReference>();
        private readonly Dictionary<EntityId, LEntityBase> _localEntities = new Dictionary<EntityId, LEntityBase>();
        private readonly Queue<QueuedOperation> _localQueue = new Queue<QueuedOperation>();
        private readonly List<INetworkListener> _listeners = new List<INetworkListener>();
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        /// <summary>
        /// Source of nextInvocationId; shared by every node of this network, so an invocation id is
        /// unique across nodes, not only within one.
        /// </summary>
        private int _invocationId;
        /// <summary>
        /// Incremented before use, so the first local entity gets id 1; ids of removed entities are
        /// not given out again.
        /// </summary>
        private long _nextLocalEntityId;
        private int _localNodeId = Consts.LOCAL_NODE_ID;
        /// <summary>
        /// Starts at 0, so the first prune comes once time passes PROXIES_PRUNE_PERIOD.
        /// </summary>
        private double _lastProxiesPrune;

        /// <summary>
        /// Seconds between two proxy prunes, measured on the time clock.
        /// </summary>
        private const double PROXIES_PRUNE_PERIOD = 30.0;

        public NetworkBase(ILocalEntityFactory localEntityFactory)
        {
            this.localEntityFactory = localEntityFactory;
        }

        public ITransport transport { get; set; }

        public ILocalEntityFactory localEntityFactory { get; set; }

        /// <summary>
        /// The id that other nodes know this process by (the client id that the server gives); the host node
        /// of the proxies made for local entities
        /// </summary>
        public int localNodeId
        {
            get { return _localNodeId; }
            set { _localNodeId = value; }
        }

        public bool connected
        {
            get { return transport != null && transport.connected; }
        }

        /// <summary>
        /// Logs every RCALL and response (Info level)
        /// </summary>
        public bool traceRCalls { get; set; }

        /// <summary>
        /// Seconds since the network was made; the clock of the response timeouts
        /// </summary>
        public double time
        {
            get { return _clock.Elapsed.TotalSeconds; }
        }

        public int badResponsesCount { get; private set; }

        /// <summary>
        /// Invocation id 0 means that no result is wanted in an RCALL, so 0 is skipped: when the
        /// counter wraps from int.MaxValue through the negatives up to 0, the next increment gives
        /// 1 instead.
        /// </summary>
        internal int nextInvocationId()
        {
            int id = Interlocked.Increment(ref _invocationId);
            if (id == 0)
            {
                id = Interlocked.Increment(ref _invocationId);
            }
            return id;
        }

        public void addListener(INetworkListener listener)
        {
            // Adding the same listener twice is ignored, so it is notified once per event.
            if (!_listeners.Contains(listener))
            {
                _listeners.Add(listener);
            }
        }

        public void removeListener(INetworkListener listener)
        {
            _listeners.Remove(listener);
        }

        // ---- nodes

        public Node findNode(int nodeId)
        {
            lock (_lock)
            {
                Node node;
                _nodes.TryGetValue(nodeId, out node);
                return node;
            }
        }

        /// <summary>
        /// Returns the open node with this id, or makes a new one; a closed node is replaced rather
        /// than reopened. onNewNode fires after the lock is released, on a copy of the listener
        /// list, so a listener can add or remove listeners.
        /// </summary>
        public Node getNode(int nodeId)
        {
            Node node;
            lock (_lock)
            {
                if (_nodes.TryGetValue(nodeId, out node) && !node.isClosed)
                {
                    return node;
                }
                node = new Node(this, nodeId);
                _nodes[nodeId] = node;
            }
            foreach (INetworkListener listener in _listeners.ToArray())
            {
                listener.onNewNode(node);
            }
            return node;
        }

        public List<Node> getNodes()
        {
            lock (_lock)
            {
                // A copy, so callers can iterate it while nodes are added or closed.
                return new List<Node>(_nodes.Values);
            }
        }

        /// <summary>
        /// The node is gone: its waiting calls fail with E_CALLBACK_BREAKCONN, its proxies stop being valid
        /// </summary>
        public void closeNode(int nodeId)
        {
            Node node;
            lock (_lock)
            {
                // A node that was never made only produces onLostNode; that notification runs
                // while the lock is held.
                if (!_nodes.TryGetValue(nodeId, out node))
                {
                    foreach (INetworkListener listener in _listeners.ToArray())
                    {
                        listener.onLostNode(nodeId);
                    }
                    return;
                }
            }
            // A node closed before gets no second onNodeClosed. The closed node stays in _nodes
            // until getNode replaces it.
            if (node.isClosed)
            {
                return;
            }
            node.close();
            foreach (INetworkListener listener in _listeners.ToArray())
            {
                listener.onNodeClosed(node);
            }
        }

        /// <summary>
        /// The transport's owner calls it when the connection ends: every remote node closes
        /// </summary>
        public virtual void onTransportClosed()
        {
            foreach (Node node in getNodes())
            {
                // The local node is kept open, so calls between entities of this process keep
                // working without the transport.
                if (node.nodeId != _localNodeId)
                {
                    closeNode(node.nodeId);
                }
            }
        }

        // ---- R-entities (proxies)

        public void registerREntityType(int typeId, RemoteEntityFactory factory)
        {
            lock (_lock)
            {
                // A later registration of the same type id replaces the earlier factory.
                _rFactories[typeId] = factory;
            }
        }

        /// <summary>
        /// Registers every R-proxy of the assembly: the REntityBase classes with a const int _typeId and
        /// a static remoteEntityFactoryFunc(NetworkBase, int[])
        /// </summary>
        public int registerREntityTypes(Assembly assembly)
        {
            // Returns how many proxy types were registered; classes that lack the public static
            // field or method are logged and skipped.
            int count = 0;
            foreach (Type type in assembly.GetTypes())
            {
                if (type.IsAbstract || !typeof(REntityBase).IsAssignableFrom(type))
                {
                    continue;
                }
                FieldInfo typeIdField = type.GetField("_typeId", BindingFlags.Public | BindingFlags.Static);
                MethodInfo factoryMethod = type.GetMethod("remoteEntityFactoryFunc", BindingFlags.Public | BindingFlags.Static,
                                                          null, new Type[] { typeof(NetworkBase), typeof(int[]) }, null);
                if (typeIdField == null || factoryMethod == null)
                {
                    _log.Warn("R-class {0} has no _typeId or remoteEntityFactoryFunc", type.FullName);
                    continue;
                }
                // The field value must be a boxed int for the unboxing cast, and the method must
                // fit the RemoteEntityFactory delegate, or CreateDelegate throws.
                registerREntityType((int)typeIdField.GetValue(null),
                                    (RemoteEntityFactory)Delegate.CreateDelegate(typeof(RemoteEntityFactory), factoryMethod));
                ++count;
            }
            return count;
        }

        public bool isREntityTypeRegistered(int typeId)
        {
            lock (_lock)
            {
                return _rFactories.ContainsKey(typeId);
            }
        }

        /// <summary>
        /// Makes the proxy of the entity that an RCALL value names (the int[] of RObjSerializer); null for a null entity.
        /// A live proxy of the same entity is given again.
        /// </summary>
        public REntityBase createREntity(object retValue)
        {
            // Any value that is not an int[] gives null; only a non-null value of another type is
            // logged.
            int[] pars = retValue as int[];
            if (pars == null)
            {
                if (retValue != null)
                {
                    _log.ErrorA("createREntity: {0} is not entity data", ObjToLogText.Get(retValue));
                }
                return null;
            }
            return createREntity(pars);
        }

        public REntityBase createREntity(int[] pars)
        {
            if (RObjSerializer.isNull(pars))
            {
                return null;
            }
            // The array layout follows RObjectDataIndexes: type id, host node and the two halves
            // of the entity id.
            int typeId = pars[(int)RObjectDataIndexes.TYPE];
            ProxyKey key = new ProxyKey
            {
                nodeId = pars[(int)RObjectDataIndexes.HOST_NODE_ID],
                entityId = new EntityId(pars[(int)RObjectDataIndexes.ENTITY_ID_LOW], pars[(int)RObjectDataIndexes.ENTITY_ID_HI])
            };
            RemoteEntityFactory factory;
            lock (_lock)
            {
                WeakReference weak;
                // A live proxy that is not destroyed and has the same type id is reused; a
                // collected, destroyed or differently typed entry is dropped and a new proxy made.
                if (_proxies.TryGetValue(key, out weak))
                {
                    REntityBase known = weak.Target as REntityBase;
                    if (known != null && !known.isDestroyed && known.typeId == typeId)
                    {
                        return known;
                    }
                    _proxies.Remove(key);
                }
                // The factory is looked up under the lock but called after it is released.
                if (!_rFactories.TryGetValue(typeId, out factory))
                {
                    factory = null;
                }
            }
            if (factory == null)
            {
                _log.ErrorA("createREntity: unknown R-class type id {0}", typeId);
                return null;
            }
            // The factory gets a copy of the array, so later changes by the caller do not reach
            // the proxy.
            REntityBase entity = factory(this, (int[])pars.Clone());
            lock (_lock)
            {
                // Replaces any entry of the same key with the new proxy.
                _proxies[key] = new WeakReference(entity);
            }
            return entity;
        }

        /// <summary>
        /// A proxy was answered with data it can't read (the generated processResponse calls it): the protocols differ
        /// </summary>
        public virtual void onBadRCallProcessResponse(Node node)
        {
            // Counts every bad response since the network was made; it is never reset here.
            ++badResponsesCount;
            _log.ErrorA("Bad RCALL response from {0}: the R-class declarations differ between this side and the server", node);
        }

        // ---- local entities

        /// <summary>
        /// Makes the dispatcher of obj (through the ILocalEntityFactory) and registers it; other nodes can call it then
        /// </summary>
        public LEntityBase registerLocalObject(object obj, int typeId)
        {
            // Returns null, after logging, when there is no factory or the factory makes nothing
            // for this type id.
            if (localEntityFactory == null)
            {
                _log.ErrorA("No local entity factory to register {0}", obj);
                return null;
            }
            LEntityBase entity = localEntityFactory.create(obj, typeId);
            if (entity == null)
            {
                _log.ErrorA("The local entity factory can't make type id {0} of {1}", typeId, obj);
                return null;
            }
            registerLocalEntity(entity);
            return entity;
        }

        public void registerLocalEntity(LEntityBase entity)
        {
            // isRegistered only means that a network is set, so an entity already given to any
            // network is refused here.
            if (entity.isRegistered)
            {
                _log.ErrorA("{0} is registered already", entity);
                return;
            }
            EntityId id = new EntityId(Interlocked.Increment(ref _nextLocalEntityId));
            // The id and network are set before the entity enters the table, so a lookup never
            // finds it half set up.
            entity.entityId = id;
            entity.network = this;
            lock (_lock)
            {
                _localEntities[id] = entity;
            }
        }

        public void removeLocalEntity(LEntityBase entity)
        {
            bool removed;
            lock (_lock)
            {
                removed = _localEntities.Remove(entity.entityId);
            }
            // destroy runs only when the entity was actually in the table, so removing it twice
            // destroys it once.
            if (removed && localEntityFactory != null)
            {
                localEntityFactory.destroy(entity);
            }
        }

        public LEntityBase getLocalEntity(EntityId entityId)
        {
            lock (_lock)
            {
                LEntityBase entity;
                _localEntities.TryGetValue(entityId, out entity);
                return entity;
            }
        }

        /// <summary>
        /// The proxy of a local entity, to pass it to other nodes (as RIBattleClient or RIChatClient are passed)
        /// </summary>
        public REntityBase createLocalREntity(LEntityBase entity)
        {
            // Registers the entity first when needed; its info then names localNodeId as host, so
            // calls through the proxy reach sendOperation's local queue rather than the transport.
            if (!entity.isRegistered)
            {
                registerLocalEntity(entity);
            }
            return createREntity(entity.info.toRObjData());
        }

        /// <summary>
        /// registerLocalObject, then the proxy of the new entity
        /// </summary>
        public REntityBase publishLocalObject(object obj, int typeId)
        {
            LEntityBase entity = registerLocalObject(obj, typeId);
            return entity != null ? createLocalREntity(entity) : null;
        }

        // ---- operations

        internal bool sendOperation(int targetNodeId, byte operationCode, Dictionary<byte, object> parameters)
        {
            // An operation to this node is queued, not sent, and counts as sent; the parameters
            // dictionary is kept by reference, so the caller must not change it afterwards.
            if (targetNodeId == _localNodeId)
            {
                lock (_lock)
                {
                    _localQueue.Enqueue(new QueuedOperation { code = operationCode, parameters = parameters });
                }
                return true;
            }
            // A false result lets Node.makeRCall fail the waiting call at once instead of waiting
            // for its timeout.
            if (transport == null || !transport.connected)
            {
                _log.ErrorA("Operation {0} to node {1} not sent: not connected", (OperationCode)operationCode, targetNodeId);
                return false;
            }
            transport.sendOperation(operationCode, parameters);
            return true;
        }

        /// <summary>
        /// Sends one call to many entities of one node (BatchSender)
        /// </summary>
        public bool sendBatchRCall(int nodeId, IList<EntityId> entities, short methodId, Dictionary<byte, object> data)
        {
            // An empty list sends nothing and reports success.
            if (entities.Count == 0)
            {
                return true;
            }
            // Entity i takes the ints 2i and 2i+1; two entities give {low0, hi0, low1, hi1}, as
            // _onBatchRCall reads them.
            int[] ids = new int[entities.Count * 2];
            for (int i = 0; i < entities.Count; ++i)
            {
                ids[i * 2] = entities[i].low;
                ids[i * 2 + 1] = entities[i].hi;
            }
            Dictionary<byte, object> operation = new Dictionary<byte, object>(5);
            operation[(byte)ParametersCode.RCALL_METHOD] = (byte)methodId;
            operation[(byte)ParametersCode.RCALL_ENTITY] = ids;
            operation[(byte)ParametersCode.RCALL_TARGET_NODE_ID] = nodeId;
            operation[(byte)ParametersCode.RCALL_NODE_ID] = _localNodeId;
            // A null data becomes an empty dictionary, because the receiver requires RCALL_DATA to
            // be a dictionary. No INVOCATION_ID is sent, so batch calls never get a response.
            operation[(byte)ParametersCode.RCALL_DATA] = data ?? RMethodParams.DictionaryEmpty;
            return sendOperation(nodeId, (byte)OperationCode.BATCH_RCALL, operation);
        }

        /// <summary>
        /// Entry of every operation that the transport receives
        /// </summary>
        public void onOperation(byte operationCode, Dictionary<byte, object> parameters)
        {
            // Any exception from a handler, a dispatcher, a listener or a response processor is
            // caught and logged, so one bad operation does not break the loop that delivers them.
            try
            {
                switch ((OperationCode)operationCode)
                {
                    case OperationCode.RCALL:
                        _onRCall(parameters);
                        break;
                    case OperationCode.RCALL_RESPONSE:
                        _onRCallResponse(parameters);
                        break;
                    case OperationCode.BATCH_RCALL:
                        _onBatchRCall(parameters);
                        break;
                    default:
                        if (!onOtherOperation(operationCode, parameters))
                        {
                            _log.Warn("Unhandled operation {0} {1}", (OperationCode)operationCode, ObjToLogText.Get(parameters));
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                _log.ErrorA("Operation {0} {1} failed: {2}", (OperationCode)operationCode, ObjToLogText.Get(parameters), e);
            }
        }

        /// <summary>
        /// Operations other than the calls (acknowledges, kicks, relay ones); true when handled
        /// </summary>
        protected virtual bool onOtherOperation(byte operationCode, Dictionary<byte, object> parameters)
        {
            return false;
        }

        /// <summary>
        /// Missing, null and wrongly typed values all throw InvalidDataException, which onOperation
        /// logs. The boxed type must match exactly: a short stored where an int is expected throws.
        /// </summary>
        private static T _get<T>(Dictionary<byte, object> parameters, ParametersCode code)
        {
            object value;
            if (parameters == null || !parameters.TryGetValue((byte)code, out value) || !(value is T))
            {
                throw new System.IO.InvalidDataException("Operation parameter " + code + " is missing or not " + typeof(T).Name);
            }
            return (T)value;
        }

        /// <summary>
        /// RCALL_TARGET_NODE_ID and RCALL_NUMBER are not read here.
        /// </summary>
        private void _onRCall(Dictionary<byte, object> parameters)
        {
            byte methodId = _get<byte>(parameters, ParametersCode.RCALL_METHOD);
            int[] ids = _get<int[]>(parameters, ParametersCode.RCALL_ENTITY);
            int callerNodeId = _get<int>(parameters, ParametersCode.RCALL_NODE_ID);
            int invocationId = _get<int>(parameters, ParametersCode.INVOCATION_ID);
            Dictionary<byte, object> data = _get<Dictionary<byte, object>>(parameters, ParametersCode.RCALL_DATA);
            if (ids.Length != 2)
            {
                throw new System.IO.InvalidDataException("RCALL entity must be 2 ints");
            }
            EntityId entityId = new EntityId(ids[0], ids[1]);
            // Makes the caller node when it is new, firing onNewNode, so the response below has a
            // node to go to.
            Node caller = getNode(callerNodeId);
            object result;
            bool done = _dispatch(caller, entityId, methodId, data, out result);
            // A response goes out only when the caller asked for one and the call succeeded; on an
            // unknown entity, an unknown method or an exception nothing is sent, and the caller
            // waits until its timeout.
            if (invocationId != 0 && done)
            {
                Dictionary<byte, object> response = new Dictionary<byte, object>(4);
                response[(byte)ParametersCode.INVOCATION_ID] = invocationId;
                // The key is set even when the result is null, as for void methods.
                response[(byte)ParametersCode.RCALL_RESPONSE_EVENT_DATA] = result;
                response[(byte)ParametersCode.RCALL_NODE_ID] = _localNodeId;
                response[(byte)ParametersCode.RCALL_TARGET_NODE_ID] = callerNodeId;
                // When the caller is this node, the response also enters the local queue and is
                // delivered by the next service().
                sendOperation(callerNodeId, (byte)OperationCode.RCALL_RESPONSE, response);
            }
        }

        private void _onBatchRCall(Dictionary<byte, object> parameters)
        {
            byte methodId = _get<byte>(parameters, ParametersCode.RCALL_METHOD);
            int[] ids = _get<int[]>(parameters, ParametersCode.RCALL_ENTITY);
            int callerNodeId = _get<int>(parameters, ParametersCode.RCALL_NODE_ID);
            Dictionary<byte, object> data = _get<Dictionary<byte, object>>(parameters, ParametersCode.RCALL_DATA);
            Node caller = getNode(callerNodeId);
            // Entities are read in pairs; an odd last int is ignored. Results are discarded
            // because nobody waits for them.
            for (int i = 0; i + 1 < ids.Length; i += 2)
            {
                object result;
                _dispatch(caller, new EntityId(ids[i], ids[i + 1]), methodId, data, out result);
            }
        }

        /// <summary>
        /// Returns false for an unknown entity, for an exception of the dispatcher, including a
        /// parameter of the wrong type, and for an unknown method id; only true lets _onRCall send
        /// a response.
        /// </summary>
        private bool _dispatch(Node caller, EntityId entityId, byte methodId, Dictionary<byte, object> data, out object result)
        {
            result = null;
            LEntityBase entity = getLocalEntity(entityId);
            if (entity == null)
            {
                _log.ErrorA("RCALL {0} from {1} to unknown local entity {2}", methodId, caller, entityId);
                return false;
            }
            if (traceRCalls)
            {
                _log.Info("RCALL <- {0} to {1} method {2} data {3}", caller, entity, methodId, ObjToLogText.Get(data));
            }
            // Timing runs only for entities with profileCalls; a call that throws is logged
            // without its time.
            Stopwatch watch = entity.profileCalls ? Stopwatch.StartNew() : null;
            bool known;
            try
            {
                known = entity.dispatch(caller, methodId, data, out result);
            }
            catch (Exception e)
            {
                _log.ErrorA("RCALL {0} of {1} from {2} failed: {3}", methodId, entity, caller, e);
                return false;
            }
            if (watch != null)
            {
                _log.Info("L-call {0}.{1} took {2:0.000} ms", entity.GetType().Name, methodId, watch.Elapsed.TotalMilliseconds);
            }
            if (!known)
            {
                _log.ErrorA("{0} has no method {1} (from {2})", entity, methodId, caller);
            }
            return known;
        }

        private void _onRCallResponse(Dictionary<byte, object> parameters)
        {
            int invocationId = _get<int>(parameters, ParametersCode.INVOCATION_ID);
            int responderNodeId = _get<int>(parameters, ParametersCode.RCALL_NODE_ID);
            object value;
            // A missing result key leaves value null.
            parameters.TryGetValue((byte)ParametersCode.RCALL_RESPONSE_EVENT_DATA, out value);
            // findNode rather than getNode, so a response never creates a node. A closed node is
            // still found, but close emptied its waiting calls, so Node.onResponse finds nothing
            // to complete.
            Node node = findNode(responderNodeId);
            if (node == null)
            {
                _log.ErrorA("Response {0} from unknown node {1}", invocationId, responderNodeId);
                return;
            }
            node.onResponse(invocationId, value);
        }

        /// <summary>
        /// Runs the transport, delivers the calls between local entities and fails the calls that waited too long.
        /// Call it every frame.
        /// </summary>
        public virtual void service()
        {
            // Order of one pass: the transport, then the local queue, then the timeouts of every
            // node against one clock reading, then the prune.
            if (transport != null)
            {
                transport.service();
            }
            int count;
            lock (_lock)
            {
                count = _localQueue.Count;
            }
            // only what was queued before this service: calls made by the delivered ones wait for the next
            for (int i = 0; i < count; ++i)
            {
                QueuedOperation op;
                lock (_lock)
                {
                    // The lock is taken per dequeue and released before delivery, so other threads
                    // and the delivered calls can enqueue meanwhile.
                    op = _localQueue.Dequeue();
                }
                onOperation(op.code, op.parameters);
            }
            double now = time;
            foreach (Node node in getNodes())
            {
                node.service(now);
            }
            // With time at 31.2 and the last prune at 0, the prune runs and the next one comes
            // after 61.2.
            if (now - _lastProxiesPrune > PROXIES_PRUNE_PERIOD)
            {
                _lastProxiesPrune = now;
                _pruneProxies();
            }
        }

        /// <summary>
        /// Forgets the collected or destroyed proxies of the reuse table
        /// </summary>
        private void _pruneProxies()
        {
            lock (_lock)
            {
                // Dead keys are collected first and removed after the loop, since a Dictionary
                // must not change while it is enumerated.
                List<ProxyKey> dead = null;
                foreach (KeyValuePair<ProxyKey, WeakReference> pair in _proxies)
                {
                    REntityBase entity = pair.Value.Target as REntityBase;
                    if (entity == null || entity.isDestroyed)
                    {
                        if (dead == null)
                        {
                            dead = new List<ProxyKey>();
                        }
                        dead.Add(pair.Key);
                    }
                }
                if (dead != null)
                {
                    foreach (ProxyKey key in dead)
                    {
                        _proxies.Remove(key);
                    }
                }
            }
        }
    }
}
