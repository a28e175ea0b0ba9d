/*
 * Wraps an ActionMove as a queued command; execute hands that same action to the _doActionMove of
 * the BattleLogic it is given.
 */
using BattleClientProtocol;
using BattleLogic1;

namespace Battle1.PlayerCommands
{
    public class CmdActionMove : PlayerCommandBase
    {
        public readonly ActionMove action;

        public CmdActionMove(ActionMove action)
        {
            this.action = action;
        }

        public override void execute(BattleLogic bl)
        {
            bl._doActionMove(action);
        }
    }
}
