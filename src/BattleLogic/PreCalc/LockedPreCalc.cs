namespace Battle1
{
    // The target can't be hit by this ability now (a shooter with an enemy beside it can't shoot).
    public class LockedPreCalc : PreCalcBase
    {
        public string name { get; private set; }    // text id of the target creature

        public LockedPreCalc(string name)
            : base(TooltipType.Locked)
        {
            this.name = name;
        }
    }
}
