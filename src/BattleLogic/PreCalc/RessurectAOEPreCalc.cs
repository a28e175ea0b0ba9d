/*
 * Area resurrect tooltip: each list row names a target and, as a number string, how many of its
 * creatures the healing would bring back.
 */
using System.Collections.Generic;

namespace Battle1
{
    public class RessurectAOEPreCalc : PreCalcBase
    {
        public class AoeRessurectData
        {
            public string   creatureName;
            public string   ressurectVal;
        }

        public List<AoeRessurectData> list { get; private set; }

        public RessurectAOEPreCalc()
            : base(TooltipType.RessurectAOE)
        {
            list = new List<AoeRessurectData>();
        }
    }
}
