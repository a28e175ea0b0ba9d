/*
 * Answers text parameters about one license, a global impact that the hero holds. On each call it
 * looks up the impact's rules in the shared collection and the matching license item in the
 * session's impactItems, both by the license's impact id. It then passes all three to
 * Helper.GetGlobalImpactContextParam, which accepts either lookup coming back null.
 */
using Shared.GlobalImpacts;
using GlobalImpactDescription = SharedTypes.GlobalImpacts.GlobalImpactDescription;

namespace Common
{
  /// <summary>
  /// Параметры текстов о лицензии героя (Helper.GetGlobalImpactContextParam: impact_name, impact_end_date,
  /// impact_time_left и параметры предмета-лицензии). Без лицензии параметров нет.
  /// </summary>
  public class LicenseContext : Context
  {
    private readonly GlobalImpactDescription _license;

    public LicenseContext(GlobalImpactDescription license)
    {
      _license = license;
    }

    public GlobalImpactDescription license
    {
      get { return _license; }
    }

    public override void OnContextParam(string theName, ref string theValue, ref bool theResult)
    {
      if (_license == null || theResult)
      {
        return;
      }
      // Looked up on every call, so the text follows the current collection and session rather
      // than the state at construction.
      GlobalImpactsCollection impacts = GlobalImpactsCollection.the;
      GlobalImpactBase impact = impacts != null ? impacts.getGlobalImpact(_license.impactId) : null;
      Loot.ItemDesc item = null;
      Logic.LogicSession session = GameCore.getSession();
      if (session != null && session.impactItems != null)
      {
        // A missing entry leaves item null; the helper then skips the item parameters.
        session.impactItems.TryGetValue(_license.impactId, out item);
      }
      Helper.GetGlobalImpactContextParam(_license, impact, item, theName, ref theValue, ref theResult);
    }
  }
}
