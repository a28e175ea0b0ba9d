using System;
using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;
using Network.Core.BinSaver;
using Shared.GlobalImpacts;

namespace SharedTypes.GlobalImpacts
{
    /// <summary>
    /// Действующее на героя глобальное воздействие (бафф или лицензия), как его присылает сервер
    /// (HeroDescription.global_buffs и licenses, события MESSAGE_TYPE_IMPACT_*).
    /// impactId - uid воздействия: старшие 16 бит - GlobalImpactsIds, младшие - уровень
    /// (GlobalImpactsCollection.getImpactUidByIdAndLvl). Времена - unix time, секунды.
    /// </summary>
    [BsonIgnoreExtraElements]
    public class GlobalImpactDescription : IDataStruct
    {
        [BsonElement("impactId", Order = 1)]
        public uint impactId;

        [BsonElement("startTime", Order = 2)]
        public int startTime;

        [BsonElement("expDateTime", Order = 3)]
        public int expDateTime;

        public GlobalImpactDescription()
        {
        }

        public GlobalImpactDescription(uint impactId, int startTime, int expDateTime)
        {
            this.impactId = impactId;
            this.startTime = startTime;
            this.expDateTime = expDateTime;
        }

        /// <summary>Тип воздействия (без уровня).</summary>
        [BsonIgnore]
        public GlobalImpactsIds impactType
        {
            get { return getImpactType(impactId); }
        }

        /// <summary>Уровень воздействия (младшие 16 бит uid).</summary>
        [BsonIgnore]
        public short impactLevel
        {
            get { return (short)(impactId & 0xffff); }
        }

        public static GlobalImpactsIds getImpactType(uint impactUid)
        {
            return (GlobalImpactsIds)(short)(impactUid >> 16);
        }

        /// <summary>
        /// Есть ли среди лицензий героя лицензия этого типа; desc - первая найденная (null, если нет).
        /// </summary>
        public static bool licenseIsPresent(List<GlobalImpactDescription> licenses, GlobalImpactsIds licenseType, out GlobalImpactDescription desc)
        {
            desc = null;
            if (licenses == null)
            {
                return false;
            }
            desc = licenses.Find(license => license != null && license.impactType == licenseType);
            return desc != null;
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref impactId);
            saver.Add(ref startTime);
            saver.Add(ref expDateTime);
        }

        public override string ToString()
        {
            return string.Format("GlobalImpactDescription(type={0}, level={1}, start={2}, exp={3})", impactType, impactLevel, startTime, expDateTime);
        }
    }
}
