using System;
using System.Collections.Generic;
using Network.Types;

namespace Network.Core.RClasses
{
    /// <summary>
    /// Base of the generated R-proxies: a local handle of an entity that lives on another node (or on this one).
    /// rCall/rCallWithRet send an RCALL with the proxy's entity id to the entity's host node; the result of
    /// rCallWithRet comes back through processResponse of the IResponseProcessor given (the proxy itself).
    /// </summary>
    public abstract class REntityBase : IResponseProcessor, IDisposable
    {
        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(REntityBase));

        private readonly NetworkBase _network;
        private readonly REntityInfo _info;
        private volatile bool _destroyed;

        protected REntityBase(NetworkBase network, int[] pars)
        {
            _network = network;
            _info = REntityInfo.fromRObjData(pars);
            if (_info == null)
            {
                _log.ErrorA("{0} created with bad entity data {1}", GetType().Name, ObjToLogText.Get(pars));
                _destroyed = true;
                return;
            }
            if (_network != null)
            {
                _network.getNode(_info.hostNodeId).addREntity(_info);
            }
        }

        public abstract string md5 { get; }

        public abstract int typeId { get; }

        public NetworkBase network
        {
            get { return _network; }
        }

        public REntityInfo info
        {
            get { return _info; }
        }

        public EntityId entityId
        {
            get { return _info != null ? _info.entityId : EntityId.Invalid; }
        }

        public int hostNodeId
        {
            get { return _info != null ? _info.hostNodeId : Consts.INVALID_NODE_ID; }
        }

        public Node node
        {
            get { return _network != null && _info != null ? _network.findNode(_info.hostNodeId) : null; }
        }

        public bool isDestroyed
        {
            get { return _destroyed; }
        }

        /// <summary>
        /// True for a proxy that can still be called: not null, not destroyed, and its host node not closed
        /// </summary>
        public static bool isValid(REntityBase entity)
        {
            if (entity == null || entity.isDestroyed || entity._network == null)
            {
                return false;
            }
            Node hostNode = entity.node;
            return hostNode == null || !hostNode.isClosed;
        }

        protected void rCall(short methodId, Dictionary<byte, object> pars)
        {
            _makeRCall(methodId, pars, null, null);
        }

        protected void rCallWithRet(short methodId, Dictionary<byte, object> pars, IResponseProcessor responseProcessor, Delegate callback)
        {
            _makeRCall(methodId, pars, responseProcessor, callback);
        }

        private void _makeRCall(short methodId, Dictionary<byte, object> pars, IResponseProcessor responseProcessor, Delegate callback)
        {
            if (_destroyed)
            {
                _log.ErrorA("Call of method {0} of destroyed '{1}'", methodId, this);
                return;
            }
            if (_network == null)
            {
                _log.ErrorA("Call of method {0} of '{1}' that has no network", methodId, this);
                return;
            }
            if (methodId < 0 || methodId > byte.MaxValue)
            {
                _log.ErrorA("Bad method id {0} of '{1}'", methodId, this);
                return;
            }
            _network.getNode(_info.hostNodeId).makeRCall(_info.entityId, (byte)methodId, pars, responseProcessor, callback);
        }

        public abstract void processResponse(Node responsedNode, short methodId, object retValue, object callback);

        /// <summary>
        /// Forgets the remote entity: the proxy can't be called any more. Called by Dispose and by the generated finalizers
        /// (so it may run on the finalizer thread).
        /// </summary>
        protected void _destroy()
        {
            if (_destroyed)
            {
                return;
            }
            _destroyed = true;
            if (_network != null && _info != null)
            {
                Node hostNode = _network.findNode(_info.hostNodeId);
                if (hostNode != null)
                {
                    hostNode.removeREntity(_info);
                }
            }
        }

        public void Dispose()
        {
            _destroy();
            GC.SuppressFinalize(this);
        }

        public override string ToString()
        {
            return string.Format("{0}({1})", GetType().Name, _info != null ? _info.ToString() : "invalid");
        }
    }
}
