/*
 * Bundles a mesh handle with the settings and operations that control how the mesh is built, and
 * gives the bundle value equality, deep cloning and an XML form. Both constructors and ReadXml set
 * settings through the MeshSettings setter, which rejects null and adds a default UV set when none
 * exists. For XML, the handle is written with a serializer picked by its exact runtime type. It is
 * read back by matching the element name against the same table.
 */
namespace Daldarix.Common.Asset.Asset
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    using Daldarix.Common.Base.Types;
    using Daldarix.Common.Graphics.Geometry;
    using Daldarix.Common.Interfaces.Draw;
    using Daldarix.LocalizationResources.ApplicationLayerResources;

    /// <summary>
    /// A specialized wrapper around an asset file, merged with settings
    /// and operations that have an impact on how they are constructed
    /// in managed memory.
    /// </summary>
    [Serializable]
    public class MeshConstructionInfo : ICloneable, IXmlSerializable
    {
        #region Construction

        public MeshConstructionInfo()
        {
            // Going through the setter gives a fresh instance its default UV set.
            MeshSettings = new MeshSettings();
        }

        public MeshConstructionInfo(MeshHandle handle, MeshSettings settings, MeshOperations operations)
        {
            // The handle is stored as given, including null.
            meshHandle = handle;

            if (settings != null)
            {
                MeshSettings = settings;
            }
            else
            {
                MeshSettings = new MeshSettings();
            }

            if (operations != null)
            {
                // With null operations the field stays null; no default instance is made.
                meshOperations = operations;
            }
        }
        #endregion Construction

        #region Public Properties

        public MeshHandle MeshHandle
        {
            get { return meshHandle; }
            set { meshHandle = value; }
        }


        public MeshSettings MeshSettings
        {
            get { return meshSettings; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value", "Null MeshSettings not allowed.");

                meshSettings = value;

                // Only an empty UV set list gets a default; existing sets are left untouched.
                if (!meshSettings.UvSets.Any())
                {
                    UvSet uvSet = new UvSet();
                    // The default set is named with the localized UV set name followed by " 1".
                    uvSet.Name = ApplicationLayerResource.TMV_UV_Set_Name + " 1";
                    meshSettings.UvSets.Add(uvSet);

                    // defaults to the first technology's channel in the texture coordinate mapping set.
                    int tex0Channel = meshSettings.TextureCoordinateMappingSet.GetChannelData(TextureCoordinateChannel.DiffuseSurfaceTextureCoordinateChannel);
                    // -1 means the mapping set has no diffuse texture coordinate channel.
                    if (tex0Channel != -1)
                    {
                        // Start off with a UV set which matches the TMV. 
                        // No sense creating another rather pointless one.
                        uvSet.UvMode = UvMode.UvProjection;
                        uvSet.Channel = tex0Channel; 
                    }
                    else
                    {
                        // This set is manual & channel 0.
                        uvSet.UvMode = UvMode.ExistingUvs;
                        uvSet.Channel = 0;
                    }
                }
            }
        }

        public MeshOperations MeshOperations
        {
            get { return meshOperations; }
            set { meshOperations = value; }
        }
        #endregion Public Properties

        #region Overrides of Object

        public override bool Equals(object obj)
        {
            MeshConstructionInfo other = obj as MeshConstructionInfo;
            if (other == null)
            {
                return false;
            }

            // MeshHandle
            if (meshHandle != null)
            {
                // Handles are compared null-aware: both null counts as equal, while exactly one
                // null does not.
                if (!meshHandle.Equals(other.MeshHandle)) { return false; }
            }
            else if (other.MeshHandle != null)
            {
                return false;
            }

            // MeshSettings
            if (!meshSettings.Equals(other.MeshSettings)) { return false; }

            // MeshOperations
            if (meshOperations != null)
            {
                // Operations are compared only when this instance has them.
                if (!meshOperations.Equals(other.MeshOperations)) { return false; }
            }

            return true;
        }

        public override int GetHashCode()
        {
            // Built from settings and handle only, both of which Equals also compares, so
            // instances that Equals accepts share a hash code.
            int hashCode = meshSettings.GetHashCode();
            if (meshHandle != null) { hashCode ^= meshHandle.GetHashCode(); }

            return hashCode;
        }

        #endregion Overrides of Object

        #region ICloneable Members
        
        public object Clone()
        {

            // Goes through the three-argument constructor, so each part is cloned and null
            // settings turn into a default MeshSettings.
            return new MeshConstructionInfo((meshHandle != null) ? (MeshHandle)meshHandle.Clone() : null,
                                             (meshSettings != null) ? (MeshSettings)meshSettings.Clone() : null,
                                             (meshOperations != null) ? (MeshOperations)meshOperations.Clone() : null);
        }

        #endregion

        #region Variables

        private MeshHandle meshHandle;
        private MeshSettings meshSettings;
        private MeshOperations meshOperations;

        #endregion

        #region XML Serialization

        /// <summary>
        /// Keys are the exact handle types WriteXml can write; a handle of any other runtime type
        /// is not in the table and the lookup throws.
        /// </summary>
        static readonly Dictionary<Type, XmlSerializer> MeshHandleSerializers = new Dictionary<Type, XmlSerializer>
        {
            { typeof(MeshHandle), new XmlSerializer(typeof(MeshHandle)) },
            { typeof(ImportedMeshHandle), new XmlSerializer(typeof(ImportedMeshHandle)) },
            { typeof(UriMeshHandle), new XmlSerializer(typeof(UriMeshHandle)) },
            { typeof(ProceduralMeshHandle), new XmlSerializer(typeof(ProceduralMeshHandle)) },
            { typeof(ResourceMeshHandle), new XmlSerializer(typeof(ResourceMeshHandle)) },
            { typeof(PackagedMeshHandle), new XmlSerializer(typeof(PackagedMeshHandle)) },
        };
        static readonly XmlSerializer MeshSettingsSerializer = new XmlSerializer(typeof(MeshSettings));
        static readonly XmlSerializer MeshOperationsSerializer = new XmlSerializer(typeof(MeshOperations));

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Steps into the wrapper element, and ReadEndElement at the end closes it. The handle,
            // settings and operations must therefore sit directly inside it, in that order.
            reader.ReadStartElement();

            foreach (Type handleType in MeshHandleSerializers.Keys)
            {
                // The element name is the bare type name, e.g. "UriMeshHandle"; the first matching
                // key wins, and with no handle element the handle is left unchanged.
                if (reader.IsStartElement(handleType.Name))
                {
                    meshHandle = MeshHandleSerializers[handleType].Deserialize(reader) as MeshHandle;
                    break;
                }
            }

            if (reader.IsStartElement("MeshSettings"))
            {
                // Assigned through the property so the default UV set rule also applies to loaded
                // settings.
                MeshSettings = MeshSettingsSerializer.Deserialize(reader) as MeshSettings;
            }
            if (reader.IsStartElement("MeshOperations"))
            {
                meshOperations = MeshOperationsSerializer.Deserialize(reader) as MeshOperations;
            }
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            if (meshHandle != null)
            {
                // Each serializer writes an element named after its type, which is what ReadXml
                // matches on.
                MeshHandleSerializers[meshHandle.GetType()].Serialize(writer, meshHandle);
            }

            if (meshSettings != null)
            {
                MeshSettingsSerializer.Serialize(writer, meshSettings);
            }

            if (meshOperations != null)
            {
                MeshOperationsSerializer.Serialize(writer, meshOperations);
            }
        }

        #endregion
    }
}
