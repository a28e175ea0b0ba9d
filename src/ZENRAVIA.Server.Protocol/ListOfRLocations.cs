using System.Collections.Generic;
using AI;
using Network.Core.BinSaver;

namespace ZENRAVIA.Server.Battle
{
    /// <summary>
    /// The location objects a battle reports to (RBattleInstance.setRAILocationObjects): a list of R-objects as one struct
    /// </summary>
    public class ListOfRLocations : IDataStruct
    {
        public List<RAILocation> locations = new List<RAILocation>();

        public void serialize(ISaver saver)
        {
            saver.AddListOfRObjs(ref locations);
        }
    }
}
