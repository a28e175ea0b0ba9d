/*
 * IList that also exposes the underlying list object it wraps.
 */
namespace Newtonsoft.Json.Utilities
{
  using System.Collections;
  using System.Collections.Generic;

  internal interface IWrappedList : IList
  {
    object UnderlyingList { get; }
  }
}
