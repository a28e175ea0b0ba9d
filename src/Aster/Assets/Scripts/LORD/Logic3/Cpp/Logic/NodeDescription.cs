/*
 * Holds node descriptions keyed by uid, loads and saves them through the shared
 * InfoDictionaryLoader, and finds nodes by uid or by tag. A castle node subtype replaces the label
 * getter with a fixed text key.
 */
using System.Collections.Generic;
using System.Linq;

using Storage;

namespace Logic
{
    /// <summary>
    /// Bit flags built with CFlags.sSetBit at positions 1, 2 and 3, so they can be combined in one
    /// uint.
    /// </summary>
    public static class NodeActivityFlags
    {
        public static uint LOCK_BY_CONDITION = CFlags.sSetBit(1);
        public static uint LOCK_BY_FRIENDS = CFlags.sSetBit(2);
        public static uint LOCK_CAN_BUY_UNLOCK = CFlags.sSetBit(3);
    }

    public class NodeContainer : System.Collections.IEnumerable
    {
        private const string NC_NODE_FLD_NAME = "kmpnt";
        /// <summary>
        /// Deserialize replaces this reference, so a map taken earlier from Nodes is not the one
        /// used afterwards.
        /// </summary>
        private Dictionary<uint, NodeDescription> _items = new Dictionary<uint, NodeDescription>();

        public NodeContainer()
        {
        }

        public Dictionary<uint, NodeDescription> Nodes
        {
            get { return _items; }
        }

        public void Deserialize(CStorageFolder from)
        {
            // Clear empties the old map before it is replaced, so a map that a caller got earlier
            // from Nodes is left empty too.
            _items.Clear();
            _items = Storage.InfoDictionaryLoader<NodeDescription>.Load(from);
        }

        public void Serialize(CStorageFolder to, string folderName)
        {
            Storage.InfoDictionaryLoader<NodeDescription>.Save(_items, folderName, NC_NODE_FLD_NAME, to);
        }

        /// <summary>
        /// Enumeration yields KeyValuePair&lt;uint, NodeDescription&gt; entries rather than bare
        /// descriptions.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        public NodeDescription getNodeInfo(uint uid)
        {
            NodeDescription res = null;
            _items.TryGetValue(uid, out res);
            return res;
        }

        /// <summary>
        /// Linear scan that returns the first node whose tag matches, in dictionary order, or null.
        /// </summary>
        public NodeDescription getNodeInfo(string nodeTag)
        {
            foreach (var e in _items.Values)
            {
                if (nodeTag == e.tag)
                    return e;
            }
            return null;
        }
    }

    public class CastleNodeDescription : NodeDescription
    {
        private string _label = "PlayerCastleLabel";
        public CastleNodeDescription()
            : base()
        {
        }

        /// <summary>
        /// The getter always returns the fixed key; the setter writes to the base property, and
        /// this getter never reads that value.
        /// </summary>
        public override string label
        {
            get { return _label; }
            protected set
            {
                base.label = value;
            }
        }
    }

}
