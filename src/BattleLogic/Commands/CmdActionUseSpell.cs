/*
 * Wraps an ActionUseSpell as a queued command; execute passes the stored, unchanged action to the
 * _doActionUseSpell of the BattleLogic it is given.
 */
using BattleClientProtocol;
using BattleLogic1;

namespace Battle1.PlayerCommands
{
    public class CmdActionUseSpell : PlayerCommandBase
    {
        public readonly ActionUseSpell action;

        public CmdActionUseSpell(ActionUseSpell action)
        {
            this.action = action;
        }

        public override void execute(BattleLogic bl)
        {
            bl._doActionUseSpell(action);
        }
    }
}
