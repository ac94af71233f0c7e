namespace Daldarix.Exchange.BxfScene.Types
{
    using System;
    using System.IO;
    using System.Xml;
    using Daldarix.Exchange.Common.Types;
    using Daldarix.Exchange.Scene;
    using Daldarix.Exchange.Scene.Types;

    /// <summary>
    /// Static client that encapsulates methods for serializing mesh data
    /// to a BXM file and deserializing it back from the file.
    /// </summary>
    internal static class MeshDataSerializer
    {
        /// <summary>
        /// Serializes the specified mesh data.
        /// </summary>
        /// <param name="xmlWriter">The XmlWriter to write the mesh data to.</param>
        /// <param name="meshData">The mesh data to serialize.</param>
        /// <param name="assetDirectoryPath">Path to the assets directory where we'll write the BXM file.</param>
        internal static void SerializeMeshData(XmlWriter xmlWriter, MeshData meshData, string assetDirectoryPath)
        {
            if (meshData == null)
            {
                return;
            }

            // Generate a GUID for the mesh file, this is needed to fufill the write-once constraint
            string meshFileName = string.Concat(Guid.NewGuid(), ".bxm");
            string meshFilePath = Path.Combine(assetDirectoryPath, meshFileName);

            // Write out the file mesh link in the xml file
            xmlWriter.WriteStartElement("MeshData");
            xmlWriter.WriteAttributeString("FileName", meshFileName);
            xmlWriter.WriteEndElement();

            // Write the mesh file
            using (FileStream fileStream = File.Create(meshFilePath))
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
                    WriteMeshChunkData(meshData, binaryWriter, assetDirectoryPath);
                    ChunkData.WriteChunk(ChunkData.ChunkIds.Mesh, new BinaryWriter(fileStream), memoryStream);
                }
            }
        }

        /// <summary>
        /// Writes the specified mesh data to the chunk writer.
        /// </summary>
        /// <param name="meshData">The mesh data to write.</param>
        /// <param name="meshChunkWriter">The chunk writer to use.</param>
        /// <param name="assetDirectoryPath">Path to the asset directory.</param>
        private static void WriteMeshChunkData(MeshData meshData, BinaryWriter meshChunkWriter, string assetDirectoryPath)
        {
            // Write the symmetry settings
            meshChunkWriter.Write(meshData.ApplySymmetry);
            float distance = 0.0f;
            Float3 normal = Float3.Origin;
            if (meshData.ApplySymmetry)
            {
                distance = meshData.SymmetryPlane.Distance;
                normal = meshData.SymmetryPlane.Normal;
            }

            meshChunkWriter.Write(distance);
            meshChunkWriter.Write(normal.X);
            meshChunkWriter.Write(normal.Y);
            meshChunkWriter.Write(normal.Z);

            if (meshData.Vertices.Count > 0)
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    BinaryWriter vertexChunkWriter = new BinaryWriter(memoryStream);
                    WriteVertexChunkData(meshData.Vertices, vertexChunkWriter);
                    ChunkData.WriteChunk(ChunkData.ChunkIds.Vertices, meshChunkWriter, memoryStream);
                }
            }

            if (meshData.Polygons.Count > 0)
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    BinaryWriter polygonChunkWriter = new BinaryWriter(memoryStream);
                    WritePolygonChunkData(meshData.Polygons, polygonChunkWriter);
                    ChunkData.WriteChunk(ChunkData.ChunkIds.Polygons, meshChunkWriter, memoryStream);
                }
            }

            // Write out the geometry layer data
            foreach (GeometryLayerData geometryLayerData in meshData.GeometryLayerData)
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
                    GeometryLayerDataSerializer.WriteGeometryLayerChunkData(geometryLayerData, binaryWriter, assetDirectoryPath);
                    ChunkData.WriteChunk(ChunkData.ChunkIds.GeometryLayers, meshChunkWriter, memoryStream);
                }
            }
        }

        /// <summary>
        /// Writes the specified vertices to the chunk writer.
        /// </summary>
        /// <param name="vertices">The vertices to write.</param>
        /// <param name="vertexChunkWriter">The chunk writer to use.</param>
        private static void WriteVertexChunkData(System.Collections.Generic.ICollection<Float4> vertices, BinaryWriter vertexChunkWriter)
        {
            vertexChunkWriter.Write(vertices.Count);

            foreach (Float4 vertex in vertices)
            {
                vertexChunkWriter.Write(vertex.X);
                vertexChunkWriter.Write(vertex.Y);
                vertexChunkWriter.Write(vertex.Z);
                vertexChunkWriter.Write(vertex.W);
            }
        }

        /// <summary>
        /// Writes the specified polygons to the chunk writer.
        /// </summary>
        /// <param name="polygons">The polygons to write.</param>
        /// <param name="polygonChunkWriter">The chunk writer to use.</param>
        private static void WritePolygonChunkData(System.Collections.Generic.ICollection<PolygonData> polygons, BinaryWriter polygonChunkWriter)
        {
            polygonChunkWriter.Write(polygons.Count);

            foreach (PolygonData polygon in polygons)
            {
                polygonChunkWriter.Write(polygon.VertexIndices.Count);
                for (int i = 0; i < polygon.VertexIndices.Count; i++)
                {
                    polygonChunkWriter.Write(polygon.VertexIndices[i]);
                }
            }
        }

        /// <summary>
        /// Loads mesh data in the specified scene.
        /// </summary>
        /// <param name="xmlReader">The XmlReader to read the mesh node data from.</param>
        /// <param name="sceneNodeData">The scene node data containing the mesh.</param>
        /// <param name="assetDirectoryPath">The directory path for the asset directory.</param>
        internal static void DeserializeMeshData(XmlReader xmlReader, SceneNodeData sceneNodeData, string assetDirectoryPath)
        {
            // Resolve the MeshFile element, which contains a reference to the BXM file
            if (xmlReader.IsStartElement("MeshData"))
            {
                string meshFileName = xmlReader.GetAttribute("FileName");
                xmlReader.ReadStartElement("MeshData");

                string meshFilePath = GetAssetFilePath(assetDirectoryPath, meshFileName);
                sceneNodeData.MeshData = LoadMeshFile(meshFilePath);
            }
        }

        /// <summary>
        /// Combines the asset directory path with a file name read from the scene,
        /// requiring the result to lie inside the asset directory.
        /// </summary>
        /// <param name="assetDirectoryPath">The directory path for the asset directory.</param>
        /// <param name="fileName">The file name to resolve.</param>
        /// <returns>The combined file path.</returns>
        private static string GetAssetFilePath(string assetDirectoryPath, string fileName)
        {
            string filePath = Path.Combine(assetDirectoryPath, fileName);
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(assetDirectoryPath) ? "." : assetDirectoryPath);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }

            string fullFilePath = Path.GetFullPath(Path.Combine(basePath, fileName));
            if (!fullFilePath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new ApplicationException(string.Format("Asset file '{0}' is outside the asset directory", fileName));
            }

            return filePath;
        }

        /// <summary>
        /// Loads mesh data in the specified BXM file.
        /// </summary>
        /// <param name="meshFilePath">Path to the mesh file.</param>
        /// <returns>The mesh data contained in the mesh file.</returns>
        internal static MeshData LoadMeshFile(string meshFilePath)
        {
            using (FileStream fileStream = File.OpenRead(meshFilePath))
            {
                BinaryReader meshFileReader = new BinaryReader(fileStream);
                ChunkData.ReadChunkHeaderAndReturnChunkSize(meshFileReader, ChunkData.ChunkIds.Mesh, true);
                var meshData = new MeshData();

                // Read the symmetry settings
                meshData.ApplySymmetry = meshFileReader.ReadBoolean();
                meshData.SymmetryPlane = new Plane();
                meshData.SymmetryPlane.Distance = meshFileReader.ReadSingle();
                Float3 normal = new Float3();
                normal.X = meshFileReader.ReadSingle();
                normal.Y = meshFileReader.ReadSingle();
                normal.Z = meshFileReader.ReadSingle();
                meshData.SymmetryPlane.Normal = normal;

                // Read the vertices
                uint vertexChunkSize = ChunkData.ReadChunkHeaderAndReturnChunkSize(meshFileReader, ChunkData.ChunkIds.Vertices, false);
                if (vertexChunkSize > 0)
                {
                    int vertexCount = meshFileReader.ReadInt32();
                    meshData.Vertices.Capacity = vertexCount;
                    for (int i = 0; i < vertexCount; i++)
                    {
                        Float4 v = new Float4();
                        v.X = meshFileReader.ReadSingle();
                        v.Y = meshFileReader.ReadSingle();
                        v.Z = meshFileReader.ReadSingle();
                        v.W = meshFileReader.ReadSingle();
                        meshData.Vertices.Add(v);
                    }
                }

                uint polygonChunkSize = ChunkData.ReadChunkHeaderAndReturnChunkSize(meshFileReader, ChunkData.ChunkIds.Polygons, false);
                if (polygonChunkSize > 0)
                {
                    int polygonCount = meshFileReader.ReadInt32();
                    meshData.Polygons.Capacity = polygonCount;
                    for (int i = 0; i < polygonCount; i++)
                    {
                        int polygonVertexCount = meshFileReader.ReadInt32();
                        PolygonData polygon = new PolygonData();
                        polygon.VertexIndices.Capacity = polygonVertexCount;
                        for (int j = 0; j < polygonVertexCount; j++)
                        {
                            polygon.VertexIndices.Add(meshFileReader.ReadInt32());
                        }

                        meshData.Polygons.Add(polygon);
                    }
                }

                // Read in geometry layer data 
                {
                    while (ChunkData.ReadChunkHeaderAndReturnChunkSize(meshFileReader, ChunkData.ChunkIds.GeometryLayers, false) > 0)
                    {
                        GeometryLayerDataSerializer.ReadGeometryLayerChunkData(
                            meshFileReader, 
                            meshData.GeometryLayerData, 
                            Path.GetDirectoryName(meshFilePath));
                    }
                }

                return meshData;
            }
        }
    }
}
