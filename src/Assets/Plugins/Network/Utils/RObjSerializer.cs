using Network.Types;

namespace Network.Core.RClasses
{
    /// <summary>
    /// Turns an R-object argument or result into the int[] that an RCALL carries:
    /// { ENTITY_ID_LOW, ENTITY_ID_HI, HOST_NODE_ID, TYPE } (RObjectDataIndexes). null travels as an invalid entity
    /// (id 0, node INVALID_NODE_ID, type 0) that NetworkBase.createREntity turns back into null.
    /// </summary>
    public static class RObjSerializer
    {
        public static int[] toArray(REntityBase entity)
        {
            if (entity == null || entity.info == null)
            {
                return nullArray();
            }
            return entity.info.toRObjData();
        }

        public static int[] toArray(REntityInfo info)
        {
            return info == null ? nullArray() : info.toRObjData();
        }

        public static int[] nullArray()
        {
            int[] pars = new int[(int)RObjectDataIndexes.COUNT];
            pars[(int)RObjectDataIndexes.HOST_NODE_ID] = Consts.INVALID_NODE_ID;
            return pars;
        }

        public static bool isNull(int[] pars)
        {
            if (pars == null || pars.Length != (int)RObjectDataIndexes.COUNT)
            {
                return true;
            }
            EntityId id = new EntityId(pars[(int)RObjectDataIndexes.ENTITY_ID_LOW], pars[(int)RObjectDataIndexes.ENTITY_ID_HI]);
            return !id.isValid && pars[(int)RObjectDataIndexes.TYPE] == 0;
        }
    }
}
