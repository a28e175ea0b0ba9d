using System.Collections.Generic;
using BattleLogic1;

namespace Battle1.PlayerCommands
{
    // The server's notices that carry no data or a stack id: the end of the turn time, the end of the
    // animations of a turn, a postponed or skipped turn, a new prediction mode, stacks killed by the rated pvp
    // penalty.
    public class CmdSimple : PlayerCommandBase
    {
        public enum Kind
        {
            EndTurnTime,
            EndAnimation,
            PostponementTurn,
            SkipTurn,
            SetPredictionMode,
            DeadForRPvpPenalty
        }

        public readonly Kind        kind;
        public readonly uint        stackId;
        public readonly bool        flag;
        public readonly List<uint>  ids;

        public CmdSimple(Kind kind, uint stackId = 0, bool flag = false, List<uint> ids = null)
        {
            this.kind = kind;
            this.stackId = stackId;
            this.flag = flag;
            this.ids = ids;
        }

        public override void execute(BattleLogic bl)
        {
            switch (kind)
            {
                case Kind.EndTurnTime:
                    bl._doEndTurn(bl.roundSystem.currMover.stack == null ? 0 : bl.roundSystem.currMover.stack.id);
                    break;
                case Kind.EndAnimation:
                    bl._doEndAnimation();
                    break;
                case Kind.PostponementTurn:
                    bl._doPostponementTurn(stackId);
                    break;
                case Kind.SkipTurn:
                    bl._doEndTurn(stackId);
                    break;
                case Kind.SetPredictionMode:
                    bl.predictionOn = flag;
                    break;
                case Kind.DeadForRPvpPenalty:
                    bl._doKillStacks(ids);
                    break;
            }
        }

        public override string ToString()
        {
            return string.Format("CmdSimple({0}, stackId={1})", kind, stackId);
        }
    }
}
