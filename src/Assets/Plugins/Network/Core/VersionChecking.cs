using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Network.Core.RClasses;

namespace Common
{
    /// <summary>
    /// The version of the R-class declarations: versionHashCode is an MD5 over the MD5 constants of every R-proxy
    /// (sorted, so that it doesn't depend on the order of the types). The server sends its own in setManagers;
    /// different hashes mean the two sides were built from different RPC interfaces.
    /// </summary>
    public class VersionChecking
    {
        private static readonly Logger.Logger _log = Logger.Logger.@get(typeof(VersionChecking));

        public string versionHashCode { get; private set; }

        public int rClassesCount { get; private set; }

        public bool isChecked
        {
            get { return versionHashCode != null; }
        }

        /// <summary>
        /// Computes the hash of the R-classes of this program into check (once)
        /// </summary>
        public static void doCheck(VersionChecking check)
        {
            if (check == null || check.isChecked)
            {
                return;
            }
            int count;
            check.versionHashCode = computeVersionHash(typeof(REntityBase).Assembly, out count);
            check.rClassesCount = count;
            _log.Debug("R-classes version hash {0} over {1} classes", check.versionHashCode, count);
        }

        public static string computeVersionHash(Assembly assembly)
        {
            int count;
            return computeVersionHash(assembly, out count);
        }

        public static string computeVersionHash(Assembly assembly, out int count)
        {
            List<string> md5s = new List<string>();
            foreach (Type type in assembly.GetTypes())
            {
                if (type.IsAbstract || !typeof(REntityBase).IsAssignableFrom(type))
                {
                    continue;
                }
                FieldInfo md5Field = type.GetField("MD5", BindingFlags.Public | BindingFlags.Static);
                if (md5Field == null || md5Field.FieldType != typeof(string))
                {
                    continue;
                }
                md5s.Add((string)md5Field.GetValue(null));
            }
            count = md5s.Count;
            return computeVersionHash(md5s);
        }

        /// <summary>
        /// MD5 (hex) of the given MD5 strings, sorted ordinally and joined with ';'
        /// </summary>
        public static string computeVersionHash(IEnumerable<string> md5s)
        {
            List<string> sorted = new List<string>(md5s);
            sorted.Sort(StringComparer.Ordinal);
            StringBuilder all = new StringBuilder();
            foreach (string md5 in sorted)
            {
                all.Append(md5).Append(';');
            }
            using (MD5 hasher = MD5.Create())
            {
                byte[] hash = hasher.ComputeHash(Encoding.ASCII.GetBytes(all.ToString()));
                StringBuilder hex = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                {
                    hex.Append(b.ToString("x2"));
                }
                return hex.ToString();
            }
        }
    }
}
