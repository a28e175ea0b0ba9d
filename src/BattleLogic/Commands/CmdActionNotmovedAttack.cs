/*
 * Wraps an ActionNotmovedAttack as a queued command; execute passes the stored, unchanged action
 * to the _doActionNotmovedAttack of the BattleLogic it is given.
 */
using BattleClientProtocol;
using BattleLogic1;

namespace Battle1.PlayerCommands
{
    public class CmdActionNotmovedAttack : PlayerCommandBase
    {
        public readonly ActionNotmovedAttack action;

        public CmdActionNotmovedAttack(ActionNotmovedAttack action)
        {
            this.action = action;
        }

        public override void execute(BattleLogic bl)
        {
            bl._doActionNotmovedAttack(action);
        }
    }
}
