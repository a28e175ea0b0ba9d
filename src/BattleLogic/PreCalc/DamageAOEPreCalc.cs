/*
 * Holds one row per damaged stack for the area damage tooltip; PreCalcHelper fills list after
 * construction, and the values are already formatted as "min" or "min-max" strings.
 */
using System.Collections.Generic;

namespace Battle1
{
    public class DamageAOEPreCalc : PreCalcBase
    {
        public class AoeDmgData
        {
            public string   creatureName;   // text id of the creature
            public string   dmgVal;
            public string   lossesVal;
            public bool     isEenemy;
            public bool     isEfficiency;
        }

        public List<AoeDmgData> list { get; private set; }

        public DamageAOEPreCalc()
            : base(TooltipType.DamageAOE)
        {
            list = new List<AoeDmgData>();
        }
    }
}
