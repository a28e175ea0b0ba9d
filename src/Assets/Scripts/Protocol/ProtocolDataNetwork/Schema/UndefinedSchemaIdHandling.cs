namespace Newtonsoft.Json.Schema
{
  /// <summary>
  /// Specifies how an undefined schema id is handled.
  /// </summary>
  public enum UndefinedSchemaIdHandling
  {
    /// <summary>
    /// Do not infer a schema id.
    /// </summary>
    None,

    /// <summary>
    /// Use the .NET type name as the schema id.
    /// </summary>
    UseTypeName,

    /// <summary>
    /// Use the .NET type assembly qualified name as the schema id.
    /// </summary>
    UseAssemblyQualifiedName
  }
}
