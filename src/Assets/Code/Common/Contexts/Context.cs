namespace Common
{
  /// <summary>
  /// Параметры контекста текстов (%name%), собранные вокруг одного объекта (лицензия, герой, лот магазина).
  /// Ставится туда, где ждут ContextKeyResolver (ToolTip.Context, RichTextWidget.Context), в том числе через +=.
  /// </summary>
  public abstract class Context
  {
    /// <summary>Значение параметра theName; theResult = true, если параметр известен.</summary>
    public abstract void OnContextParam(string theName, ref string theValue, ref bool theResult);

    public static implicit operator ContextKeyResolver(Context context)
    {
      return context == null ? null : new ContextKeyResolver(context.OnContextParam);
    }

    /// <summary>Резолвер, который спрашивает сначала lhs, потом контекст.</summary>
    public static ContextKeyResolver operator +(ContextKeyResolver lhs, Context rhs)
    {
      return lhs + (ContextKeyResolver)rhs;
    }

    public static ContextKeyResolver operator +(Context lhs, ContextKeyResolver rhs)
    {
      return (ContextKeyResolver)lhs + rhs;
    }
  }
}
