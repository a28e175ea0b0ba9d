/*
 * Receives node events: a new node, a closed node, or a lost node known only by its int id.
 */
namespace Network.Core
{
    public interface INetworkListener
    {
        void onNewNode( Node node );
        void onNodeClosed( Node node );
        void onLostNode( int nodeId );
    }
}
