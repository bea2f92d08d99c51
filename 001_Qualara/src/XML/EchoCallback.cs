/*
 * Prints each parse event back to the console as indented markup, so the structure a reader sees
 * can be checked by eye. Every start tag goes on a new line two spaces deeper than its parent,
 * while text is written straight after its tag.
 */
using System.Collections.Specialized;
using System;
using System.Xml;

namespace Qualara.XML
{
    internal class EchoCallback : QualaraXmlCallback {
        private const int INDENT_STEP = 2;
        private int indent;
        /// <summary>
        /// True when text was written since the last tag, so the closing tag stays on the same
        /// line: &lt;a&gt;hi&lt;/a&gt; prints as one line, while
        /// &lt;a&gt;&lt;b&gt;x&lt;/b&gt;&lt;/a&gt; puts &lt;/a&gt; on its own indented line.
        /// </summary>
        private bool hadChars;

        public EchoCallback() {
            this.indent = 0;
            this.hadChars = false;
        }

        private void WriteIndent() {
            for (int i = 0; i < this.indent; i++) {
                Console.Write(' ');
            }
        }

        public void StartDocument() {
            Console.WriteLine("<xml>");
            this.indent += INDENT_STEP;
        }

        public void EndDocument() {
            this.indent -= INDENT_STEP;
            Console.WriteLine();
            Console.WriteLine("</xml>");
        }

        public void StartElement(String namespaceURI, String localName,
                String qName, NameValueCollection attrs) {
            Console.WriteLine();
            this.WriteIndent();
            Console.Write("<");
            Console.Write(qName);
            for (int i = 0; i < attrs.AllKeys.Length; i++) {
                String name = attrs.AllKeys[i];
                Console.Write(" ");
                Console.Write(name);
                Console.Write("=\"");
                Console.Write(attrs[name]);
                Console.Write("\"");

            }

            Console.Write(">");
            this.hadChars = false;
            // Raised here and lowered in EndElement, so start and end events must pair up for the
            // indent to return to zero.
            this.indent += INDENT_STEP;
        }

        public void EndElement(String namespaceURI, String localName,
                String qName) {
            // Lowered before writing so the closing tag lines up with its start tag.
            this.indent -= INDENT_STEP;
            if(!this.hadChars)
                {
                Console.WriteLine();
                this.WriteIndent();
            }
            Console.Write("</");
            Console.Write(qName);
            Console.Write(">");

            this.hadChars = false;
        }

        public void Characters(XmlNodeType type, String buf) {
            // QualaraXmlReader passes only Text and CDATA here, so any type other than Text is
            // wrapped as CDATA.
            if (type == XmlNodeType.Text) {
                Console.Write(buf);
            } else {
                // CDATA
                Console.Write("<![CDATA[");
                Console.Write(buf);
                Console.Write("]]>");
            }
            this.hadChars = true;
        }

    }
}
