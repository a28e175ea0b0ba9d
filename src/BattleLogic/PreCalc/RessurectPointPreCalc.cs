/*
 * Resurrect forecast for one target; ressurectValues comes from range, so equal bounds such as 3
 * and 3 give "3" rather than "3-3".
 */
namespace Battle1
{
    public class RessurectPointPreCalc : PreCalcBase
    {
        public string creatureName      { get; private set; }
        public string ressurectValues   { get; private set; }   // creatures raised, "min-max"

        public RessurectPointPreCalc(string creatureName, ulong min, ulong max)
            : base(TooltipType.RessurectPoint)
        {
            this.creatureName = creatureName;
            ressurectValues = range(min, max);
        }
    }
}
