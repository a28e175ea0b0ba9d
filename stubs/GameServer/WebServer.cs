// Stand-in for the game's servers: the web callbacks. The social APIs call GameCore.gameCanvas + "callback.<abbr>.php"
// + "?&action=<method>&rnd=..." with the form fields of the call (SocialNetworkDefaultApi.CallPHPCommonEnumerable,
// DalvetraApi.CallPHP adds uid); the statistics go to <canvas>/kontagent/...
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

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
                ThreadPool.QueueUserWorkItem(_ => _serve(ctx));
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

            string script = path.Substring(path.LastIndexOf('/') + 1);
            if (!script.StartsWith("callback.", StringComparison.Ordinal) || !script.EndsWith(".php", StringComparison.Ordinal))
            {
                what = path;
                status = 404;
                body = Newtonsoft.Json.JsonConvert.SerializeObject(new JObject { { "status_code", -1 }, { "error", "no such page" } });
                return;
            }

            string action = query["action"] ?? form["action"] ?? string.Empty;
            what = script + " action=" + action + " " + _fields(form);
            JObject answer;
            switch (action)
            {
                case "auth":
                    answer = _auth(form, script.Substring(9, script.Length - 13));
                    break;
                case "checksnid":
                    answer = _checkSnId(form);
                    break;
                default:
                    answer = new JObject { { "status_code", 0 } };
                    break;
            }
            body = Newtonsoft.Json.JsonConvert.SerializeObject(answer);
        }

        /// <summary>
        /// The login: the player of the name that the social API sends (a new client id for a new name) and the
        /// address of the game connection (NetworkClient.connect reads status_code, client_id and server).
        /// </summary>
        private JObject _auth(NameValueCollection form, string abbr)
        {
            string name = form["name"];
            // the social network id as the network's API gives it to the client: its abbreviation and the uid ("al1")
            string snId = string.IsNullOrEmpty(form["uid"]) ? null : abbr + form["uid"];
            if (string.IsNullOrEmpty(name))
            {
                name = !string.IsNullOrEmpty(snId) ? snId : null;
            }
            if (string.IsNullOrEmpty(name))
            {
                return new JObject { { "status_code", -1 }, { "error", "no name and no uid" } };
            }
            bool created;
            PlayerState p = _players.getOrCreate(name, snId, out created);
            if (created)
            {
                Log.line("web", "new player {0}", p);
            }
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
