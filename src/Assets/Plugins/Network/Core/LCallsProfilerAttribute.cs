using System;

namespace Network.Core
{
    /// <summary>
    /// Switches the timing of incoming calls (L-calls) of a [RemoteClass] interface on or off
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class, Inherited = false)]
    public sealed class LCallsProfilerAttribute : Attribute
    {
        public LCallsProfilerAttribute(bool enabled)
        {
            this.enabled = enabled;
        }

        public bool enabled { get; private set; }
    }
}
