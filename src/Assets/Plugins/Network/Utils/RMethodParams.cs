using System.Collections.Generic;

namespace Network.Core.RClasses
{
    /// <summary>
    /// Shared parameter dictionaries of the generated proxies
    /// </summary>
    public static class RMethodParams
    {
        /// <summary>
        /// The parameters of a call without arguments; never filled (nothing adds to it)
        /// </summary>
        public static readonly Dictionary<byte, object> DictionaryEmpty = new Dictionary<byte, object>(0);
    }
}
