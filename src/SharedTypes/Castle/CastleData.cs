/*
 * Holds a castle's name, level, upgrade end time, buildings and stored resources, and writes them
 * through the saver in a fixed order. getStructure looks up one building by its type.
 */
using System;
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>Замок героя: имя, уровень, постройки и ресурсы (присылается целиком при изменениях).</summary>
    public class CastleData : IDataStruct
    {
        public string name = string.Empty;
        public int level;
        /// <summary>Замок улучшается до этого unix-времени; 0 - нет.</summary>
        public int upgradeEndTime;
        public List<CastleStructureData> structures = new List<CastleStructureData>();
        public List<CastleResource> resources = new List<CastleResource>();

        public CastleStructureData getStructure(CastleStructureType type)
        {
            // Returns the first building of the given type, or null when none matches or the list
            // itself is null.
            return structures != null ? structures.Find(s => s.structureType == type) : null;
        }

        /// <summary>
        /// The field order here is the wire order, and both ends must use the same one.
        /// </summary>
        public void serialize(ISaver saver)
        {
            saver.Add(ref name);
            saver.Add(ref level);
            saver.Add(ref upgradeEndTime);
            saver.Add(ref structures);
            saver.Add(ref resources);
        }
    }
}
