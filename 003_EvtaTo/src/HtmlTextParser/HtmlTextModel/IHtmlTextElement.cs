using System;
using NorveRel.Config.SlyAdapted.Lexer;

namespace EvtaTo.HtmlTextParser.HtmlTextModel
{
    /// <summary>
    /// A parsed element of the HTML-text mini-language. StartToken identifies where the element
    /// began in the token stream.
    /// </summary>
    public interface IHtmlTextElement
    {
        /// <summary>
        /// The token that starts this object.
        /// </summary>
        Token<HtmlTextToken> StartToken { get; }

        /// <summary>
        /// Converts all elements of this object to HTML markup.
        /// </summary>
        /// <returns>The HTML representing the HTML text object.</returns>
        /// <exception cref="FormatException">The format of the object is invalid.</exception>
        string GetHtmlText();

        /// <summary>
        /// Converts the object to plain text. Anything that has no plain text representation is dropped.
        /// </summary>
        /// <returns>The plain text representation of this object.</returns>
        string GetPlainText();
    }
}
