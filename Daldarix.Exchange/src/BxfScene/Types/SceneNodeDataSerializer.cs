/*
 * Writes one scene node's data as a "Data" XML element, with an IsVisible attribute and child
 * content produced by per-kind serializers, and reads it back the same way. The read path calls
 * the matching deserializers in the same fixed order as the write path, so the two sequences must
 * stay aligned. A null SceneNodeData is written as an empty element, which the reader detects and
 * skips.
 */
using System;
using System.Xml;
using Daldarix.Exchange.Data;
using Daldarix.Exchange.Data.Binary;
using Daldarix.Exchange.Data.File;
using Daldarix.Exchange.Interfaces;
using Daldarix.Exchange.Scene;

namespace Daldarix.Exchange.BxfScene.Types
{
    /// <summary>
    ///     Writes and reads the data of a SceneNode as XML
    /// </summary>
    internal static class SceneNodeDataSerializer
    {
        /// <summary>
        ///     Called when writing the nodes in the tree
        /// </summary>
        internal static void SerializeSceneNodeData(XmlWriter xmlWriter,
                                           SceneNodeData sceneNodeData,
                                           string assetDirectoryPath
                                           )
        {
            // The element is written even for null data, so the reader can always expect a "Data"
            // element at this position.
            xmlWriter.WriteStartElement("Data");
            if (sceneNodeData != null)
            {
                // bool.ToString yields "True" or "False", which Boolean.TryParse on the read side
                // accepts.
                xmlWriter.WriteAttributeString("IsVisible", sceneNodeData.IsVisible.ToString());

                // This order must match the order of calls in DeserializeSceneNodeData, because
                // the reader consumes children sequentially.
                ModelDataSerializer.SerializeModelData(xmlWriter, sceneNodeData.ModelData);
                LocalTransformationDataSerializer.SerializeTransformationData(xmlWriter, sceneNodeData.LocalTransformationData);
                EnvironmentDataSerializer.SerializeEnvironmentData(xmlWriter, sceneNodeData.EnvironmentData, assetDirectoryPath);
                LightDataSerializer.SerializeLightData(xmlWriter, sceneNodeData.LightData);
                CameraDataSerializer.SerializeCameraData(xmlWriter, sceneNodeData.CameraData);
                MeshDataSerializer.SerializeMeshData(xmlWriter, sceneNodeData.MeshData, assetDirectoryPath);
                NurbsSurfaceDataSerializer.SerializeNurbsSurfaceData(xmlWriter, sceneNodeData.NurbsSurfaceData, assetDirectoryPath);
                BlindDataSerializer.SerializeBlindData(xmlWriter, sceneNodeData.BlindData);
            }

            xmlWriter.WriteEndElement();
        }

        internal static void DeserializeSceneNodeData(XmlReader xmlReader,
                                                    SceneNodeData sceneNodeData,
                                                    string assetDirectoryPath
                                                    )
        {
            // This is captured before ReadStartElement moves the reader past the start tag, when
            // the flag would no longer describe this element.
            bool isEmptyElement = xmlReader.IsEmptyElement;

            //< If this node is visible
            if (xmlReader.IsStartElement("Data"))
            {
                // A missing attribute returns null, so TryParse fails and IsVisible keeps its
                // existing value.
                string visible = xmlReader.GetAttribute("IsVisible");
                bool bVisible;
                if (Boolean.TryParse(visible, out bVisible))
                {
                    sceneNodeData.IsVisible = bVisible;
                }
            }

            // Throws if the current element is not "Data".
            xmlReader.ReadStartElement("Data");
            if (isEmptyElement == true)
            {
                // An empty <Data/> has no end tag, so calling ReadEndElement here would fail.
                return;
            }

            ModelDataSerializer.DeserializeModelData(xmlReader, sceneNodeData);
            LocalTransformationDataSerializer.DeserializeTransformationData(xmlReader, sceneNodeData);
            EnvironmentDataSerializer.DeserializeEnvironmentData(xmlReader, sceneNodeData, assetDirectoryPath);
            LightDataSerializer.DeserializeLightData(xmlReader, sceneNodeData);
            CameraDataSerializer.DeserializeCameraData(xmlReader, sceneNodeData);
            MeshDataSerializer.DeserializeMeshData(xmlReader, sceneNodeData, assetDirectoryPath);
            NurbsSurfaceDataSerializer.DeserializeNurbsSurfaceData(xmlReader, sceneNodeData, assetDirectoryPath);
            BlindDataSerializer.DeserializeBlindData(xmlReader, sceneNodeData);

            // Consumes </Data>, leaving the reader at the following sibling.
            xmlReader.ReadEndElement();
        }
    }
}
