/*
 * Groups target entity ids by the node that hosts them, then sendData passes each group, with one
 * method id and one parameter dictionary, to NetworkBase.sendBatchRCall. Targets must be added
 * before sendData. Sending leaves the groups in place, so the same sender can repeat calls until
 * clear empties it.
 */
using System.Collections.Generic;
using Network.Core.RClasses;
using Network.Types;

namespace Network.Core.Batch
{
    /// <summary>
    /// Sends one call to many entities at once (the static BatchSender overloads of the proxies, for methods marked
    /// [RemoteMethod(Batching.BATCH_ENABLED)]): one BATCH_RCALL per host node instead of one RCALL per entity
    /// </summary>
    public sealed class BatchSender
    {
        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(BatchSender));

        private readonly NetworkBase _network;
        /// <summary>
        /// Maps a host node id to the distinct entity ids on that node. A node gets a list only
        /// once a target on it is added.
        /// </summary>
        private readonly Dictionary<int, List<EntityId>> _targets = new Dictionary<int, List<EntityId>>();

        public BatchSender(NetworkBase network)
        {
            _network = network;
        }

        public BatchSender(NetworkBase network, IEnumerable<REntityBase> targets)
            : this(network)
        {
            foreach (REntityBase target in targets)
            {
                add(target);
            }
        }

        public int count { get; private set; }

        public void add(REntityBase target)
        {
            // Invalid targets are dropped silently. Targets of another network are logged and
            // dropped, so count holds only ids that can be sent.
            if (!REntityBase.isValid(target))
            {
                return;
            }
            if (target.network != _network)
            {
                _log.ErrorA("{0} belongs to another network", target);
                return;
            }
            List<EntityId> ids;
            if (!_targets.TryGetValue(target.hostNodeId, out ids))
            {
                ids = new List<EntityId>();
                _targets[target.hostNodeId] = ids;
            }
            // A target added twice keeps one id, so count counts distinct entities rather than add
            // calls. Contains scans the node's whole list.
            if (!ids.Contains(target.entityId))
            {
                ids.Add(target.entityId);
                ++count;
            }
        }

        public void clear()
        {
            _targets.Clear();
            count = 0;
        }

        public void sendData(short methodId, Dictionary<byte, object> data)
        {
            // Each host node gets one call; with no targets, nothing is sent.
            foreach (KeyValuePair<int, List<EntityId>> pair in _targets)
            {
                _network.sendBatchRCall(pair.Key, pair.Value, methodId, data);
            }
        }
    }
}
