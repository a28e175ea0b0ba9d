/*
 * Answers parameters for one shop lot bought with crystals, plus an optional legion number. The
 * legion is answered only when the two-argument constructor set it, and it works even without a
 * lot. The price parameters need the lot. Unknown names, or any price name without a lot, leave
 * theResult false.
 */
namespace Common
{
  /// <summary>
  /// Параметры текстов о лоте магазина за кристаллы: shop_price (цена сейчас), shop_old_price (цена без скидки),
  /// shop_discount (скидка, %), shop_price_icon (картинка валюты), legion (легион героя, если задан).
  /// </summary>
  public class PremiumShopItemContext : Context
  {
    private readonly SharedTypes.ItemForCredits2 _item;
    private readonly int _legion;
    /// <summary>
    /// Tells a legion of 0 apart from no legion, since _legion alone defaults to 0.
    /// </summary>
    private readonly bool _hasLegion;

    public PremiumShopItemContext(SharedTypes.ItemForCredits2 item)
    {
      _item = item;
    }

    public PremiumShopItemContext(SharedTypes.ItemForCredits2 item, int legion)
    {
      _item = item;
      _legion = legion;
      _hasLegion = true;
    }

    public override void OnContextParam(string theName, ref string theValue, ref bool theResult)
    {
      if (theResult)
      {
        return;
      }
      // Checked before the lot so that the legion resolves even when _item is null.
      if (theName == "legion" && _hasLegion)
      {
        theValue = _legion.ToString();
        theResult = true;
        return;
      }
      if (_item == null)
      {
        return;
      }
      switch (theName)
      {
      case "shop_price":
        theValue = _item.actualPrice.ToString();
        break;
      case "shop_old_price":
        theValue = _item.price.ToString();
        break;
      case "shop_discount":
        // A lot without a discount reports "0" rather than staying unresolved.
        theValue = _item.discount != null ? _item.discount.percent.ToString() : "0";
        break;
      case "shop_price_icon":
        theValue = Logic.ShopHelper.getPriceIconId(true);
        break;
      // Unknown names return before theResult is set.
      default:
        return;
      }
      theResult = true;
    }
  }
}
