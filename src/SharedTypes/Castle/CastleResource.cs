using System;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>Ресурс замка и его количество: золото или сфера (предмет uid).</summary>
    public class CastleResource : IDataStruct
    {
        public CastleStructureResource resourceType = CastleStructureResource.None;
        /// <summary>Предмет ресурса (для сферы); uint.MaxValue - нет.</summary>
        public uint uid = uint.MaxValue;
        /// <summary>Количество; в журнале нападений отрицательное - потеряно.</summary>
        public int count;

        public CastleResource()
        {
        }

        public CastleResource(CastleStructureResource resourceType, uint uid, int count)
        {
            this.resourceType = resourceType;
            this.uid = uid;
            this.count = count;
        }

        public void serialize(ISaver saver)
        {
            int type = (int)resourceType;
            saver.Add(ref type);
            resourceType = (CastleStructureResource)type;
            saver.Add(ref uid);
            saver.Add(ref count);
        }
    }
}
