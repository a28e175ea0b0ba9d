/*
 * Pairs a string id with an integer cooldown date for binary transfer, written in that order;
 * HeroDungeons and HeroDungeonsCooldown keep lists of these.
 */
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class DungeonRequestCooldown : IDataStruct
    {
        public string                       socNetId;
        public int                          cooldownDate;
        
        
        public void serialize(ISaver saver)
        {
            saver.Add(ref socNetId);
            saver.Add(ref cooldownDate);
        }
    }
}
