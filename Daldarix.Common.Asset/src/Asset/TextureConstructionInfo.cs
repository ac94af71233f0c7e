/*
 * Bundles an image handle with texture settings and operations, and supports deep cloning and XML
 * reading and writing. Settings and operations start as fresh instances, while the image handle
 * starts null. The handle is written with a serializer chosen by its exact runtime type. It is
 * read back by matching the element name against the same table.
 */
namespace Daldarix.Common.Asset.Asset
{
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    using Daldarix.Common.Graphics.Direct3DWrapper;

    [Serializable]
    public class TextureConstructionInfo : ICloneable, IXmlSerializable
    {
        /// <summary> Creates a copy of this TextureConstructionInfo. </summary>
        public object Clone()
        {
            // The new instance starts with default settings and operations, so when the source's
            // are null the clone ends up with defaults instead of nulls.
            TextureConstructionInfo newInfo = new TextureConstructionInfo();

            if (ImageHandle != null)
            {
                newInfo.ImageHandle = ImageHandle.Clone() as ImageHandle; 
            }

            if (TextureSettings != null) { newInfo.TextureSettings = TextureSettings.Clone() as TextureSettings; }
            if (TextureOperations != null) { newInfo.TextureOperations = TextureOperations.Clone() as TextureOperations; }
            return newInfo;
        }

        #region XML Serialization

        /// <summary>
        /// WriteXml handles only image handles whose runtime type is one of these keys.
        /// </summary>
        static readonly Dictionary<Type, XmlSerializer> ImageHandleSerializers = new Dictionary<Type, XmlSerializer>
        {
            { typeof(ImageHandle), new XmlSerializer(typeof(ImageHandle)) },
            { typeof(UriImageHandle), new XmlSerializer(typeof(UriImageHandle)) },
            { typeof(PackagedImageHandle), new XmlSerializer(typeof(PackagedImageHandle)) },
        };
        static readonly XmlSerializer TextureSettingsSerializer = new XmlSerializer(typeof(TextureSettings));
        static readonly XmlSerializer TextureOperationsSerializer = new XmlSerializer(typeof(TextureOperations));

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Steps into the wrapper element. The handle, settings and operations must follow in
            // that order, before the closing tag read at the end.
            reader.ReadStartElement();

            foreach (Type handleType in ImageHandleSerializers.Keys)
            {
                // Matches on the bare type name, e.g. "UriImageHandle"; with no match the handle
                // is left as it was.
                if (reader.IsStartElement(handleType.Name))
                {
                    ImageHandle = ImageHandleSerializers[handleType].Deserialize(reader) as ImageHandle;
                    break;
                }
            }

            if (reader.IsStartElement("TextureSettings"))
            {
                // When the element is absent the property keeps its current value, which on a new
                // object is a default instance.
                TextureSettings = TextureSettingsSerializer.Deserialize(reader) as TextureSettings;
            }
            if (reader.IsStartElement("TextureOperations"))
            {
                TextureOperations = TextureOperationsSerializer.Deserialize(reader) as TextureOperations;
            }
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            if (ImageHandle != null) 
            {
                // Each serializer writes an element named after its type, which is what ReadXml
                // matches on.
                ImageHandleSerializers[ImageHandle.GetType()].Serialize(writer, ImageHandle);
            }

            if (TextureSettings != null)
            {
                TextureSettingsSerializer.Serialize(writer, TextureSettings);
            }

            if (TextureOperations != null)
            {
                TextureOperationsSerializer.Serialize(writer, TextureOperations);
            }
        }
        #endregion

        #region Public Properties

        /// <summary>Handle which acts as a reference to an actual image.</summary>
        public ImageHandle ImageHandle { get; set; }

        public TextureSettings TextureSettings { get; set; } = new TextureSettings();

        public TextureOperations TextureOperations { get; set; } = new TextureOperations();

        #endregion        
        
    }
}
