using System;
using System.Collections.Generic;

namespace SharedTypes
{
    /// <summary>A creature stack of the starting army or reserve, from the balance table: slot id, creature shortcut, count.</summary>
    public class StartupArmyStackDescription
    {
        public uint stackId = uint.MaxValue;
        /// <summary>Creature shortcut (ArmyUnit.getDescByShortcut).</summary>
        public string tag = string.Empty;
        public uint count;

        public DataStructs.ArmyUnit unit
        {
            get { return DataStructs.ArmyUnit.getDescByShortcut(tag); }
        }
    }
}
