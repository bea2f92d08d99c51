using System;
using System.Collections.Generic;

using NorveRel.Config.SlyAdapted.Lexer;
using NorveRel.Config.SlyAdapted.Parser.Generator;
using NorveRel.Config.SlyAdapted.Parser.Syntax;

namespace NorveRel.Config.SlyAdapted.Parser.Parser
{
    /// <summary>
    /// Represents a parser which parses languages defined
    /// by context free grammars.
    /// </summary>
    /// <typeparam name="IN">
    /// The enumeration defining the terminal symbols of the grammar.
    /// </typeparam>
    /// <typeparam name="OUT">
    /// The type of the output object which is created by the parser.
    /// </typeparam>
    public interface ISyntaxParser<IN, OUT> where IN : struct
    {
        /// <summary>
        /// Gets or sets the first nonterminal which is
        /// expanded when parsing.
        /// <remarks>
        /// If this property is not set, the first production
        /// of the first parser rule is used as the starting
        /// nonterminal.
        /// </remarks>
        /// </summary>
        String StartingNonTerminal { get; set; }

        /// <summary>
        /// Gets or sets whether or not parsing should be logged.
        /// </summary>
        Boolean LogParsing { get; set; }

        /// <summary>
        /// Initializes the parser with state information which is outside the 
        /// control of a ParserConfiguration.
        /// </summary>
        /// <param name="configurationn"></param>
        /// <param name="root"></param>
        void Init(ParserConfiguration<IN, OUT> configurationn, String root);

        /// <summary>
        /// Apply a sequence of tokens to the language defined by the
        /// grammar for which the parser was built.
        /// </summary>
        /// <param name="tokens">
        /// A sequence of tokens. A token is a tupel of token type
        /// and corresponding lexem where the token type denotes
        /// one of the symbols of the grammar.
        /// </param>
        /// <param name="startingNonTerminal">Starting non-terminal where to start parsing.</param>
        /// <returns></returns>
        SyntaxParseResult<IN> Parse(IList<Token<IN>> tokens, string startingNonTerminal = null);
    }
}
