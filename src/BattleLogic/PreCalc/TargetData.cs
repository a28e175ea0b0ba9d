using Units;

namespace Battle1
{
    // A stack that an ability will touch, with the share of the ability's power it receives
    // (1 for the main target, less for the cells around it of an area ability).
    public class TargetData
    {
        public UnitStackBase    stack       { get; private set; }
        public float            powerCoeff  { get; private set; }
        public bool             isMain      { get; private set; }

        public TargetData(UnitStackBase stack, float powerCoeff, bool isMain)
        {
            this.stack = stack;
            this.powerCoeff = powerCoeff;
            this.isMain = isMain;
        }
    }
}
