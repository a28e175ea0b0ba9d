/*
 * Declares a parameterless delegate type whose invocation returns an untyped object.
 */
namespace Newtonsoft.Json.Utilities
{
  public delegate object D1();
}
