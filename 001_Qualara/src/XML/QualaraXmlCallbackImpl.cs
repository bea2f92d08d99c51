/*
 * Implements every QualaraXmlCallback event as an empty virtual method, so a handler can derive
 * from it and override only the events it needs while the rest are ignored.
 */
using System.Collections.Specialized;
using System.Xml;
namespace Qualara.XML
{
    public class QualaraXmlCallbackImpl : QualaraXmlCallback
        {
            public virtual void StartDocument()
            {
            }

            public virtual void EndDocument()
            {
            }

            public virtual void StartElement(string namespaceURI, string localName, string qName, NameValueCollection attrs)
            {
            }

            public virtual void EndElement(string namespaceURI, string localName, string qName)
            {
            }

            public virtual void Characters(XmlNodeType type, string buf)
            {
            }

        }
}
