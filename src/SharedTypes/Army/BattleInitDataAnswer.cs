using Network.Core.BinSaver;
using BattleClientProtocol;

namespace SharedTypes
{
    // Answer of RBattleInstance.getBattleInitData: the start data of the battle, or why the battle can't be entered.
    public class BattleInitDataAnswer : IDataStruct
    {
        public enum ErrorCode
        {
            Ok = 0,
            BattleNotFound,
            PlayerNotInBattle,
            BattleFinished,
            InternalError
        }

        private int             _errorCode          = (int)ErrorCode.Ok;
        public int              tmpCode             = 0;        // server's detail code of an error
        public bool             isRestoredBattle    = false;    // the client reconnects to a running battle
        public InitBattleData   initData            = null;

        public ErrorCode errorCode
        {
            get { return (ErrorCode)_errorCode; }
            set { _errorCode = (int)value; }
        }

        public string tmpCode2Str()
        {
            return string.Format("{0} ({1})", tmpCode, errorCode);
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref _errorCode);
            saver.Add(ref tmpCode);
            saver.Add(ref isRestoredBattle);
            saver.Add(ref initData);
        }
    }
}
