namespace Newtonsoft.Json
{
  /// <summary>
  /// Specifies whether a property is required during deserialization.
  /// </summary>
  public enum Required
  {
    /// <summary>
    /// The property is not required.
    /// </summary>
    Default,
    /// <summary>
    /// The property may be set.
    /// </summary>
    AllowNull,
    /// <summary>
    /// The property must be set.
    /// </summary>
    Always
  }
}
