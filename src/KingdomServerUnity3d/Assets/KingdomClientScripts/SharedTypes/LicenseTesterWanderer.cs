/*
 * A concrete tester license that inherits all behaviour from LicenseTester and only supplies its
 * own impact id and a creator that returns a new object.
 */
using SharedTypes.GlobalImpacts;

namespace Shared.GlobalImpacts.GlobalBuffs
{
  public class LicenseTesterWanderer : LicenseTester
  {
    public LicenseTesterWanderer()
    {
    }


    public static LicenseTesterWanderer Instance()
    {
      return new LicenseTesterWanderer();
    }


    public override short globalImpactId
    {
      get { return (short) GlobalImpactsIds.GLOBAL_IMPACT_LICENSE_TESTER_WANDERER; }
    }

  }
}
