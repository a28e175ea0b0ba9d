namespace Newtonsoft.Json.Converters
{
  using System.Xml;

  /// <summary>
  /// Used internally to maintain consistency between the XmlNode API and XNode API.
  /// </summary>
  internal interface IXmlElement : IXmlNode
  {
    /// <summary>
    /// Takes IXmlNode rather than a concrete XML type, so either API's wrapper can be passed.
    /// </summary>
    void SetAttributeNode(IXmlNode attribute);

    string GetPrefixOfNamespace(string namespaceURI);
  }
}
