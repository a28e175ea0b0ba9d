// Stand-in for the web page that the game runs in on a web network (its JavaScript bridge): SocialNetworkConnector
// calls Application.ExternalCall("SNCall", caller, function, args, id), and the page answers as the network's page
// script did, on a later frame, by SendMessage(caller, "SNResponse", {"id":id,"value":answer}). The user and friends
// are SocialUser's (settings). Each call and its answer is logged (console, and page.log in the player's data folder):
// the invite, request and publish dialogs do what their callers asked; a payment is never paid (its order box is
// answered as cancelled).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace WebPage
{
    public sealed class Page : MonoBehaviour
    {
        private readonly Queue<KeyValuePair<string, string>> _answers = new Queue<KeyValuePair<string, string>>();
        private readonly string _sessionKey = Guid.NewGuid().ToString("N");

        /// <summary>Where the page's calls are logged.</summary>
        public static string logFile
        {
            get { return Path.Combine(Application.persistentDataPath, "page.log"); }
        }

        /// <summary>Puts the player into the page: the page gets the player's ExternalCalls.</summary>
        public static void open()
        {
            GameObject go = new GameObject("WebPage", typeof(Page));
            DontDestroyOnLoad(go);
            Application.webPage = go.GetComponent<Page>()._call;
        }

        /// <summary>The network of the page, by the abbreviation of its web callbacks.</summary>
        private static string _abbr
        {
            get
            {
                switch (GameCore.socialNetworkID)
                {
                    case SocialNetworkApi.SocialNetworkId.SocialNetworkVKontakte: return "vk";
                    case SocialNetworkApi.SocialNetworkId.SocialNetworkOdnoklassniki: return "od";
                    case SocialNetworkApi.SocialNetworkId.SocialNetworkMoiMir: return "mm";
                    case SocialNetworkApi.SocialNetworkId.SocialNetworkArmorGames: return "ag";
                    case SocialNetworkApi.SocialNetworkId.SocialNetworkAvocado: return "av";
                    default: return "kg";
                }
            }
        }

        private void _call(string function, object[] args)
        {
            if (function != "SNCall")
            {
                _log(function, args, null);
                return;
            }
            object[] callArgs = args[2] as object[] ?? new object[0];
            string answer = _answer((string)args[1], callArgs);
            _log((string)args[1], callArgs, answer);
            _answers.Enqueue(new KeyValuePair<string, string>((string)args[0],
                JsonConvert.SerializeObject(new JObject { { "id", Convert.ToInt64(args[3]) }, { "value", answer } })));
        }

        private string _answer(string function, object[] args)
        {
            List<SocialUser> friends = SocialUser.friends;
            switch (function)
            {
                case "GetSessionDescription":
                    string[] keys = SocialUser.sessionKeys[_abbr];
                    return "?" + keys[0] + "=" + Uri.EscapeDataString(SocialUser.me.id) + "&" + keys[1] + "=" + _sessionKey;
                case "GetUserId":
                    return SocialUser.me.id;
                case "GetUserData":
                    return new JArray(_user(SocialUser.me)).ToString(Formatting.None);
                case "GetUserFriendsData":
                    return new JArray(friends.Select(_user)).ToString(Formatting.None);
                case "GetUserAppFriendsId":
                    return new JArray(friends.Where(f => f.appUser).Select(f => f.id)).ToString(Formatting.None);
                case "InvitePrompt":
                    // the invite box goes to the friends who do not play yet
                    return new JArray(friends.Where(f => !f.appUser).Select(f => f.id)).ToString(Formatting.None);
                case "AppRequestPrompt":
                case "AppRequestsPrompt":
                    // the request goes to the friends among the ids asked for
                    string ids = Convert.ToString(args[function == "AppRequestsPrompt" ? 2 : 0]);
                    return new JArray(ids.Split(',').Where(id => friends.Any(f => f.id == id))).ToString(Formatting.None);
                case "PaymentPrompt":
                    return "0";
                default:
                    return "1";
            }
        }

        /// <summary>A user as the network's page script gives it.</summary>
        private static JObject _user(SocialUser u)
        {
            switch (_abbr)
            {
                case "od":
                    return new JObject { { "uid", u.id }, { "first_name", u.firstName }, { "last_name", u.lastName },
                        { "gender", u.female ? "female" : "male" }, { "pic_1", string.Empty } };
                case "mm":
                    return new JObject { { "uid", u.id }, { "first_name", u.firstName }, { "last_name", u.lastName },
                        { "sex", u.female ? 1 : 0 }, { "pic", string.Empty }, { "app_installed", u.appUser ? 1 : 0 } };
                case "ag":
                    return new JObject { { "uid", u.id }, { "username", u.name }, { "gender", u.female ? "Female" : "Male" },
                        { "avatar_med", string.Empty }, { "plays_game", u.appUser ? 1 : 0 } };
                default:
                    return new JObject { { "uid", u.id }, { "first_name", u.firstName }, { "last_name", u.lastName },
                        { "sex", u.female ? 1 : 2 }, { "photo", string.Empty }, { "photo_medium", string.Empty }, { "online", 1 },
                        { "app_user", u.appUser ? 1 : 0 } };
            }
        }

        private static void _log(string function, object[] args, string answer)
        {
            string line = "page: " + function + "(" + string.Join(", ", (args ?? new object[0]).Select(a => Convert.ToString(a))) + ")"
                + (answer == null ? string.Empty : " -> " + answer);
            Debug.Log(line);
            File.AppendAllText(logFile, line + Environment.NewLine);
        }

        void Update()
        {
            while (_answers.Count > 0)
            {
                KeyValuePair<string, string> answer = _answers.Dequeue();
                GameObject caller = GameObject.Find(answer.Key);
                if (caller != null)
                {
                    caller.SendMessage("SNResponse", answer.Value);
                }
            }
        }
    }
}
