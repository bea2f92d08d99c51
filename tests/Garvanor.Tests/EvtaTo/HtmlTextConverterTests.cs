/*
 * Checks the static conversions of one HTML fragment. HtmlToDevExpress keeps bold and line breaks
 * and rewrites font colour and links into the control's own tags. HtmlToPlainText drops the tags,
 * turns the break into a newline with a space on each side, and keeps a lone '<' that opens no
 * tag. A second test reuses one converter instance to show how an unclosed tag at the end of one
 * text is handled.
 */
using System;
using EvtaTo.HtmlTextParser;
using Xunit;

namespace Garvanor.Tests.EvtaTo
{
    public class HtmlTextConverterTests
    {
        [Fact]
        public void TagsBecomeTheControlsMarkupOrPlainText()
        {
            const string html = "Gene <b>ABC1</b> on <font color=\"red\">chr1</font><br/>see <a href=\"http://x\">link</a>";

            Assert.Equal("Gene <b>ABC1</b> on <color=red>chr1</color><br>see <href=http://x>link</href>",
                         HtmlTextConverter.HtmlToDevExpress(html));
            Assert.Equal("Gene ABC1 on chr1 " + Environment.NewLine + " see link", HtmlTextConverter.HtmlToPlainText(html));
            Assert.Equal("a < b", HtmlTextConverter.HtmlToPlainText("a < b"));
        }

        [Fact]
        public void ATextEndingInsideATagLeavesTheNextTextsTagsToBeRead()
        {
            var converter = new HtmlTextConverter();

            // The tag is never closed, so it stays in the output as text.
            Assert.Equal("see <b", converter.RemoveHtmlTags("see <b"));
            // The same converter is used again, so nothing is left over from the unfinished tag
            // above: this text's tags are still removed.
            Assert.Equal("x y", converter.RemoveHtmlTags("<i>x</i> y"));
        }
    }
}
