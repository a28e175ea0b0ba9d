/*
 * Holds the entity id, host node id and type id of one remote entity, and converts them to and
 * from the int array that proxies are built from; toRObjData and fromRObjData are inverses of each
 * other. The setters are private, so the values are fixed once the constructor has run.
 */
using Network.Types;

namespace Network.Core.RClasses
{
    /// <summary>
    /// What a node knows of a remote entity that a proxy on this side points to
    /// </summary>
    public sealed class REntityInfo
    {
        public REntityInfo(EntityId entityId, int hostNodeId, int typeId)
        {
            this.entityId = entityId;
            this.hostNodeId = hostNodeId;
            this.typeId = typeId;
        }

        public EntityId entityId { get; private set; }

        public int hostNodeId { get; private set; }

        public int typeId { get; private set; }

        /// <summary>
        /// The array is sized by RObjectDataIndexes.COUNT, so fromRObjData accepts what this
        /// returns; the entity id goes out as its low and hi halves.
        /// </summary>
        public int[] toRObjData()
        {
            int[] pars = new int[(int)RObjectDataIndexes.COUNT];
            pars[(int)RObjectDataIndexes.ENTITY_ID_LOW] = entityId.low;
            pars[(int)RObjectDataIndexes.ENTITY_ID_HI] = entityId.hi;
            pars[(int)RObjectDataIndexes.HOST_NODE_ID] = hostNodeId;
            pars[(int)RObjectDataIndexes.TYPE] = typeId;
            return pars;
        }

        public static REntityInfo fromRObjData(int[] pars)
        {
            // Any other length gives null, which REntityBase's constructor logs before marking its
            // proxy destroyed.
            if (pars == null || pars.Length != (int)RObjectDataIndexes.COUNT)
            {
                return null;
            }
            return new REntityInfo(new EntityId(pars[(int)RObjectDataIndexes.ENTITY_ID_LOW], pars[(int)RObjectDataIndexes.ENTITY_ID_HI]),
                                   pars[(int)RObjectDataIndexes.HOST_NODE_ID],
                                   pars[(int)RObjectDataIndexes.TYPE]);
        }

        public override string ToString()
        {
            return string.Format("entity {0} of type {1} on node {2}", entityId, typeId, hostNodeId);
        }
    }
}
