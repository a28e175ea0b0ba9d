// Stand-in for the game's servers: its log, one line a request on standard output.
using System;
using System.Globalization;

namespace GameServer
{
    public static class Log
    {
        private static readonly object _lock = new object();

        /// <summary>"HH:mm:ss.fff [who] text" on one line (line breaks in the text are flattened).</summary>
        public static void line(string who, string format, params object[] args)
        {
            string text = args != null && args.Length > 0 ? string.Format(CultureInfo.InvariantCulture, format, args) : format;
            text = text.Replace("\r", " ").Replace("\n", " ");
            lock (_lock)
            {
                Console.Out.WriteLine("{0} [{1}] {2}", DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture), who, text);
                Console.Out.Flush();
            }
        }
    }
}
