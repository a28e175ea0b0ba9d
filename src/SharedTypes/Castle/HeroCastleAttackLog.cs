/*
 * Wraps the list of castle attack records so that it travels through the saver as one struct with
 * a single list field.
 */
using System;
using System.Collections.Generic;
using Network.Core.BinSaver;

namespace SharedTypes
{
    /// <summary>Журнал нападений на замок героя.</summary>
    public class HeroCastleAttackLog : IDataStruct
    {
        public List<HeroCastleAttackLogItem> items = new List<HeroCastleAttackLogItem>();

        public void serialize(ISaver saver)
        {
            saver.Add(ref items);
        }
    }
}
