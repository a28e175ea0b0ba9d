/*
 * Describes an XML declaration node whose version is read-only, while its encoding and standalone
 * values can be changed.
 */
using System;
using System.Security;
using Newtonsoft.Json.Serialization;

using Newtonsoft.Json.Utilities;

namespace Newtonsoft.Json.Converters
{
  internal interface IXmlDeclaration : IXmlNode
  {
    string Version { get; }

    string Encoding { get; set; }

    string Standalone { get; set; }
  }
}
