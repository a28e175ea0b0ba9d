using System;
using System.Collections.Generic;
using DataStructs;
using Logic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>
    /// Morale of the hero's creature types (HeroDescription.listMoralCreatures). A type without an entry has
    /// neutral morale (0); positive morale lets more creatures into a stack, minimal morale lets fewer.
    /// </summary>
    public class MoralUnitDataList : IDataStruct
    {
        public List<MoralUnitData> listMoral = new List<MoralUnitData>();

        public void serialize(ISaver saver)
        {
            saver.Add(ref listMoral);
        }

        public MoralUnitData findData(uint creatureId)
        {
            return listMoral == null ? null : listMoral.Find(d => d != null && d.creatureId == creatureId);
        }

        /// <summary>The creature type's morale, capped by its tier maximum raised by maxMoralAbsModifier (hero buffs).</summary>
        public uint getCreatureMoral(uint creatureId, double maxMoralAbsModifier)
        {
            MoralUnitData data = findData(creatureId);
            if (data == null)
            {
                return 0;
            }
            float moral = data.moral;
            ArmyUnit unit = ArmyUnit.getDescByCreatureId(creatureId);
            if (unit != null)
            {
                moral = Math.Min(moral, BaseCoefficients.getMaxCreatureMoralByTier(unit.tier, (float)maxMoralAbsModifier));
            }
            return (uint)Math.Max(0f, moral);
        }

        /// <summary>The creature type's morale is at its tier minimum.</summary>
        public bool isCreatureMoralMin(uint creatureId)
        {
            MoralUnitData data = findData(creatureId);
            ArmyUnit unit = ArmyUnit.getDescByCreatureId(creatureId);
            if (data == null || unit == null)
            {
                return false;
            }
            return data.moral <= BaseCoefficients.getMinCreatureMoralByTier(unit.tier);
        }
    }
}
