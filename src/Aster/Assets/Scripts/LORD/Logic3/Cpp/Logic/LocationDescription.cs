/*
 * Loads location and arena descriptions from a storage folder tree and looks them up by uid or by
 * name. Each child folder of the root is a group of entries; a group whose name starts with
 * "arenas" goes into the arena map and every other group goes into the location map. Each entry
 * folder becomes a LocationDescription that reads its own index and names. Lookups need
 * Deserialize to have run first; until then both maps are empty.
 */
using Storage;
using System;
using System.Collections.Generic;

namespace Logic
{
    public class LocDescContainer
    {
        /// <summary>
        /// Location and arena maps are kept apart, so the same uid can appear once in each.
        /// </summary>
        private Dictionary<int, LocationDescription> _locations = new Dictionary<int, LocationDescription>();
        private Dictionary<int, LocationDescription> _arenas = new Dictionary<int, LocationDescription>();

        public LocDescContainer()
        { }

        public void Deserialize(CStorageFolder from)
        {
            // Both maps are emptied first, so a null or empty folder leaves the container empty
            // rather than keeping older data.
            _locations.Clear();
            _arenas.Clear();
            if (from == null)
                return;
            
            foreach (CStorageItem item in from.Items)
            {
                CStorageFolder faction = item as CStorageFolder;
                if (faction == null)
                    continue;
                
                // The group name alone decides the map for all entries in that group, e.g.
                // "arenas_pvp" goes to arenas and "forest" goes to locations.
                bool isArena = faction.Name.StartsWith("arenas");

                foreach (CStorageItem locItem in faction.Items)
                {
                    CStorageFolder locInfo = locItem as CStorageFolder;
                    if(locInfo == null)
                        continue;

                    // Items that are not folders are skipped, at both the group level and the
                    // entry level.
                    LocationDescription loc = new LocationDescription(isArena);
                    loc.Deserialize(locInfo);

                    // Dictionary.Add throws ArgumentException if a uid is already in the same map,
                    // and that stops the rest of the load.
                    if (!isArena)
                        _locations.Add(loc.uid, loc);
                    else
                        _arenas.Add(loc.uid, loc);
                }
            }
        }

        /// <summary>
        /// Returns null when the uid is not in the chosen map.
        /// </summary>
        public LocationDescription getInfo(int uid, bool isArena = false)
        {
            LocationDescription res = null;
            if(!isArena)
                _locations.TryGetValue(uid, out res);
            else
                _arenas.TryGetValue(uid, out res);
            return res;
        }

        /// <summary>
        /// Scans the chosen map in order and returns the first entry whose server or client name
        /// equals name; returns null if there is no match.
        /// </summary>
        public LocationDescription getInfoName(string name, bool isArena, bool isServerName)
        {
            Dictionary<int, LocationDescription> list = null;
            if (!isArena)
                list = getLocations();
            else
                list = getArenas();

            string locName = string.Empty;
            foreach (var loc in list)
            {
                if (isServerName)
                    locName = loc.Value.serverName;
                else
                    locName = loc.Value.clientName;

                // The string == operator compares ordinally and is case-sensitive.
                if (locName == name)
                    return loc.Value;
            }
            return null;
        }

        /// <summary>
        /// Returns the live internal map, so changes that callers make show up in later lookups.
        /// </summary>
        public Dictionary<int, LocationDescription> getLocations()
        { return _locations; }

        public Dictionary<int, LocationDescription> getArenas()
        { return _arenas; }

        internal void Clear()
        {
            _locations.Clear();
            _arenas.Clear();
        }
    }

    public class LocationDescription
    {
        private const string LD_INDEX = "index";
        private const string LD_SERVER_NAME = "server_name";
        private const string LD_CLIENT_NAME = "client_name";

        /// <summary>
        /// uid stays -1 until Deserialize reads the index.
        /// </summary>
        public LocationDescription(bool _isArena)
        {
            uid = -1;
            isArena = _isArena;
        }

        public int uid { get; private set; }
        public string serverName { get; private set; }
        public string clientName { get; private set; }
        public bool isArena { get; private set; }

        /// <summary>
        /// Reads the uid and both names from fixed keys in the entry folder; the arena flag is set
        /// only by the constructor.
        /// </summary>
        public virtual void Deserialize(CStorageFolder from)
        {
            uid = from.GetItemAsInt(LD_INDEX);
            serverName = from.GetItemAsString(LD_SERVER_NAME);
            clientName = from.GetItemAsString(LD_CLIENT_NAME);
        }

    }
}
