using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

/// <summary>
/// Reflection helpers for finding the types marked with an attribute (MarkedType): the types of the game's assembly,
/// and the attributes of a type as their own attribute class.
/// </summary>
public static class TeltavikExtensions
{
  private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get( typeof( TeltavikExtensions ) );

  /// <summary>
  /// The types of the assembly that holds the game's code; when some of them cannot be loaded, the ones that can.
  /// </summary>
  public static Type[] GetExecutingAssemblyTypes()
  {
    try
    {
      return Assembly.GetExecutingAssembly().GetTypes();
    }
    catch (ReflectionTypeLoadException e)
    {
      _log.Warn( "GetExecutingAssemblyTypes: {0} types cannot be loaded", e.LoaderExceptions.Length );
      return e.Types.Where( t => t != null ).ToArray();
    }
  }

  /// <summary>
  /// The attributes of the type (and, if inherited, of its base types) that are T or derive from it.
  /// </summary>
  public static T[] GetCustomAttributes<T>( this Type type, bool inherited ) where T : Attribute
  {
    if (type == null)
    {
      return new T[0];
    }
    return type.GetCustomAttributes( typeof( T ), inherited ).Cast<T>().ToArray();
  }
}
