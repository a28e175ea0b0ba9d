/*
 * Answers text parameters about one hero from its description. Each known name sets theValue and
 * falls through to the single theResult = true at the end of the switch. Cases that return early
 * leave theResult false so a later resolver in the chain can still answer. These are an unknown
 * name, and the PvP names when the hero has no PvP info. With no hero, nothing is answered.
 */
namespace Common
{
  /// <summary>
  /// Параметры текстов о герое: hero_name, hero_level, hero_leadership (с баффами, активная армия),
  /// hero_garrison_leadership, hero_money, hero_crystals, hero_rating (рейтинг PvP), hero_pvp_wins, hero_pvp_loses.
  /// </summary>
  public class HeroContext : Context
  {
    private readonly SharedTypes.HeroDescription _hero;

    public HeroContext(SharedTypes.HeroDescription hero)
    {
      _hero = hero;
    }

    public SharedTypes.HeroDescription hero
    {
      get { return _hero; }
    }

    public override void OnContextParam(string theName, ref string theValue, ref bool theResult)
    {
      if (_hero == null || theResult)
      {
        return;
      }
      switch (theName)
      {
      case "hero_name":
        theValue = _hero.name;
        break;
      case "hero_level":
        theValue = _hero.level.ToString();
        break;
      case "hero_leadership":
        theValue = _hero.buffedLeadership(true).ToString();
        break;
      case "hero_garrison_leadership":
        theValue = _hero.buffedLeadership(false).ToString();
        break;
      case "hero_money":
        // The balance is clamped to 0..uint.MaxValue before the cast so it cannot wrap: a negative
        // balance shows "0", and 1234567 shows "1 234 567".
        theValue = Helper.GetFormattedMoneyString((uint)System.Math.Max(0L, System.Math.Min(uint.MaxValue, _hero.GetMoney(SharedTypes.MoneyType.Money))));
        break;
      case "hero_crystals":
        theValue = Helper.GetFormattedMoneyString((uint)System.Math.Max(0L, System.Math.Min(uint.MaxValue, _hero.GetMoney(SharedTypes.MoneyType.Crystal))));
        break;
      case "hero_rating":
        // Without PvP info the name stays unresolved instead of showing a made-up zero.
        if (_hero.pvpHeroInfo == null)
        {
          return;
        }
        theValue = ((int)_hero.pvpHeroInfo.eloRating).ToString();
        break;
      case "hero_pvp_wins":
        if (_hero.pvpHeroInfo == null)
        {
          return;
        }
        theValue = _hero.pvpHeroInfo.winsRPvp.ToString();
        break;
      case "hero_pvp_loses":
        if (_hero.pvpHeroInfo == null)
        {
          return;
        }
        theValue = _hero.pvpHeroInfo.losesRPvp.ToString();
        break;
      // Unknown names return before theResult is set.
      default:
        return;
      }
      // Reached only through a break, that is, for a name that was answered.
      theResult = true;
    }
  }
}
