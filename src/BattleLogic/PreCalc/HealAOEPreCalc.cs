/*
 * Area heal tooltip: list gets one row per target, each with the creature name and the healed
 * amount as a single number string.
 */
using System.Collections.Generic;

namespace Battle1
{
    public class HealAOEPreCalc : PreCalcBase
    {
        public class AoeHealData
        {
            public string   creatureName;
            public string   healVal;
        }

        public List<AoeHealData> list { get; private set; }

        public HealAOEPreCalc()
            : base(TooltipType.HealAOE)
        {
            list = new List<AoeHealData>();
        }
    }
}
