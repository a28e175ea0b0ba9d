/*
 * Renders an object as one log line by recursion. Null, byte arrays and strings are handled first.
 * Dictionaries then print as {key=value, ...}, other enumerables as [a, b], and anything else by
 * its ToString. Each collection shows at most MAX_ITEMS entries, and collections nested deeper
 * than depth 3 show as "...".
 */
using System.Collections;
using System.Text;

namespace Network.Core.RClasses
{
    /// <summary>
    /// Short text of an RCALL value for the logs: arrays and dictionaries are listed, byte arrays only counted
    /// </summary>
    public static class ObjToLogText
    {
        private const int MAX_ITEMS = 16;

        public static string Get(object obj)
        {
            StringBuilder sb = new StringBuilder();
            _append(sb, obj, 0);
            return sb.ToString();
        }

        private static void _append(StringBuilder sb, object obj, int depth)
        {
            if (obj == null)
            {
                sb.Append("null");
                return;
            }
            // byte[] and string are checked before IEnumerable, which both implement; otherwise a
            // string would be listed char by char and a byte array byte by byte.
            byte[] bytes = obj as byte[];
            if (bytes != null)
            {
                sb.Append("byte[").Append(bytes.Length).Append(']');
                return;
            }
            if (obj is string)
            {
                sb.Append('"').Append((string)obj).Append('"');
                return;
            }
            // Only collections are cut off here: a string or byte array at any depth is still
            // printed.
            if (depth > 3)
            {
                sb.Append("...");
                return;
            }
            // Checked before IEnumerable because a dictionary also enumerates, but as
            // DictionaryEntry items.
            IDictionary dict = obj as IDictionary;
            if (dict != null)
            {
                sb.Append('{');
                int n = 0;
                foreach (DictionaryEntry entry in dict)
                {
                    if (n > 0)
                    {
                        sb.Append(", ");
                    }
                    // The 17th entry prints "..." instead and stops the loop, so 20 entries show
                    // as the first 16 followed by ", ...".
                    if (n++ == MAX_ITEMS)
                    {
                        sb.Append("...");
                        break;
                    }
                    sb.Append(entry.Key).Append('=');
                    _append(sb, entry.Value, depth + 1);
                }
                sb.Append('}');
                return;
            }
            IEnumerable list = obj as IEnumerable;
            if (list != null)
            {
                sb.Append('[');
                int n = 0;
                foreach (object item in list)
                {
                    if (n > 0)
                    {
                        sb.Append(", ");
                    }
                    if (n++ == MAX_ITEMS)
                    {
                        sb.Append("...");
                        break;
                    }
                    _append(sb, item, depth + 1);
                }
                sb.Append(']');
                return;
            }
            sb.Append(obj);
        }
    }
}
