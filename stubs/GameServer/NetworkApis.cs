// Stand-in for the social networks' own web APIs that the client calls itself; the engine stand-in's WWW sends their
// hosts to <canvas><host>/ (host/Program.cs). Kongregate's api/user_info.json: a user, the friends' ids, users by id.
// Users and friends are SocialUser's (settings).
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
        private const string KONGREGATE = "/api.kongregate.com/";

        /// <summary>Answers a request to one of the networks' APIs; false for a path of none of them.</summary>
        public static bool answer(string path, NameValueCollection query, NameValueCollection form, out string body, out int status)
        {
            status = 200;
            int kongregate = path.IndexOf(KONGREGATE, StringComparison.Ordinal);
            JToken answer;
            if (kongregate >= 0 && path.EndsWith("/api/user_info.json", StringComparison.Ordinal))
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
