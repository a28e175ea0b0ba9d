namespace Newtonsoft.Json
{
  /// <summary>
  /// Specifies how null values are handled.
  /// </summary>
  public enum NullValueHandling
  {
    /// <summary>
    /// Include null values.
    /// </summary>
    Include,
    /// <summary>
    /// Skip null values.
    /// </summary>
    Ignore
  }
}
