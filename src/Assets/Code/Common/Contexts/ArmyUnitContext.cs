/*
 * Answers text parameters about one creature kind that a hero owns, identified by its creature
 * uid. Two counts come from the hero's own data: the reserve count from the units store, and the
 * army count summed over the active army's stacks of that creature. Any other name goes to the
 * shared creature parameters of the creature's description. A value already answered by an earlier
 * resolver is left alone, and a name nobody knows leaves theResult false.
 */
namespace Common
{
  /// <summary>
  /// Параметры текстов о существе у героя: unit_reserve_count (сколько в резерве), unit_army_count (сколько
  /// в активной армии) и параметры самого существа (Helper.GetUnitContextParam).
  /// </summary>
  public class ArmyUnitContext : Context
  {
    private readonly SharedTypes.HeroDescription _hero;
    private readonly uint _unitUid;

    public ArmyUnitContext(SharedTypes.HeroDescription hero, uint unitUid)
    {
      _hero = hero;
      _unitUid = unitUid;
    }

    public override void OnContextParam(string theName, ref string theValue, ref bool theResult)
    {
      // An earlier resolver in the chain already answered, so its value is kept.
      if (theResult)
      {
        return;
      }
      switch (theName)
      {
      case "unit_reserve_count":
        // A missing hero or store still resolves, as "0", rather than leaving the parameter
        // unanswered.
        theValue = (_hero != null && _hero.unitsStore != null ? _hero.unitsStore.getCreatureCountByCreatureId(_unitUid) : 0u).ToString();
        theResult = true;
        return;
      case "unit_army_count":
        // Several stacks of the same creature are added together: stacks of 10 and 5 give "15".
        ulong count = 0;
        if (_hero != null && _hero.activeArmyDescription != null && _hero.activeArmyDescription.stacks != null)
        {
          foreach (SharedTypes.StackDescription stack in _hero.activeArmyDescription.stacks)
          {
            if (stack != null && stack.creature_id == _unitUid)
            {
              count += stack.count;
            }
          }
        }
        theValue = count.ToString();
        theResult = true;
        return;
      }
      // Only names outside the two counts reach here; an unknown creature uid leaves theResult
      // false.
      DataStructs.ArmyUnit unit = DataStructs.ArmyUnit.getDescByCreatureId(_unitUid);
      if (unit != null)
      {
        Helper.GetUnitContextParam(unit, theName, ref theValue, ref theResult);
      }
    }
  }
}
