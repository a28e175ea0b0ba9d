using System;
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>A list of creatures sent with an event (resurrection, reinforcement).</summary>
    public class ArmyStoreDescriptionList : IDataStruct
    {
        public List<ArmyStoreDescription> armyStore = new List<ArmyStoreDescription>();

        public void serialize(ISaver saver)
        {
            saver.Add(ref armyStore);
        }
    }
}
