/*
 * Mesh handle that refers to a mesh by Uri, written and read as Guid and Uri attributes.
 */
namespace Daldarix.Common.Asset.Asset
{
    using System;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    /// <summary>Asset class which refers to one mesh asset.</summary>
    [Serializable]
    public class UriMeshHandle : MeshHandle, IXmlSerializable
    {
        #region Public Properties

        public Uri Uri { get; set; }

        #endregion Public Properties

        #region Overrides of Object

        public override string ToString()
        {
            return string.Format("URI Mesh: {0}", Uri == null ? "(null)" : Uri.ToString());
        }

        #region Private Functions

        public override AssetHandle Clone(bool changeHandleGuid)
        {
            // Create copy
            UriMeshHandle newAsset = (UriMeshHandle)base.Clone(changeHandleGuid);

            // Copy local properties which can't be shared.
            if (Uri != null)
            {
                // Rebuilt from the string so the clone holds its own Uri instance; this
                // constructor form expects an absolute Uri.
                newAsset.Uri = new Uri(Uri.ToString());
            }

            return newAsset;
        }

        #endregion Private Functions

        #endregion Overrides of Object

        #region XML Serialization

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {

            string guid = reader.GetAttribute("Guid");
            if (!string.IsNullOrEmpty(guid))
            {
                Guid = new Guid(guid);
            }

            string uri = reader.GetAttribute("Uri");
            if (!string.IsNullOrEmpty(uri))
            {
                // The one-argument constructor accepts only absolute URIs, so a relative string
                // throws UriFormatException here.
                Uri = new Uri(uri);
            }

            // Skip moves past the element and any content.
            reader.Skip();
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Guid", Guid.ToString());
            // A null Uri is written as an empty attribute, which ReadXml does not apply, so Uri
            // keeps its current value on read.
            writer.WriteAttributeString("Uri", Uri == null ? string.Empty : Uri.ToString());
        }

        #endregion
    }
}
