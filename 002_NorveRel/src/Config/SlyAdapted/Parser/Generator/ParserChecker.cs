using NorveRel.Config.SlyAdapted.BuildResult;
using NorveRel.Config.SlyAdapted.Parser.Parser;
using NorveRel.Config.SlyAdapted.Parser.Syntax;

namespace NorveRel.Config.SlyAdapted.Parser.Generator
{
    /// <summary>
    /// Callback which is invoked after a nonterminal of a parser
    /// has been built. It is the responsibility of the callback
    /// to store the nonterminal in a build result.
    /// </summary>
    /// <typeparam name="IN"></typeparam>
    /// <typeparam name="OUT"></typeparam>
    /// <param name="result"></param>
    /// <param name="nonterminal"></param>
    public delegate BuildResult<Parser<IN, OUT>> ParserChecker<IN, OUT>(
        BuildResult<Parser<IN, OUT>> result, NonTerminal<IN> nonterminal) where IN : struct;
}
