/*
 * Records each callback that QualaraXmlReader makes as a short string, then checks their order for
 * a one-element document. Events overrides the document, element and character callbacks so that a
 * single list shows the whole sequence.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Xml;
using Qualara.XML;
using Xunit;

namespace Garvanor.Tests.Qualara
{
    public class XmlReaderTests
    {
        private class Events : QualaraXmlCallbackImpl
        {
            public readonly List<string> Seen = new List<string>();
            public override void StartDocument() => Seen.Add("start");
            public override void EndDocument() => Seen.Add("end");
            public override void StartElement(string namespaceURI, string localName, string qName, NameValueCollection attrs) => Seen.Add("<" + qName);
            public override void EndElement(string namespaceURI, string localName, string qName) => Seen.Add("</" + qName);
            /// <summary>
            /// Character data is stored as it arrives, so "x" appears between the element's start
            /// and end marks.
            /// </summary>
            public override void Characters(XmlNodeType type, string buf) => Seen.Add(buf);
        }

        /// <summary>A document read to its end reaches the handler between its start and its end.</summary>
        [Fact]
        public void ReadingADocumentSignalsItsStartAndEnd()
        {
            var events = new Events();
            new QualaraXmlReader(new StringReader("<a>x</a>"), events).ReadAll();

            Assert.Equal(new[] { "start", "<a", "x", "</a", "end" }, events.Seen);
        }
    }
}
