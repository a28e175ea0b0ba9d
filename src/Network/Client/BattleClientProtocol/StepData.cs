/*
 * Tracks the acting stack's progress within its turn as three flags. reset starts a new turn for a
 * stack.
 */
using Network.Core.BinSaver;

namespace BattleClientProtocol
{
    // What the stack whose turn it is has done in this turn.
    public class StepData : IDataStruct
    {
        public uint     stackId         = 0;
        public bool     alreadyMoved    = false;
        public bool     endStep         = false;
        public bool     postponed       = false;

        /// <summary>
        /// Sets the new stack id and clears all three flags, so no flag from the previous stack's
        /// turn carries over.
        /// </summary>
        public void reset(uint stackId)
        {
            this.stackId = stackId;
            alreadyMoved = false;
            endStep = false;
            postponed = false;
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref stackId);
            saver.Add(ref alreadyMoved);
            saver.Add(ref endStep);
            saver.Add(ref postponed);
        }
    }
}
