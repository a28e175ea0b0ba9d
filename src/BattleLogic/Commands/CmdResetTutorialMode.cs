/*
 * Wraps a TurnInfo as a queued command; execute passes that same TurnInfo to the
 * _doResetTutorialMode of the BattleLogic it is given.
 */
using BattleClientProtocol;
using BattleLogic1;

namespace Battle1.PlayerCommands
{
    public class CmdResetTutorialMode : PlayerCommandBase
    {
        public readonly TurnInfo action;

        public CmdResetTutorialMode(TurnInfo action)
        {
            this.action = action;
        }

        public override void execute(BattleLogic bl)
        {
            bl._doResetTutorialMode(action);
        }
    }
}
