// Stand-in for the game's servers: the web callbacks. The social APIs call GameCore.gameCanvas + "callback.<abbr>.php"
// + "?<the page's session>&action=<method>&rnd=..." with the form fields of the call
// (SocialNetworkDefaultApi.CallPHPCommonEnumerable, DalvetraApi.CallPHP adds uid); the statistics go to
// <canvas>/kontagent/...; the networks' own web APIs that the client calls go to <canvas><their host>/ (NetworkApis).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using WebPage;

namespace GameServer
{
    public sealed class WebServer
    {
        private readonly Settings _settings;
        private readonly Players _players;
        private readonly HttpListener _listener = new HttpListener();
        private Thread _thread;

        public WebServer(Settings settings, Players players)
        {
            _settings = settings;
            _players = players;
            _listener.Prefixes.Add(settings.canvas);
        }

        public void start()
        {
            _listener.Start();
            _thread = new Thread(_run) { IsBackground = true, Name = "web" };
            _thread.Start();
        }

        public void stop()
        {
            try
            {
                _listener.Stop();
                _listener.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A picture that the server's data names under the canvas (events.xml's image, "events/NAME"; an award's,
        /// "itemmall/awards/award_ID.png"): the blank placeholder at that path beside the program. False when there is none.
        /// </summary>
        private bool _picture(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath;
            string canvas = new Uri(_settings.canvas).AbsolutePath;
            if (!path.StartsWith(canvas, StringComparison.Ordinal) || !path.EndsWith(".png", StringComparison.Ordinal))
            {
                return false;
            }
            string file = Path.Combine(AppContext.BaseDirectory, path.Substring(canvas.Length));
            if (!File.Exists(file))
            {
                return false;
            }
            byte[] bytes = File.ReadAllBytes(file);
            Log.line("web", "{0} {1} -> 200 image/png, {2} bytes", ctx.Request.HttpMethod, path, bytes.Length);
            ctx.Response.ContentType = "image/png";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.OutputStream.Close();
            return true;
        }

        private void _run()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    if (!_picture(ctx))
                    {
                        _serve(ctx);
                    }
                });
            }
        }

        private void _serve(HttpListenerContext ctx)
        {
            int status = 200;
            string body;
            string what;
            try
            {
                _answer(ctx.Request, out what, out body, out status);
            }
            catch (Exception e)
            {
                what = ctx.Request.Url.AbsolutePath;
                status = 500;
                body = Newtonsoft.Json.JsonConvert.SerializeObject(new JObject { { "status_code", -99 }, { "error", e.Message } });
            }
            Log.line("web", "{0} {1} -> {2} {3}", ctx.Request.HttpMethod, what, status, body);
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "application/json; charset=utf-8";
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.OutputStream.Close();
            }
            catch (Exception)
            {
            }
        }

        private void _answer(HttpListenerRequest request, out string what, out string body, out int status)
        {
            string path = request.Url.AbsolutePath;
            NameValueCollection query = System.Web.HttpUtility.ParseQueryString(request.Url.Query);
            NameValueCollection form = _readForm(request);
            status = 200;

            if (path.IndexOf("/kontagent/", StringComparison.Ordinal) >= 0)
            {
                what = path + request.Url.Query;
                body = string.Empty;
                return;
            }

            if (NetworkApis.answer(path, query, form, out body, out status))
            {
                what = path + request.Url.Query + " " + _fields(form);
                return;
            }

            string script = path.Substring(path.LastIndexOf('/') + 1);
            if (script == "og.fb.php")
            {
                what = script + request.Url.Query + " " + _fields(form);
                body = Newtonsoft.Json.JsonConvert.SerializeObject(NetworkApis.openGraphAction(_settings.canvas, form));
                return;
            }
            if (!script.StartsWith("callback.", StringComparison.Ordinal) || !script.EndsWith(".php", StringComparison.Ordinal))
            {
                what = path;
                status = 404;
                body = Newtonsoft.Json.JsonConvert.SerializeObject(new JObject { { "status_code", -1 }, { "error", "no such page" } });
                return;
            }

            string action = query["action"] ?? form["action"] ?? string.Empty;
            what = script + " action=" + action + " " + _fields(form) + " " + request.Url.Query;
            JObject answer;
            string name;
            switch (action)
            {
                case "auth":
                    answer = _auth(_caller(script, query, form, out name), name, form);
                    break;
                case "checksnid":
                    answer = _checkSnId(form);
                    break;
                case "convertsnid":
                    answer = _convertSnId(_caller(script, query, form, out name), form["snid"]);
                    break;
                case "checkinvite":
                    answer = _checkInvite(_caller(script, query, form, out name), _abbr(script), form["uids"]);
                    break;
                default:
                    answer = new JObject { { "status_code", 0 } };
                    break;
            }
            body = Newtonsoft.Json.JsonConvert.SerializeObject(answer);
        }

        /// <summary>
        /// The calling user: the social network's id (the abbreviation of the script callback.<abbr>.php, callback.php
        /// being Facebook's, then the network's user id) and the name. A web network's page hands its session (the
        /// user's id and a session key, SocialUser.sessionKeys), Facebook an access token, the guest the device, the
        /// platform (Dalvetra) the form fields uid and name. Null when they name nobody that the network knows. The
        /// friends of a network's user who play the game are players too.
        /// </summary>
        private string _caller(string script, NameValueCollection query, NameValueCollection form, out string name)
        {
            string abbr = _abbr(script);
            string uid = form["uid"];
            name = form["name"];
            SocialUser user = null;
            string[] keys;
            if (abbr == "fb")
            {
                user = NetworkApis.facebookUser(query["access_token"]);
                uid = null;
            }
            else if (SocialUser.sessionKeys.TryGetValue(abbr, out keys))
            {
                user = string.IsNullOrEmpty(query[keys[1]]) ? null : SocialUser.find(query[keys[0]]);
                uid = null;
            }
            else if (abbr == "ga")
            {
                uid = form["deviceUniqueIdentifier"];
                name = "Player_" + uid;
            }
            if (user != null)
            {
                uid = user.id;
                name = user.name;
                // the user's friends who play the game have their players
                foreach (SocialUser friend in SocialUser.friends.Where(f => f.appUser))
                {
                    _player(abbr + friend.id, friend.name);
                }
            }
            return string.IsNullOrEmpty(uid) ? null : abbr + uid;
        }

        /// <summary>
        /// The login: the player of the calling user's social network id (a new client id for a new one) and the
        /// address of the game connection (NetworkClient.connect reads status_code, client_id and server).
        /// </summary>
        private JObject _auth(string snId, string name, NameValueCollection form)
        {
            if (snId == null)
            {
                return new JObject { { "status_code", -1 }, { "error", "no user" } };
            }
            PlayerState p = _player(snId, name);
            lock (_players.sync)
            {
                if (!string.IsNullOrEmpty(form["avatar"]))
                {
                    p.avatar = form["avatar"];
                }
                byte sex;
                if (byte.TryParse(form["gender"], out sex))
                {
                    p.sex = sex;
                }
            }
            return new JObject
            {
                { "status_code", 0 },
                { "client_id", p.clientId },
                { "server", _settings.gameAddress },
                { "level", (int)p.level }
            };
        }

        /// <summary>
        /// The player of a social network id; a new one the first time (another network's player of the same name stays
        /// that player).
        /// </summary>
        private PlayerState _player(string snId, string name)
        {
            PlayerState p = _players.bySocNetworkId(snId);
            if (p == null)
            {
                PlayerState named = _players.byName(name);
                bool taken = named != null && !string.IsNullOrEmpty(named.socNetworkId);
                bool created;
                p = _players.getOrCreate(string.IsNullOrEmpty(name) ? snId : taken ? name + " (" + snId + ")" : name, snId, out created);
                if (created)
                {
                    Log.line("web", "new player {0}", p);
                }
            }
            return p;
        }

        /// <summary>
        /// Joins the account of the social network id snid to the calling user (a platform or guest account that moves
        /// to Facebook): it takes the caller's id, which an account that had it loses.
        /// </summary>
        private JObject _convertSnId(string snId, string from)
        {
            lock (_players.sync)
            {
                PlayerState p = _players.bySocNetworkId(from);
                if (snId == null || p == null)
                {
                    return new JObject { { "status_code", -1 }, { "error", snId == null ? "no user" : "no account " + from } };
                }
                PlayerState had = _players.bySocNetworkId(snId);
                if (had != null)
                {
                    had.socNetworkId = string.Empty;
                }
                p.socNetworkId = snId;
                return new JObject { { "status_code", 0 }, { "level", (int)p.level } };
            }
        }

        /// <summary>The social network's abbreviation of a callback script (callback.php is Facebook's).</summary>
        private static string _abbr(string script)
        {
            return script == "callback.php" ? "fb" : script.Substring(9, script.Length - 13);
        }

        /// <summary>
        /// The friends (uids of the caller's network) that the caller invited: kept in his state (OnSetInvites at his
        /// entering) and, those that are new, sent to him at once (MESSAGE_TYPE_INVITE_TO_GAME).
        /// </summary>
        private JObject _checkInvite(string snId, string abbr, string uids)
        {
            List<string> added = new List<string>();
            PlayerState p = snId == null ? null : _players.bySocNetworkId(snId);
            GameConnection connection;
            lock (_players.sync)
            {
                if (p == null)
                {
                    return new JObject { { "status_code", -1 }, { "error", "no user" } };
                }
                foreach (string uid in (uids ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (!p.invitedFriends.Contains(abbr + uid))
                    {
                        p.invitedFriends.Add(abbr + uid);
                        added.Add(abbr + uid);
                    }
                }
                connection = p.connection;
            }
            if (connection != null && added.Count > 0)
            {
                connection.later(0, () => connection.deliver(p, SharedTypes.EVENT_MESSAGE_TYPES.MESSAGE_TYPE_INVITE_TO_GAME, new SharedTypes.InviteToGame { socNetworkIds = added }, false));
            }
            return new JObject { { "status_code", 0 }, { "invited", added.Count } };
        }

        /// <summary>Whether an account of the social network id exists (status_code 0 with its level) or not (1).</summary>
        private JObject _checkSnId(NameValueCollection form)
        {
            string snId = form["snid"];
            if (string.IsNullOrEmpty(snId))
            {
                return new JObject { { "status_code", -1 }, { "error", "snid is empty" } };
            }
            PlayerState p = _players.bySocNetworkId(snId);
            if (p == null)
            {
                return new JObject { { "status_code", 1 }, { "level", 0 } };
            }
            return new JObject { { "status_code", 0 }, { "level", (int)p.level } };
        }

        private static string _fields(NameValueCollection form)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string key in form.AllKeys)
            {
                if (sb.Length > 0)
                {
                    sb.Append('&');
                }
                sb.Append(key).Append('=').Append(form[key]);
            }
            return sb.ToString();
        }

        /// <summary>The form fields of a POST: url-encoded, or the text parts of a multipart body.</summary>
        private static NameValueCollection _readForm(HttpListenerRequest request)
        {
            NameValueCollection result = new NameValueCollection();
            if (!request.HasEntityBody)
            {
                return result;
            }
            string text;
            using (StreamReader reader = new StreamReader(request.InputStream, request.ContentEncoding ?? Encoding.UTF8))
            {
                text = reader.ReadToEnd();
            }
            string type = request.ContentType ?? string.Empty;
            if (type.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
            {
                int b = type.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
                if (b < 0)
                {
                    return result;
                }
                string boundary = "--" + type.Substring(b + 9).Trim('"', ' ');
                foreach (string part in text.Split(new string[] { boundary }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int headersEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                    if (headersEnd < 0)
                    {
                        continue;
                    }
                    string headers = part.Substring(0, headersEnd);
                    int n = headers.IndexOf("name=", StringComparison.OrdinalIgnoreCase);
                    if (n < 0)
                    {
                        continue;
                    }
                    string rest = headers.Substring(n + 5).TrimStart('"');
                    int end = rest.IndexOfAny(new char[] { '"', ';', '\r' });
                    string name = end >= 0 ? rest.Substring(0, end) : rest;
                    string value = part.Substring(headersEnd + 4);
                    if (value.EndsWith("\r\n", StringComparison.Ordinal))
                    {
                        value = value.Substring(0, value.Length - 2);
                    }
                    result.Add(name, value);
                }
                return result;
            }
            result.Add(System.Web.HttpUtility.ParseQueryString(text));
            return result;
        }
    }
}
