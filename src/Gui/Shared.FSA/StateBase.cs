namespace Shared.FSA
{
    /// <summary>
    /// A state of a FiniteStateAutomaton. The automaton calls onStateEnter when it is set, onStateWorking on every
    /// step until the state answers StateResult.Terminate, and onStateLeave when it leaves the state (terminated or
    /// replaced by another).
    /// </summary>
    public abstract class StateBase
    {
        /// <summary>Called when the automaton enters the state.</summary>
        public virtual void onStateEnter(FiniteStateAutomaton fsa)
        {
        }

        /// <summary>One step of the state's work; StateResult.Terminate ends the state.</summary>
        public abstract StateResult onStateWorking(FiniteStateAutomaton fsa);

        /// <summary>Called when the automaton leaves the state.</summary>
        public virtual void onStateLeave(FiniteStateAutomaton fsa)
        {
        }

        /// <summary>The name of the state (for the log).</summary>
        public abstract string getStateName();

        public override string ToString()
        {
            return getStateName();
        }
    }
}
