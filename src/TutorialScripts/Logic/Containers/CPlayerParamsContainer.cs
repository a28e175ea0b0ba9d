/*
 * Wraps one storage folder of named values. loadData swaps in the folder loaded from the
 * "player_params" resource. The getters read typed values and take a fallback from the caller.
 * Until loadData succeeds, they read the folder created in the field initializer.
 */
using System;
using System.Collections.Generic;
using Common.Logger;
using Storage;

namespace Logic
{
    /// <summary>Named player parameters (the "player_params" data): values by name.</summary>
    public class CPlayerParamsContainer
    {
        private static readonly Logger _Log = Logger.get(typeof(CPlayerParamsContainer));

        public const string PLAYER_PARAMS_FILE_NAME = "player_params";

        private CStorageFolder _params = new CStorageFolder(PLAYER_PARAMS_FILE_NAME);

        public bool loadData()
        {
            // On a null result the current folder is kept and false is returned, so values read
            // before stay available.
            CStorageFolder folder = ResourceLoader.loadData(PLAYER_PARAMS_FILE_NAME);
            if (folder == null)
            {
                _Log.Error("Player params data are empty");
                return false;
            }
            _params = folder;
            return true;
        }

        public int Count
        {
            get { return _params.Count; }
        }

        public bool hasParam(string name)
        {
            // Checks the key only, not its type; getInt and getFloat still return their fallback
            // when the value does not fit.
            return _params.HasItem(name);
        }

        public int getInt(string name, int defaultValue)
        {
            return _params.GetItemAsInt(name, defaultValue);
        }

        public float getFloat(string name, float defaultValue)
        {
            return _params.GetItemAsFloat(name, defaultValue);
        }

        public string getString(string name, string defaultValue)
        {
            return _params.GetItemAsString(name, defaultValue);
        }
    }
}
