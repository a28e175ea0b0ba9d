namespace Common
{
  /// <summary>
  /// Параметры подсказки способности (кнопка способности, бафф на отряде): параметры Helper.GetAbilityContextParam
  /// и ability_remain_time - сколько ходов ещё действует бафф (remainTime).
  /// </summary>
  public class AbilityButtonContext : Context
  {
    public RPG.AbilityBase ability;

    /// <summary>Сколько ходов ещё действует эффект способности (0 - не задано).</summary>
    public int remainTime;

    public AbilityButtonContext()
    {
    }

    public override void OnContextParam(string theName, ref string theValue, ref bool theResult)
    {
      if (ability == null || theResult)
      {
        return;
      }
      if (theName == "ability_remain_time")
      {
        theValue = remainTime.ToString();
        theResult = true;
        return;
      }
      Helper.GetAbilityContextParam(ability, theName, ref theValue, ref theResult);
    }
  }
}
