using Units;

namespace Battle1
{
    public class DamagePointPreCalc : PreCalcBase
    {
        public string       damageValues    { get; private set; }   // damage, "min-max"
        public string       lossesValues    { get; private set; }   // creatures killed, "min-max"
        public bool         isEfficiency    { get; private set; }   // the caster's class is strong against the target's
        public UnitClass    casterClass     { get; private set; }
        public UnitClass    targetClass     { get; private set; }
        public bool         isLockDamage    { get; private set; }   // damage lowered (a shooter with an enemy beside it)
        public bool         isLockRange     { get; private set; }   // damage lowered by the distance
        public uint         lockDmgVal      { get; private set; }   // percent of the damage lost

        public DamagePointPreCalc(DamageCalc.Result r, UnitClass casterClass, UnitClass targetClass)
            : base(TooltipType.DamagePoint)
        {
            damageValues = range(r.damageMin, r.damageMax);
            lossesValues = range(r.lossesMin, r.lossesMax);
            isEfficiency = r.classCoeff > 1.0f;
            this.casterClass = casterClass;
            this.targetClass = targetClass;
            isLockDamage = r.isLockDamage;
            isLockRange = r.isLockRange;
            lockDmgVal = r.lockPercent;
        }
    }
}
