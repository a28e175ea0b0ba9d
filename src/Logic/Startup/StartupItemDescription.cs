using System;
using System.Collections.Generic;

namespace SharedTypes
{
    /// <summary>An item and count given at a game milestone (start, tutorial end, first aPvP), from the balance table.</summary>
    public class StartupItemDescription
    {
        public uint itemId = uint.MaxValue;
        public uint count;
    }
}
