using Network.Core.BinSaver;

namespace SharedTypes
{
    // The opponent picked for the hero's asynchronous pvp (the hero attacks the garrison of an absent player).
    // Kept in the hero description until the battle is fought or the opponent is re-picked.
    public class ApvpOpponentInfo : IDataStruct
    {
        public BattleHeroDescription    opponent        = new BattleHeroDescription();
        public int                      pickTime        = 0;        // unix time of the pick
        public uint                     repickCount     = 0;        // re-picks bought since the last battle

        public ulong opponentId
        {
            get { return (opponent == null) ? ulong.MaxValue : opponent.heroId; }
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref opponent);
            saver.Add(ref pickTime);
            saver.Add(ref repickCount);
        }
    }
}
