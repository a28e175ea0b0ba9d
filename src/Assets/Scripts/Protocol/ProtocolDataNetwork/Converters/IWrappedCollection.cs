/*
 * IList that also exposes the collection object it wraps.
 */
namespace Newtonsoft.Json.Utilities
{
  using System.Collections;
  using System.Collections.Generic;

  internal interface IWrappedCollection : IList
  {
    object UnderlyingCollection { get; }
  }
}
