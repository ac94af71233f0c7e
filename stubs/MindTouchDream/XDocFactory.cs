// Stand-in for MindTouch Dream (MindTouch.Xml): XDoc from an XmlSerializer or a file.
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using MindTouch.Dream;

namespace MindTouch.Xml
{
    public static class XDocFactory
    {
        public static XDoc From(object value, XmlSerializer serializer)
        {
            if (value == null)
            {
                return null;
            }
            var document = new XmlDocument();
            using (var writer = document.CreateNavigator().AppendChild())
            {
                serializer.Serialize(writer, value);
            }
            return new XDoc(document);
        }

        /// <summary>
        /// The mime argument is ignored here and the file is always parsed as XML, while Dream
        /// chooses how to parse the file by its mime type.
        /// </summary>
        public static XDoc LoadFrom(string path, MimeType mime)
        {
            var document = new XmlDocument();
            using (var stream = File.OpenRead(path))
            {
                document.Load(stream);
            }
            return new XDoc(document);
        }
    }
}
