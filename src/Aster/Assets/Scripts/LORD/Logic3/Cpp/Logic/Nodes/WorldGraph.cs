using System;
using System.Collections.Generic;
using Common.Logger;
using Logic;
using Storage;

namespace AI
{
    /// <summary>
    /// The graph of an adventure map: nodes joined by paths of a given length (the "links" of each node of
    /// the location's "kbamap" folder; a link is two-way). Gives the neighbours of a node and the shortest
    /// path between two nodes that the hero can walk.
    /// </summary>
    public class WorldGraph
    {
        private static readonly Logger _Log = Logger.get(typeof(WorldGraph));

        /// <summary>A direct path between two neighbour nodes.</summary>
        public class Link
        {
            public uint from;
            public uint to;
            public float length;
        }

        /// <summary>A path over several links, from the first node to the last.</summary>
        public class MultiLink
        {
            public List<uint> nodes = new List<uint>();
            public List<Link> links = new List<Link>();
            public float length;

            public uint startNodeId
            {
                get { return nodes.Count > 0 ? nodes[0] : uint.MaxValue; }
            }

            public uint endNodeId
            {
                get { return nodes.Count > 0 ? nodes[nodes.Count - 1] : uint.MaxValue; }
            }
        }

        private readonly Dictionary<uint, Dictionary<uint, Link>> _links = new Dictionary<uint, Dictionary<uint, Link>>();

        public string name { get; private set; }
        public string prefix { get; private set; }

        /// <summary>Builds the graph from the nodes folder of a location; prefix filters node folder names.</summary>
        public WorldGraph(CStorageFolder nodesFolder, string prefix, string worldName)
        {
            this.name = worldName;
            this.prefix = prefix ?? string.Empty;
            if (nodesFolder == null)
            {
                return;
            }
            foreach (CStorageItem item in nodesFolder.Items)
            {
                CStorageFolder fld = item as CStorageFolder;
                if (fld == null || (this.prefix.Length > 0 && !fld.Name.StartsWith(this.prefix, StringComparison.Ordinal)))
                {
                    continue;
                }
                NodeDescription node = new NodeDescription();
                node.Deserialize(fld);
                if (!_links.ContainsKey(node.uid))
                {
                    _links.Add(node.uid, new Dictionary<uint, Link>());
                }
                foreach (NodeDescription.Link l in node.links)
                {
                    addLink(node.uid, l.nodeId, l.length);
                }
            }
            _Log.Info("World graph '{0}': {1} nodes", worldName, _links.Count);
        }

        public WorldGraph()
        {
            name = string.Empty;
            prefix = string.Empty;
        }

        public void addLink(uint a, uint b, float length)
        {
            if (a == b || a == uint.MaxValue || b == uint.MaxValue)
            {
                return;
            }
            _addOneWay(a, b, length);
            _addOneWay(b, a, length);
        }

        private void _addOneWay(uint from, uint to, float length)
        {
            Dictionary<uint, Link> links;
            if (!_links.TryGetValue(from, out links))
            {
                links = new Dictionary<uint, Link>();
                _links.Add(from, links);
            }
            links[to] = new Link { from = from, to = to, length = length };
        }

        public IEnumerable<uint> nodes
        {
            get { return _links.Keys; }
        }

        public bool hasNode(uint nodeId)
        {
            return _links.ContainsKey(nodeId);
        }

        /// <summary>The nodes joined to nodeId by a direct path.</summary>
        public List<uint> getNeighbours(uint nodeId)
        {
            Dictionary<uint, Link> links;
            return _links.TryGetValue(nodeId, out links) ? new List<uint>(links.Keys) : new List<uint>();
        }

        public Link getLink(uint from, uint to)
        {
            Dictionary<uint, Link> links;
            Link res = null;
            if (_links.TryGetValue(from, out links))
            {
                links.TryGetValue(to, out res);
            }
            return res;
        }

        /// <summary>
        /// Shortest path (Dijkstra over the link lengths) from srcNodeId to dstNodeId. The hero can't pass
        /// through a node that the location reports disabled (locked); the destination itself may be one.
        /// Null when there is no path.
        /// </summary>
        public MultiLink makePath(uint srcNodeId, uint dstNodeId, Location location)
        {
            return makePath(srcNodeId, dstNodeId, id => location == null || _isPassable(location, id));
        }

        private static bool _isPassable(Location location, uint nodeId)
        {
            CFlags flags = location.getNodeDisabledState(nodeId);
            return flags == null || flags.Flags == 0;
        }

        public MultiLink makePath(uint srcNodeId, uint dstNodeId, Func<uint, bool> canPassThrough)
        {
            if (!_links.ContainsKey(srcNodeId) || !_links.ContainsKey(dstNodeId))
            {
                return null;
            }
            var dist = new Dictionary<uint, float>();
            var prev = new Dictionary<uint, uint>();
            var done = new HashSet<uint>();
            dist[srcNodeId] = 0f;
            while (true)
            {
                uint cur = uint.MaxValue;
                float best = float.MaxValue;
                foreach (var p in dist)
                {
                    if (!done.Contains(p.Key) && p.Value < best)
                    {
                        best = p.Value;
                        cur = p.Key;
                    }
                }
                if (cur == uint.MaxValue)
                {
                    return null;
                }
                if (cur == dstNodeId)
                {
                    break;
                }
                done.Add(cur);
                if (cur != srcNodeId && canPassThrough != null && !canPassThrough(cur))
                {
                    continue;
                }
                foreach (Link l in _links[cur].Values)
                {
                    float d = best + l.length;
                    float old;
                    if (!done.Contains(l.to) && (!dist.TryGetValue(l.to, out old) || d < old))
                    {
                        dist[l.to] = d;
                        prev[l.to] = cur;
                    }
                }
            }

            MultiLink res = new MultiLink { length = dist[dstNodeId] };
            uint n = dstNodeId;
            res.nodes.Add(n);
            while (n != srcNodeId)
            {
                uint p = prev[n];
                res.links.Insert(0, getLink(p, n));
                res.nodes.Insert(0, p);
                n = p;
            }
            return res;
        }
    }
}
