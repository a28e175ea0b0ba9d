/*
 * Creates local entities either from a type id with byte-keyed parameters or from an existing
 * object, and destroys them.
 */
using System.Collections.Generic;

namespace Network.Core
{
    public interface ILocalEntityFactory
    {
        LEntityBase create(int typeId, Dictionary<byte, object> pars);
        LEntityBase create(object obj, int typeId);
        void destroy(LEntityBase entity);
    }
}
