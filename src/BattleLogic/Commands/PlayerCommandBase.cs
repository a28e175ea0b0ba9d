using BattleLogic1;

namespace Battle1.PlayerCommands
{
    // What the server told the battle (an action of a stack, the end of a turn...), queued and carried out on
    // the battle model in the order it came (BattleLogic.stepForSharedCode).
    public abstract class PlayerCommandBase
    {
        public abstract void execute(BattleLogic bl);

        public override string ToString()
        {
            return GetType().Name;
        }
    }
}
