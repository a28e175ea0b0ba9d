/*
 * Wraps an ActionMovedAttack as a queued command; execute passes the stored, unchanged action to
 * the _doActionMovedAttack of the BattleLogic it is given.
 */
using BattleClientProtocol;
using BattleLogic1;

namespace Battle1.PlayerCommands
{
    public class CmdActionMovedAttack : PlayerCommandBase
    {
        public readonly ActionMovedAttack action;

        public CmdActionMovedAttack(ActionMovedAttack action)
        {
            this.action = action;
        }

        public override void execute(BattleLogic bl)
        {
            bl._doActionMovedAttack(action);
        }
    }
}
