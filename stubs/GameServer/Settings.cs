// Stand-in for the game's servers: its settings. The address and the ports come from the program's own settings file
// (src/Assets/Resources/config/gamecore.xml, which the client reads too), never from the code.
using System;
using System.IO;
using System.Xml;

namespace GameServer
{
    /// <summary>
    /// What the stand-in serves: the web callbacks on the canvas URL (canvas="http://host:port/"), the game
    /// connection on host:game_port. version_hash (attribute) or GAME_SERVER_VERSION_HASH (environment) replaces the
    /// R-classes version hash that setManagers sends, to make the client take its mismatch path.
    /// </summary>
    public sealed class Settings
    {
        public const string FILE = "config/gamecore.xml";
        public const string VERSION_HASH_VARIABLE = "GAME_SERVER_VERSION_HASH";

        public string path { get; private set; }
        /// <summary>The canvas URL, ending with '/': the prefix of the web listener.</summary>
        public string canvas { get; private set; }
        public string host { get; private set; }
        public int webPort { get; private set; }
        public int gamePort { get; private set; }
        /// <summary>The game's language (attribute language): the hero's language when the client gives none.</summary>
        public string language { get; private set; }
        /// <summary>The hash to send instead of the computed one; null: the computed one.</summary>
        public string versionHashOverride { get; private set; }

        /// <summary>"host:game_port", what the auth answer gives the client to connect to.</summary>
        public string gameAddress
        {
            get { return host + ":" + gamePort; }
        }

        public static Settings load(string resourcesRoot)
        {
            string file = Path.Combine(resourcesRoot, FILE);
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            XmlElement root = doc.DocumentElement;
            if (root == null)
            {
                throw new InvalidDataException(file + ": no root element");
            }
            Settings s = new Settings();
            s.path = file;
            string canvas = root.GetAttribute("canvas");
            if (string.IsNullOrEmpty(canvas))
            {
                throw new InvalidDataException(file + ": no canvas attribute");
            }
            if (!canvas.EndsWith("/", StringComparison.Ordinal))
            {
                canvas += "/";
            }
            Uri uri = new Uri(canvas);
            s.canvas = canvas;
            s.host = uri.Host;
            s.webPort = uri.Port;
            int port;
            if (!int.TryParse(root.GetAttribute("game_port"), out port) || port <= 0 || port > 65535)
            {
                throw new InvalidDataException(file + ": no valid game_port attribute");
            }
            s.gamePort = port;
            s.language = root.GetAttribute("language");
            string hash = Environment.GetEnvironmentVariable(VERSION_HASH_VARIABLE);
            if (string.IsNullOrEmpty(hash))
            {
                hash = root.GetAttribute("version_hash");
            }
            s.versionHashOverride = string.IsNullOrEmpty(hash) ? null : hash;
            return s;
        }
    }
}
