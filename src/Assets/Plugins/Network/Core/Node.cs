/*
 * Keeps the outgoing side of the calls to one peer node. makeRCall builds the RCALL operation and
 * sends it through NetworkBase.sendOperation; when both a response processor and a callback are
 * given, it first stores a PendingCall under a network-wide invocation id. That call then leaves
 * the table exactly once, through _takePending or under the same lock: by onResponse when
 * NetworkBase gets the RCALL_RESPONSE, by service when it waits too long, by close when the node
 * goes away, or by a failed send. Callbacks and processors always run after the lock is released.
 * The node also counts, per entity id, the proxies on this side that point to it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Network.Core.Operations;
using Network.Core.RClasses;
using Network.Types;

namespace Network.Core
{
    /// <summary>
    /// A peer process that hosts entities (a location server, a battle server, the client itself...).
    /// It sends the RCALLs to its entities and keeps the calls that wait for a result, by invocation id,
    /// until the RCALL_RESPONSE comes, the wait times out or the node closes.
    /// </summary>
    public class Node : INode
    {
        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(Node));

        /// <summary>
        /// What decoding the result needs (processor and methodId), where it goes (callback) and
        /// when the wait began, in seconds of network.time.
        /// </summary>
        private sealed class PendingCall
        {
            public short methodId;
            public IResponseProcessor processor;
            public Delegate callback;
            public double startTime;
        }

        private readonly object _lock = new object();
        private readonly NetworkBase _network;
        private readonly int _nodeId;
        private readonly Dictionary<int, PendingCall> _pending = new Dictionary<int, PendingCall>();
        /// <summary>
        /// Reference count per entity id, raised by addREntity and lowered by removeREntity.
        /// </summary>
        private readonly Dictionary<EntityId, int> _rEntities = new Dictionary<EntityId, int>();
        private int _callNumber;
        /// <summary>
        /// Set once by close and never cleared; NetworkBase.getNode replaces a closed node rather
        /// than reusing it.
        /// </summary>
        private bool _closed;

        public Node(NetworkBase network, int nodeId)
        {
            _network = network;
            _nodeId = nodeId;
        }

        public int nodeId
        {
            get { return _nodeId; }
        }

        public string name { get; set; }

        public NetworkBase network
        {
            get { return _network; }
        }

        public bool isClosed
        {
            get { return _closed; }
        }

        public bool isLocal
        {
            get { return _nodeId == _network.localNodeId; }
        }

        public int pendingCallsCount
        {
            get
            {
                lock (_lock)
                {
                    return _pending.Count;
                }
            }
        }

        /// <summary>
        /// Number of live proxies on this side that point to entities of this node
        /// </summary>
        public int rEntitiesCount
        {
            get
            {
                lock (_lock)
                {
                    return _rEntities.Count;
                }
            }
        }

        public void makeRCall(EntityId entityId, byte methodId, Dictionary<byte, object> data, IResponseProcessor responseProc, Delegate userCallback)
        {
            if (_closed)
            {
                _log.ErrorA("RCALL {0} to entity {1} of closed node {2}", methodId, entityId, _nodeId);
                // Only a call that wanted a result gets a BREAKCONN report; a call without
                // callback is just dropped.
                if (responseProc != null && userCallback != null)
                {
                    failCallback(userCallback, Consts.E_CALLBACK_BREAKCONN);
                }
                return;
            }

            int invocationId = 0;
            short callNumber;
            lock (_lock)
            {
                // Masked to 0..32767 so the short is never negative: after 32767 the next number
                // is 32768 & 0x7fff = 0.
                callNumber = (short)(++_callNumber & 0x7fff);
                // Without both a processor and a callback the invocation id stays 0, which tells
                // the receiver to send no response.
                if (responseProc != null && userCallback != null)
                {
                    invocationId = _network.nextInvocationId();
                    // Stored before sending, so even a fast response, or a local one delivered by
                    // the next service(), finds it.
                    _pending[invocationId] = new PendingCall
                    {
                        methodId = methodId,
                        processor = responseProc,
                        callback = userCallback,
                        startTime = _network.time
                    };
                }
            }

            Dictionary<byte, object> operation = new Dictionary<byte, object>(7);
            operation[(byte)ParametersCode.RCALL_METHOD] = methodId;
            // Exactly two ints, as NetworkBase._onRCall requires.
            operation[(byte)ParametersCode.RCALL_ENTITY] = new int[] { entityId.low, entityId.hi };
            operation[(byte)ParametersCode.RCALL_TARGET_NODE_ID] = _nodeId;
            operation[(byte)ParametersCode.RCALL_NODE_ID] = _network.localNodeId;
            operation[(byte)ParametersCode.RCALL_NUMBER] = callNumber;
            operation[(byte)ParametersCode.INVOCATION_ID] = invocationId;
            operation[(byte)ParametersCode.RCALL_DATA] = data ?? RMethodParams.DictionaryEmpty;

            if (_network.traceRCalls)
            {
                _log.Info("RCALL -> node {0} entity {1} method {2} inv {3} data {4}", _nodeId, entityId, methodId, invocationId, ObjToLogText.Get(data));
            }
            if (!_network.sendOperation(_nodeId, (byte)OperationCode.RCALL, operation) && invocationId != 0)
            {
                // The call may already be gone, taken by a close on another thread, so null is
                // skipped.
                PendingCall call = _takePending(invocationId);
                if (call != null)
                {
                    failCallback(call.callback, Consts.E_CALLBACK_BREAKCONN);
                }
            }
        }

        public void addREntity(REntityInfo einfo)
        {
            lock (_lock)
            {
                int count;
                _rEntities.TryGetValue(einfo.entityId, out count);
                // A missing entry counts as 0, so two proxies of one entity give a count of 2.
                _rEntities[einfo.entityId] = count + 1;
            }
        }

        public void removeREntity(REntityInfo einfo)
        {
            lock (_lock)
            {
                int count;
                if (_rEntities.TryGetValue(einfo.entityId, out count))
                {
                    // A count of 1 or less removes the entry; an unknown entity id is ignored.
                    if (count <= 1)
                    {
                        _rEntities.Remove(einfo.entityId);
                    }
                    else
                    {
                        _rEntities[einfo.entityId] = count - 1;
                    }
                }
            }
        }

        public bool hasREntity(EntityId entityId)
        {
            lock (_lock)
            {
                return _rEntities.ContainsKey(entityId);
            }
        }

        private PendingCall _takePending(int invocationId)
        {
            lock (_lock)
            {
                PendingCall call;
                // Lookup and removal share one lock, so a waiting call is handed out once, to
                // whichever of response, timeout, close or send failure comes first.
                if (_pending.TryGetValue(invocationId, out call))
                {
                    _pending.Remove(invocationId);
                }
                return call;
            }
        }

        /// <summary>
        /// The result of a call to this node arrived: hands it to the proxy that made the call
        /// </summary>
        internal void onResponse(int invocationId, object retValue)
        {
            PendingCall call = _takePending(invocationId);
            if (call == null)
            {
                // A response that arrives after its timeout or after close lands here and is
                // dropped.
                _log.Warn("Response of node {0} to unknown or expired invocation {1}", _nodeId, invocationId);
                return;
            }
            if (_network.traceRCalls)
            {
                _log.Info("RCALL_RESPONSE <- node {0} method {1} inv {2} value {3}", _nodeId, call.methodId, invocationId, ObjToLogText.Get(retValue));
            }
            // The processor decodes retValue and invokes the callback; it runs outside the lock,
            // so it can start new calls.
            call.processor.processResponse(this, call.methodId, retValue, call.callback);
        }

        /// <summary>
        /// Fails the calls that waited longer than Consts.RESPONSE_WAITER_TIMEOUT
        /// </summary>
        internal void service(double now)
        {
            List<PendingCall> expired = null;
            lock (_lock)
            {
                if (_pending.Count == 0)
                {
                    return;
                }
                List<int> expiredIds = null;
                foreach (KeyValuePair<int, PendingCall> pair in _pending)
                {
                    // Strictly greater: a call waiting exactly RESPONSE_WAITER_TIMEOUT seconds
                    // expires on a later pass.
                    if (now - pair.Value.startTime > Consts.RESPONSE_WAITER_TIMEOUT)
                    {
                        if (expiredIds == null)
                        {
                            expiredIds = new List<int>();
                        }
                        expiredIds.Add(pair.Key);
                    }
                }
                if (expiredIds != null)
                {
                    expired = new List<PendingCall>(expiredIds.Count);
                    foreach (int id in expiredIds)
                    {
                        expired.Add(_pending[id]);
                        _pending.Remove(id);
                    }
                }
            }
            // Callbacks run after the lock is released and enumeration is over, so a callback that
            // calls makeRCall can add to _pending.
            if (expired != null)
            {
                foreach (PendingCall call in expired)
                {
                    _log.ErrorA("Call of method {0} on node {1} timed out", call.methodId, _nodeId);
                    failCallback(call.callback, Consts.E_CALLBACK_TIMEOUT);
                }
            }
        }

        /// <summary>
        /// The node is gone (connection lost or closed): the calls that wait get E_CALLBACK_BREAKCONN
        /// </summary>
        internal void close()
        {
            List<PendingCall> pending;
            lock (_lock)
            {
                if (_closed)
                {
                    return;
                }
                _closed = true;
                // Copied and cleared under the lock, then failed outside it; later makeRCall calls
                // see _closed and fail at once.
                pending = new List<PendingCall>(_pending.Values);
                _pending.Clear();
            }
            foreach (PendingCall call in pending)
            {
                failCallback(call.callback, Consts.E_CALLBACK_BREAKCONN);
            }
        }

        /// <summary>
        /// Invokes a result callback (result, status) with the default result and an error status,
        /// unless its target cancels callbacks (IMayCancelCallback)
        /// </summary>
        public static void failCallback(Delegate callback, int status)
        {
            if (callback == null)
            {
                return;
            }
            // A target that reports isCancelCallback gets no call at all.
            IMayCancelCallback cancel = callback.Target as IMayCancelCallback;
            if (cancel != null && cancel.isCancelCallback)
            {
                return;
            }
            // The callback must take exactly two parameters, (result, status); the result is the
            // default of its type, such as 0 for an int or null for a class.
            ParameterInfo[] parameters = callback.GetType().GetMethod("Invoke").GetParameters();
            if (parameters.Length != 2)
            {
                _log.ErrorA("Can't report status {0} to callback {1}: it takes {2} parameters", status, callback.Method.Name, parameters.Length);
                return;
            }
            Type resultType = parameters[0].ParameterType;
            object result = resultType.IsValueType ? Activator.CreateInstance(resultType) : null;
            try
            {
                // Only exceptions thrown inside the callback, wrapped in
                // TargetInvocationException, are caught and logged.
                callback.DynamicInvoke(result, status);
            }
            catch (TargetInvocationException e)
            {
                _log.ErrorA("Callback {0} failed on status {1}: {2}", callback.Method.Name, status, e.InnerException);
            }
        }

        public override string ToString()
        {
            // Prints as "Node 5", or "Node 5 'battle'" when a name is set.
            return string.Format("Node {0}{1}", _nodeId, string.IsNullOrEmpty(name) ? "" : " '" + name + "'");
        }
    }
}
