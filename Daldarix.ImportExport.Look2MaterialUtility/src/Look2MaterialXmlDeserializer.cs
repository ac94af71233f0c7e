namespace Daldarix.ImportExport.Look2MaterialUtility
{
    using System;
    using System.IO;
    using System.Xml.Linq;
    using Daldarix.Exchange.Scene.Types.Materials.Look2;

    /// <summary>
    /// Utility class for deserializing Look2 materials from XML, the counterpart of Look2MaterialXmlSerializer.
    /// </summary>
    public static class Look2MaterialXmlDeserializer
    {
        /// <summary>
        /// Deserializes a .look2 file on a Stream into Look2MaterialData.
        /// </summary>
        /// <param name="inputStream">Input Stream holding Look2 data-formatted XML.</param>
        /// <returns>Look2MaterialData whose RootAttribute holds the file's attribute/value tree; its Exchange properties are left at their defaults.</returns>
        public static Look2MaterialData DeserializeMaterial(Stream inputStream)
        {
            XDocument document = XDocument.Load(inputStream);

            Look2MaterialData materialData = new Look2MaterialData();
            materialData.RootAttribute = ConvertXElementToAttributeDataRecursively(document.Root);
            return materialData;
        }

        /// <summary>
        /// Converts an Attribute XElement and its nested Attribute and Value elements into a Look2AttributeData tree.
        /// </summary>
        private static Look2AttributeData ConvertXElementToAttributeDataRecursively(XElement attributeElement)
        {
            Look2AttributeData attributeData = new Look2AttributeData();
            attributeData.Name = ReadAttribute(attributeElement, "name");
            attributeData.GuiControlType = ReadChildAttribute(attributeElement, "GUIControlType", "type");
            attributeData.GuiName = ReadChildAttribute(attributeElement, "GUIName", "name");
            attributeData.ExportId = ReadChildAttribute(attributeElement, "ExportUID", "value");

            foreach (XElement valueElement in attributeElement.Elements(XName.Get("Value")))
            {
                attributeData.Values.Add(ConvertXElementToValueData(valueElement));
            }

            foreach (XElement childElement in attributeElement.Elements(XName.Get("Attribute")))
            {
                attributeData.Attributes.Add(ConvertXElementToAttributeDataRecursively(childElement));
            }

            return attributeData;
        }

        /// <summary>
        /// Converts a Value XElement into Look2ValueData; each XML attribute of Current, Default, Min and Max becomes the
        /// matching field of the value parameter named like it.
        /// </summary>
        private static Look2ValueData ConvertXElementToValueData(XElement valueElement)
        {
            Look2ValueData valueData = new Look2ValueData();
            valueData.Name = ReadAttribute(valueElement, "name");
            valueData.GuiControlType = ReadChildAttribute(valueElement, "GUIControlType", "type");
            valueData.GuiName = ReadChildAttribute(valueElement, "GUIName", "name");
            valueData.ValueType = ReadChildAttribute(valueElement, "ValueType", "type");

            ReadValueParameters(valueData, valueElement.Element(XName.Get("Current")), (parameters, text) => parameters.Current = text);
            ReadValueParameters(valueData, valueElement.Element(XName.Get("Default")), (parameters, text) => parameters.Default = text);
            ReadValueParameters(valueData, valueElement.Element(XName.Get("Min")), (parameters, text) => parameters.Minimum = text);
            ReadValueParameters(valueData, valueElement.Element(XName.Get("Max")), (parameters, text) => parameters.Maximum = text);

            return valueData;
        }

        private static void ReadValueParameters(Look2ValueData valueData, XElement element, Action<Look2ValueParameters, string> assign)
        {
            if (element == null)
            {
                return;
            }

            foreach (XAttribute attribute in element.Attributes())
            {
                string key = attribute.Name.LocalName;
                Look2ValueParameters parameters;
                if (!valueData.ValueParameters.TryGetValue(key, out parameters))
                {
                    parameters = new Look2ValueParameters();
                    valueData.ValueParameters.Add(key, parameters);
                }

                assign(parameters, attribute.Value);
            }
        }

        /// <summary>
        /// Reads an XML attribute of an element; a missing attribute reads as an empty string, so the material can be
        /// written again by Look2MaterialXmlSerializer.
        /// </summary>
        private static string ReadAttribute(XElement element, string attributeName)
        {
            XAttribute attribute = element.Attribute(XName.Get(attributeName));
            return attribute != null ? attribute.Value : string.Empty;
        }

        private static string ReadChildAttribute(XElement element, string childName, string attributeName)
        {
            XElement child = element.Element(XName.Get(childName));
            return child != null ? ReadAttribute(child, attributeName) : string.Empty;
        }
    }
}
