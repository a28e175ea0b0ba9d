using System.Collections.Generic;
using Common.Logger;
using Network.Core;

namespace ZENRAVIAClient.UnityClient
{
    /// <summary>
    /// Makes the local dispatchers of the client's remote interfaces: the object that implements ILocationClient,
    /// IBattleClient or IChatClient, given with the type id of its R-proxy, gets its LILocationClient, LIBattleClient
    /// or LIChatClient (NetworkBase.registerLocalObject / publishLocalObject)
    /// </summary>
    public class LocalEntityFactory : ILocalEntityFactory
    {
        private static readonly Logger _log = Logger.get(typeof(LocalEntityFactory));

        public LEntityBase create(object obj, int typeId)
        {
            switch (typeId)
            {
                case RILocationClient._typeId:
                {
                    ILocationClient target = obj as ILocationClient;
                    if (target != null)
                    {
                        return new LILocationClient(target);
                    }
                    break;
                }
                case RIBattleClient._typeId:
                {
                    IBattleClient target = obj as IBattleClient;
                    if (target != null)
                    {
                        return new LIBattleClient(target);
                    }
                    break;
                }
                case RIChatClient._typeId:
                {
                    IChatClient target = obj as IChatClient;
                    if (target != null)
                    {
                        return new LIChatClient(target);
                    }
                    break;
                }
                default:
                    _log.Error("No local entity of type id {0}", typeId);
                    return null;
            }
            _log.Error("{0} does not implement the interface of type id {1}", obj != null ? obj.GetType().FullName : "null", typeId);
            return null;
        }

        /// <summary>
        /// Entities made on a server's request: the client makes none, its entities are made by the client itself
        /// </summary>
        public LEntityBase create(int typeId, Dictionary<byte, object> pars)
        {
            _log.Error("A server asked the client to make an entity of type id {0}; the client makes its entities itself", typeId);
            return null;
        }

        public void destroy(LEntityBase entity)
        {
            _log.Debug("Local entity {0} removed", entity);
        }
    }
}
