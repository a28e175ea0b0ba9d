using System;

namespace Newtonsoft.Json
{
  /// <summary>
  /// Specifies default value handling options for the <see cref="T:Newtonsoft.Json.JsonSerializer"/>.
  /// </summary>
  [Flags]
  public enum DefaultValueHandling
  {
    /// <summary>
    /// Include members where the member value is the same as the member's default value when serializing objects.
    /// Included members are written to JSON. Has no effect when deserializing.
    /// </summary>
    Include = 0x0,
    /// <summary>
    /// Ignore members where the member value is the same as the member's default value when serializing objects
    /// so that is is not written to JSON.
    /// This option will ignore all default values (e.g. <code>null</code> for objects and nullable; <code>0</code> for integers,
    /// decimals and floating point numbers; and <code>false</code> for booleans). The default value ignored can be changed by
    /// <see cref="T:System.ComponentModel.DefaultValueAttribute"/> applied to the member.
    /// </summary>
    Ignore = 0x1,
    /// <summary>
    /// Members with a default value but no JSON will be set to their default value when deserializing.
    /// </summary>
    Populate = 0x2,
    /// <summary>
    /// Ignore members where the member value is the same as the member's default value when serializing objects
    /// so that is is not written to JSON.
    /// Members with a default value but no JSON will be set to their default value when deserializing.
    /// </summary>
    IgnoreAndPopulate = 0x3
  }
}
