/*
 * Contract for an attribute that exposes its metadata class as a Type.
 */
namespace Newtonsoft.Json.Serialization
{
  using System;

  internal interface IMetadataTypeAttribute
  {
    Type MetadataClassType { get; }
  }
}
