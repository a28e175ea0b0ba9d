/*
 * Builds a dictionary of descriptions keyed by uid from a storage folder, and writes such a
 * dictionary back. Load makes a new T for each subfolder, lets it deserialize itself with the
 * given parameters and keys it by the uid it then reports. Save adds one folder and writes each
 * value into its own subfolder through that value's own serializer.
 */
using System.Collections.Generic;
using Common.Logger;

namespace Storage
{
    /// <summary>
    /// Загрузка и сохранение словаря описаний по uid: каждая вложенная папка - одно описание.
    /// </summary>
    public static class InfoDictionaryLoader<T> where T : class, IUid, IDeserialisable, new()
    {
        private static readonly Logger _log = Logger.get(typeof(InfoDictionaryLoader<T>));

        public static Dictionary<uint, T> Load(CStorageFolder from, params object[] parameters)
        {
            Dictionary<uint, T> res = new Dictionary<uint, T>();
            // A null folder gives an empty dictionary. Items that are not folders are skipped.
            if (from == null)
            {
                return res;
            }
            foreach (CStorageItem item in from.Items)
            {
                CStorageFolder fld = item as CStorageFolder;
                if (fld == null)
                {
                    continue;
                }
                T info = new T();
                info.Deserialize(fld, parameters);
                uint uid = info.getUid();
                // When two subfolders report the same uid, the first one read is kept and each
                // later one is logged and dropped.
                if (res.ContainsKey(uid))
                {
                    _log.Error("InfoDictionaryLoader<{0}>.Load(): duplicate uid {1} in folder '{2}'", typeof(T).Name, uid, from.Name);
                    continue;
                }
                res.Add(uid, info);
            }
            return res;
        }

        /// <summary>Пишет описания в новую папку folderName внутри to, каждое - в подпапку itemFolderName.</summary>
        public static CStorageFolder Save(Dictionary<uint, T> items, string folderName, string itemFolderName, CStorageFolder to, params object[] parameters)
        {
            // Keys are not written here. Load gets them back from whatever each T writes and then
            // reads.
            CStorageFolder fld = to.AddFolder(folderName);
            foreach (T info in items.Values)
            {
                info.Serialize(fld.AddFolder(itemFolderName), parameters);
            }
            return fld;
        }
    }
}
