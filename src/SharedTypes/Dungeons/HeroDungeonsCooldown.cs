/*
 * Wraps a list of dungeon request cooldowns for binary transfer; the list stays null until it is
 * assigned.
 */
using System.Collections.Generic;
using System.Security.AccessControl;
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class HeroDungeonsCooldown : IDataStruct
    {
        public List<DungeonRequestCooldown> cooldown;
        
        
        public void serialize(ISaver saver)
        {
            saver.Add(ref cooldown);
        }
    }
}
