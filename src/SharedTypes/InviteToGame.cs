/*
 * Holds a list of social network ids, created empty so that serialize never starts from a null
 * list.
 */
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class InviteToGame : IDataStruct
    {
        public List<string> socNetworkIds = new List<string>();

        public void serialize(ISaver saver)
        {
            saver.Add(ref socNetworkIds);
        }
    }
}
