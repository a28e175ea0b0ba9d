// Stand-in for the game's servers: the hero's custom settings object that the client gets as
// ZENRAVIA.Server.Location.RICustomSettings. Its proxy has no methods; its commit carries the hero's custom flags
// (the tutorial's parts done or turned off...), which the player's state keeps for his next descriptions.
using System.Collections.Generic;
using System.Linq;
using Network.Core;
using Network.Core.BinSaver;
using Network.Core.RClasses;
using SharedTypes;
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

        protected override bool _applyChanges(Reader reader)
        {
            List<ClientFlag> flags = null;
            reader.Add(ref flags);
            if (!reader.isEnd || flags == null)
            {
                return false;
            }
            lock (players.sync)
            {
                player.clientFlags = flags;
            }
            log("commit", string.Join(", ", flags.Select(f => (Logic.CustomFlag)f.flagType + "=" + f.flagValue)), "=> kept");
            return true;
        }

        protected override bool _call(Node caller, short methodId, Dictionary<byte, object> pars, out object result)
        {
            result = null;
            log("method" + methodId, ObjToLogText.Get(pars), "unknown method id");
            return false;
        }
    }
}
