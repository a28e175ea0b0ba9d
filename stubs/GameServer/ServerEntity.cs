// Stand-in for the game's servers: base of the server-hosted entities that the client calls through the program's
// R-proxies (RAILocation, RINeighbourManager...). Each decodes the parameters as its proxy encodes them (the keys that
// the proxy's parameters dictionary uses) and encodes the result as the proxy's processResponse reads it.
using System.Collections.Generic;
using Network.Core;
using Network.Core.BinSaver;
using Network.Core.RClasses;

namespace GameServer
{
    public abstract class ServerEntity : LEntityBase
    {
        protected readonly GameConnection connection;

        protected ServerEntity(GameConnection connection)
            : base(connection, null)
        {
            this.connection = connection;
        }

        protected PlayerState player
        {
            get { return connection.player; }
        }

        protected World world
        {
            get { return connection.world; }
        }

        protected Players players
        {
            get { return connection.server.players; }
        }

        /// <summary>The name of the entity in the log lines (the interface of its proxy).</summary>
        protected abstract string entityName { get; }

        /// <summary>One line: "<- Entity.method(args)" and what was done or answered.</summary>
        protected void log(string method, string args, string outcome)
        {
            connection.log("<- {0}.{1}({2}){3}", entityName, method, args, string.IsNullOrEmpty(outcome) ? string.Empty : " " + outcome);
        }

        /// <summary>A call that the stand-in doesn't carry out: logged with its parameters, answered with a refusal.</summary>
        protected void notImplemented(string method, Dictionary<byte, object> pars, object answer)
        {
            log(method, ObjToLogText.Get(pars), "not implemented by the stand-in" + (answer != null ? ", answered " + ObjToLogText.Get(answer) : string.Empty));
        }

        protected static int i32(Dictionary<byte, object> pars, byte key)
        {
            return _param<int>(pars, key);
        }

        protected static uint u32(Dictionary<byte, object> pars, byte key)
        {
            return (uint)_param<int>(pars, key);
        }

        protected static ulong u64(Dictionary<byte, object> pars, byte key)
        {
            return (ulong)_param<long>(pars, key);
        }

        protected static bool flag(Dictionary<byte, object> pars, byte key)
        {
            return _param<bool>(pars, key);
        }

        protected static string text(Dictionary<byte, object> pars, byte key)
        {
            return _param<string>(pars, key);
        }

        // Results as the generated processResponse reads them

        protected static object encode(uint value)
        {
            return (int)value;
        }

        protected static object encode<T>(T value) where T : IDataStruct, new()
        {
            return StructSerializer.toArray(ref value);
        }

        protected static object empty<T>() where T : IDataStruct, new()
        {
            T value = new T();
            return StructSerializer.toArray(ref value);
        }

        protected static object emptyList<T>() where T : IDataStruct, new()
        {
            return ListSerializer.toArray(new List<T>());
        }
    }
}
