// Stand-in for the Unity engine: WWW and WWWForm doing real HTTP (to a stand-in for an outside service in WWW.standIns).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class WWWForm
    {
        private readonly MultipartFormDataContent _multipart = new MultipartFormDataContent();
        private readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();
        private bool _binary;

        public void AddField(string name, string value) { _fields.Add(new KeyValuePair<string, string>(name, value ?? "")); }
        public void AddField(string name, int value) { AddField(name, value.ToString()); }
        public void AddBinaryData(string name, byte[] data) { AddBinaryData(name, data, name, "application/octet-stream"); }
        public void AddBinaryData(string name, byte[] data, string fileName, string mimeType)
        {
            _binary = true;
            ByteArrayContent c = new ByteArrayContent(data);
            c.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(mimeType ?? "application/octet-stream");
            _multipart.Add(c, name, fileName ?? name);
        }

        internal HttpContent Content()
        {
            if (!_binary) return new FormUrlEncodedContent(_fields);
            foreach (var f in _fields) _multipart.Add(new StringContent(f.Value), f.Key);
            return _multipart;
        }
        public byte[] data { get { return Content().ReadAsByteArrayAsync().Result; } }
        public Hashtable headers
        {
            get
            {
                Hashtable h = new Hashtable();
                h["Content-Type"] = Content().Headers.ContentType.ToString();
                return h;
            }
        }
    }

    public sealed class WWW : IDisposable
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        private readonly Task _task;
        private byte[] _bytes;
        private Texture2D _texture;

        public string url { get; private set; }
        public string error { get; private set; }
        public Dictionary<string, string> responseHeaders { get; private set; }

        public WWW(string url) : this(url, (HttpContent)null, null) { }
        public WWW(string url, WWWForm form) : this(url, form.Content(), null) { }
        public WWW(string url, byte[] postData) : this(url, new ByteArrayContent(postData ?? new byte[0]), null) { }
        public WWW(string url, byte[] postData, Hashtable headers) : this(url, new ByteArrayContent(postData ?? new byte[0]), headers) { }

        /// <summary>Outside web services that a stand-in serves on this machine: host, and the URL that its paths go under.</summary>
        public static readonly Dictionary<string, string> standIns = new Dictionary<string, string>();

        private WWW(string url, HttpContent content, IDictionary headers)
        {
            this.url = url;
            Uri uri;
            string standIn;
            if (Uri.TryCreate(url, UriKind.Absolute, out uri) && standIns.TryGetValue(uri.Host, out standIn))
            {
                url = standIn + uri.PathAndQuery.TrimStart('/');
            }
            responseHeaders = new Dictionary<string, string>();
            HttpRequestMessage req = new HttpRequestMessage(content == null ? HttpMethod.Get : HttpMethod.Post, url) { Content = content };
            if (headers != null)
            {
                foreach (DictionaryEntry h in headers)
                {
                    if (!req.Headers.TryAddWithoutValidation((string)h.Key, Convert.ToString(h.Value)) && content != null)
                    {
                        content.Headers.Remove((string)h.Key);
                        content.Headers.TryAddWithoutValidation((string)h.Key, Convert.ToString(h.Value));
                    }
                }
            }
            _task = Send(req);
        }

        private async Task Send(HttpRequestMessage req)
        {
            try
            {
                using (HttpResponseMessage res = await Client.SendAsync(req).ConfigureAwait(false))
                {
                    // Keeps only the response's own headers, with uppercased names, leaving out
                    // content headers such as Content-Type and the STATUS entry that Unity's
                    // responseHeaders has.
                    foreach (var h in res.Headers) responseHeaders[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
                    _bytes = await res.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    if (!res.IsSuccessStatusCode) error = (int)res.StatusCode + " " + res.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                error = e.GetBaseException().Message;
                _bytes = new byte[0];
            }
        }

        public bool isDone { get { return _task.IsCompleted; } }
        /// <summary>
        /// Jumps from 0 to 1 when the request ends; Unity reports the download's progress in
        /// between.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
        /// <summary>
        /// Blocks until the request ends; Unity's WWW does not wait for the download here.
        /// </summary>
        public byte[] bytes { get { _task.Wait(); return _bytes; } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
        public Texture2D texture
        {
            get
            {
                // Decodes once and returns the same Texture2D on each read; Unity makes a new one
                // on every read.
                if (_texture == null)
                {
                    _texture = new Texture2D(0, 0) { name = url };
                    _texture.LoadImage(bytes);
                }
                return _texture;
            }
        }
        public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }
        public static string UnEscapeURL(string s) { return Uri.UnescapeDataString(s); }
        /// <summary>
        /// Does nothing here, so a running request goes on; Unity's Dispose aborts an unfinished
        /// download.
        /// </summary>
        public void Dispose() { }
    }
}
