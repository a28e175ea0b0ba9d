using System;
using System.Collections.Generic;
using System.IO;
using Network.Core.BinSaver;
using Network.Core.RClasses;
using Network.Types;

namespace Network.Core
{
    /// <summary>
    /// Base of the local dispatchers: an entity of this node that other nodes call. A dispatcher (LI&lt;Name&gt;) wraps
    /// the object that implements a [RemoteClass] interface and turns each incoming RCALL (method id and parameter
    /// dictionary, encoded as the matching RI&lt;Name&gt; proxy encodes them) into the call of that object's method.
    /// </summary>
    public abstract class LEntityBase
    {
        private readonly object _target;
        private readonly bool _profileCalls;

        protected LEntityBase(object target, Type remoteInterface)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }
            if (remoteInterface != null && !remoteInterface.IsInstanceOfType(target))
            {
                throw new ArgumentException(target.GetType().FullName + " does not implement " + remoteInterface.FullName);
            }
            _target = target;
            this.remoteInterface = remoteInterface;
            if (remoteInterface != null)
            {
                object[] attrs = remoteInterface.GetCustomAttributes(typeof(LCallsProfilerAttribute), false);
                _profileCalls = attrs.Length > 0 && ((LCallsProfilerAttribute)attrs[0]).enabled;
            }
        }

        public object target
        {
            get { return _target; }
        }

        public Type remoteInterface { get; private set; }

        /// <summary>
        /// Type id shared with the R-proxy of the same interface
        /// </summary>
        public abstract int typeId { get; }

        public abstract string md5 { get; }

        public EntityId entityId { get; internal set; }

        public NetworkBase network { get; internal set; }

        public bool isRegistered
        {
            get { return network != null; }
        }

        /// <summary>
        /// [LCallsProfiler(true)] on the interface: NetworkBase logs how long each incoming call took
        /// </summary>
        public bool profileCalls
        {
            get { return _profileCalls; }
        }

        /// <summary>
        /// Entity data of this entity as a proxy on another node must get it (RObjSerializer format)
        /// </summary>
        public REntityInfo info
        {
            get { return new REntityInfo(entityId, network != null ? network.localNodeId : Consts.INVALID_NODE_ID, typeId); }
        }

        /// <summary>
        /// Executes an incoming call. Returns false for an unknown method id; result is the encoded return value
        /// (null for void methods). Throws on parameters of a wrong type.
        /// </summary>
        public bool dispatch(Node caller, short methodId, Dictionary<byte, object> pars, out object result)
        {
            result = null;
            if (methodId == RMethodIds.COMMIT_CHANGES || methodId == RMethodIds.APPLY_CHANGES)
            {
                byte[] data = _param<byte[]>(pars, 0);
                return _applyChanges(new Reader(network, data));
            }
            return _call(caller, methodId, pars, out result);
        }

        protected abstract bool _call(Node caller, short methodId, Dictionary<byte, object> pars, out object result);

        /// <summary>
        /// Applies the field changes that a proxy committed; entities without remote fields accept only empty data
        /// </summary>
        protected virtual bool _applyChanges(Reader reader)
        {
            return reader.isEnd;
        }

        // Parameter decoders that mirror the encoders of the generated proxies

        protected static T _param<T>(Dictionary<byte, object> pars, byte index)
        {
            object value;
            if (pars == null || !pars.TryGetValue(index, out value))
            {
                throw new InvalidDataException("Parameter " + index + " is missing");
            }
            if (value == null)
            {
                if (typeof(T).IsValueType)
                {
                    throw new InvalidDataException("Parameter " + index + " is null, " + typeof(T).Name + " expected");
                }
                return default(T);
            }
            if (!(value is T))
            {
                throw new InvalidDataException("Parameter " + index + " is " + value.GetType().Name + ", " + typeof(T).Name + " expected");
            }
            return (T)value;
        }

        protected T _struct<T>(Dictionary<byte, object> pars, byte index) where T : IDataStruct, new()
        {
            bool ok;
            T value = StructDeserializer.fromArray<T>(network, _param<byte[]>(pars, index), out ok);
            if (!ok)
            {
                throw new InvalidDataException("Parameter " + index + " is not a " + typeof(T).Name);
            }
            return value;
        }

        protected List<T> _structList<T>(Dictionary<byte, object> pars, byte index) where T : IDataStruct, new()
        {
            bool ok;
            List<T> value = ListDeserializer.fromArray_IDataStruct<T>(network, _param<byte[]>(pars, index), out ok);
            if (!ok)
            {
                throw new InvalidDataException("Parameter " + index + " is not a list of " + typeof(T).Name);
            }
            return value;
        }

        protected delegate List<T> ListReader<T>(NetworkBase network, byte[] data, out bool success);

        protected List<T> _list<T>(Dictionary<byte, object> pars, byte index, ListReader<T> reader)
        {
            bool ok;
            List<T> value = reader(network, _param<byte[]>(pars, index), out ok);
            if (!ok)
            {
                throw new InvalidDataException("Parameter " + index + " is not a list of " + typeof(T).Name);
            }
            return value;
        }

        protected T _robj<T>(Dictionary<byte, object> pars, byte index) where T : REntityBase
        {
            int[] data = _param<int[]>(pars, index);
            if (RObjSerializer.isNull(data))
            {
                return null;
            }
            T value = network.createREntity(data) as T;
            if (value == null)
            {
                throw new InvalidDataException("Parameter " + index + " is not a " + typeof(T).Name);
            }
            return value;
        }

        public override string ToString()
        {
            return string.Format("{0}(entity {1} -> {2})", GetType().Name, entityId, _target.GetType().Name);
        }
    }
}
