/*
 * Wraps a DeltaWorld as a queued command; execute passes that same DeltaWorld to the _doNextStep
 * of the BattleLogic it is given.
 */
using BattleClientProtocol;
using BattleLogic1;

namespace Battle1.PlayerCommands
{
    public class CmdNextStep : PlayerCommandBase
    {
        public readonly DeltaWorld action;

        public CmdNextStep(DeltaWorld action)
        {
            this.action = action;
        }

        public override void execute(BattleLogic bl)
        {
            bl._doNextStep(action);
        }
    }
}
