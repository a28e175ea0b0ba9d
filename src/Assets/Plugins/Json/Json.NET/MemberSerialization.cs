namespace Newtonsoft.Json
{
  /// <summary>
  /// Specifies which members are serialized.
  /// </summary>
  public enum MemberSerialization
  {
    /// <summary>
    /// All public members are serialized unless marked to be ignored.
    /// </summary>
    OptOut,
    /// <summary>
    /// Only members explicitly marked for serialization are serialized.
    /// </summary>
    OptIn
  }
}
