using System;
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>Event data: Steam DLCs (by name, see SteamDlc.DlcContainer) the server activated for the hero now.</summary>
    public class ActivateSteamDlcResult : IDataStruct
    {
        public List<string> list = new List<string>();

        public void serialize(ISaver saver)
        {
            saver.Add(ref list);
        }
    }
}
