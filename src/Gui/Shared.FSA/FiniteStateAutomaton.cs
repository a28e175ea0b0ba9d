namespace Shared.FSA
{
    /// <summary>
    /// A finite state automaton that runs one state at a time for its owner (a form that plays a sequence of steps:
    /// pauses, opening the slots of a lottery box or a booster...). setState enters a state, step advances it, and
    /// when the state terminates the automaton is finished until the owner gives it the next state.
    /// </summary>
    public class FiniteStateAutomaton
    {
        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(FiniteStateAutomaton));

        private readonly object _owner;
        private StateBase _state;

        public FiniteStateAutomaton(object owner)
        {
            _owner = owner;
        }

        /// <summary>Who runs the automaton (the states reach their form through it).</summary>
        public object owner
        {
            get { return _owner; }
        }

        /// <summary>The state being run (null when finished).</summary>
        public StateBase currentState
        {
            get { return _state; }
        }

        /// <summary>No state is being run: none was set, or the last one terminated.</summary>
        public bool isFinished
        {
            get { return _state == null; }
        }

        /// <summary>Leaves the current state (if any) and enters the new one (null leaves the automaton finished).</summary>
        public void setState(StateBase state)
        {
            if (_state != null)
            {
                StateBase left = _state;
                _state = null;
                left.onStateLeave(this);
            }
            _state = state;
            if (_state != null)
            {
                _log.Debug("{0}: enter state '{1}'", _owner, _state.getStateName());
                _state.onStateEnter(this);
            }
        }

        /// <summary>One step of the current state; a state that terminates is left.</summary>
        public void step()
        {
            StateBase state = _state;
            if (state == null)
            {
                return;
            }
            if (state.onStateWorking(this) == StateResult.Terminate && _state == state)
            {
                _state = null;
                state.onStateLeave(this);
            }
        }
    }
}
