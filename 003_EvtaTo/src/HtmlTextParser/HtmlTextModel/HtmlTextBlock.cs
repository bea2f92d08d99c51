using NorveRel.Config.SlyAdapted.Lexer;

namespace EvtaTo.HtmlTextParser.HtmlTextModel
{
    /// <summary>A run of text outside any tag; both forms give the text as it is.</summary>
    public class HtmlTextBlock : HtmlTextElement
    {
        public string Text { get; }

        public HtmlTextBlock(Token<HtmlTextToken> stringToken) : base(stringToken)
        {
            Text = stringToken?.Value ?? string.Empty;
        }

        public override string GetHtmlText() => Text;

        /// <summary>Without the spaces around it: the root puts one space between its elements.</summary>
        public override string GetPlainText() => Text.Trim();
    }
}
