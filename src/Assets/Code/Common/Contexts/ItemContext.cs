namespace Common
{
  /// <summary>Параметры текстов о предмете: те же, что у подсказки предмета (ItemTooltipHelper: item_name, item_desc, par&lt;N&gt;...).</summary>
  public class ItemContext : Context
  {
    private readonly Loot.ItemDesc _item;

    public ItemContext(Loot.ItemDesc item)
    {
      _item = item;
    }

    public Loot.ItemDesc item
    {
      get { return _item; }
    }

    public override void OnContextParam(string theName, ref string theValue, ref bool theResult)
    {
      if (_item == null || theResult)
      {
        return;
      }
      ItemTooltipHelper.OnContextParam(_item, null, null, null, theName, ref theValue, ref theResult);
    }
  }
}
