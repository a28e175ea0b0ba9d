// Stand-in for the social networks' own web APIs that the client calls itself; the engine stand-in's WWW sends their
// hosts to <canvas><host>/ (host/Program.cs). Facebook's Graph API: the user of an access token (tokens of the
// FacebookNet stand-in: "<user id>.<key>"), the friends (FQL), wall posts, app requests and the game's Open Graph
// actions (with og.fb.php of the game's web server, which gives them); Kongregate's
// api/user_info.json: a user, the friends' ids, users by id. Users and friends are SocialUser's (settings).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebPage;

namespace GameServer
{
    public static class NetworkApis
    {
        private const string GRAPH = "/graph.facebook.com/";
        private const string KONGREGATE = "/api.kongregate.com/";
        /// <summary>The game's namespace on Facebook: its Open Graph actions are "game:&lt;action&gt;".</summary>
        public const string FACEBOOK_APP_NAMESPACE = "game";

        /// <summary>The signed-in Facebook user, for a token that was given to that user; null for any other.</summary>
        public static SocialUser facebookUser(string token)
        {
            SocialUser me = SocialUser.me;
            return token != null && token.StartsWith(me.id + ".", StringComparison.Ordinal) ? me : null;
        }

        /// <summary>
        /// og.fb.php, the game's web server (FacebookApi.fb_GetOpenGraphData): the Open Graph action of an event of the
        /// token's user (type "action?object", euid): code_action "send", the app's namespace, the type, the object's URL
        /// on the canvas (code_url, escaped: the client puts it into the action's URL as it is) and a long-lived token of
        /// that user; no response for a token of no user or a type without its object.
        /// </summary>
        public static JObject openGraphAction(string canvas, NameValueCollection form)
        {
            SocialUser me = facebookUser(form["access_token"]);
            string type = form["type"] ?? string.Empty;
            if (me == null || type.IndexOf('?') <= 0)
            {
                return new JObject { { "status_code", -1 }, { "error", me == null ? "no user" : "no action?object type" } };
            }
            string url = canvas + "og.fb.php?object=" + type.Substring(type.IndexOf('?') + 1) + "&euid=" + form["euid"];
            return new JObject { { "response", new JObject { { "code_action", "send" }, { "app", FACEBOOK_APP_NAMESPACE }, { "type", type },
                { "code_url", Uri.EscapeDataString(url) }, { "longlivetoken", me.id + "." + DateTime.UtcNow.Ticks.ToString("x") } } } };
        }

        /// <summary>Answers a request to one of the networks' APIs; false for a path of none of them.</summary>
        public static bool answer(string path, NameValueCollection query, NameValueCollection form, out string body, out int status)
        {
            status = 200;
            int graph = path.IndexOf(GRAPH, StringComparison.Ordinal);
            int kongregate = path.IndexOf(KONGREGATE, StringComparison.Ordinal);
            JToken answer;
            if (graph >= 0)
            {
                answer = _graph(path.Substring(graph + GRAPH.Length), query, form, ref status);
            }
            else if (kongregate >= 0 && path.EndsWith("/api/user_info.json", StringComparison.Ordinal))
            {
                answer = _kongregateUserInfo(query);
            }
            else
            {
                body = null;
                return false;
            }
            body = answer.Type == JTokenType.String ? (string)answer : answer.ToString(Formatting.None);
            return true;
        }

        private static JToken _graph(string path, NameValueCollection query, NameValueCollection form, ref int status)
        {
            SocialUser me = facebookUser(query["access_token"] ?? form["access_token"]);
            if (me == null)
            {
                status = 400;
                return new JObject { { "error", new JObject { { "message", "Invalid OAuth access token." }, { "type", "OAuthException" }, { "code", 190 } } } };
            }
            List<SocialUser> friends = SocialUser.friends;
            if (path == "me")
            {
                return new JObject { { "id", me.id }, { "first_name", me.firstName }, { "last_name", me.lastName },
                    { "gender", me.female ? "female" : "male" }, { "picture", new JObject { { "data", new JObject { { "url", string.Empty } } } } } };
            }
            if (path == "fql" && (query["q"] ?? string.Empty).Contains("FROM friend"))
            {
                return new JObject { { "data", new JArray(friends.Select(f => new JObject { { "uid", f.id }, { "first_name", f.firstName },
                    { "last_name", f.lastName }, { "sex", f.female ? "female" : "male" }, { "pic_square", string.Empty }, { "is_app_user", f.appUser } })) } };
            }
            if (path == me.id + "/feed" || path == "me/feed")
            {
                return new JObject { { "id", me.id + "_" + DateTime.UtcNow.Ticks } };
            }
            if (path.StartsWith("me/" + FACEBOOK_APP_NAMESPACE + ":", StringComparison.Ordinal) && query.AllKeys.Any(k => (query[k] ?? string.Empty).StartsWith("http", StringComparison.Ordinal)))
            {
                // an Open Graph action of the game (me/game:<action>?<object>=<its URL>) is published
                return new JObject { { "id", me.id + "_" + DateTime.UtcNow.Ticks } };
            }
            if (path == "me/apprequests")
            {
                // the recipients among the friends, as the client's network ids ("fb" + uid, as Invite50FriendsForm
                // reads them; "0": none)
                string[] to = (form["to"] ?? string.Empty).Split(',').Where(id => friends.Any(f => f.id == id)).Select(id => "fb" + id).ToArray();
                return to.Length == 0 ? "0" : string.Join(",", to);
            }
            status = 404;
            return new JObject { { "error", new JObject { { "message", "Unknown path " + path }, { "code", 803 } } } };
        }

        private static JObject _kongregateUserInfo(NameValueCollection query)
        {
            if (!string.IsNullOrEmpty(query["user_ids"]))
            {
                return new JObject { { "success", true }, { "users", new JArray(query["user_ids"].Split(',')
                    .Select(SocialUser.find).Where(u => u != null).Select(u => _kongregateUser(u))) } };
            }
            SocialUser user = SocialUser.find(query["user_id"]);
            if (user == null)
            {
                return new JObject { { "success", false }, { "error", "user_not_found" } };
            }
            JObject answer = _kongregateUser(user);
            answer["success"] = true;
            if (query["friends"] == "true")
            {
                answer["friend_ids"] = new JArray(user.id == SocialUser.me.id ? SocialUser.friends.Select(f => f.id) : new string[0]);
                answer["page_num"] = 1;
                answer["num_pages"] = 1;
            }
            return answer;
        }

        private static JObject _kongregateUser(SocialUser u)
        {
            return new JObject { { "user_id", u.id }, { "username", u.name },
                { "user_vars", new JObject { { "gender", u.female ? "Female" : "Male" }, { "avatar_url", string.Empty } } } };
        }
    }
}
