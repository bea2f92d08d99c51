using System;
using System.Collections.Generic;
using System.Linq;
using NorveRel.Config.SlyAdapted.Lexer;

namespace EvtaTo.HtmlTextParser.HtmlTextModel
{
    /// <summary>
    /// A tag with its attributes and the text inside it, or a br. As HTML text it is written in
    /// the markup of the DevExpress controls: b, i, u, s and br stay as they are, an a tag's href
    /// becomes &lt;href=...&gt; and a font tag's color &lt;color=...&gt;; any other tag is dropped
    /// and its text kept. As plain text it is its text, and a br is a line break.
    /// </summary>
    public class HtmlTagElement : HtmlTextElement
    {
        private static readonly string[] KEPT_TAGS = { "b", "i", "u", "s" };

        public string TagName { get; }

        public IList<HtmlTagAttribute> Attributes { get; }

        /// <summary>The text inside the tag; null for an inline tag such as br.</summary>
        public string Text { get; }

        public HtmlTagElement(Token<HtmlTextToken> openTag, Token<HtmlTextToken> tagName,
                              IList<HtmlTagAttribute> attributes, Token<HtmlTextToken> tagValue) : base(openTag)
        {
            TagName = tagName.Value;
            Attributes = attributes ?? new List<HtmlTagAttribute>();
            Text = tagValue?.Value;
        }

        private bool IsBr => TagNameIs("br");

        private bool TagNameIs(string name) => string.Equals(TagName, name, StringComparison.OrdinalIgnoreCase);

        private string AttributeValue(string name) =>
            Attributes.FirstOrDefault(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase))?.Value;

        public override string GetHtmlText()
        {
            if (IsBr)
                return "<br>";
            var text = Text ?? string.Empty;
            if (KEPT_TAGS.Any(TagNameIs))
                return "<" + TagName.ToLowerInvariant() + ">" + text + "</" + TagName.ToLowerInvariant() + ">";
            var href = TagNameIs("a") ? AttributeValue("href") : null;
            if (href != null)
                return "<href=" + href + ">" + text + "</href>";
            var color = TagNameIs("font") ? AttributeValue("color") : null;
            if (color != null)
                return "<color=" + color + ">" + text + "</color>";
            return text;
        }

        public override string GetPlainText() => IsBr ? Environment.NewLine : (Text ?? string.Empty).Trim();
    }
}
