namespace Daldarix.Exchange.BxfScene.Types
{
    using System.IO;
    using Daldarix.Exchange.Scene;
    using Daldarix.Exchange.Scene.Types;

    /// <summary>
    /// Static class that encapsulates methods for serializing, deserializing GroupData data
    /// to and from binary chunk data.
    /// </summary>
    internal static class GroupDataSerializer
    {
        /// <summary>
        /// Writes the specified layer data to the specified writer.
        /// </summary>
        /// <param name="layerData">The layer data to write.</param>
        /// <param name="chunkWriter">The chunk writer to use.</param>
        internal static void WriteChunkData(LayerElementData<GroupData> layerData, BinaryWriter chunkWriter)
        {
            chunkWriter.Write((int)layerData.MappingMode);
            chunkWriter.Write((int)layerData.ReferenceMode);
            chunkWriter.Write(layerData.Data.Count);
            chunkWriter.Write(layerData.DataIndices == null ? 0 : layerData.DataIndices.Count);

            foreach (GroupData data in layerData.Data)
            {
                chunkWriter.Write(data.Name);
            }

            if (layerData.DataIndices != null)
            {
                foreach (int index in layerData.DataIndices)
                {
                    chunkWriter.Write(index);
                }
            }
        }

        /// <summary>
        /// Reads the specified layer data from the specified reader.
        /// </summary>
        /// <param name="reader">The reader to use.</param>
        /// <param name="layerData">The layer data to populate.</param>
        internal static void ReadChunkData(BinaryReader reader, LayerElementData<GroupData> layerData)
        {
            int dataCount = reader.ReadInt32();
            layerData.Data.Capacity = dataCount;
            int indexCount = reader.ReadInt32();
            if (indexCount > 0)
            {
                layerData.DataIndices.Capacity = indexCount;
            }

            for (int i = 0; i < dataCount; i++)
            {
                layerData.Data.Add(new GroupData() { Name = reader.ReadString() });
            }

            for (int i = 0; i < indexCount; i++)
            {
                layerData.DataIndices.Add(reader.ReadInt32());
            }
        }
    }
}
