/*
 * Writes a scene node's model as a ModelData element whose only content is a Name attribute, and
 * reads it back onto a SceneNodeData.
 */
using System.Xml;
using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Scene.Types;

namespace Daldarix.Exchange.BxfScene.Types
{
    internal static class ModelDataSerializer
    {
        internal static void SerializeModelData(XmlWriter xmlWriter, ModelData modelData)
        {
            if (modelData == null)
            {
                return;
            }
            xmlWriter.WriteStartElement("ModelData");
            xmlWriter.WriteAttributeString("Name", modelData.Name);
            // With no child content, XmlWriter closes this as an empty element.
            xmlWriter.WriteEndElement();
        }

        internal static void DeserializeModelData(XmlReader xmlReader, SceneNodeData sceneNodeData)
        {
            if (xmlReader.IsStartElement("ModelData"))
            {
                var modelData = new ModelData();
                // The attribute is taken before Read, because Read moves the reader off the
                // element.
                modelData.Name = xmlReader.GetAttribute("Name");
                // One read is enough because the element has no children or end tag to skip.
                xmlReader.Read();

                sceneNodeData.ModelData = modelData;
            }
        }
    }
}
