/*
 * Image handle that refers to an image by Uri. It has value equality on Guid and Uri, a clone that
 * copies the Uri, and an XML form of two attributes.
 */
namespace Daldarix.Common.Asset.Asset
{
    using System;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    /// <summary>Asset class which refers to one texture, in this format.</summary>
    [Serializable]
    public class UriImageHandle : ImageHandle, IXmlSerializable
    {
        #region Public Properties

        public Uri Uri { get; set; }
        #endregion Public Properties

        #region Methods

        #region Overrides of Object

        public override string ToString()
        {
            return $"Image: {(Uri == null ? "(null)" : Uri.ToString())}";
        }

        public override bool Equals(object obj)
        {
            UriImageHandle other = obj as UriImageHandle;
            if (other == null) { return false; }

            // Handles with different Guids are unequal even when their Uris match.
            if (!other.Guid.Equals(Guid)) { return false; }

            // Two null Uris count as equal, while a null against a non-null does not.
            if (other.Uri == null) { return Uri == null; }

            return other.Uri.Equals(Uri);
        }

        public override int GetHashCode()
        {
            int hashCode = Guid.GetHashCode();
            // Uses the same fields as Equals, so equal handles hash alike.
            if (Uri != null) { hashCode ^= Uri.GetHashCode(); }

            return hashCode;
        }

        public override AssetHandle Clone(bool changeHandleGuid)
        {
            // The copy is rebuilt from the URI string so the clone gets its own Uri instance. A
            // relative Uri is rebuilt with UriKind.Relative, because the one-argument constructor
            // expects an absolute URI.
            UriImageHandle newAsset = (UriImageHandle)base.Clone(changeHandleGuid);
            if (Uri != null)
            {
                newAsset.Uri = Uri.IsAbsoluteUri ? new Uri(Uri.ToString()) : new Uri(Uri.OriginalString, UriKind.Relative);
            }
            return newAsset;
        }
        #endregion Overrides of Object

        #endregion Methods

        #region XML Serialization

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            string guid = reader.GetAttribute("Guid");
            // Missing attributes leave the current values, so an empty Uri attribute written by
            // WriteXml leaves Uri unchanged.
            if (!string.IsNullOrEmpty(guid))
            {
                Guid = new Guid(guid);
            }

            string uri = reader.GetAttribute("Uri");
            if (!string.IsNullOrEmpty(uri))
            {
                // The absolute form is tried first, then the relative form; anything else gets one
                // absolute parse, and if that throws the Uri becomes null.
                if (Uri.IsWellFormedUriString(uri, UriKind.Absolute))
                {
                    Uri = new Uri(uri);
                }
                else if (Uri.IsWellFormedUriString(uri, UriKind.Relative))
                {
                    Uri = new Uri(uri, UriKind.Relative);
                }
                else
                {
                    try
                    {
                        Uri = new Uri(uri);
                    }
                    catch
                    {
                        Uri = null;
                    }
                }
            }

            reader.Skip();
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteAttributeString("Guid", Guid.ToString());
            // SerializationInfoString is the component set GetComponents accepts for a relative
            // Uri as well, so both kinds are written, escaped.
            writer.WriteAttributeString("Uri", Uri == null ? string.Empty : Uri.GetComponents(UriComponents.SerializationInfoString, UriFormat.UriEscaped));
        }

        #endregion
    }
}
