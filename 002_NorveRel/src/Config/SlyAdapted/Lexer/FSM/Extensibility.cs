
namespace NorveRel.Config.SlyAdapted.Lexer.FSM
{
    /// <summary>
    /// Optional callback function which is called after a
    /// lexeme has been parsed.
    /// </summary>
    /// <typeparam name="IN"></typeparam>
    /// <param name="token"></param>
    /// <param name="lexem"></param>
    /// <param name="lexer"></param>
    public delegate void BuildExtension<IN>(IN token, LexemeAttribute lexem, GenericLexer<IN> lexer)
        where IN : struct;
}
