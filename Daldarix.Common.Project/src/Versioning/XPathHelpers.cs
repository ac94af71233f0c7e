/*
 * Turns an XML string into a read-only XPath navigator by encoding it as UTF-8 into an in-memory
 * stream and loading that stream as an XPathDocument.
 */
using System.IO;
using System.Text;
using System.Xml.XPath;

namespace Daldarix.Common.Project.Versioning {
    #region public static class XPathHelpers
    public static class XPathHelpers {

        #region public static XPathNavigator BuildNavigatorFromXmlString(string xmlString)

        public static XPathNavigator BuildNavigatorFromXmlString(string xmlString)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(xmlString);
            MemoryStream stream = new MemoryStream();
            stream.Write(bytes, 0, bytes.Length);
            // Rewinding is required because writing leaves the position at the end, so the parser
            // would otherwise read from the end of the stream.
            stream.Position = 0;

            // The string must be a well-formed XML document with a single root element, or parsing
            // throws.
            XPathDocument doc = new XPathDocument(stream);
            return doc.CreateNavigator();
        }
        #endregion
    }
    #endregion
}
