namespace NorveRel.Config.SlyAdapted.Lexer.FSM
{
    /// <summary>
    /// What a lexer's state machine found at a position: whether it matched, and the token.
    /// </summary>
    public class FSMMatch<IN>
    {
        public bool IsSuccess { get; }
        public Token<IN> Result { get; }

        public FSMMatch(bool isSuccess, Token<IN> result = null)
        {
            IsSuccess = isSuccess;
            Result = result;
        }
    }
}
