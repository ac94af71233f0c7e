/*
 * Writes a scene node's local transformation as a LocalTransformationData element that wraps one
 * animatable matrix named TransformationMatrix, and reads that element back onto a SceneNodeData.
 * The matrix itself is written and read by AnimatableMatrix34Serializer, so the two sides must
 * agree on the inner element name.
 */
using System.Xml;
using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Scene.Types;

namespace Daldarix.Exchange.BxfScene.Types
{
    internal static class LocalTransformationDataSerializer
    {
        internal static void SerializeTransformationData(XmlWriter xmlWriter, LocalTransformationData transformationData)
        {
            // A null transformation writes nothing, not even an empty wrapper element.
            if (transformationData == null)
            {
                return;
            }
            xmlWriter.WriteStartElement("LocalTransformationData");
            AnimatableMatrix34Serializer.SerializeAnimatableMatrix34(xmlWriter, transformationData.InheritableTransformationMatrix, "TransformationMatrix");
            xmlWriter.WriteEndElement();
        }

        internal static void DeserializeTransformationData(XmlReader xmlReader, SceneNodeData sceneNodeData)
        {
            // If the reader is not on this element, the node is left unchanged and the reader does
            // not move.
            if (xmlReader.IsStartElement("LocalTransformationData"))
            {
                var transformationData = new LocalTransformationData();
                // Steps past the wrapper's start tag so the matrix reader starts at the inner
                // element.
                xmlReader.Read();
                transformationData.InheritableTransformationMatrix = AnimatableMatrix34Serializer.DeserializeAnimatableMatrix34(xmlReader, "TransformationMatrix");

                sceneNodeData.LocalTransformationData = transformationData;
                // A second read after the matrix moves the reader on from the wrapper before the
                // caller reads the next element.
                xmlReader.Read();
            }
        }
    }
}
