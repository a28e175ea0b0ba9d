// Stand-in for the game's servers: the hero's custom settings object that the client gets as
// ZENRAVIA.Server.Location.RICustomSettings. Its proxy has no methods, only commits of remote fields (none).
using System.Collections.Generic;
using Network.Core;
using Network.Core.RClasses;
using ZENRAVIA.Server.Location;

namespace GameServer
{
    public sealed class CustomSettingsEntity : ServerEntity
    {
        public CustomSettingsEntity(GameConnection connection)
            : base(connection)
        {
        }

        public override int typeId
        {
            get { return RICustomSettings._typeId; }
        }

        public override string md5
        {
            get { return RICustomSettings.MD5; }
        }

        protected override string entityName
        {
            get { return "CustomSettings"; }
        }

        protected override bool _call(Node caller, short methodId, Dictionary<byte, object> pars, out object result)
        {
            result = null;
            log("method" + methodId, ObjToLogText.Get(pars), "unknown method id");
            return false;
        }
    }
}
