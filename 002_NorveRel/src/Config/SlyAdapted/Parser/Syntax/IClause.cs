using System;

namespace NorveRel.Config.SlyAdapted.Parser.Syntax
{
    /// <summary>
    /// Represents a clause which participates on the construction of a
    /// context free grammar.
    /// </summary>
    /// <typeparam name="T">
    /// The enumeration defining the terminal symbols of the grammar.
    /// </typeparam>
    public interface IClause<T> : GrammarNode<T>
    {
        /// <summary>
        /// Checks whether or not this clause can reject input
        /// without consuming input.
        /// </summary>
        /// <returns></returns>
        Boolean MayBeEmpty();
    }
}
