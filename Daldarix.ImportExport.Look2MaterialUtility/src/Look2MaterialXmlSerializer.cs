/*
 * Writes a Look2MaterialData as a Look2 XML document to a stream. SerializeMaterial first copies
 * the Exchange property values back into the material's attribute/value tree through the
 * synchronizer, then walks RootAttribute depth-first. Each attribute becomes an Attribute element
 * with its metadata, one Value element per value, and then nested Attribute elements for its
 * children. Each Value element carries up to four parameter elements (Current, Default, Min and
 * Max) whose XML attributes are the parameter keys. The synchronizer call must come before the
 * walk, or the XML shows the tree as it was before the Exchange properties were applied.
 */
namespace Daldarix.ImportExport.Look2MaterialUtility
{
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using Daldarix.Exchange.Scene.Types.Materials.Look2;

    /// <summary>
    /// Utility class for serializing Look2 materials to XML.
    /// </summary>
    public static class Look2MaterialXmlSerializer
    {
        /// <summary>
        /// Serializes supplied Look2MaterialData into a .look2 file on a Stream.
        /// </summary>
        /// <param name="outputStream">Output Stream to write Look2 data-formatted.</param>
        /// <param name="materialData">The material to serialize to .look2 file format.</param>
        public static void SerializeMaterial(Stream outputStream, Look2MaterialData materialData)
        {
            // Updates all look2/mental ray attribute/values with data from exchange material properties.
            Look2PropertyAttributeSynchronizer.UpdateAttributes(materialData);

            // Convert RootAttribute data to XML via nested tree traversing...
            XElement rootElement = ConvertAttributeDataToXElementRecursively(materialData.RootAttribute);

            // Write out Look2 XML document to stream...
            XDocument document = new XDocument(new object[] { rootElement });
            // The StreamWriter is not wrapped in a using block, so outputStream is not closed here
            // and stays with the caller.
            document.Save(new StreamWriter(outputStream));
        }

        /// <summary>
        /// Converts a Look2AttributeData object into a nested XElement object structure.
        /// </summary>
        private static XElement ConvertAttributeDataToXElementRecursively(Look2AttributeData attributeData)
        {
            // Holds mixed content for the element: an XAttribute becomes an attribute of the
            // element and an XElement becomes a child, kept in insertion order.
            ArrayList nestedElements = new ArrayList();

            // XAttribute throws ArgumentNullException on a null value, so a null Name,
            // GuiControlType, GuiName or ExportId makes the whole serialization fail.
            nestedElements.Add(new XAttribute(XName.Get("name"), attributeData.Name));
            nestedElements.Add(new XElement(XName.Get("GUIControlType"), new XAttribute(XName.Get("type"), attributeData.GuiControlType)));
            nestedElements.Add(new XElement(XName.Get("GUIName"), new XAttribute(XName.Get("name"), attributeData.GuiName)));
            nestedElements.Add(new XElement(XName.Get("ExportUID"), new XAttribute(XName.Get("value"), attributeData.ExportId)));

            // Values are emitted before child attributes, so in the XML each attribute's Value
            // elements come ahead of its nested Attribute elements.
            foreach (Look2ValueData valueData in attributeData.Values)
            {
                nestedElements.Add(ConvertValueDataToXElement(valueData));
            }

            foreach (Look2AttributeData childAttribute in attributeData.Attributes)
            {
                // Recursion depth equals tree depth: a root with a child "Material" that holds a
                // child "Texture" yields three nested Attribute elements.
                nestedElements.Add(ConvertAttributeDataToXElementRecursively(childAttribute));
            }

            object[] nestedElementsObjectArray = new object[nestedElements.Count];
            // The copied array is passed as the element's content, in the same order the items
            // were added.
            nestedElements.CopyTo(nestedElementsObjectArray);
            return new XElement(XName.Get("Attribute"), nestedElementsObjectArray);
        }

        /// <summary>
        /// Converts a Look2ValueData object to an XElement.
        /// </summary>
        private static XElement ConvertValueDataToXElement(Look2ValueData valueData)
        {
            ArrayList nestedElements = new ArrayList();

            nestedElements.Add(new XAttribute(XName.Get("name"), valueData.Name));
            nestedElements.Add(new XElement(XName.Get("GUIControlType"), new XAttribute(XName.Get("type"), valueData.GuiControlType)));
            nestedElements.Add(new XElement(XName.Get("GUIName"), new XAttribute(XName.Get("name"), valueData.GuiName)));
            // ValueType is written as an element with a type attribute, like the GUI metadata
            // above it.
            nestedElements.Add(new XElement(XName.Get("ValueType"), new XAttribute(XName.Get("type"), valueData.ValueType)));

            // One dictionary per parameter slot, each keyed by the parameter key, so every slot
            // can be written as a separate element.
            Dictionary<string, string> currentValueAttributes = new Dictionary<string, string>();
            Dictionary<string, string> defaultValueAttributes = new Dictionary<string, string>();
            Dictionary<string, string> minimumValueAttributes = new Dictionary<string, string>();
            Dictionary<string, string> maximumValueAttributes = new Dictionary<string, string>();

            foreach (string valueParamKey in valueData.ValueParameters.Keys)
            {
                Look2ValueParameters valueParameters = valueData.ValueParameters[valueParamKey];
                // Null slots are skipped. For example, the key "valueX" with Current "0.5" and
                // Default null gives valueX="0.5" on Current and no entry under Default.
                if (valueParameters.Current != null)
                {
                    currentValueAttributes.Add(valueParamKey, valueParameters.Current);
                }

                if (valueParameters.Default != null)
                {
                    defaultValueAttributes.Add(valueParamKey, valueParameters.Default);
                }

                if (valueParameters.Minimum != null)
                {
                    minimumValueAttributes.Add(valueParamKey, valueParameters.Minimum);
                }

                if (valueParameters.Maximum != null)
                {
                    maximumValueAttributes.Add(valueParamKey, valueParameters.Maximum);
                }
            }

            // A slot with no non-null entries for any key produces no element at all, so a value
            // whose parameters are all null has only its metadata.
            if (currentValueAttributes.Count > 0)
            {
                XAttribute[] currentAttributes = new XAttribute[currentValueAttributes.Count];
                int index = 0;
                foreach (string valueParamKey in currentValueAttributes.Keys)
                {
                    // Each key becomes an XML attribute name, so a key that is not a valid XML
                    // name makes XName.Get throw.
                    currentAttributes[index++] = new XAttribute(XName.Get(valueParamKey), currentValueAttributes[valueParamKey]);
                }

                nestedElements.Add(new XElement(XName.Get("Current"), currentAttributes));
            }

            if (defaultValueAttributes.Count > 0)
            {
                XAttribute[] defaultAttributes = new XAttribute[defaultValueAttributes.Count];
                int index = 0;
                foreach (string valueParamKey in defaultValueAttributes.Keys)
                {
                    defaultAttributes[index++] = new XAttribute(XName.Get(valueParamKey), defaultValueAttributes[valueParamKey]);
                }

                nestedElements.Add(new XElement(XName.Get("Default"), defaultAttributes));
            }

            if (minimumValueAttributes.Count > 0)
            {
                XAttribute[] minimumAttributes = new XAttribute[minimumValueAttributes.Count];
                int index = 0;
                foreach (string valueParamKey in minimumValueAttributes.Keys)
                {
                    minimumAttributes[index++] = new XAttribute(XName.Get(valueParamKey), minimumValueAttributes[valueParamKey]);
                }

                // The written element names are Min and Max, not the property names Minimum and
                // Maximum.
                nestedElements.Add(new XElement(XName.Get("Min"), minimumAttributes));
            }

            if (maximumValueAttributes.Count > 0)
            {
                XAttribute[] maximumAttributes = new XAttribute[maximumValueAttributes.Count];
                int index = 0;
                foreach (string valueParamKey in maximumValueAttributes.Keys)
                {
                    maximumAttributes[index++] = new XAttribute(XName.Get(valueParamKey), maximumValueAttributes[valueParamKey]);
                }

                nestedElements.Add(new XElement(XName.Get("Max"), maximumAttributes));
            }

            object[] nestedElementsObjectArray = new object[nestedElements.Count];
            nestedElements.CopyTo(nestedElementsObjectArray);
            return new XElement(XName.Get("Value"), nestedElementsObjectArray);
        }      
    }
}
