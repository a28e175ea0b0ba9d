using System.Collections.Generic;
using System.Text;

namespace Common
{
    /// <summary>
    /// Transliteration of names that players typed in Cyrillic (hero names, clan names and their short tags, as other
    /// players see them in rating tables, clan tops and invites) into Latin letters, which every font of the game has:
    /// "Илья" gives "Ilya", "Щука" gives "Shchuka". Other characters are kept as they are.
    /// </summary>
    public static class Translit
    {
        private static readonly Dictionary<char, string> _table = new Dictionary<char, string>
        {
            { 'а', "a" }, { 'б', "b" }, { 'в', "v" }, { 'г', "g" }, { 'д', "d" }, { 'е', "e" }, { 'ё', "yo" },
            { 'ж', "zh" }, { 'з', "z" }, { 'и', "i" }, { 'й', "y" }, { 'к', "k" }, { 'л', "l" }, { 'м', "m" },
            { 'н', "n" }, { 'о', "o" }, { 'п', "p" }, { 'р', "r" }, { 'с', "s" }, { 'т', "t" }, { 'у', "u" },
            { 'ф', "f" }, { 'х', "kh" }, { 'ц', "ts" }, { 'ч', "ch" }, { 'ш', "sh" }, { 'щ', "shch" }, { 'ъ', "" },
            { 'ы', "y" }, { 'ь', "" }, { 'э', "e" }, { 'ю', "yu" }, { 'я', "ya" },
            // Ukrainian and Belarusian letters
            { 'і', "i" }, { 'ї', "yi" }, { 'є', "ye" }, { 'ґ', "g" }, { 'ў', "u" },
        };

        /// <summary>
        /// The name in Latin letters (null gives null).
        /// </summary>
        public static string translit(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            StringBuilder result = null;
            for (int i = 0; i < text.Length; ++i)
            {
                char c = text[i];
                char lower = char.ToLowerInvariant(c);
                string latin;
                if (!_table.TryGetValue(lower, out latin))
                {
                    if (result != null)
                    {
                        result.Append(c);
                    }
                    continue;
                }

                if (result == null)
                {
                    result = new StringBuilder(text.Length + 8);
                    result.Append(text, 0, i);
                }
                if (c != lower && latin.Length > 0)
                {
                    // an upper-case letter: all in upper case when the next letter is upper case too ("ЩИТ" - "SHCHIT")
                    bool nextUpper = i + 1 < text.Length && char.IsUpper(text[i + 1]);
                    latin = nextUpper ? latin.ToUpperInvariant() : char.ToUpperInvariant(latin[0]) + latin.Substring(1);
                }
                result.Append(latin);
            }
            return result == null ? text : result.ToString();
        }

        /// <summary>
        /// The name in Latin letters, cut to maxLength characters (a clan's short tag keeps its length limit even when
        /// one Cyrillic letter gives several Latin ones); maxLength 0 or less does not cut.
        /// </summary>
        public static string translit(string text, int maxLength)
        {
            string result = translit(text);
            if (result != null && maxLength > 0 && result.Length > maxLength)
            {
                result = result.Substring(0, maxLength);
            }
            return result;
        }

        public static string translit(string text, uint maxLength)
        {
            return translit(text, maxLength > int.MaxValue ? int.MaxValue : (int)maxLength);
        }
    }
}
