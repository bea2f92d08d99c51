/*
 * Streams the matching elements inside one parent element as XmlNode objects, reading them one at
 * a time from a shared XmlReader rather than loading the whole document. The object is its own
 * enumerator, so a second foreach continues from where the first stopped, and Reset is not
 * supported.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System;

namespace Qualara.XML {
    internal class NodeEnumerable : IEnumerable<XmlNode>, IEnumerator<XmlNode> {
        private XmlDocument doc;
        private XmlReader reader;
        private String elementName;
        private String parentElementName;
        private XmlNode current;
        private int indent;
        private bool needSkip;

        public NodeEnumerable(XmlReader reader, String elementName,
                String parentElementName) {
            this.reader = reader;
            this.elementName = elementName;
            this.parentElementName = parentElementName;
            this.current = null;
            // Starts at 1 because the reader already sits on the parent's start tag. Nested
            // elements with the parent's name raise it, their end tags lower it, and reaching 0
            // ends the scan.
            this.indent = 1;
            this.doc = new XmlDocument();
            this.needSkip = true;
        }

        IEnumerator<XmlNode> IEnumerable<XmlNode>.GetEnumerator() {
            return this;
        }

        public IEnumerator GetEnumerator() {
            return this;
        }

        XmlNode IEnumerator<XmlNode>.Current => this.current;

        public bool MoveNext() {
            this.current = null;
            for (; ; ) {
                if (this.needSkip) {
                    if (!this.reader.Read()) {
                        this.current = null;
                        return false;
                    }
                }
                this.needSkip = true;
                switch (this.reader.NodeType) {
                    case XmlNodeType.Element:
                        // Matches by local or qualified name, including matches inside nested
                        // elements that do not match.
                        if (this.elementName.Equals(this.reader.LocalName)
                                || this.elementName.Equals(this.reader.Name)) {
                            this.current = this.doc.ReadNode(this.reader);
                            // ReadNode leaves the reader on the node after the one it consumed, so
                            // the next call must inspect that node before reading again, or an
                            // adjacent match would be skipped.
                            this.needSkip = false;
                            return true;
                        }
                        if (this.parentElementName.Equals(this.reader.Name)) {
                            this.indent++;
                        }
                        break;
                    
                    case XmlNodeType.EndElement:
                        if (this.parentElementName.Equals(this.reader.Name)) {
                            this.indent--;
                            if (this.indent <= 0) {
                                this.current = null;
                                return false;
                            }
                        }
                        break;
                    
                    default:
                        break;
                }
            }
        }

        public void Reset() {
            throw new NotSupportedException();
        }

        public object Current => this.current;

        public virtual void Dispose() {
            this.current = null;
        }

    }
}
