/*
 * Carries the challenge army id and the starting wave of a PvE challenge battle, written in that
 * order.
 */
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class PveChallengeBattleInfo : IDataStruct
    {
       public  uint                        challengeArmyId;
       public  uint                        startWave;

        public void serialize(ISaver saver)
        {
            saver.Add(ref challengeArmyId);
            saver.Add(ref startWave);
        }
    }

   
}
