/*
 * Defines the grammar that the parser builder turns into the HTML-text parser. Each method's
 * Production attribute holds one rule, and the method receives that rule's matched parts in order
 * and returns the model node for them. A document is a sequence of plain String tokens and tag
 * elements. Tag elements come in four shapes: with content, self-closed, br/ and br. Element
 * content is a single String token. Closing tag names are not compared here, because HtmlTextLexer
 * already turns mismatched tags into text.
 */
using System.Collections.Generic;
using NorveRel.Config.SlyAdapted.Lexer;
using NorveRel.Config.SlyAdapted.Parser.Generator;
using EvtaTo.HtmlTextParser.HtmlTextModel;

namespace EvtaTo.HtmlTextParser
{
    public class EbnfHtmlTextParser
    {
        [Production("root : Element*")]
        public IHtmlTextElement Root(IList<IHtmlTextElement> elements)
        {
            return new HtmlTextRootElement(elements);
        }

        [Production("Element: String")]
        public IHtmlTextElement String(Token<HtmlTextToken> stringToken)
        {
            return new HtmlTextBlock(stringToken);
        }

        /// <summary>
        /// Passes an already built tag element through as a generic top-level element.
        /// </summary>
        [Production("Element: HtmlElement")]
        public IHtmlTextElement HtmlElement(HtmlTagElement htmlElement)
        {
            return htmlElement;
        }

        /// <summary>
        /// Matches &lt;name attrs&gt;text&lt;/name&gt;. The nine parameters line up with the nine
        /// rule symbols, and only the opening tokens, the attributes and the content String are
        /// kept. TagAttribute* arrives typed as IHtmlTextElement, so the loop keeps just the
        /// HtmlTagAttribute instances.
        /// </summary>
        [Production("HtmlElement: OpenTag TagName TagAttribute* CloseTag String OpenTag EndElement TagName CloseTag")]
        public HtmlTagElement HtmlElement(
            Token<HtmlTextToken> openTag,
            Token<HtmlTextToken> tagName,
            IList<IHtmlTextElement> attributes,
            Token<HtmlTextToken> closeTag,
            Token<HtmlTextToken> tagValue,
            Token<HtmlTextToken> openCloseTag,
            Token<HtmlTextToken> endElement,
            Token<HtmlTextToken> tagCloseName,
            Token<HtmlTextToken> closeCloseTag
        )
        {
            var htmlAttributes = new List<HtmlTagAttribute>();

            foreach (IHtmlTextElement element in attributes)
            {
                if (element is HtmlTagAttribute attribute)
                {
                    htmlAttributes.Add(attribute);
                }
            }

            return new HtmlTagElement(openTag, tagName, htmlAttributes, tagValue);
        }
        
        /// <summary>
        /// Matches a self-closed tag such as &lt;img a="b"/&gt;. The element gets an empty
        /// attribute list when none are given, and a null value because it has no content.
        /// </summary>
        [Production("HtmlElement : OpenTag TagName TagAttribute* EndElement CloseTag")]
        public HtmlTagElement InlineHtmlElement(
            Token<HtmlTextToken> openTag,
            Token<HtmlTextToken> tagName,
            IList<IHtmlTextElement> attributes,
            Token<HtmlTextToken> endElement,
            Token<HtmlTextToken> closeTag
        )
        {
            var htmlAttributes = new List<HtmlTagAttribute>();

            foreach (IHtmlTextElement element in attributes)
            {
                if (element is HtmlTagAttribute attribute)
                {
                    htmlAttributes.Add(attribute);
                }
            }

            return new HtmlTagElement(openTag, tagName, htmlAttributes, null);
        }

        /// <summary>
        /// Quoted value: the quote tokens are dropped and the String between them becomes the
        /// value, e.g. title="a b" gives name title and value a b.
        /// </summary>
        [Production("TagAttribute: AttributeName AttributeNameValueSeperator AttributeValueSymbol String AttributeValueSymbol")]
        public HtmlTagAttribute AttributeLongString(
            Token<HtmlTextToken> attributeName,
            Token<HtmlTextToken> separator,
            Token<HtmlTextToken> valueStartSymbol,
            Token<HtmlTextToken> attributeValue,
            Token<HtmlTextToken> valueEndSymbol
        )
        {
            return new HtmlTagAttribute(attributeName, attributeValue);
        }

        /// <summary>
        /// Unquoted value such as width=10, which the lexer emits as one StringNoSpaces token.
        /// </summary>
        [Production("TagAttribute: AttributeName AttributeNameValueSeperator StringNoSpaces")]
        public HtmlTagAttribute AttributeShortStringNoSpaces(
            Token<HtmlTextToken> attributeName,
            Token<HtmlTextToken> separator,
            Token<HtmlTextToken> attributeValue
        )
        {
            return new HtmlTagAttribute(attributeName, attributeValue);
        }

        /// <summary>
        /// Flag attribute such as disabled; its value is null rather than an empty token.
        /// </summary>
        [Production("TagAttribute: AttributeName")]
        public HtmlTagAttribute AttributeNoValue(Token<HtmlTextToken> attributeName)
        {
            return new HtmlTagAttribute(attributeName, null);
        }
        
        /// <summary>
        /// A br element gets null attributes and a null value, whereas InlineHtmlElement passes an
        /// empty list, so HtmlTagElement can receive either.
        /// </summary>
        [Production("HtmlElement : OpenTag BrTagName EndElement CloseTag")]
        public HtmlTagElement BrTagHtmlElement(
            Token<HtmlTextToken> openTag,
            Token<HtmlTextToken> tagName,
            Token<HtmlTextToken> endElement,
            Token<HtmlTextToken> closeTag
        )
        {
            return new HtmlTagElement(openTag, tagName, null, null);
        }

        /// <summary>
        /// Builds the same node for the unclosed form &lt;br&gt;, which has no EndElement token.
        /// </summary>
        [Production("HtmlElement : OpenTag BrTagName CloseTag")]
        public HtmlTagElement BrTagHtmlElement(
            Token<HtmlTextToken> openTag,
            Token<HtmlTextToken> tagName,
            Token<HtmlTextToken> closeTag
        )
        {
            return new HtmlTagElement(openTag, tagName, null, null);
        }
    }
}
