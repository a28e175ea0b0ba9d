// Stand-in for the social networks' side, shared by the web page's stand-in (this folder) and the networks' web APIs
// that the game-server stand-in serves: the signed-in user and the user's friends, from settings (environment variables
// SOCIAL_USER_ID, SOCIAL_USER_NAME, SOCIAL_USER_GENDER (1: female), SOCIAL_FRIENDS: "id:First Last[:app][:female],..."),
// and the parameters that each network's page hands the game's web callbacks (callback.<abbr>.php) as its session.
using System;
using System.Collections.Generic;
using System.Linq;

namespace WebPage
{
    public sealed class SocialUser
    {
        /// <summary>The session of each network's page: the parameter of the user's id, then of the session's key.</summary>
        public static readonly Dictionary<string, string[]> sessionKeys = new Dictionary<string, string[]>
        {
            { "vk", new[] { "viewer_id", "auth_key" } },
            { "od", new[] { "logged_user_id", "session_key" } },
            { "mm", new[] { "vid", "session_key" } },
            { "kg", new[] { "kongregate_user_id", "kongregate_game_auth_token" } },
            { "ag", new[] { "user_id", "auth_token" } },
            { "av", new[] { "uid", "auth_key" } }
        };

        public string id;
        public string firstName;
        public string lastName;
        public bool female;
        /// <summary>Whether the user plays the game (has the application).</summary>
        public bool appUser;

        public string name
        {
            get { return (firstName + " " + lastName).Trim(); }
        }

        /// <summary>The signed-in user.</summary>
        public static SocialUser me
        {
            get
            {
                SocialUser u = _parse(_setting("SOCIAL_USER_ID", "1") + ":" + _setting("SOCIAL_USER_NAME", "Alex Webb") + ":app");
                u.female = _setting("SOCIAL_USER_GENDER", "0") == "1";
                return u;
            }
        }

        public static List<SocialUser> friends
        {
            get
            {
                return _setting("SOCIAL_FRIENDS", "2:Anna Smith:app:female,3:Boris Petrov")
                    .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(_parse).ToList();
            }
        }

        /// <summary>The signed-in user or a friend of this id; null for someone the network does not know.</summary>
        public static SocialUser find(string id)
        {
            SocialUser u = me;
            return u.id == id ? u : friends.FirstOrDefault(f => f.id == id);
        }

        private static SocialUser _parse(string text)
        {
            string[] parts = text.Split(':');
            string[] names = (parts.Length > 1 ? parts[1] : parts[0]).Trim().Split(new[] { ' ' }, 2);
            return new SocialUser
            {
                id = parts[0].Trim(),
                firstName = names[0],
                lastName = names.Length > 1 ? names[1] : string.Empty,
                appUser = parts.Contains("app"),
                female = parts.Contains("female")
            };
        }

        private static string _setting(string name, string fallback)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }
    }
}
