// Stand-in for the game's servers: the castle manager that the client calls through
// ZENRAVIA.Server.Location.CastleManager.RICastleManager. The stand-in keeps no castle.
using System.Collections.Generic;
using Network.Core;
using Network.Core.RClasses;
using SharedTypes;
using ZENRAVIA.Server.Location.CastleManager;

namespace GameServer
{
    public sealed class CastleManagerEntity : ServerEntity
    {
        public CastleManagerEntity(GameConnection connection)
            : base(connection)
        {
        }

        public override int typeId
        {
            get { return RICastleManager._typeId; }
        }

        public override string md5
        {
            get { return RICastleManager.MD5; }
        }

        protected override string entityName
        {
            get { return "CastleManager"; }
        }

        protected override bool _call(Node caller, short methodId, Dictionary<byte, object> pars, out object result)
        {
            switch (methodId)
            {
                case 0:
                    // the cooldown boosters of the castle's buildings: the stand-in keeps no castle, so none is sold
                    result = empty<BoosterContextResult>();
                    log("onGetBoosterCooldownContext", (CooldownBoosterOperation)i32(pars, 1) + ", " + i32(pars, 2),
                        "=> no trade context: the hero has no castle");
                    return true;
                default:
                    result = null;
                    log("method" + methodId, ObjToLogText.Get(pars), "unknown method id");
                    return false;
            }
        }
    }
}
