using System;
using System.Collections.Generic;

namespace NorveRel.Config.SlyAdapted.Lexer
{
    /// <summary>
    /// Represents a lexer which tokenizes text.
    /// </summary>
    /// <typeparam name="T">
    /// The enumeration defining possible token ids.
    /// <remarks>
    /// Token ids are used by the parser to comprehend the input.
    /// </remarks>
    /// </typeparam>    
    public interface ILexer<T>
    {
        /// <summary>
        /// Adds a lexical definition. Once a definition has been
        /// added behavior can no longer be changed. 
        /// </summary>
        /// <param name="tokenDefinition"></param>
        void AddDefinition(TokenDefinition<T> tokenDefinition);

        /// <summary>
        /// Tokenizes an input string.
        /// </summary>
        /// <param name="source">The string to convert into a stream of tokens</param>
        /// <returns></returns>
        IEnumerable<Token<T>> Tokenize(String source);
    }
}
