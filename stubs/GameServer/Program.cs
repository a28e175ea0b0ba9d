// Stand-in for the game's servers: the program. It answers the web callbacks of the social APIs (the login's auth)
// and the game connection of the client (the location server), on the host and ports of
// src/Assets/Resources/config/gamecore.xml, and keeps each player's state in memory while it runs.
// It stops on SIGTERM/SIGINT or at the end of its standard input (unless --ignore-stdin is given).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using Common;
using Network.Core.RClasses;

namespace GameServer
{
    public sealed class Server
    {
        public readonly Settings settings;
        public readonly World world;
        public readonly Players players;
        /// <summary>The R-classes version hash that setManagers sends (the client compares it with its own).</summary>
        public readonly string versionHash;

        private readonly List<GameConnection> _connections = new List<GameConnection>();
        private TcpListener _listener;
        private WebServer _web;

        public Server(Settings settings, World world)
        {
            this.settings = settings;
            this.world = world;
            players = new Players(world);
            versionHash = settings.versionHashOverride ?? VersionChecking.computeVersionHash(typeof(REntityBase).Assembly);
        }

        public void start()
        {
            _web = new WebServer(settings, players);
            _web.start();
            _listener = new TcpListener(_address(settings.host), settings.gamePort);
            _listener.Start();
            Thread accept = new Thread(_accept) { IsBackground = true, Name = "accept" };
            accept.Start();
        }

        private static IPAddress _address(string host)
        {
            IPAddress address;
            if (IPAddress.TryParse(host, out address))
            {
                return address;
            }
            foreach (IPAddress a in Dns.GetHostAddresses(host))
            {
                if (a.AddressFamily == AddressFamily.InterNetwork)
                {
                    return a;
                }
            }
            return Dns.GetHostAddresses(host)[0];
        }

        private void _accept()
        {
            while (true)
            {
                TcpClient tcp;
                try
                {
                    tcp = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                GameConnection connection = new GameConnection(this, tcp);
                lock (_connections)
                {
                    _connections.Add(connection);
                }
                Thread t = new Thread(connection.run) { IsBackground = true, Name = "connection" };
                t.Start();
            }
        }

        public void forget(GameConnection connection)
        {
            lock (_connections)
            {
                _connections.Remove(connection);
            }
        }

        public void stop()
        {
            try
            {
                _listener.Stop();
            }
            catch (Exception)
            {
            }
            _web.stop();
            List<GameConnection> all;
            lock (_connections)
            {
                all = new List<GameConnection>(_connections);
            }
            foreach (GameConnection c in all)
            {
                c.close("the server stops");
            }
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            bool ignoreStdin = Array.IndexOf(args, "--ignore-stdin") >= 0;
            Settings settings;
            World world;
            try
            {
                string root = UnityEngine.Resources.Root;
                settings = Settings.load(root);
                world = World.load();
            }
            catch (Exception e)
            {
                Log.line("server", "can't start: {0}", e.Message);
                Environment.Exit(1);
                return;
            }

            Server server = new Server(settings, world);
            try
            {
                server.start();
            }
            catch (Exception e)
            {
                Log.line("server", "can't listen on {0} / {1}: {2}", settings.canvas, settings.gameAddress, e.Message);
                Environment.Exit(1);
                return;
            }
            Log.line("server", "settings {0}; web callbacks on {1}; game connection on {2}; location {3} '{4}' ({5} nodes), start node {6}; version hash {7}{8}",
                settings.path, settings.canvas, settings.gameAddress, world.startLocation.locationId,
                world.startLocation.description.clientName, new List<uint>(world.startLocation.graph.nodes).Count,
                world.startLocation.firstNodeId, server.versionHash, settings.versionHashOverride != null ? " (set by the settings)" : string.Empty);

            ManualResetEvent exit = new ManualResetEvent(false);
            string reason = null;
            Action<string> stop = why =>
            {
                if (reason == null)
                {
                    reason = why;
                }
                exit.Set();
            };
            using (PosixSignalRegistration term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, ctx => { ctx.Cancel = true; stop("SIGTERM"); }))
            using (PosixSignalRegistration intr = PosixSignalRegistration.Create(PosixSignal.SIGINT, ctx => { ctx.Cancel = true; stop("SIGINT"); }))
            {
                if (!ignoreStdin)
                {
                    Thread stdin = new Thread(() =>
                    {
                        try
                        {
                            while (Console.In.ReadLine() != null)
                            {
                            }
                        }
                        catch (Exception)
                        {
                        }
                        stop("end of standard input");
                    }) { IsBackground = true, Name = "stdin" };
                    stdin.Start();
                }
                exit.WaitOne();
            }
            Log.line("server", "stopping: {0}", reason);
            server.stop();
            Log.line("server", "stopped");
        }
    }
}
