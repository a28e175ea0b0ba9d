/*
 * Wraps an ActionUseFriendSpell as a queued command; execute passes the stored, unchanged action
 * to the _doActionUseFriendSpell of the BattleLogic it is given.
 */
using BattleClientProtocol;
using BattleLogic1;

namespace Battle1.PlayerCommands
{
    public class CmdActionUseFriendSpell : PlayerCommandBase
    {
        public readonly ActionUseFriendSpell action;

        public CmdActionUseFriendSpell(ActionUseFriendSpell action)
        {
            this.action = action;
        }

        public override void execute(BattleLogic bl)
        {
            bl._doActionUseFriendSpell(action);
        }
    }
}
