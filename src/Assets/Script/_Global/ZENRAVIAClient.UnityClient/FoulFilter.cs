using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace ZENRAVIAClient.UnityClient
{
    /// <summary>
    /// The filter of foul words in what players write for others to read (clan names, short tags, the clan's message
    /// of the day). checkString tells whether a text holds a foul word (the clan forms refuse such a name); fixString
    /// masks each foul word with '*' for display.
    ///
    /// The words are the text resource "data/foul_words": one word a line, empty lines and lines that begin with '#'
    /// are skipped. A word matches anywhere in the text, in any letter case. Without the resource nothing is foul.
    /// </summary>
    public class FoulFilter
    {
        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(FoulFilter));

        public const string WordsResource = "data/foul_words";

        private static FoulFilter _instance;

        private readonly List<string> _words = new List<string>();

        public static FoulFilter Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new FoulFilter();
                    _instance._load(WordsResource);
                }
                return _instance;
            }
        }

        private void _load(string resource)
        {
            TextAsset asset = Resources.Load(resource, typeof(TextAsset)) as TextAsset;
            if (asset == null)
            {
                _log.Warn("The foul words list '{0}' is not found: no word is filtered", resource);
                return;
            }
            string[] lines = asset.text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string line in lines)
            {
                string word = line.Trim();
                if (word.Length == 0 || word.StartsWith("#"))
                {
                    continue;
                }
                _words.Add(word.ToLowerInvariant());
            }
            _log.Info("{0} foul words loaded", _words.Count);
        }

        /// <summary>
        /// True when the text holds a foul word.
        /// </summary>
        public bool checkString(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            string lower = text.ToLowerInvariant();
            foreach (string word in _words)
            {
                if (lower.IndexOf(word, StringComparison.Ordinal) >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The text with every foul word masked by '*' (as many as its letters); null gives null.
        /// </summary>
        public string fixString(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            string lower = text.ToLowerInvariant();
            StringBuilder result = null;
            foreach (string word in _words)
            {
                int index = lower.IndexOf(word, StringComparison.Ordinal);
                while (index >= 0)
                {
                    if (result == null)
                    {
                        result = new StringBuilder(text);
                    }
                    for (int i = index; i < index + word.Length; ++i)
                    {
                        result[i] = '*';
                    }
                    index = lower.IndexOf(word, index + word.Length, StringComparison.Ordinal);
                }
            }
            return result == null ? text : result.ToString();
        }
    }
}
