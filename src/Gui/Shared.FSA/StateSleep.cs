namespace Shared.FSA
{
    /// <summary>
    /// A pause: the state keeps the automaton busy for the given time (game seconds, UnityEngine.Time) from the moment
    /// it is entered, then terminates.
    /// </summary>
    public class StateSleep : StateBase
    {
        /// <summary>The parameters of a pause: its length in seconds.</summary>
        public class StateParams
        {
            public readonly double seconds;

            public StateParams(double seconds)
            {
                this.seconds = seconds;
            }
        }

        private readonly StateParams _params;
        private double _startTime;

        public StateSleep(StateParams stateParams)
        {
            _params = stateParams ?? new StateParams(0);
        }

        public override void onStateEnter(FiniteStateAutomaton fsa)
        {
            _startTime = UnityEngine.Time.realtimeSinceStartup;
        }

        public override StateResult onStateWorking(FiniteStateAutomaton fsa)
        {
            double elapsed = UnityEngine.Time.realtimeSinceStartup - _startTime;
            return elapsed >= _params.seconds ? StateResult.Terminate : StateResult.Continue;
        }

        public override string getStateName()
        {
            return "Sleep";
        }
    }
}
