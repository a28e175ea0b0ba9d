namespace Newtonsoft.Json
{
  /// <summary>
  /// Specifies how objects are created when deserializing.
  /// </summary>
  public enum ObjectCreationHandling
  {
    /// <summary>
    /// Reuse existing objects, create new ones when none exist.
    /// </summary>
    Auto,
    /// <summary>
    /// Only reuse existing objects.
    /// </summary>
    Reuse,
    /// <summary>
    /// Always create new objects.
    /// </summary>
    Replace
  }
}
