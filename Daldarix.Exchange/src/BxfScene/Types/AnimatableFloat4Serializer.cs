namespace Daldarix.Exchange.BxfScene.Types
{
    using System;
    using System.IO;
    using System.Xml;
    using Daldarix.Exchange.Common;
    using Daldarix.Exchange.Common.Types;
    using Daldarix.Exchange.Common.Types.Animatable;

    /// <summary>
    /// Static client that encapsulates methods for serializing a animatable float quad
    /// to a BXS XML file and deserializing it back from the XML file.
    /// </summary>
    internal static class AnimatableFloat4Serializer
    {
        /// <summary>
        /// Serializes a animatable float quad to the specified writer.
        /// </summary>
        /// <param name="xmlWriter">The XmlWriter to write the node data to.</param>
        /// <param name="animatableFloat4">The animatable float qud to serialize.</param>
        /// <param name="attributeName">The element name to use for the float quad.</param>
        internal static void SerializeAnimatableFloat4(XmlWriter xmlWriter, AnimatableFloat4 animatableFloat4, string attributeName)
        {
            if (animatableFloat4 == null)
            {
                return;
            }

            xmlWriter.WriteStartElement(attributeName);
            xmlWriter.WriteAttributeString(
                "ColorMode",
                animatableFloat4.ColorMode.ToString());

            AnimatableFloatSerializer.SerializeAnimatableFloat(xmlWriter, animatableFloat4.X, "X");
            AnimatableFloatSerializer.SerializeAnimatableFloat(xmlWriter, animatableFloat4.Y, "Y");
            AnimatableFloatSerializer.SerializeAnimatableFloat(xmlWriter, animatableFloat4.Z, "Z");
            AnimatableFloatSerializer.SerializeAnimatableFloat(xmlWriter, animatableFloat4.W, "W");

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Reads element data for the specified element into the specified property.
        /// </summary>
        /// <param name="xmlReader">The XmlReader to read the node data from.</param>
        /// <param name="attributeName">The element name to deserialize.</param>
        /// <returns>The deserialized animatable float quad.</returns>
        internal static AnimatableFloat4 DeserializeAnimatableFloat4(XmlReader xmlReader, string attributeName)
        {
            if (!xmlReader.IsStartElement(attributeName))
            {
                throw new ApplicationException(string.Format("Expected StartElement '{0}', actually {1}", attributeName, xmlReader));
            }

            var float4 = new AnimatableFloat4();

            string colorModeString = xmlReader.GetAttribute("ColorMode");
            float4.ColorMode = (AnimatableFloat4.ColorModes)Enum.Parse(typeof(AnimatableFloat4.ColorModes), colorModeString);

            xmlReader.Read();
            float4.X = AnimatableFloatSerializer.DeserializeAnimatableFloat(xmlReader, "X");
            float4.Y = AnimatableFloatSerializer.DeserializeAnimatableFloat(xmlReader, "Y");
            float4.Z = AnimatableFloatSerializer.DeserializeAnimatableFloat(xmlReader, "Z");
            float4.W = AnimatableFloatSerializer.DeserializeAnimatableFloat(xmlReader, "W");
            xmlReader.Read();

            return float4;
        }

        /// <summary>
        /// Writes the animatable float to the specified writer.
        /// </summary>
        /// <remarks>
        /// We assume that it's already been determined that there's something
        /// worth writing.
        /// </remarks>
        /// <param name="chunkWriter">The writer to write it to.</param>
        /// <param name="animatableFloat4">The animatable float to write.</param>
        internal static void WriteAnimatableFloat4Data(BinaryWriter chunkWriter, AnimatableFloat4 animatableFloat4)
        {
            AnimatableFloatSerializer.WriteAnimatableFloatData(chunkWriter, animatableFloat4.X);
            AnimatableFloatSerializer.WriteAnimatableFloatData(chunkWriter, animatableFloat4.Y);
            AnimatableFloatSerializer.WriteAnimatableFloatData(chunkWriter, animatableFloat4.Z);
            AnimatableFloatSerializer.WriteAnimatableFloatData(chunkWriter, animatableFloat4.W);
        }

        /// <summary>
        /// Reads the animatable float from the specified reader into
        /// the animatable float.
        /// </summary>
        /// <param name="reader">The reader to read from.</param>
        /// <returns>The animatable float read from the reader.</returns>
        internal static AnimatableFloat4 ReadAnimatableFloat4Data(BinaryReader reader)
        {
            var animatableFloat4 = new AnimatableFloat4();

            animatableFloat4.X = AnimatableFloatSerializer.ReadAnimatableFloatData(reader);
            animatableFloat4.Y = AnimatableFloatSerializer.ReadAnimatableFloatData(reader);
            animatableFloat4.Z = AnimatableFloatSerializer.ReadAnimatableFloatData(reader);
            animatableFloat4.W = AnimatableFloatSerializer.ReadAnimatableFloatData(reader);

            animatableFloat4.DefaultValue = new Float4(
                animatableFloat4.X.DefaultValue,
                animatableFloat4.Y.DefaultValue,
                animatableFloat4.Z.DefaultValue,
                animatableFloat4.W.DefaultValue);
            return animatableFloat4;
        }
    }
}
