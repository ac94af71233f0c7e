/*
 * Image handle that names a file inside a package, stored and read back as Guid and FileName
 * attributes.
 */
namespace Daldarix.Common.Asset.Asset
{
    using System;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    /// <summary>Asset class which refers to one texture, in this format.</summary>
    [Serializable]
    public class PackagedImageHandle : ImageHandle, IXmlSerializable
    {
        #region Public Properties

        public string FileName { get; set; }

        #endregion Public Properties

        #region Methods

        #region Overrides of Object

        public override string ToString()
        {
            return "Packaged: " + FileName;
        }
        #endregion Overrides of Object

        #endregion Methods

        #region XML Serialization

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            string guid = reader.GetAttribute("Guid");
            // A missing or empty Guid attribute keeps the current Guid.
            if (!string.IsNullOrEmpty(guid))
            {
                Guid = new Guid(guid);
            }
            // Null when the attribute is absent.
            FileName = reader.GetAttribute("FileName");

            // Skip moves past this element, leaving the reader on the next node for the caller.
            reader.Skip();
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Guid", Guid.ToString());
            // A null file name is written as an empty attribute, so after a round trip FileName
            // reads back as an empty string rather than null.
            writer.WriteAttributeString("FileName", FileName ?? string.Empty);
        }

        #endregion
    }
}
