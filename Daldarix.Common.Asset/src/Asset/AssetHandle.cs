/*
 * Defines asset handles that are identified by a Guid, plus two subclasses declared here that
 * write and read themselves as XML attributes. The base constructor gives every new handle a fresh
 * Guid, and the subclasses' ReadXml methods then overwrite it from the Guid attribute, so a handle
 * keeps its identity through a write and read. Clone copies all fields with MemberwiseClone and
 * can replace the Guid; IesProfileAssetHandle overrides Clone to rebuild its Uri.
 */
using System;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Exchange.Scene;
using System.Xml.Serialization;

namespace Daldarix.Common.Asset.Asset
{
    /// <summary>
    /// XmlSerializer only recognises the derived types listed here when a member is declared as
    /// AssetHandle, so a subclass left off this list cannot be serialized through such a member.
    /// </summary>
    [System.Xml.Serialization.XmlInclude(typeof(UriMeshHandle))]
    [System.Xml.Serialization.XmlInclude(typeof(PackagedMeshHandle))]

    [System.Xml.Serialization.XmlInclude(typeof(PackagedImageHandle))]

    [System.Xml.Serialization.XmlInclude(typeof(ImportedMeshHandle))]
    [System.Xml.Serialization.XmlInclude(typeof(ProceduralMeshHandle))]
    [System.Xml.Serialization.XmlInclude(typeof(BakedAnimationHandle))]
    
    [System.Xml.Serialization.XmlInclude(typeof(UriImageHandle))]
      
    [System.Xml.Serialization.XmlInclude(typeof(ProceduralTextureHandle))]
    
    [System.Xml.Serialization.XmlInclude(typeof(IesProfileAssetHandle))]
    [System.Xml.Serialization.XmlInclude(typeof(MdlFileHandle))]

    [Serializable]
    public class AssetHandle : IAssetHandle, ICloneable
    {
       private Guid guid;

        /// <summary>
        /// Handles built separately get different Guids and stay distinct until ReadXml or the Guid
        /// setter copies an identity in.
        /// </summary>
        public AssetHandle()
        {
            guid = Guid.NewGuid();
        }

        #region IAssetHandle Members

        public Guid Guid
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return guid;
            }
            set
            {
                guid = value;
            }
        }

        #endregion


        public object Clone()
        {
            return Clone(false);
        }

        /// <summary>
        /// MemberwiseClone keeps the runtime type and copies each field as is, so reference-typed
        /// members such as BakedAnimationHandle's SceneNodeId are shared by copy and source.
        /// Passing true gives the copy its own identity. Overrides call this first and then cast
        /// the result back to their own type.
        /// </summary>
        public virtual AssetHandle Clone(bool changeHandleGuid)
        {

            var returnHandle = (AssetHandle)this.MemberwiseClone();

            if (changeHandleGuid)
            {
                returnHandle.guid = Guid.NewGuid();
            }

            return returnHandle;
        }

    }

    [Serializable]
    public class BakedAnimationHandle : AssetHandle, IXmlSerializable
    {

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            
            // The Guid attribute must be present and well formed, because new Guid throws on null
            // or malformed text. Attributes are read before ReadStartElement moves the reader off
            // the element.
            this.Guid = new Guid(reader.GetAttribute("Guid"));
            this.AnimationSetName = reader.GetAttribute("AnimationSetName");
            reader.ReadStartElement();
            // Node is optional, matching WriteXml, which writes it only when SceneNodeId is set;
            // without it, SceneNodeId stays null. The Name text is split back into a
            // HierarchicalName with '|' as the separator.
            if (reader.IsStartElement("Node"))
            {
                this.SceneNodeId = new SceneNodeId(new Uri(reader.GetAttribute("Uri")), new Exchange.Common.Types.HierarchicalName(reader.GetAttribute("Name"), '|'));
                reader.ReadStartElement();
                reader.ReadEndElement();
            }

        }
        
         /// <summary>
         /// Attributes go onto the element the serializer has already opened. The Uri is written as
         /// AbsoluteUri, which requires SceneNodeId.Uri to be absolute.
         /// </summary>
         public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteAttributeString("Guid", this.Guid.ToString());
            writer.WriteAttributeString("AnimationSetName", this.AnimationSetName);

            if(this.SceneNodeId != null)
            {
                writer.WriteStartElement("Node");
                writer.WriteAttributeString("Name", this.SceneNodeId.Name.ToString());
                writer.WriteAttributeString("Uri", this.SceneNodeId.Uri.AbsoluteUri);
                writer.WriteEndElement();
            }
        }

        public SceneNodeId SceneNodeId { get; set; }
        public string AnimationSetName { get; set; }
    }

    [Serializable]
    public class IesProfileAssetHandle : AssetHandle, IXmlSerializable
    {
        public Uri Uri { get; set; }
        
        public override string ToString()
        {
            return "IES Profile: "  + (Uri == null ? "(null)" : Uri.ToString());
        }

        #region Serialization
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }
        #endregion


        /// <summary>
        /// Two handles are equal only when both their Guid and their Uri match, and a null Uri
        /// equals only another null Uri. For example, a Clone(false) copy equals its source, but a
        /// Clone(true) copy does not, because its Guid differs.
        /// </summary>
        public override bool Equals(object obj)
        {
            IesProfileAssetHandle handle = obj as IesProfileAssetHandle;

            if (handle == null)
            {
                return false;
            }

            if (!handle.Guid.Equals(this.Guid))
            {
                return false;
            }


            if (handle.Uri == null)
            {
                return (this.Uri == null);
            }

            return handle.Uri.Equals(Uri);
        }
        
        /// <summary>
        /// The Uri hash is XORed into the Guid hash, so handles that are equal under Equals hash
        /// alike; a null Uri leaves the Guid hash unchanged.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = Guid.GetHashCode();

            if (Uri != null)
                hashCode ^= Uri.GetHashCode();

            return hashCode;
        }

        /// <summary>
        /// The Uri is rebuilt from its OriginalString with the same kind, absolute or relative, so
        /// the copy holds its own Uri object with identical text.
        /// </summary>
        public override AssetHandle Clone(bool changeHandleGuid)
        {
            IesProfileAssetHandle clone = (IesProfileAssetHandle)base.Clone(changeHandleGuid);

            if (Uri != null)
            {
                clone.Uri = new Uri(Uri.OriginalString, Uri.IsAbsoluteUri ? UriKind.Absolute : UriKind.Relative);
            }

            return clone;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {

            // A missing or empty Guid attribute leaves the Guid made by the constructor in place.
            string guidString = reader.GetAttribute(@"Guid");
            if (!string.IsNullOrEmpty(guidString))
            {
                Guid = new Guid(guidString);
            }
            
            string uriString = reader.GetAttribute(@"Uri");

            // The text is tried as absolute, then as relative; anything else is passed to the Uri
            // constructor, and if that throws, Uri becomes null instead of the read failing. An
            // empty attribute, which WriteXml writes for a null Uri, leaves Uri unchanged.
            if (!string.IsNullOrEmpty(uriString))
            {
                if (Uri.IsWellFormedUriString(uriString, UriKind.Absolute))
                {
                    Uri = new Uri(uriString);
                }
                else if (Uri.IsWellFormedUriString(uriString, UriKind.Relative))
                {
                    Uri = new Uri(uriString, UriKind.Relative);
                }
                else
                {
                    try
                    {
                        Uri = new Uri(uriString);
                    }
                    catch (Exception)
                    {
                        Uri = null;
                    }
                }
            }
            
            // Skip moves past this whole element, children included, so the reader ends after it.
            reader.Skip();
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteAttributeString(@"Guid", this.Guid.ToString());
            writer.WriteAttributeString(@"Uri", null == this.Uri ? string.Empty : this.Uri.ToString());
        }

    }

}
