/*
 * Token kinds for lexing HTML text; Unknown is zero, and the rest count upward from one.
 */
namespace EvtaTo.HtmlTextParser
{
    public enum HtmlTextToken
    {
        Unknown = 0,
        String,
        OpenTag,
        CloseTag,
        EndElement,
        AttributeName,
        AttributeValueSymbol,
        AttributeNameValueSeperator,
        StringNoSpaces,
        TagName,
        BrTagName
    }
}
