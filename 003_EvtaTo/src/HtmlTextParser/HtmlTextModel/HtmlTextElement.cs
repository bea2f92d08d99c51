using NorveRel.Config.SlyAdapted.Lexer;

namespace EvtaTo.HtmlTextParser.HtmlTextModel
{
    /// <summary>A html text element (classes inherit from this)</summary>
    public abstract class HtmlTextElement : IHtmlTextElement
    {
        /// <summary>Converts the element to a string for Html text</summary>
        /// <returns>The Html Text as a string</returns>
        public abstract string GetHtmlText();

        /// <summary>Converts the element to a string for Plain text</summary>
        /// <returns>The Html Text as a string</returns>
        public abstract string GetPlainText();

        /// <summary>The first token that starts the element</summary>
        public Token<HtmlTextToken> StartToken { get; }

        /// <summary>Initializes the element with the correct start token</summary>
        /// <param name="startToken">The start token of the element</param>
        protected HtmlTextElement(Token<HtmlTextToken> startToken)
        {
            StartToken = startToken;
        }
    }
}
