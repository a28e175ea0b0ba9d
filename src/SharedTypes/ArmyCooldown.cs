/*
 * Carries an army id with its cooldown time, written to the saver as id then time.
 */
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class ArmyCooldown : IDataStruct
    {
        public uint armyId;
        public long cooldownTime;

        public void serialize (ISaver saver)
        {
            saver.Add (ref armyId);
            saver.Add (ref cooldownTime);
        }
    }
}
