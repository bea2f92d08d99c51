using System.Collections.Specialized;
using System.Xml;

namespace Qualara.XML
{
    /// <summary>
    /// Receives the parts of an XML document as a reader reaches them.
    /// </summary>
    public interface QualaraXmlCallback
    {
        void StartDocument();
        void EndDocument();
        void StartElement(string namespaceURI, string localName, string qName, NameValueCollection attrs);
        void EndElement(string namespaceURI, string localName, string qName);
        void Characters(XmlNodeType type, string buf);
    }

    /// <summary>
    /// Reads a markup document one node at a time, or to its end.
    /// </summary>
    public interface IMarkupReader
    {
        bool Read();
        void ReadAll();
    }
}
