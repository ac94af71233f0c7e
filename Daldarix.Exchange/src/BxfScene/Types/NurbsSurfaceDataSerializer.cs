namespace Daldarix.Exchange.BxfScene.Types
{
    using System;
    using System.IO;
    using System.Xml;
    using Daldarix.Exchange.Common.Types;
    using Daldarix.Exchange.Scene;
    using Daldarix.Exchange.Scene.Types;

    /// <summary>
    /// Static client that encapsulates methods for serializing a NURBS surface
    /// to a BXS XML file and deserializing it back from the XML file.
    /// </summary>
    internal static class NurbsSurfaceDataSerializer
    {
        /// <summary>
        /// Serializes the specified NURBS surface data.
        /// </summary>
        /// <param name="xmlWriter">The XmlWriter to write the scene data to.</param>
        /// <param name="nurbsSurfaceData">The scene node data containing the curve.</param>
        /// <param name="assetDirectoryPath">Path to the assets directory where we'll write the BXS file.</param>
        internal static void SerializeNurbsSurfaceData(XmlWriter xmlWriter, NurbsSurfaceData nurbsSurfaceData, string assetDirectoryPath)
        {
            if (nurbsSurfaceData == null)
            {
                return;
            }

            // Generate a GUID for the surface file, this is needed to fufill the write-once constraint
            string surfaceFileName = string.Concat(Guid.NewGuid(), ".bxs");
            string surfaceFilePath = Path.Combine(assetDirectoryPath, surfaceFileName);

            // Write out the file link in the xml file
            xmlWriter.WriteStartElement("NurbsSurfaceData");
            xmlWriter.WriteAttributeString("FileName", surfaceFileName);
            xmlWriter.WriteEndElement();

            // Write out the surface file.
            using (FileStream fileStream = File.Create(surfaceFilePath))
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    var binaryWriter = new BinaryWriter(memoryStream);
                    WriteNurbsSurfaceChunkData(nurbsSurfaceData, binaryWriter, assetDirectoryPath);
                    ChunkData.WriteChunk(ChunkData.ChunkIds.NurbsSurface, new BinaryWriter(fileStream), memoryStream);
                }
            }
        }

        /// <summary>
        /// Writes the specified Nurbs surface data to the specified writer.
        /// </summary>
        /// <param name="nurbsSurfaceData">The NURBS surface data to write.</param>
        /// <param name="nurbsSurfaceChunkWriter">The writer to use.</param>
        /// <param name="assetDirectoryPath">Path to the assets directory.</param>
        private static void WriteNurbsSurfaceChunkData(NurbsSurfaceData nurbsSurfaceData, BinaryWriter nurbsSurfaceChunkWriter, string assetDirectoryPath)
        {
            // Write the symmetry settings
            nurbsSurfaceChunkWriter.Write(nurbsSurfaceData.ApplySymmetry);
            float distance = 0.0f;
            Float3 normal = Float3.Origin;
            if (nurbsSurfaceData.ApplySymmetry)
            {
                distance = nurbsSurfaceData.SymmetryPlane.Distance;
                normal = nurbsSurfaceData.SymmetryPlane.Normal;
            }

            nurbsSurfaceChunkWriter.Write(distance);
            nurbsSurfaceChunkWriter.Write(normal.X);
            nurbsSurfaceChunkWriter.Write(normal.Y);
            nurbsSurfaceChunkWriter.Write(normal.Z);

            // Write the basic metadata
            nurbsSurfaceChunkWriter.Write(nurbsSurfaceData.CvCountU);
            nurbsSurfaceChunkWriter.Write(nurbsSurfaceData.CvCountV);
            nurbsSurfaceChunkWriter.Write(nurbsSurfaceData.KnotCountU);
            nurbsSurfaceChunkWriter.Write(nurbsSurfaceData.KnotCountV);
            nurbsSurfaceChunkWriter.Write((int)nurbsSurfaceData.FormU);
            nurbsSurfaceChunkWriter.Write((int)nurbsSurfaceData.FormV);

            // Write out the raw data - CVs followed by knots
            for (int v = 0; v < nurbsSurfaceData.CvCountV; v++)
            {
                for (int u = 0; u < nurbsSurfaceData.CvCountU; u++)
                {
                    Float4 cv = nurbsSurfaceData.GetCv(u, v);
                    nurbsSurfaceChunkWriter.Write(cv.X);
                    nurbsSurfaceChunkWriter.Write(cv.Y);
                    nurbsSurfaceChunkWriter.Write(cv.Z);
                    nurbsSurfaceChunkWriter.Write(cv.W);
                }
            }

            for (int uKnot = 0; uKnot < nurbsSurfaceData.KnotCountU; uKnot++)
            {
                nurbsSurfaceChunkWriter.Write(nurbsSurfaceData.GetKnotU(uKnot));
            }

            for (int vKnot = 0; vKnot < nurbsSurfaceData.KnotCountV; vKnot++)
            {
                nurbsSurfaceChunkWriter.Write(nurbsSurfaceData.GetKnotV(vKnot));
            }

            // Write out trim regions, and their boundaries and trim curves.
            foreach (var trimRegion in nurbsSurfaceData.TrimRegions)
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
                    WriteTrimRegionChunkData(trimRegion, binaryWriter);
                    ChunkData.WriteChunk(ChunkData.ChunkIds.TrimRegion, nurbsSurfaceChunkWriter, memoryStream);
                }
            }

            // Write out the geometry layer data
            foreach (GeometryLayerData geometryLayerData in nurbsSurfaceData.GeometryLayerData)
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
                    GeometryLayerDataSerializer.WriteGeometryLayerChunkData(geometryLayerData, binaryWriter, assetDirectoryPath);
                    ChunkData.WriteChunk(ChunkData.ChunkIds.GeometryLayers, nurbsSurfaceChunkWriter, memoryStream);
                }
            }
        }

        /// <summary>
        /// Write trim region chunk data to the specified chunk writer.
        /// </summary>
        /// <param name="trimRegionData">The trim region to write.</param>
        /// <param name="trimRegionChunkWriter">The chunk writer to use.</param>
        private static void WriteTrimRegionChunkData(NurbsSurfaceData.TrimRegionData trimRegionData, BinaryWriter trimRegionChunkWriter)
        {
            foreach (NurbsSurfaceData.TrimBoundaryData trimBoundary in trimRegionData.TrimBoundaries)
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
                    WriteTrimBoundaryChunkData(trimBoundary, binaryWriter);
                    ChunkData.WriteChunk(ChunkData.ChunkIds.TrimBoundary, trimRegionChunkWriter, memoryStream);
                }
            }
        }

        /// <summary>
        /// Write trim boundary chunk data to the specified chunk writer.
        /// </summary>
        /// <param name="trimBoundaryData">The trim boundary to write.</param>
        /// <param name="trimBoundaryChunkWriter">The chunk writer to use.</param>
        private static void WriteTrimBoundaryChunkData(NurbsSurfaceData.TrimBoundaryData trimBoundaryData, BinaryWriter trimBoundaryChunkWriter)
        {
            foreach (NurbsSurfaceData.NurbsCurveData trimCurveChunk in trimBoundaryData.TrimCurves)
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
                    WriteTrimCurveChunkData(trimCurveChunk, binaryWriter);
                    ChunkData.WriteChunk(ChunkData.ChunkIds.TrimCurve, trimBoundaryChunkWriter, memoryStream);
                }
            }
        }

        /// <summary>
        /// Write trim curve chunk data to the specified chunk writer.
        /// </summary>
        /// <param name="trimCurve">The trim curve to write.</param>
        /// <param name="trimCurveChunkWriter">The chunk writer to use.</param>
        private static void WriteTrimCurveChunkData(NurbsSurfaceData.NurbsCurveData trimCurve, BinaryWriter trimCurveChunkWriter)
        {
            trimCurveChunkWriter.Write(trimCurve.Cvs.Length);
            trimCurveChunkWriter.Write(trimCurve.Knots.Length);
            trimCurveChunkWriter.Write(trimCurve.ParamStart);
            trimCurveChunkWriter.Write(trimCurve.ParamEnd);

            foreach (Float4 cv in trimCurve.Cvs)
            {
                trimCurveChunkWriter.Write(cv.X);
                trimCurveChunkWriter.Write(cv.Y);
                trimCurveChunkWriter.Write(cv.Z);
                trimCurveChunkWriter.Write(cv.W);
            }

            foreach (double knot in trimCurve.Knots)
            {
                float knotData = (float)knot;
                trimCurveChunkWriter.Write(knotData);
            }
        }

        /// <summary>
        /// Loads a NURBS surface in the specified scene.
        /// </summary>
        /// <param name="xmlReader">The XmlReader to read the surface node data from.</param>
        /// <param name="sceneNodeData">The scene node data containing the surface.</param>
        /// <param name="assetDirectoryPath">The directory path for the asset directory.</param>
        internal static void DeserializeNurbsSurfaceData(XmlReader xmlReader, SceneNodeData sceneNodeData, string assetDirectoryPath)
        {
            // Resolve the link element, which contains a reference to the BXS file
            if (xmlReader.IsStartElement("NurbsSurfaceData"))
            {
                string nurbsSurfaceFileName = xmlReader.GetAttribute("FileName");
                xmlReader.ReadStartElement("NurbsSurfaceData");

                string nurbsSurfaceFilePath = GetAssetFilePath(assetDirectoryPath, nurbsSurfaceFileName);
                sceneNodeData.NurbsSurfaceData = LoadNurbsSurfaceFile(nurbsSurfaceFilePath);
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
        /// Load up the nurbs surface data file we've previously exported.
        /// </summary>
        /// <param name="nurbsSurfaceFilePath">Path to the BXS file.</param>
        /// <returns>The NURBS surface data contained in that file.</returns>
        internal static NurbsSurfaceData LoadNurbsSurfaceFile(string nurbsSurfaceFilePath)
        {
            using (FileStream fileStream = File.OpenRead(nurbsSurfaceFilePath))
            {
                // There should be 1 surface chunk wrapped in this file
                BinaryReader surfaceFileReader = new BinaryReader(fileStream);
                ChunkData.ReadChunkHeaderAndReturnChunkSize(surfaceFileReader, ChunkData.ChunkIds.NurbsSurface, true);

                // Read the symmetry settings
                bool applySymmetry = surfaceFileReader.ReadBoolean();
                float distance = surfaceFileReader.ReadSingle();
                Float3 normal = new Float3();
                normal.X = surfaceFileReader.ReadSingle();
                normal.Y = surfaceFileReader.ReadSingle();
                normal.Z = surfaceFileReader.ReadSingle();

                // Read in metadata
                int cvCountU = surfaceFileReader.ReadInt32();
                int cvCountV = surfaceFileReader.ReadInt32();
                int knotCountU = surfaceFileReader.ReadInt32();
                int knotCountV = surfaceFileReader.ReadInt32();
                NurbsSurfaceData.Form formU = (NurbsSurfaceData.Form)surfaceFileReader.ReadInt32();
                NurbsSurfaceData.Form formV = (NurbsSurfaceData.Form)surfaceFileReader.ReadInt32();

                // Create a sheet object to populate
                var surfaceData = new NurbsSurfaceData(
                    cvCountU,
                    cvCountV,
                    knotCountU - cvCountU - 1,
                    knotCountV - cvCountV - 1);
                surfaceData.ApplySymmetry = applySymmetry;
                surfaceData.SymmetryPlane = new Plane();
                surfaceData.SymmetryPlane.Distance = distance;
                surfaceData.SymmetryPlane.Normal = normal;
                surfaceData.FormU = formU;
                surfaceData.FormV = formV;

                // Read CVs and knots
                for (int v = 0; v < surfaceData.CvCountV; v++)
                {
                    for (int u = 0; u < surfaceData.CvCountU; u++)
                    {
                        Float4 cv = new Float4();
                        cv.X = surfaceFileReader.ReadSingle();
                        cv.Y = surfaceFileReader.ReadSingle();
                        cv.Z = surfaceFileReader.ReadSingle();
                        cv.W = surfaceFileReader.ReadSingle();

                        surfaceData.SetCv(u, v, cv);
                    }
                }

                for (int u = 0; u < surfaceData.KnotCountU; u++)
                {
                    surfaceData.SetKnotU(u, surfaceFileReader.ReadSingle());
                }

                for (int v = 0; v < surfaceData.KnotCountV; v++)
                {
                    surfaceData.SetKnotV(v, surfaceFileReader.ReadSingle());
                }

                // Read in trim regions, and their boundaries and trim curves
                while (ChunkData.ReadChunkHeaderAndReturnChunkSize(surfaceFileReader, ChunkData.ChunkIds.TrimRegion, false) > 0)
                {
                    var trimRegion = new NurbsSurfaceData.TrimRegionData();

                    while (ChunkData.ReadChunkHeaderAndReturnChunkSize(surfaceFileReader, ChunkData.ChunkIds.TrimBoundary, false) > 0)
                    {
                        var trimBoundary = new NurbsSurfaceData.TrimBoundaryData();
                        
                        while (ChunkData.ReadChunkHeaderAndReturnChunkSize(surfaceFileReader, ChunkData.ChunkIds.TrimCurve, false) > 0)
                        {
                            int cvCountTrimCurve = surfaceFileReader.ReadInt32();
                            int knotCountTrimCurve = surfaceFileReader.ReadInt32();
                            int paramStart = surfaceFileReader.ReadInt32();
                            int paramEnd = surfaceFileReader.ReadInt32();

                            var trimCurve = new NurbsSurfaceData.NurbsCurveData(
                                cvCountTrimCurve,
                                knotCountTrimCurve - cvCountTrimCurve - 1,
                                paramStart,
                                paramEnd);

                            for (int cv = 0; cv < cvCountTrimCurve; cv++)
                            {
                                Float4 controlVertex = new Float4();
                                controlVertex.X = surfaceFileReader.ReadSingle();
                                controlVertex.Y = surfaceFileReader.ReadSingle();
                                controlVertex.Z = surfaceFileReader.ReadSingle();
                                controlVertex.W = surfaceFileReader.ReadSingle();

                                trimCurve.Cvs[cv] = controlVertex;
                            }

                            for (int knot = 0; knot < knotCountTrimCurve; knot++)
                            {
                                trimCurve.Knots[knot] = surfaceFileReader.ReadSingle();
                            }

                            trimBoundary.TrimCurves.Add(trimCurve);
                        }

                        trimRegion.TrimBoundaries.Add(trimBoundary);
                    }

                    surfaceData.TrimRegions.Add(trimRegion);
                }

                // Set up the geometry layer data
                while (ChunkData.ReadChunkHeaderAndReturnChunkSize(surfaceFileReader, ChunkData.ChunkIds.GeometryLayers, false) > 0)
                {
                    GeometryLayerDataSerializer.ReadGeometryLayerChunkData(
                        surfaceFileReader,
                        surfaceData.GeometryLayerData,
                        Path.GetDirectoryName(nurbsSurfaceFilePath));
                }

                return surfaceData;
            }
        }
    }
}
