using NorveRel.Config.SlyAdapted.Lexer;

namespace EvtaTo.HtmlTextParser.HtmlTextModel
{
    /// <summary>An attribute of a tag: its name, and its value or null.</summary>
    public class HtmlTagAttribute : HtmlTextElement
    {
        public string Name { get; }

        public string Value { get; }

        public HtmlTagAttribute(Token<HtmlTextToken> attributeName, Token<HtmlTextToken> attributeValue) : base(attributeName)
        {
            Name = attributeName.Value;
            Value = attributeValue?.Value;
        }

        public override string GetHtmlText() => Value == null ? Name : Name + "=" + Value;

        /// <summary>An attribute has no text of its own.</summary>
        public override string GetPlainText() => string.Empty;
    }
}
