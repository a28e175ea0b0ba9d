#region Using Directives

using System.Collections;
using System.Collections.Generic;

#endregion

namespace Newtonsoft.Json.Linq
{
  /// <summary>
  /// Represents a collection of <see cref="JToken"/> objects.
  /// </summary>
  public interface IJEnumerable<T> : System.Collections.IEnumerable, System.Collections.Generic.IEnumerable<T>
    where T : JToken
  {
    /// <summary>
    /// Indexing by key returns another IJEnumerable of JToken, so lookups can be chained.
    /// </summary>
    IJEnumerable<JToken> this[object key] { get; }
  }
}
