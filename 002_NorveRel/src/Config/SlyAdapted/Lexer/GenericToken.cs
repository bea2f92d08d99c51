using System;

using NorveRel.Config.SlyAdapted.Lexer.FSM;

namespace NorveRel.Config.SlyAdapted.Lexer
{
    /// <summary>
    /// Defines some commonly used character sequences, for example identifiers.  
    /// </summary>
    public enum GenericToken
    {
        /// <summary>
        /// Undefined default value.
        /// </summary>
        Default=0,                
        /// <summary>
        /// <![CDATA[a-z A-Z && _]]>
        /// </summary>
        Identifier,
        /// <summary>
        /// <![CDATA[0 | [1-9 && 0-9]]]>
        /// </summary>
        Int,
        /// <summary>
        /// <![CDATA[[ integer [ "." [ integer ] ] ] [ exponentSymbol [ sign ] integer ]]]>
        /// </summary>
        Double,
        /// <summary>
        /// <![CDATA[A in KeyWords] && Identifier]]>
        /// </summary>
        KeyWord,
        /// <summary>
        /// Double quoted string "..." {*} ...
        /// </summary>
        String,
        /// <summary>
        /// SugarTokens are used both as operators and delimiters.
        /// </summary>
        SugarToken,
        /// <summary>
        /// Token for file extension
        /// </summary>
        Extension,
        /// <summary>
        /// Token for comments
        /// </summary>
        Comment
    }
}
