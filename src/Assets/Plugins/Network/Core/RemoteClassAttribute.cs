using System;

namespace Network.Core
{
    /// <summary>
    /// Marks an interface whose calls travel as RCALLs; the generator makes an R-proxy (R&lt;Name&gt;) and an L-dispatcher from it
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class, Inherited = false)]
    public sealed class RemoteClassAttribute : Attribute
    {
    }
}
