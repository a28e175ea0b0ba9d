using System;
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>The Steam DLCs the player owns (the client reads them from Steam and sends them to the server).</summary>
    public class SteamDlcPlayerData : IDataStruct
    {
        public ulong steamId;
        public List<string> ownedDlcs = new List<string>();

        public void serialize(ISaver saver)
        {
            saver.Add(ref steamId);
            saver.Add(ref ownedDlcs);
        }
    }
}
