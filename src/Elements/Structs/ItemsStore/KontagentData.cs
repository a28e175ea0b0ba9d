/*
 * Loads a storage-folder file into a string-to-string dictionary, with one entry for each child
 * folder, taken from that folder's id and value items.
 */
using System;
using System.Collections.Generic;
using Common.Logger;
using Storage;

namespace SharedTypes
{
    public class KontagentData : IDeserialisable
    {
        private static readonly Logger _log = Logger.get(typeof (KontagentData));

        private static String KD_ID = "id";
        private static String KD_VALUE = "value";

        public Dictionary<string, string> dictionary = new Dictionary<string, string>();

        public Boolean Load(String fileName)
        {
            CStorageFolder root = new CStorageFolder();

            // A null path only logs a warning and a failed load logs a fatal message; both return
            // false without touching the dictionary.
            if (fileName != null)
            {
                if (CStorageSerializer.loadFromFile(fileName, root, false, false) == false)
                {
                    _log.Fatal("Error loading file - '{0}'", fileName);
                    return false;
                }
            }
            else
            {
                _log.Warn("Kontagent Data config path is null.");
                return false;
            }

            Deserialize(root);

            return true;
        }

        /// <summary>
        /// Writing back is not supported; this type only loads.
        /// </summary>
        public void Serialize(CStorageFolder to, params object[] parameters)
        {
            throw new NotSupportedException();
        }

        public void Deserialize(CStorageFolder prms, params object[] parameters)
        {
            // Entries are added to whatever the dictionary already holds, and Dictionary.Add
            // throws on an id already present, so loading the same data twice fails.
            foreach (CStorageFolder data in prms.Items)
            {
                String id = data.GetItemAsString(KD_ID);
                String value = data.GetItemAsString(KD_VALUE);
                dictionary.Add(id, value);
            }
        }
    }

}
