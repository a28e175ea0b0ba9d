namespace Newtonsoft.Json.Converters
{
  /// <summary>
  /// Specifies the state of the <see cref="DateTime"/> type serialization.
  /// </summary>
  public enum JsonDateTimeSerializationMode
  {
    /// <summary>
    /// Will serialize the <see cref="DateTime"/> to a local time.
    /// </summary>
    Local,

    /// <summary>
    /// Will serialize the <see cref="DateTime"/> to a UTC time.
    /// </summary>
    Utc,

    /// <summary>
    /// Will serialize the <see cref="DateTime"/> with out DateTimeKind.
    /// </summary>
    Unspecified,

    /// <summary>
    /// Will serialize the <see cref="DateTime"/> using its DateTimeKind.
    /// </summary>
    RoundtripKind
  }
}
