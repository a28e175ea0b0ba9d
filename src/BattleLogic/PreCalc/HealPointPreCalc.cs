/*
 * Heal forecast for a single target; range turns equal bounds, as PreCalcHelper passes them, into
 * one number.
 */
namespace Battle1
{
    public class HealPointPreCalc : PreCalcBase
    {
        public string creatureName  { get; private set; }
        public string healValues    { get; private set; }   // health restored, "min-max"

        public HealPointPreCalc(string creatureName, ulong min, ulong max)
            : base(TooltipType.HealPoint)
        {
            this.creatureName = creatureName;
            healValues = range(min, max);
        }
    }
}
