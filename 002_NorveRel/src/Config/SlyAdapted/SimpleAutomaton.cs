using System.Collections.Generic;

namespace NorveRel.Config.SlyAdapted
{
    /// <summary>
    /// A finite automaton over token kinds: each token moves it along its transition table from the
    /// start state, and a token with no transition from the current state moves it to the invalid
    /// state, where it stays until Reset.
    /// </summary>
    public class SimpleAutomaton<TToken, TState>
    {
        private readonly TState startState;
        private readonly TState invalidState;
        private readonly TState validState;
        private readonly IDictionary<KeyValuePair<TState, TToken>, TState> transitions;

        public TState CurrentState { get; private set; }

        public bool IsValid => EqualityComparer<TState>.Default.Equals(CurrentState, validState);

        public bool IsInvalid => EqualityComparer<TState>.Default.Equals(CurrentState, invalidState);

        public SimpleAutomaton(TState startState, TState invalidState, TState validState,
                               IDictionary<KeyValuePair<TState, TToken>, TState> transitions)
        {
            this.startState = startState;
            this.invalidState = invalidState;
            this.validState = validState;
            this.transitions = transitions;
            CurrentState = startState;
        }

        public void ProcessToken(TToken token)
        {
            if (!transitions.TryGetValue(new KeyValuePair<TState, TToken>(CurrentState, token), out var next))
                next = invalidState;
            CurrentState = next;
        }

        public void Reset()
        {
            CurrentState = startState;
        }
    }
}
