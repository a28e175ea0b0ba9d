using System;

namespace Newtonsoft.Json
{
  /// <summary>
  /// Specifies which kinds of values keep their references.
  /// </summary>
  [Flags]
  public enum PreserveReferencesHandling
  {
    /// <summary>
    /// References are not kept.
    /// </summary>
    None = 0,
    /// <summary>
    /// References of objects are kept.
    /// </summary>
    Objects = 1,
    /// <summary>
    /// References of arrays are kept.
    /// </summary>
    Arrays = 2,
    /// <summary>
    /// References of objects and arrays are kept.
    /// </summary>
    All = Objects | Arrays
  }
}
