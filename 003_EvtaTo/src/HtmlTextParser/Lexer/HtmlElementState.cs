/*
 * States of an HTML element lexer, from Start through tag, attribute and close-tag stages to Valid
 * or Invalid; Start is zero.
 */
namespace EvtaTo.HtmlTextParser.Lexer
{
    public enum HtmlElementState
    {
        Start = 0,
        OpenTagStart,
        TagStarted,
        AttributeStart,
        AttributeEquals,
        AttributeOpenDoubleQuote,
        AttributeValue,
        TagClosed,
        TagValue,
        CloseTagStart,
        EndElement,
        EndTag,
        EndElementShort,
        Valid,
        Invalid,
        BrTagStart
    }
}
