/*
 * Drives a callback from an XmlReader one node at a time: each Read advances the reader and passes
 * the node to the handler as a start tag, an end tag or text. ReadAll repeats Read to the end.
 * MoveToElement and ScanChildElements move the same reader forward without raising events for the
 * nodes they pass, so mixing them with Read shares one position. The reader is closed when the
 * input ends or a read fails.
 */
using System.Collections.Specialized;
using System.Xml;
using System.Xml.Schema;
using System.Collections.Generic;
using System;
using System.IO;

namespace Qualara.XML {
    public class QualaraXmlReader : IMarkupReader {
        private XmlReader reader;
        private QualaraXmlCallback handler;
        
        public QualaraXmlReader(FileInfo fi, QualaraXmlCallback handler) {
            this.reader = XmlReader.Create(fi.FullName, this.GetSettings());
            this.handler = handler;
        }
        
        public QualaraXmlReader(TextReader text, QualaraXmlCallback handler) {
            this.reader = XmlReader.Create(text, this.GetSettings());
            this.handler = handler;
        }
        
        public QualaraXmlReader(String uri, QualaraXmlCallback handler) {
            this.reader = XmlReader.Create(uri, this.GetSettings());
            this.handler = handler;
        }

        protected virtual XmlReaderSettings GetSettings() {
            XmlReaderSettings settings = new XmlReaderSettings();
            // Fragment conformance accepts input with several top-level elements or bare text.
            // Whitespace-only text and comments are skipped, so neither reaches the handler.
            settings.ConformanceLevel = ConformanceLevel.Fragment;
            settings.IgnoreWhitespace = true;
            settings.IgnoreComments = true;
            settings.ValidationFlags = XmlSchemaValidationFlags.ProcessInlineSchema 
                | XmlSchemaValidationFlags.ProcessSchemaLocation;
            settings.ValidationType = ValidationType.None;
            return settings;
        }

        /// <summary>
        /// The given reader is used with whatever settings it was created with.
        /// </summary>
        public QualaraXmlReader(XmlReader reader, QualaraXmlCallback handler) {
            this.reader = reader;
            this.handler = handler;
        }

        public virtual bool Read() {
            bool more;
            // An XmlReader reports no Document node, so the document starts at the first Read and
            // ends when a Read finds the end of the input.
            if (this.reader.ReadState == ReadState.Initial) {
                this.handler.StartDocument();
            }
            try {
                more = this.reader.Read();
            } catch {
                // A parse error closes the reader before the exception propagates, so no
                // EndDocument is raised.
                this.reader.Close();
                throw;
            }
            if (!more) {
                // EndDocument fires only when the input ends normally.
                if (this.reader.ReadState == ReadState.EndOfFile) {
                    this.handler.EndDocument();
                }
                this.reader.Close();
                return false;
            }
            
            // Node types without a case, such as processing instructions, are read past without an
            // event.
            switch (this.reader.NodeType) {
                case XmlNodeType.Document:
                    this.handler.StartDocument();
                    break;
                
                case XmlNodeType.Element:
                    // An empty element such as <a/> arrives as a single Element node with no
                    // EndElement, so the handler sees only its start.
                    this.SignalElement();
                    break;
                
                case XmlNodeType.EndElement:
                    this.handler.EndElement(this.reader.NamespaceURI, this.reader.LocalName,
                            this.reader.Name);
                    break;
                
                case XmlNodeType.Text:
                    this.handler.Characters(this.reader.NodeType, this.reader.Value);
                    break;
                
                case XmlNodeType.CDATA:
                    this.handler.Characters(this.reader.NodeType, this.reader.Value);
                    break;
                
                case XmlNodeType.Attribute:
                    break;
            }
            
            return true;
        }

        public virtual void ReadAll() {
            while (this.Read()) {
                ;
            }
        }

        public bool MoveToElement(String name, bool signalElement) {

            do {
                // Returns to the owning element if SignalElement left the reader on an attribute.
                // The current node is checked before reading, so a reader already on the target
                // returns true without moving.
                this.reader.MoveToElement();
                if (XmlNodeType.Element.Equals(this.reader.NodeType)) {
                    if (name.Equals(this.reader.Name) || name.Equals(this.reader.LocalName)) {
                        if (signalElement) {
                            this.SignalElement();
                        }
                        return true;
                    }
                }
            } while (this.reader.Read());
            
            // Reaching the end of the input returns false without raising EndDocument or closing
            // the reader.
            return false;
        }

        public bool MoveToElement(String name) {
            return this.MoveToElement(name, false);
        }

        public virtual IEnumerable<XmlNode> ScanChildElements(String elementName) {
            // Skips to the first content node, whose name becomes the parent whose end tag stops
            // the scan.
            this.reader.MoveToContent();
            return new NodeEnumerable(this.reader, elementName, this.reader.Name);
        }

        private void SignalElement() {
            String uri = this.reader.NamespaceURI;
            String localName = this.reader.LocalName;
            String qName = this.reader.Name;
            NameValueCollection attrs = new NameValueCollection();
            if (this.reader.HasAttributes) {
                for (int i = 0; i < this.reader.AttributeCount; i++) {
                    // This leaves the reader on an attribute; a following Read still moves on to
                    // the next node.
                    this.reader.MoveToAttribute(i);
                    // XmlReader treats namespace declarations as attributes, so xmlns entries
                    // appear in attrs too.
                    attrs.Add(this.reader.Name, this.reader.Value);
                }
            }
            this.handler.StartElement(uri, localName, qName, attrs);
        }

    }
}
