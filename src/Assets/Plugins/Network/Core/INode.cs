/*
 * Sends remote calls through a node and adds or removes remote entity info; onGetNode hands a Node
 * to a caller.
 */
using System.Collections.Generic;
using Network.Core.RClasses;
using Network.Types;

namespace Network.Core
{
    public interface INode
    {
        /// <summary>
        /// userCallback is typed as System.Delegate, so any delegate type fits, such as the
        /// cbResult delegates.
        /// </summary>
        void makeRCall(EntityId entityId, byte methodId, Dictionary<byte, object> data, IResponseProcessor responseProc, System.Delegate userCallback);
        void addREntity(REntityInfo einfo);
        void removeREntity(REntityInfo einfo);
    }

    public delegate void onGetNode( Node node );
}
