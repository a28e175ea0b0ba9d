using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Common.Statistics.Standalone
{
    /// <summary>
    /// The client's sender of analytics messages to Kontagent: custom events, invites sent and answered, wall posts and
    /// revenue. Each message is one HTTP GET (through WWW) to
    /// api_url + api_key + "/" + message code + "/?" + parameters; the URL and the key are settings of the "kontagent"
    /// data file (LogicSession._kontagent: "api_url", "api_key"), the URL by default the game's web server
    /// (GameCore.gameCanvas + "kontagent/"). The sender is
    /// the player's client id. A message that fails is logged and dropped: statistics never stop the game.
    /// </summary>
    public class Kontagent
    {
        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(Kontagent));

        private const string SETTING_API_URL = "api_url";
        private const string SETTING_API_KEY = "api_key";

        private static Kontagent _singleton;

        // the names that the game's statistics calls use, and Kontagent's parameter for each
        private static readonly Dictionary<string, string> _paramNames = new Dictionary<string, string>
        {
            { "subtype1", "st1" },
            { "subtype2", "st2" },
            { "subtype3", "st3" },
            { "value", "v" },
            { "level", "l" },
            { "uniquetag", "u" },
        };

        private readonly System.Random _random = new System.Random();

        public static Kontagent Singleton
        {
            get
            {
                if (_singleton == null)
                {
                    _singleton = new Kontagent();
                }
                return _singleton;
            }
        }

        /// <summary>
        /// A new unique tracking tag (32 hex digits): it ties an invite or a post to the answers it gets
        /// </summary>
        public string getUniqueTrackingTag()
        {
            byte[] bytes = new byte[16];
            _random.NextBytes(bytes);
            StringBuilder tag = new StringBuilder(32);
            foreach (byte b in bytes)
            {
                tag.Append(b.ToString("x2"));
            }
            return tag.ToString();
        }

        /// <summary>
        /// A custom event with its parameters (subtype1..3, value, level, data, or Kontagent's own names)
        /// </summary>
        public void CustomEvent(string eventName, List<PostParamPair> optional)
        {
            List<PostParamPair> prms = new List<PostParamPair>();
            prms.Add(new PostParamPair("n", eventName));
            _send(EventType.CustomEvent, prms, optional);
        }

        /// <summary>
        /// A custom event with up to three subtypes and a value
        /// </summary>
        public void CustomEvent(string eventName, string subtype1, string subtype2, string subtype3 = null, string value = null)
        {
            CustomEvent(eventName, new List<PostParamPair>
            {
                new PostParamPair("st1", subtype1),
                new PostParamPair("st2", subtype2),
                new PostParamPair("st3", subtype3),
                new PostParamPair("v", value)
            });
        }

        /// <summary>
        /// Invites sent to recipients (social-network ids, comma separated); "u" in optional is the tracking tag
        /// </summary>
        public void InviteSent(string recipients, List<PostParamPair> optional)
        {
            List<PostParamPair> prms = new List<PostParamPair>();
            prms.Add(new PostParamPair("r", recipients));
            _ensureTrackingTag(prms, optional);
            _send(EventType.InviteSent, prms, optional);
        }

        /// <summary>
        /// An invite (known by its tracking tag) was answered
        /// </summary>
        public void InviteResponse(string uniqueTrackingTag, List<PostParamPair> optional)
        {
            List<PostParamPair> prms = new List<PostParamPair>();
            prms.Add(new PostParamPair("u", uniqueTrackingTag));
            prms.Add(new PostParamPair("i", "0"));
            _send(EventType.InviteResponse, prms, optional);
        }

        /// <summary>
        /// A wall post was made; an empty tag gets a new one
        /// </summary>
        public void StreamPost(string uniqueTrackingTag, List<PostParamPair> optional)
        {
            List<PostParamPair> prms = new List<PostParamPair>();
            prms.Add(new PostParamPair("u", string.IsNullOrEmpty(uniqueTrackingTag) ? getUniqueTrackingTag() : uniqueTrackingTag));
            prms.Add(new PostParamPair("tu", "stream"));
            _send(EventType.StreamPost, prms, optional);
        }

        /// <summary>
        /// Revenue in cents
        /// </summary>
        public void TrackRevenue(string centValue)
        {
            List<PostParamPair> prms = new List<PostParamPair>();
            prms.Add(new PostParamPair("v", centValue));
            _send(EventType.RevenueTracking, prms, null);
        }

        private void _ensureTrackingTag(List<PostParamPair> prms, List<PostParamPair> optional)
        {
            if (optional != null && optional.Exists(x => (x.key == "u" || x.key == "uniquetag") && !string.IsNullOrEmpty(x.value)))
            {
                return;
            }
            prms.Add(new PostParamPair("u", getUniqueTrackingTag()));
        }

        private static string _messageCode(EventType type)
        {
            switch (type)
            {
                case EventType.ApplicationAdded: return "apa";
                case EventType.PageRequest: return "pgr";
                case EventType.UserInformation: return "cpu";
                case EventType.CustomEvent: return "evt";
                case EventType.InviteSent: return "ins";
                case EventType.InviteResponse: return "inr";
                case EventType.RevenueTracking: return "mtu";
                case EventType.StreamPost: return "pst";
                case EventType.GoalCount: return "gci";
                case EventType.ThirdPartyCommunicationClick: return "ucc";
            }
            throw new ArgumentOutOfRangeException("type", type, "Unknown Kontagent message");
        }

        private static string _setting(string name, string defaultValue)
        {
            Logic.LogicSession session = GameCore.getSession();
            string value;
            if (session != null && session._kontagent != null && session._kontagent.dictionary.TryGetValue(name, out value)
                && !string.IsNullOrEmpty(value))
            {
                return value;
            }
            return defaultValue;
        }

        /// <summary>
        /// The message's URL: the sender, the parameters with a value (optional ones renamed to Kontagent's names) and the time
        /// </summary>
        private string _url(EventType type, List<PostParamPair> prms, List<PostParamPair> optional)
        {
            string apiUrl = _setting(SETTING_API_URL, GameCore.gameCanvas + "kontagent/");
            if (!apiUrl.EndsWith("/"))
            {
                apiUrl += "/";
            }

            StringBuilder url = new StringBuilder(apiUrl);
            url.Append(_setting(SETTING_API_KEY, string.Empty)).Append('/').Append(_messageCode(type)).Append("/?");

            Logic.LogicSession session = GameCore.getSession();
            if (session != null && session.playerData != null && session.playerData.description != null)
            {
                url.Append("s=").Append(WWW.EscapeURL(session.playerData.description.clientId.ToString())).Append('&');
            }

            List<PostParamPair> all = new List<PostParamPair>(prms);
            if (optional != null)
            {
                all.AddRange(optional);
            }
            foreach (PostParamPair pair in all)
            {
                if (pair == null || string.IsNullOrEmpty(pair.key) || string.IsNullOrEmpty(pair.value))
                {
                    continue;
                }
                string name;
                if (!_paramNames.TryGetValue(pair.key.ToLowerInvariant(), out name))
                {
                    name = pair.key;
                }
                url.Append(WWW.EscapeURL(name)).Append('=').Append(WWW.EscapeURL(pair.value)).Append('&');
            }

            long ts = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            url.Append("ts=").Append(ts);
            return url.ToString();
        }

        private void _send(EventType type, List<PostParamPair> prms, List<PostParamPair> optional)
        {
            string url = _url(type, prms, optional);
            if (GameCore.instance == null)
            {
                _log.Error("Kontagent: no GameCore to send {0}", url);
                return;
            }
            GameCore.instance.StartCoroutine(_sendEnumerator(url));
        }

        private IEnumerator _sendEnumerator(string url)
        {
            _log.Debug("Kontagent: send {0}", url);
            WWW www = new WWW(url);
            yield return www;
            if (!string.IsNullOrEmpty(www.error))
            {
                _log.Warn("Kontagent: {0} failed: {1}", url, www.error);
            }
        }
    }
}
