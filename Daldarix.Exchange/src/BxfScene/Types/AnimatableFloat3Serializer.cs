namespace Daldarix.Exchange.BxfScene.Types
{
    using System;
    using System.Xml;
    using Daldarix.Exchange.Common.Types.Animatable;

    /// <summary>
    /// Static client that encapsulates methods for serializing a animatable float triple
    /// to a BXS XML file and deserializing it back from the XML file.
    /// </summary>
    internal static class AnimatableFloat3Serializer
    {
        /// <summary>
        /// Serializes a animatable float triple to the specified writer.
        /// </summary>
        /// <param name="xmlWriter">The XmlWriter to write the node data to.</param>
        /// <param name="animatableFloat3">The animatable float triple to serialize.</param>
        /// <param name="attributeName">The element name to use for the float triple.</param>
        internal static void SerializeAnimatableFloat3(XmlWriter xmlWriter, AnimatableFloat3 animatableFloat3, string attributeName)
        {
            if (animatableFloat3 == null)
            {
                return;
            }

            xmlWriter.WriteStartElement(attributeName);
            xmlWriter.WriteAttributeString(
                "ColorMode", 
                animatableFloat3.ColorMode.ToString());

            AnimatableFloatSerializer.SerializeAnimatableFloat(xmlWriter, animatableFloat3.X, "X");
            AnimatableFloatSerializer.SerializeAnimatableFloat(xmlWriter, animatableFloat3.Y, "Y");
            AnimatableFloatSerializer.SerializeAnimatableFloat(xmlWriter, animatableFloat3.Z, "Z");

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Reads element data for the specified element into the specified property.
        /// </summary>
        /// <param name="xmlReader">The XmlReader to read the node data from.</param>
        /// <param name="attributeName">The element name to deserialize.</param>
        /// <returns>The deserialized animatable float triple.</returns>
        internal static AnimatableFloat3 DeserializeAnimatableFloat3(XmlReader xmlReader, string attributeName)
        {
            if (!xmlReader.IsStartElement(attributeName))
            {
                throw new ApplicationException(string.Format("Expected StartElement '{0}', actually {1}", attributeName, xmlReader));
            }

            var float3 = new AnimatableFloat3();

            string colorModeString = xmlReader.GetAttribute("ColorMode");
            float3.ColorMode = (AnimatableFloat3.ColorModes)Enum.Parse(typeof(AnimatableFloat3.ColorModes), colorModeString);

            xmlReader.Read();
            float3.X = AnimatableFloatSerializer.DeserializeAnimatableFloat(xmlReader, "X");
            float3.Y = AnimatableFloatSerializer.DeserializeAnimatableFloat(xmlReader, "Y");
            float3.Z = AnimatableFloatSerializer.DeserializeAnimatableFloat(xmlReader, "Z");
            xmlReader.Read();

            return float3;
        }
    }
}
