/*
 * Tracks the round number, the order of the stacks still to act and the stack whose turn it is,
 * all fed by the server's TurnInfo through setTurn. Each setTurn replaces the queue with a copy of
 * the server's list, and on a round change it clears the record of postponed stacks and calls
 * onEndRound on every stack. postpone records the stack, so canPostpone refuses it again in that
 * round, and moves it to the end of the queue; onStackDead drops a stack from the queue.
 */
using System.Collections.Generic;
using BattleClientProtocol;
using Units;

namespace BattleLogic1
{
    // Rounds and turns: in each round every stack acts once, in the order the server computed (by initiative);
    // a stack may put its turn off to the end of the round once.
    public class RoundSystem
    {
        public class QueueSteps
        {
            public List<uint> queueIds { get; private set; }

            public QueueSteps()
            {
                queueIds = new List<uint>();
            }

            public void set(List<uint> ids)
            {
                // The list is copied, so later remove and moveToEnd calls don't change the
                // server's TurnInfo.queueIds; null gives an empty queue.
                queueIds = (ids == null) ? new List<uint>() : new List<uint>(ids);
            }

            public void remove(uint stackId)
            {
                queueIds.Remove(stackId);
            }

            public void moveToEnd(uint stackId)
            {
                // Only a stack already in the queue is moved; an unknown id leaves the queue
                // unchanged.
                if (queueIds.Remove(stackId))
                {
                    queueIds.Add(stackId);
                }
            }
        }

        // The stack whose turn it is and what it did in the turn.
        public class Mover
        {
            public UnitStackBase    stack           { get; private set; }
            public bool             alreadyMoved    { get; set; }
            public bool             endStep         { get; set; }
            public bool             postponed       { get; set; }

            public void set(UnitStackBase stack)
            {
                this.stack = stack;
                alreadyMoved = false;
                endStep = false;
                postponed = false;
            }
        }

        private readonly BattleLogic _bl;
        private readonly List<uint> _postponedInRound = new List<uint>();

        public int          number          { get; private set; }
        public uint         playerTurnNum   { get; private set; }
        public Mover        currMover       { get; private set; }
        public QueueSteps   queueSteps      { get; private set; }
        public TurnInfo     lastTurnInfo    { get; private set; }

        public RoundSystem(BattleLogic bl)
        {
            _bl = bl;
            currMover = new Mover();
            queueSteps = new QueueSteps();
            lastTurnInfo = new TurnInfo();
        }

        public bool canPostpone(uint stackId)
        {
            // Refused once the stack has postponed in this round, or when the queue is empty and
            // there is no later place to move to.
            return !_postponedInRound.Contains(stackId) && queueSteps.queueIds.Count > 0;
        }

        public void postpone(uint stackId)
        {
            _postponedInRound.Add(stackId);
            currMover.postponed = true;
            currMover.endStep = true;
            queueSteps.moveToEnd(stackId);
        }

        // Takes the turn data of the server; returns true when a new round started.
        public bool setTurn(TurnInfo turnInfo)
        {
            if (turnInfo == null)
            {
                return false;
            }

            // number starts at 0, so a first turn with round 0 is not treated as a new round and
            // skips the onEndRound calls.
            bool newRound = turnInfo.roundNumber != number;
            if (newRound)
            {
                _postponedInRound.Clear();
                _bl.stackContainer.enumStacks(null, us => us.onEndRound(), false);
            }

            number = turnInfo.roundNumber;
            playerTurnNum = turnInfo.playerTurnNum;
            lastTurnInfo = turnInfo;
            queueSteps.set(turnInfo.queueIds);

            UnitStackBase stack = _bl.stackContainer.getStackById(turnInfo.currStackId);
            // The mover's flags reset when the acting stack changes, or when a new round starts
            // even for the same stack. A repeated TurnInfo for the same stack in the same round
            // keeps flags such as postponed. An unknown id makes the mover's stack null.
            if (stack != currMover.stack || newRound)
            {
                currMover.set(stack);
            }
            return newRound;
        }

        public void onStackDead(uint stackId)
        {
            queueSteps.remove(stackId);
        }
    }
}
