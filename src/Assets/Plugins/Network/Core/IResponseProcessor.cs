namespace Network.Core.RClasses
{
    /// <summary>
    /// Receives the result of an rCallWithRet; every R-proxy is one (its generated processResponse)
    /// </summary>
    public interface IResponseProcessor
    {
        void processResponse(Node responsedNode, short methodId, object retValue, object callback);
    }
}
