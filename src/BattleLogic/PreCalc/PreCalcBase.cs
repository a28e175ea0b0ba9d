namespace Battle1
{
    // A forecast of what an ability will do (PreCalcHelper), shown in the tooltip of the target.
    public abstract class PreCalcBase
    {
        public enum TooltipType
        {
            DamagePoint,
            DamageAOE,
            HealPoint,
            HealAOE,
            RessurectPoint,
            RessurectAOE,
            Locked
        }

        public TooltipType tooltipType { get; private set; }

        protected PreCalcBase(TooltipType tooltipType)
        {
            this.tooltipType = tooltipType;
        }

        // "min" or "min-max"
        public static string range(ulong min, ulong max)
        {
            return (min == max) ? min.ToString() : string.Format("{0}-{1}", min, max);
        }
    }
}
