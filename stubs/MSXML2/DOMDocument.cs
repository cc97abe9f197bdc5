// Stands in for the MSXML2 COM library's DOM document (DOMDocument, DOMDocumentClass,
// IXMLDOMDocument2): plain managed types over System.Xml, with the members the callers use.
using System.Xml;

namespace MSXML2
{
    public interface IXMLDOMDocument2
    {
        string xml { get; }

        bool loadXML(string bstrXML);
    }

    public interface DOMDocument : IXMLDOMDocument2
    {
    }

    public class DOMDocumentClass : DOMDocument
    {
        private XmlDocument _document = new XmlDocument();

        /// <summary>The document as XML text; empty when nothing is loaded.</summary>
        public string xml
        {
            get { return _document.OuterXml; }
        }

        /// <summary>Loads XML text; false (and an empty document) when it does not parse.</summary>
        public bool loadXML(string bstrXML)
        {
            XmlDocument document = new XmlDocument();
            try
            {
                document.LoadXml(bstrXML);
            }
            catch (XmlException)
            {
                _document = new XmlDocument();
                return false;
            }
            _document = document;
            return true;
        }
    }
}
