using System;

namespace Network.Core
{
    /// <summary>
    /// Marks a method of a [RemoteClass] interface; Batching.BATCH_ENABLED also makes the static BatchSender overload
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    public sealed class RemoteMethodAttribute : Attribute
    {
        public RemoteMethodAttribute()
            : this(Batching.NO_BATCH)
        {
        }

        public RemoteMethodAttribute(Batching batching)
        {
            this.batching = batching;
        }

        public Batching batching { get; private set; }
    }
}
