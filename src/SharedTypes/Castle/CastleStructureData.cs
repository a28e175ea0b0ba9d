using System;
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>Постройка замка: тип, уровень, идёт ли стройка/улучшение и до какого времени, накопленные ресурсы.</summary>
    public class CastleStructureData : IDataStruct
    {
        public CastleStructureType structureType = CastleStructureType.Unknown;
        public int level;
        /// <summary>Постройка строится или улучшается до этого unix-времени; 0 - нет.</summary>
        public int upgradeEndTime;
        /// <summary>Производство ресурса идёт до этого unix-времени; 0 - нет.</summary>
        public int productionEndTime;
        public bool isLocked;
        public List<CastleResource> resources = new List<CastleResource>();

        public bool isBuilt
        {
            get { return level > 0; }
        }

        public void serialize(ISaver saver)
        {
            int type = (int)structureType;
            saver.Add(ref type);
            structureType = (CastleStructureType)type;
            saver.Add(ref level);
            saver.Add(ref upgradeEndTime);
            saver.Add(ref productionEndTime);
            saver.Add(ref isLocked);
            saver.Add(ref resources);
        }
    }
}
