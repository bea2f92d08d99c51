using System;

namespace NorveRel.Config.SlyAdapted.Lexer.FSM
{
    /// <summary>
    /// Represents an node action
    /// </summary>
    /// <param name="value">String to analyse</param>
    public delegate string NodeAction(string value);

    /// <summary>
    /// Optional callback which is called after a certain FSM node
    /// has been visited.
    /// </summary>
    /// <typeparam name="IN"></typeparam>
    /// <param name="node"></param>
    public delegate FSMMatch<IN> NodeCallback<IN>(FSMMatch<IN> node);

    /// <summary>
    /// Conditional Delegate for FSM transition
    /// </summary>
    /// <param name="value">String to analyse</param>
    public delegate bool TransitionPrecondition(String value);
}
