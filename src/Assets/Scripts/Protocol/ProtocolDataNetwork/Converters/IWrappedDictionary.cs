/*
 * IDictionary that also exposes the underlying dictionary object it wraps.
 */
namespace Newtonsoft.Json.Utilities
{
  using System.Collections;
  using System.Collections.Generic;

  internal interface IWrappedDictionary : IDictionary
  {
    object UnderlyingDictionary { get; }
  }
}
