namespace Newtonsoft.Json
{
  /// <summary>
  /// Specifies how JSON members without a matching object member are handled when deserializing.
  /// </summary>
  public enum MissingMemberHandling
  {
    /// <summary>
    /// Skip the unmatched member.
    /// </summary>
    Ignore,
    /// <summary>
    /// Report an error for the unmatched member.
    /// </summary>
    Error
  }
}
