/*
 * Reports whether joining the PvP pool succeeded, with a result code, a detail value, an average
 * seek time and a player count. The enum is stored in an int backing field and written first. Its
 * members are numbered from 0 in declaration order, so Ok is 0 and Error_Unknown is 1, and
 * inserting or reordering members changes the codes that are sent.
 */
using Network.Core.BinSaver;

namespace SharedTypes
{
    public class TryJoinPvPPoolResult : IDataStruct
    {
        public enum JoinPoolResult
        {
            Ok,
            Error_Unknown,
            Error_TutorialActive,
            Error_Cooldown,
            Error_ArmyTooSmall,
            PlayerLevelTooSmallForBattle,
            ClanNotFound,
            ActiveChallengeNotFound,
            ReqChallengeIdNotEqualActive,
            CantGetCurrChallengeProgress,
            RatingLessAllowable,
            FoundNotAvailableUnits,
            NotFoundNecessaryUnits,
            InsufficientUnitLevel,
            InsufficientStack,
            InsufficientLeadershipPercent,
            RatingAboveAllowable,
            ClanLevelLessAllowable,
            ClanLevelAboveAllowable,
            PlayerLevelLessAllowable,
            PlayerLevelAboveAllowable
        }

        /// <summary>
        /// Starts as Error_Unknown, so an object whose result is never set reports a failure.
        /// </summary>
        private int _result = (int)JoinPoolResult.Error_Unknown;
        private uint _resultDesc = 0;
        public float avrSeekTime = 0f;
        public int playersOnServer = 0;

        public TryJoinPvPPoolResult()
        {
        }

        public TryJoinPvPPoolResult(JoinPoolResult result)
        {
            this.result = result;
        }

        public JoinPoolResult result
        {
            get { return (JoinPoolResult)_result; }
            set { _result = (int)value; }
        }

        public uint resultDesc
        {
            get { return _resultDesc; }
            set { _resultDesc = value; }
        }

        /// <summary>
        /// The four values are written in this fixed order: result code, detail value, seek time,
        /// then player count.
        /// </summary>
        public void serialize(ISaver saver)
        {
            saver.Add(ref _result);
            saver.Add(ref _resultDesc);
            saver.Add(ref avrSeekTime);
            saver.Add(ref playersOnServer);
        }
    }
}
