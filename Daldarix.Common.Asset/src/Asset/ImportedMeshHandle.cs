/*
 * A mesh handle for imported geometry that carries the scene nodes it came from, the import
 * processing settings and a material name. It writes these to XML and reads them back by hand.
 * WriteXml emits Guid and MaterialName as attributes, then an optional Settings element, then one
 * empty Node element per scene node. ReadXml walks the same layout in the same order and also
 * accepts older payloads that have neither Settings nor Node children. Clone builds a fresh handle
 * rather than going through the base copy.
 */
namespace Daldarix.Common.Asset.Asset
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    using Daldarix.Common.Asset.Import;
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.Graphics.Geometry;
    using Daldarix.Exchange.Scene;
    using Daldarix.Exchange.Common.Types;
    using Daldarix.Exchange.Tessellation.Types;

    [Serializable]
    public class ImportedMeshHandle : MeshHandle, IXmlSerializable
    {
        #region Public Properties

        /// <summary>
        /// Not serialized as a member; WriteXml and ReadXml carry these ids as Node elements
        /// instead.
        /// </summary>
        [XmlIgnore]
        public List<SceneNodeId> SceneNodeIds { get; set; }

        public ImportDataProcessorSettings ImportDataProcessorSettings { get; set; }

        public string MaterialName { get; set; }

        #endregion Public Properties

        #region Public Methods

        #region Overrides of Object

        public override AssetHandle Clone(bool changeHandleGuid)
        {
            // Unlike the other mesh handles, this builds a new instance instead of calling
            // base.Clone, so Portion is not copied and falls back to Entirety.
            ImportedMeshHandle newHandle = new ImportedMeshHandle();
            // With changeHandleGuid false the clone keeps the same Guid as the source.
            newHandle.Guid = changeHandleGuid ? Guid.NewGuid() : Guid;

            newHandle.MaterialName = MaterialName;
            if (ImportDataProcessorSettings != null)
            {
                // The settings are cloned so that later edits to one handle's settings do not
                // reach the other.
                newHandle.ImportDataProcessorSettings = (ImportDataProcessorSettings)ImportDataProcessorSettings.Clone();
            }
            if (SceneNodeIds != null)
            {
                // A new list holding the same entries, so adding or removing nodes on one handle
                // leaves the other's list unchanged.
                newHandle.SceneNodeIds = new List<SceneNodeId>(SceneNodeIds);
            }

            return newHandle;
        }
        #endregion Overrides of Object

        #endregion Public Methods

        #region XML Serialization

        /// <summary>
        /// Built once per type and reused by every read and write, since constructing an
        /// XmlSerializer is costly.
        /// </summary>
        static readonly XmlSerializer _meshRefinementSerializer = new XmlSerializer(typeof(MeshRefinementData));
        static readonly XmlSerializer _importerHintSerializer = new XmlSerializer(typeof(ImporterHint));

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Attributes are read before ReadStartElement moves the reader off this element. The
            // Guid attribute must be present, because a null string makes the Guid constructor
            // throw.
            Guid = new Guid(reader.GetAttribute("Guid"));
            MaterialName = reader.GetAttribute("MaterialName");

            // From Version 1.16, the element format must have node information, even if it is empty.
            // Otherwise,this must be a legacy format with less than 1.16.  Don't break old payload.

            // no child elements until Settings or Node is found
            reader.ReadStartElement();
            // Records whether any Settings or Node child was read, which decides whether a closing
            // tag has to be consumed at the end.
            bool hasChildElements = false;

            if (reader.IsStartElement("Settings"))
            {
                hasChildElements = true;
                ImportDataProcessorSettings = new ImportDataProcessorSettings();
                float meshOptimzationTolerance;
                // Parsed with the invariant culture to match WriteXml; a missing or unparsable
                // attribute leaves the tolerance at the settings' default.
                if (float.TryParse(reader.GetAttribute("MeshOptimizationTolerance"), NumberStyles.Any, CultureInfo.InvariantCulture, out meshOptimzationTolerance))
                {
                    ImportDataProcessorSettings.MeshOptimizationTolerance = meshOptimzationTolerance;
                }

                reader.ReadStartElement("Settings"); // we know, we just checked
                // The children are checked in the fixed order MeshRefinementData, ImporterHint,
                // TessellationSettings; one that appears out of this order is not matched here.
                if (reader.IsStartElement("MeshRefinementData"))
                {
                    ImportDataProcessorSettings.MeshRefinementSettings = _meshRefinementSerializer.Deserialize(reader) as MeshRefinementData;
                }

                if (reader.IsStartElement("ImporterHint"))
                {
                    ImportDataProcessorSettings.ImporterHint = (ImporterHint)_importerHintSerializer.Deserialize(reader);
                }

                if (reader.IsStartElement("TessellationSettings"))
                {
                    // Tessellation settings in the payload are stepped over and not kept.
                    reader.Skip();
                }

                reader.ReadEndElement(); //Settings
            }
            // set hasChildElements to true if we have nodes (we should always have them, but still need to read legacy)
            while (reader.IsStartElement("Node"))
            {
                hasChildElements = true;
                Uri uri = null;
                var uriAttribute = reader.GetAttribute("Uri");
                if (!string.IsNullOrWhiteSpace(uriAttribute))
                    uri = new Uri(uriAttribute);
                // The Name attribute is split into a hierarchical name on '|'; an empty or blank
                // Uri attribute gives a null Uri.
                var node = new SceneNodeId(uri, new HierarchicalName(reader.GetAttribute("Name"), '|'));
                if(SceneNodeIds == null)
                    SceneNodeIds = new List<SceneNodeId>();
                SceneNodeIds.Add(node);
                // Each Node is written as an empty element, so ReadStartElement consumes it whole
                // and the loop moves on to the next sibling.
                reader.ReadStartElement("Node"); // we know, we just checked
            }

            // from Version 1.16, we need the node and settings to be empty and not missing. 
            if (hasChildElements)
                reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Guid", Guid.ToString());
            writer.WriteAttributeString("MaterialName", MaterialName);
            if (ImportDataProcessorSettings != null)
            {
                // A Settings element appears only when the tolerance is above zero or refinement
                // data exists; with tolerance 0 and no refinement data, the importer hint is not
                // written either.
                if (ImportDataProcessorSettings.MeshOptimizationTolerance > 0 || ImportDataProcessorSettings.MeshRefinementSettings != null)
                {
                    writer.WriteStartElement("Settings");
                    if (ImportDataProcessorSettings.MeshOptimizationTolerance > 0)
                    {
                        // Written with the invariant culture so ReadXml parses it the same way
                        // under any locale.
                        writer.WriteAttributeString("MeshOptimizationTolerance", ImportDataProcessorSettings.MeshOptimizationTolerance.ToString(CultureInfo.InvariantCulture));
                    }
                    if (ImportDataProcessorSettings.MeshRefinementSettings != null)
                    {
                        _meshRefinementSerializer.Serialize(writer, ImportDataProcessorSettings.MeshRefinementSettings);
                    }
                    _importerHintSerializer.Serialize(writer, ImportDataProcessorSettings.ImporterHint);

                    writer.WriteEndElement();
                }
            }
            if (SceneNodeIds != null)
            {
                foreach (var node in SceneNodeIds)
                {
                    writer.WriteStartElement("Node");
                    writer.WriteAttributeString("Name", node.Name.ToString());
                    // A null Uri is written as an empty attribute, which ReadXml turns back into
                    // null.
                    if(node.Uri == null)
                        writer.WriteAttributeString("Uri", @"");
                    else
                        writer.WriteAttributeString("Uri", node.Uri.AbsoluteUri);
                    writer.WriteEndElement();
                }
            }
        }

        #endregion
    }
}
