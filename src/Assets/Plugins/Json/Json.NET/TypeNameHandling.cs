using System;

namespace Newtonsoft.Json
{
  /// <summary>
  /// Specifies when type names are written.
  /// </summary>
  [Flags]
  public enum TypeNameHandling
  {
    /// <summary>
    /// Type names are not written.
    /// </summary>
    None = 0,
    /// <summary>
    /// Type names are written for objects.
    /// </summary>
    Objects = 1,
    /// <summary>
    /// Type names are written for arrays.
    /// </summary>
    Arrays = 2,
    /// <summary>
    /// Type names are written when the value type differs from the declared type.
    /// </summary>
    Auto = 4,
    /// <summary>
    /// Type names are written for objects and arrays.
    /// </summary>
    All = Objects | Arrays
  }
}
