namespace Shared.FSA
{
    /// <summary>
    /// What a state answers after a step of the automaton (StateBase.onStateWorking).
    /// </summary>
    public enum StateResult
    {
        /// <summary>The state has more to do: the automaton stays in it and steps it again.</summary>
        Continue,
        /// <summary>The state is done: the automaton leaves it and is finished until it is given a new state.</summary>
        Terminate,
    }
}
