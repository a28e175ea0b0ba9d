/*
 * Lists the one-byte subtype codes that BSON uses to tag binary data, stored as byte values.
 */
using System;

namespace Newtonsoft.Json.Bson
{
  internal enum BsonBinaryType : byte
  {
    Binary = 0x0,
    Function = 0x1,
    [Obsolete("This type has been deprecated in the BSON specification. Use Binary instead.")]
    Data = 0x2,
    Uuid = 0x3,
    Md5 = 0x5,
    UserDefined = 0x80
  }
}
