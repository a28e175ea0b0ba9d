namespace Newtonsoft.Json.Schema
{
  /// <summary>
  /// Represents the method that will handle the <see cref="JsonValidatingReader.ValidationEventHandler"/> event.
  /// </summary>
  public delegate void ValidationEventHandler(object sender, ValidationEventArgs e);
}
