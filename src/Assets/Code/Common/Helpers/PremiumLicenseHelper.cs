/*
 * Decides whether a hero holds an unexpired premium-account license by searching the hero's
 * licenses for that impact type. The overloads accept the three hero description shapes, and the
 * parameterless ones use the current session's player description.
 */
using Logic;
using SharedTypes;
using GlobalImpacts = SharedTypes.GlobalImpacts;

// ReSharper disable once CheckNamespace
public class PremiumLicenseHelper
{
  public static bool HavePremium()
  {
    LogicSession session = GameCore.getSession();
    // Returns false when there is no session or no player data.
    return session != null && session.playerData != null && HavePremium(session.playerData.description);
  }
  
  public static bool HavePremium(SharedTypes.HeroDescription heroDesc)
  {
    var license = FindPremium(heroDesc);
    // Expiry is compared strictly against the current Unix time, so a license whose expiry equals
    // the current time is already inactive.
    return license != null && license.expDateTime > ZENRAVIA.Server.Times.TimeManager.getUnixTime();
  }

  public static bool HavePremium(Protocol.SimpleHeroDescription heroDesc)
  {
    var license = FindPremium(heroDesc);
    return license != null && license.expDateTime > ZENRAVIA.Server.Times.TimeManager.getUnixTime();
  }

  public static bool HavePremium(SharedTypes.BattleHeroDescription heroDesc)
  {
    var license = FindPremium(heroDesc);
    return license != null && license.expDateTime > ZENRAVIA.Server.Times.TimeManager.getUnixTime();
  }

  public static GlobalImpacts.GlobalImpactDescription FindPremium()
  {
    LogicSession session = GameCore.getSession();
    return session != null && session.playerData != null ? FindPremium(session.playerData.description) : null;
  }
 
  public static GlobalImpacts.GlobalImpactDescription FindPremium(SharedTypes.HeroDescription heroDesc)
  {
    // Returns the first premium license in list order, skipping null entries; a null hero yields
    // null.
    return heroDesc == null ? null : heroDesc.licenses.Find(license => license != null && license.impactType == Shared.GlobalImpacts.GlobalImpactsIds.GlobalLicensePremiumAccount);
  }

  public static GlobalImpacts.GlobalImpactDescription FindPremium(Protocol.SimpleHeroDescription heroDesc)
  {
    return heroDesc == null ? null : heroDesc.licenses.Find(license => license != null && license.impactType == Shared.GlobalImpacts.GlobalImpactsIds.GlobalLicensePremiumAccount);
  }

  public static GlobalImpacts.GlobalImpactDescription FindPremium(SharedTypes.BattleHeroDescription heroDesc)
  {
    return heroDesc == null ? null : heroDesc.licenses.Find(license => license != null && license.impactType == Shared.GlobalImpacts.GlobalImpactsIds.GlobalLicensePremiumAccount);
  }
}
