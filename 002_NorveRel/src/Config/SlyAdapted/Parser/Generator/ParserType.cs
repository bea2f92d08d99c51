namespace NorveRel.Config.SlyAdapted.Parser.Generator
{
    /// <summary>
    /// Defines the type of a parser.
    /// </summary>
    public enum ParserType
    {
        /// <summary>
        /// Recursive descent parser
        /// </summary>
        LL_RECURSIVE_DESCENT = 1,

        /// <summary>
        /// Recursive descent parser for extended Backus-Naur form grammars
        /// </summary>
        EBNF_LL_RECURSIVE_DESCENT = 2,
    }
}
