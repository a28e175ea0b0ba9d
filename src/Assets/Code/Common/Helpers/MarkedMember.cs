/*
 * Finds the members of a type, or the types in the executing assembly, that carry a given
 * attribute, and caches each result in a static dictionary. A member or type appears once for each
 * matching attribute instance, paired with that attribute. Later calls with the same key return
 * the same list object until DropCache clears the cache.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

public sealed class MarkedMember
{
  /// <summary>
  /// Keyed by the inspected type, then by attribute type. The inherited flag is not part of the
  /// key, so the flag used on the first call decides the cached result.
  /// </summary>
  private static Dictionary<Type, Dictionary<Type, List<MarkedMember>>> _Cache =
    new Dictionary<Type, Dictionary<Type, List<MarkedMember>>>();

  public MarkedMember( MemberInfo member, System.Attribute attribute )
  {
    this.member = member;
    this.attribute = attribute;
  }
  public MemberInfo member
  {
    get;
    private set;
  }
  public System.Attribute attribute
  {
    get;
    private set;
  }

  /// <summary>
  /// Returns null if either argument is null; otherwise it returns the cached list itself, so
  /// changes made by a caller persist in the cache.
  /// </summary>
  public static List<MarkedMember> GetMarkedMembers( Type type, Type attributeType, bool inherited )
  {
    List<MarkedMember> retval = null;
    if (attributeType != null && type != null)
    {
      if (!_Cache.ContainsKey( type ))
      {
        _Cache.Add( type, new Dictionary<Type, List<MarkedMember>>() );
      }
      if (_Cache[type].ContainsKey( attributeType ))
      {
        retval = _Cache[type][attributeType];
      }
      else
      {
        retval = new List<MarkedMember>();
        // Only instance members, public and non-public, are scanned; static members are never
        // included.
        MemberInfo[] members = type.GetMembers( BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance );
        foreach (var member in members)
        {
          object[] attributes = member.GetCustomAttributes( attributeType, inherited );
          foreach (var attribute in attributes)
          {
            retval.Add( new MarkedMember( member, (System.Attribute)attribute ) );
          }
        }
        _Cache[type].Add( attributeType, retval );
      }
    }
    return retval;
  }

  /// <summary>
  /// Clearing forces the next lookup to scan again.
  /// </summary>
  public static void DropCache()
  {
    _Cache.Clear();
  }

}

public sealed class MarkedType
{
  private static Dictionary<Type, List<MarkedType>> _Cache =
    new Dictionary<Type, List<MarkedType>>();

  public MarkedType( Type type, System.Attribute attribute )
  {
    this.type = type;
    this.attribute = attribute;
  }
  public Type type
  {
    get;
    private set;
  }
  public System.Attribute attribute
  {
    get;
    private set;
  }

  /// <summary>
  /// Cached per attribute type T; like the member cache, the inherited flag of the first call is
  /// the one kept.
  /// </summary>
  public static List<MarkedType> GetMarkedTypes<T>( bool inherited ) where T : System.Attribute
  {
    List<MarkedType> retval = null;
    Type attributeType = typeof( T );
    if (attributeType != null)
    {
      if (_Cache.ContainsKey( attributeType ))
      {
        retval = _Cache[attributeType];
      }
      else
      {
        retval = new List<MarkedType>();
        Type[] types = TeltavikExtensions.GetExecutingAssemblyTypes();
        foreach (var type in types)
        {
          foreach (var v in TeltavikExtensions.GetCustomAttributes<T>( type, inherited ))
          {
            retval.Add( new MarkedType( type, (System.Attribute)v ) );
          }
        }
        _Cache.Add( attributeType, retval );
      }
    }
    return retval;
  }
  public static void DropCache()
  {
    _Cache.Clear();
  }
}
