/*
 * Builds a new mesh in which vertices judged equal by IMesh.CheckVertexMatching are merged into
 * one, with three variants that share one shape. Each variant creates in the output the same
 * attribute lists the source has. It then groups source vertices spatially (an Octree in Optimize,
 * a PointLocator in Optimize2 and OptimizeForPRT) so only nearby vertices are compared, and
 * records both the output index of every source vertex and the source vertex each output vertex is
 * copied from. A second pass copies per-vertex attributes from those representative source
 * vertices, and a last pass rewrites faces, strips, lines and points through the old-to-new map.
 */
using System;
using System.Collections.Generic;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Draw;

namespace Daldarix.Common.Graphics.Geometry
{
        /// <summary>
        /// Represents a mesh optimizer.
        /// </summary>
    public class MeshOptimizer
    {
        /// <summary>
        /// Shared static logger, used for octree insertion errors and for the per-call average
        /// comparison count written at debug level.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger();

        /// <summary>
        /// Computes an optimized copy of the given mesh based on the specified mapping and interpolation options.
        /// </summary>
        public static IMesh Optimize(IMesh mesh, VertexComparisonOptions options, out List<int> newVertToOldVertMapping)
        {
            // Octree variant, which compares each vertex only with the vertices listed before it
            // in the same leaf. newVertToOldVertMapping receives, for each output vertex, the
            // source index it was copied from. It is assigned before the early returns, so callers
            // get an empty list when null or the original mesh comes back.
            using (new FunctionTimer("MeshOptimizer.Optimize"))
            {
                newVertToOldVertMapping = new List<int>();
                if (mesh == null) return null;
                if (!mesh.HasVertices) return mesh;  // an invisible mesh should be returned as is

                // The output starts empty. The Create calls below only mirror which attribute
                // streams the source has, and those streams are filled later in output-vertex
                // order.
                var projected = new Mesh();

                if (mesh.HasVertices) projected.CreateVertexList();
                if (mesh.HasNormals) projected.CreateNormalList();
                if (mesh.HasColors) projected.CreateColorList();
                if (mesh.HasFaces) projected.CreateFacesList();
                if (mesh.HasFacesStrip) projected.CreateFacesStripList();
                if (mesh.HasLines) projected.CreateLineList();
                if (mesh.HasPoints) projected.CreatePointList();
                if (mesh.HasTangents) projected.CreateTangentList();
                // One-sided and two-sided PRT are exclusive here: if the source has both, only the
                // one-sided coefficients are carried over. Both the plain and the compressed lists
                // are created, but the copy pass fills the compressed one only when the source has
                // compressed data.
                if (mesh.HasPrtCoeffs)
                {
                    projected.CreatePRTCoeffList(projected.Vertices.Count);
                    projected.CreateCompressedPRTCoeffList(projected.Vertices.Count);
                }
                else if (mesh.HasTwoSidedPrtCoeffs)
                {
                    projected.CreateTwoSidedPRTCoeffList(projected.Vertices.Count);
                    projected.CreateTwoSidedCompressedPRTCoeffList(projected.Vertices.Count);
                }
                // AO bias and scale are set once here for the whole list, unlike the PRT bias and
                // scale, which are reassigned inside the per-vertex copy loop.
                if (mesh.HasTwoSidedAOCoeffs)
                {
                    projected.CreateTwoSidedAOCoeffList(projected.Vertices.Count);
                    projected.CreateTwoSidedCompressedAOCoeffList(projected.Vertices.Count);
                    projected.TwoSidedAOData.AoCoeffBias = mesh.TwoSidedAOData.AoCoeffBias;
                    projected.TwoSidedAOData.AoCoeffScale = mesh.TwoSidedAOData.AoCoeffScale;
                }
                // Only the channel layout is copied. Coordinates are appended per output vertex in
                // the copy pass, so output channel i lines up with source channel i.
                projected.TextureCoordinates.CopyChannelTypesOnly(mesh.TextureCoordinates);

                // Find centroid / AABB of mesh and derive the tolerance
                // used to find duplicate vertices from the max edge size.
                Float3 centroid = mesh.BoundingBox.GetCenter();
                // The largest bounding-box edge sets the octree extent. A non-positive edge means
                // every vertex sits at one point, and the source mesh is returned unchanged with
                // an empty mapping.
                float gridSize = mesh.BoundingBox.GetMaxEdgeSize();
                if (gridSize <= 0)
                    return mesh;
                // Match tolerance scales with the model: 0.01% of the largest edge, floored at
                // 0.0001. A 50-unit edge gives 0.005, and a 0.5-unit edge gives 0.00005, which is
                // raised to 0.0001. The octree insertion range is twice this value.
                float dotProductTolerance = Math.Max(mesh.BoundingBox.GetMaxEdgeSize() * 0.0001f, 0.0001f);
                float checkRange = dotProductTolerance * 2;

                // Maps each source index to its output index; entries hold the default 0 until the
                // leaf pass writes them.
                var newVertices = new int[mesh.Vertices.Count];
                int totalDistChecks = 0;
                int totalTests = 0;
                // The octree is disposed when this block ends, after all leaf lists have been
                // consumed, while newVertices and the mapping list survive it.
                using (var os = new Octree<int>(centroid, gridSize, dotProductTolerance))
                {
                    for (int vertexIndex = 0; vertexIndex < mesh.Vertices.Count; vertexIndex++)
                    {
                        try
                        {
                            // An ArgumentException from insertion is logged and the loop moves on
                            // to the next vertex, so one failing vertex does not abort the whole
                            // pass.
                            os.AddObject(vertexIndex, mesh.Vertices[vertexIndex], checkRange);
                        }
                        catch (ArgumentException ae)
                        {
                            Log.Error(ae);
                        }
                    }

                    // Only vertices attached to the same leaf are compared, so the work per vertex
                    // follows the leaf size rather than the total vertex count.
                    foreach (Octree<int> octleaf in os)
                    {
                        var objLists = octleaf.GetAllObjectsAttachedToThisNode();
                        for (int index = 0; index < objLists.Count; index++)
                        {
                            int vertexIndex = objLists[index];
                            totalTests++;
                            // compare all other vertices against vertices in the current bin
                            bool added = false;
                            // Scans earlier entries of the leaf from nearest back to the first and
                            // stops at the first match. The vertex then takes that entry's output
                            // index, which is already set because the entry came earlier in this
                            // loop. Example: in leaf [7, 3, 9] where 9 matches only 7, the result
                            // is 7→k, 3→k+1, 9→k.
                            for (int index2 = index - 1; index2 >= 0; index2--)
                            {
                                int compareVertIndex = objLists[index2];
                                totalDistChecks++;
                                if (mesh.CheckVertexMatching(vertexIndex, compareVertIndex, dotProductTolerance, options))
                                {
                                    // vertex match found -- don't create a new vertex, 
                                    // but instead reuse the matched vertex index
                                    added = true;
                                    newVertices[vertexIndex] = newVertices[compareVertIndex];
                                    break;
                                }
                            }

                            // An unmatched vertex becomes a new output vertex: its output index is
                            // the current mapping count, and the vertex is recorded as that output
                            // vertex's source.
                            if (!added)
                            {
                                newVertices[vertexIndex] = newVertToOldVertMapping.Count;
                                newVertToOldVertMapping.Add(vertexIndex);
                            }
                        }
                    }
                }

            // just for profiling purposes, report vertex tests per vertex average
            Log.DebugFormat("Optimize() tested against {0} verts on average per vertex",
                                (float) totalDistChecks/totalTests);

                // Copy pass: each output vertex takes every attribute from its single
                // representative source vertex, and the attributes of vertices merged into it are
                // dropped. All streams are appended in the same loop, so index i lines up across
                // colors, normals, tangents, positions, coefficients and texture channels.
                for (int vertexIndex = 0; vertexIndex < newVertToOldVertMapping.Count; vertexIndex++)
                {
                    int mappedvertindex = newVertToOldVertMapping[vertexIndex];

                    if (mesh.HasColors)
                        projected.AddColor(mesh.Colors[mappedvertindex]);

                    if (mesh.HasNormals)
                        projected.AddNormal(mesh.Normals[mappedvertindex]);

                    if (mesh.HasTangents)
                        projected.AddTangent(mesh.Tangents[mappedvertindex]);

                    if (mesh.HasVertices)
                        projected.AddVertex(mesh.Vertices[mappedvertindex], true);

                    // PRT bias and scale are reassigned on every pass with the same source values.
                    // Compressed coefficients are appended only when the source has a compressed
                    // list; plain coefficients are always appended.
                    if (mesh.HasPrtCoeffs)
                    {
                        if (mesh.PrtData.CompressedSelfShadowCoeffs != null)
                        {
                            projected.PrtData.PrtCoeffBias = mesh.PrtData.PrtCoeffBias;
                            projected.PrtData.PrtCoeffScale = mesh.PrtData.PrtCoeffScale;
                            projected.AddCompressedPRTCoeffsAtVertex(mappedvertindex, mesh);
                        }
                        projected.AddPRTCoeffsAtVertex(mappedvertindex, mesh);
                    }
                    else if (mesh.HasTwoSidedPrtCoeffs)
                    {
                        if (mesh.TwoSidedPrtData.CompressedSelfShadowCoeffs != null)
                        {
                            projected.TwoSidedPrtData.PrtCoeffBias = mesh.TwoSidedPrtData.PrtCoeffBias;
                            projected.TwoSidedPrtData.PrtCoeffScale = mesh.TwoSidedPrtData.PrtCoeffScale;
                            projected.AddTwoSidedCompressedPRTCoeffsAtVertex(mappedvertindex, mesh);
                        }
                        projected.AddTwoSidedPRTCoeffsAtVertex(mappedvertindex, mesh);
                    }

                    if (mesh.HasTwoSidedAOCoeffs)
                    {
                        projected.AddTwoSidedAOCoeffsAtVertex(mappedvertindex, mesh);
                        projected.AddTwoSidedCompressedAOCoeffsAtVertex(mappedvertindex, mesh);
                    }

                    // Tex2 is indexed by source vertex, so every source channel must hold one
                    // coordinate per source vertex.
                    for (int textureChannel = 0; textureChannel < mesh.TextureCoordinates.NumberOfChannels; textureChannel++)
                    {
                        projected.TextureCoordinates[textureChannel].
                            AddTextureCoordinate(mesh.TextureCoordinates[textureChannel].Tex2[mappedvertindex]);
                    }
                }

                // Faces are rewritten through newVertices, and triangles whose corners merged into
                // one vertex are kept here, unlike in Optimize2 and OptimizeForPRT.
                if (mesh.HasFaces)
                {
                    for (int faceIndex = 0; faceIndex < mesh.Faces.Count; faceIndex++)
                    {
                        Int3 vertIndices = mesh.Faces[faceIndex];
                        vertIndices.x = newVertices[vertIndices.x];
                        vertIndices.y = newVertices[vertIndices.y];
                        vertIndices.z = newVertices[vertIndices.z];
                        projected.AddTriangle(vertIndices);
                    }
                }

                // Strip indices are remapped one for one with nothing removed, so the strip length
                // matches the source.
                if (mesh.HasFacesStrip)
                {
                    foreach (int index in mesh.FacesStrip)
                    {
                        projected.AddFacesStrip(newVertices[index]);
                    }
                }

                // A line whose two ends merged into the same output vertex is dropped, so the line
                // count can shrink.
                if (mesh.HasLines)
                {
                    for (int faceIndex = 0; faceIndex < mesh.Lines.Count; faceIndex++)
                    {
                        Int2 vertIndices = mesh.Lines[faceIndex];
                        vertIndices.x = newVertices[vertIndices.x];
                        vertIndices.y = newVertices[vertIndices.y];
                        if (vertIndices.x != vertIndices.y)
                            projected.AddLine(vertIndices);
                    }
                }

                if (mesh.HasPoints)
                {
                    // Point indices are remapped without filtering, so two points that merged into
                    // one vertex both remain.
                    foreach (int index in mesh.Points)
                    {
                        projected.AddPoint(newVertices[index]);
                    }
                }

                return projected;
            }
        }

        /// <summary>
        /// Computes an optimized copy of the given mesh based on the specified mapping and interpolation options.
        /// This function is faster in certain cases
        /// </summary>
        public static IMesh Optimize2(
            IMesh mesh,
            VertexComparisonOptions options)
        {
            // Point-locator variant with a tolerance a hundred times tighter than Optimize.
            // Vertices are visited bin by bin. Each vertex not yet claimed becomes a new output
            // vertex and at once claims every unclaimed vertex in its compare bins that matches
            // it, so matches are tested against that representative and not chained through other
            // merged vertices.
            using (new FunctionTimer("MeshOptimizer.Optimize2"))
            {
                if (mesh == null) return null;
                if (!mesh.HasVertices) return mesh;  // an invisible mesh should be returned as is

                // 0.0001% of the largest bounding-box edge, floored at 0.000001; a 100-unit edge
                // gives 0.0001. There is no zero-extent early return here, and the floor keeps the
                // tolerance positive.
                float dotProductTolerance = Math.Max(mesh.BoundingBox.GetMaxEdgeSize() * 0.000001f,0.000001f);

                var projected = new Mesh();
                if (mesh.HasVertices) projected.CreateVertexList();
                if (mesh.HasNormals) projected.CreateNormalList();
                if (mesh.HasColors) projected.CreateColorList();
                if (mesh.HasFaces) projected.CreateFacesList();
                if (mesh.HasFacesStrip) projected.CreateFacesStripList();
                if (mesh.HasLines) projected.CreateLineList();
                if (mesh.HasPoints) projected.CreatePointList();
                if (mesh.HasTangents) projected.CreateTangentList();
                // As in Optimize, one-sided PRT wins over two-sided when both are present.
                if (mesh.HasPrtCoeffs)
                {
                    projected.CreatePRTCoeffList(projected.Vertices.Count);
                    projected.CreateCompressedPRTCoeffList(projected.Vertices.Count);
                }
                else if (mesh.HasTwoSidedPrtCoeffs)
                {
                    projected.CreateTwoSidedPRTCoeffList(projected.Vertices.Count);
                    projected.CreateTwoSidedCompressedPRTCoeffList(projected.Vertices.Count);
                }
                if (mesh.HasTwoSidedAOCoeffs)
                {
                    projected.CreateTwoSidedAOCoeffList(projected.Vertices.Count);
                    projected.CreateTwoSidedCompressedAOCoeffList(projected.Vertices.Count);
                    projected.TwoSidedAOData.AoCoeffBias = mesh.TwoSidedAOData.AoCoeffBias;
                    projected.TwoSidedAOData.AoCoeffScale = mesh.TwoSidedAOData.AoCoeffScale;
                }
                projected.TextureCoordinates.CopyChannelTypesOnly(mesh.TextureCoordinates);
                
                // oldVertexToNewMapping goes from source index to output index, and
                // newToOldMapping goes from output index to its representative source index.
                var oldVertexToNewMapping = new int[mesh.Vertices.Count];
                var newToOldMapping = new List<int>();

                // Marks a source vertex once it owns an output index, either as a representative
                // or as a claimed match. Later visits skip it, so no source vertex is assigned
                // twice.
                var combinedVertices = new bool[mesh.Vertices.Count];
                var pts = new List<PointLocator.Bin>();

                int totalDistChecks = 0;
                int totalTests = 0;
                // The locator is sized from the vertex count and spans the source bounding box.
                // Every vertex is inserted with its source index before any comparison starts, so
                // the compare bins see the complete set.
                var pointLocator = new PointLocator(mesh.Vertices.Count, mesh.BoundingBox.min, mesh.BoundingBox.max);
                for (int index = 0; index < mesh.Vertices.Count; index++)
                {
                    pointLocator.AddPoint(mesh.Vertices[index],index);
                }
                for (int index = 0; index < pointLocator.Bins.Count; index++)
                {
                    var vertIndices = pointLocator.Bins[index];
                    for (int vertIndex = 0; vertIndex < vertIndices.Points.Count; vertIndex++)
                    {
                        int vertexIndex = vertIndices.Points[vertIndex];
                        if (combinedVertices[vertexIndex])
                            continue;
                        // The representative is marked before the comparison loop, so it is
                        // skipped if its own bin is among the compare bins.
                        combinedVertices[vertexIndex] = true;

                        int newVertIndex = newToOldMapping.Count;
                        oldVertexToNewMapping[vertexIndex] = newVertIndex;
                        newToOldMapping.Add(vertexIndex);

                        // Asks the locator for the bins to compare against, given the current bin
                        // index and this vertex's position. pts is one list reused for every
                        // vertex.
                        pointLocator.GetCompareBins(index, mesh.Vertices[vertexIndex], pts);

                        totalTests++;
                        foreach (var bin in pts)
                        {
                            foreach (var compareVertexIndex in bin.Points)
                            {

                                if (combinedVertices[compareVertexIndex])
                                    continue;

                                totalDistChecks++;
                                // A match takes the representative's output index and is marked
                                // claimed. It never becomes a representative itself, and its own
                                // neighbours are not searched.
                                if (mesh.CheckVertexMatching(vertexIndex, compareVertexIndex, dotProductTolerance, options))
                                {
                                    oldVertexToNewMapping[compareVertexIndex] = newVertIndex;
                                    combinedVertices[compareVertexIndex] = true;

                                }
                            }
                        }
                    }
                }
                // If no vertex was tested, this float division yields NaN rather than throwing.
                Log.DebugFormat("Optimize2() tested against {0} verts on average per vertex", (float) totalDistChecks/totalTests);

                // Same copy pass as Optimize: output vertex i takes every stream from
                // newToOldMapping[i], which is the first vertex of its group in bin order.
                for (int vertexIndex = 0; vertexIndex < newToOldMapping.Count; vertexIndex++)
                {
                    int mappedvertindex = newToOldMapping[vertexIndex];

                    if (mesh.HasColors)
                        projected.AddColor(mesh.Colors[mappedvertindex]);

                    if (mesh.HasNormals)
                        projected.AddNormal(mesh.Normals[mappedvertindex]);

                    if (mesh.HasTangents)
                        projected.AddTangent(mesh.Tangents[mappedvertindex]);

                    if (mesh.HasVertices)
                        projected.AddVertex(mesh.Vertices[mappedvertindex], true);
                    
                    if (mesh.HasPrtCoeffs)
                    {
                        if (mesh.PrtData.CompressedSelfShadowCoeffs != null)
                        {
                            projected.PrtData.PrtCoeffBias = mesh.PrtData.PrtCoeffBias;
                            projected.PrtData.PrtCoeffScale = mesh.PrtData.PrtCoeffScale;
                            projected.AddCompressedPRTCoeffsAtVertex(mappedvertindex, mesh);
                        }
                        projected.AddPRTCoeffsAtVertex(mappedvertindex, mesh);
                    }
                    else if (mesh.HasTwoSidedPrtCoeffs)
                    {
                        if (mesh.TwoSidedPrtData.CompressedSelfShadowCoeffs != null)
                        {
                            projected.TwoSidedPrtData.PrtCoeffBias = mesh.TwoSidedPrtData.PrtCoeffBias;
                            projected.TwoSidedPrtData.PrtCoeffScale = mesh.TwoSidedPrtData.PrtCoeffScale;
                            projected.AddTwoSidedCompressedPRTCoeffsAtVertex(mappedvertindex, mesh);
                        }
                        // Unlike the other two variants, uncompressed two-sided PRT coefficients
                        // are appended only when the source has that list.
                        if (mesh.TwoSidedPrtData.SelfShadowCoeffs != null)
                        {
                            projected.AddTwoSidedPRTCoeffsAtVertex(mappedvertindex, mesh);
                        }
                    }

                    if (mesh.HasTwoSidedAOCoeffs)
                    {
                        projected.AddTwoSidedAOCoeffsAtVertex(mappedvertindex, mesh);
                        projected.AddTwoSidedCompressedAOCoeffsAtVertex(mappedvertindex, mesh);
                    }

                    for (int textureChannel = 0;
                         textureChannel < mesh.TextureCoordinates.NumberOfChannels;
                         textureChannel++)
                    {
                        projected.TextureCoordinates[textureChannel].
                            AddTextureCoordinate(mesh.TextureCoordinates[textureChannel].Tex2[mappedvertindex]);
                    }
                }

                if (mesh.HasFaces)
                {
                    for (int faceIndex = 0; faceIndex < mesh.Faces.Count; faceIndex++)
                    {
                        Int3 vertIndices = mesh.Faces[faceIndex];
                        vertIndices.x = oldVertexToNewMapping[vertIndices.x];
                        vertIndices.y = oldVertexToNewMapping[vertIndices.y];
                        vertIndices.z = oldVertexToNewMapping[vertIndices.z];

                        // Triangles with two or more corners merged into one output vertex are
                        // dropped, so the face count can shrink, while strips below are not
                        // filtered.
                        if ((vertIndices.x != vertIndices.y) && (vertIndices.x != vertIndices.z) && (vertIndices.y != vertIndices.z))
                        {
                            projected.AddTriangle(vertIndices);
                        }
                    }
                }

                if (mesh.HasFacesStrip)
                {
                    foreach (int index in mesh.FacesStrip)
                    {
                        projected.AddFacesStrip(oldVertexToNewMapping[index]);
                    }
                }

                if (mesh.HasLines)
                {
                    for (int faceIndex = 0; faceIndex < mesh.Lines.Count; faceIndex++)
                    {
                        Int2 vertIndices = mesh.Lines[faceIndex];
                        vertIndices.x = oldVertexToNewMapping[vertIndices.x];
                        vertIndices.y = oldVertexToNewMapping[vertIndices.y];
                        if (vertIndices.x != vertIndices.y)
                            projected.AddLine(vertIndices);
                    }
                }

                if (mesh.HasPoints)
                {
                    foreach (int index in mesh.Points)
                    {
                        projected.AddPoint(oldVertexToNewMapping[index]);
                    }
                }

                return projected;
            }
        }

        /// <summary>
        /// Optimizes for PRT (faster than the other optimizers, but only for prt with absolutely no interpolation
        /// </summary>
        public static IMesh OptimizeForPRT(IMesh mesh, float toleranceEpsilon, VertexComparisonOptions options)
        {
            // Same claim-and-sweep merge as Optimize2, but matches are tested with a tolerance of
            // 0. Two-sided AO coefficients are neither created nor copied here.
            using (new FunctionTimer("MeshOptimizer.OptimizeForPRT"))
            {
                if (mesh == null) return null;
                if (!mesh.HasVertices) return mesh;  // an invisible mesh should be returned as is

                var projected = new Mesh();
                // The source counts are passed to each Create call here, while the PRT lists below
                // still receive projected.Vertices.Count.
                if (mesh.HasVertices) projected.CreateVertexList(mesh.Vertices.Count);
                if (mesh.HasNormals) projected.CreateNormalList(mesh.Normals.Count);
                if (mesh.HasColors) projected.CreateColorList(mesh.Colors.Count);
                if (mesh.HasFaces) projected.CreateFacesList(mesh.Faces.Count);
                if (mesh.HasFacesStrip) projected.CreateFacesStripList(mesh.FacesStrip.Count);
                if (mesh.HasLines) projected.CreateLineList(mesh.Lines.Count);
                if (mesh.HasPoints) projected.CreatePointList(mesh.Points.Count);
                if (mesh.HasTangents) projected.CreateTangentList(mesh.Tangents.Count);
                if (mesh.HasPrtCoeffs)
                {
                    projected.CreatePRTCoeffList(projected.Vertices.Count);
                    projected.CreateCompressedPRTCoeffList(projected.Vertices.Count);
                }
                else if (mesh.HasTwoSidedPrtCoeffs)
                {
                    projected.CreateTwoSidedPRTCoeffList(projected.Vertices.Count);
                    projected.CreateTwoSidedCompressedPRTCoeffList(projected.Vertices.Count);
                }
                projected.TextureCoordinates.CopyChannelTypesOnly(mesh.TextureCoordinates);

                var newVerts = new int[mesh.Vertices.Count];
                var newVertsList = new List<int>();
                var combinedVertices = new bool[mesh.Vertices.Count];
                var pts = new List<PointLocator.Bin>();

                int totalDistChecks = 0;
                int totalTests = 0;
                var pointLocator = new PointLocator(mesh.Vertices.Count, mesh.BoundingBox.min, mesh.BoundingBox.max);
                for (int index = 0; index < mesh.Vertices.Count; index++)
                {
                    pointLocator.AddPoint(mesh.Vertices[index],index);
                }
                for (int index = 0; index < pointLocator.Bins.Count; index++)
                {
                    PointLocator.Bin vertIndices = pointLocator.Bins[index];
                    for (int vertIndex = 0; vertIndex < vertIndices.Points.Count; vertIndex++)
                    {
                        int vertexIndex = vertIndices.Points[vertIndex];
                        if (combinedVertices[vertexIndex])
                            continue;
                        // newVerts and newVertsList play the roles of oldVertexToNewMapping and
                        // newToOldMapping in Optimize2.
                        combinedVertices[vertexIndex] = true;
                        int newVertIndex = newVertsList.Count;
                        newVerts[vertexIndex] = newVertIndex;
                        newVertsList.Add(vertexIndex);
                        pointLocator.GetCompareBins(index, mesh.Vertices[vertexIndex], pts);

                        totalTests++;

                        foreach (var bin in pts)
                        {
                            foreach (var compareVertexIndex in bin.Points)
                            {

                                if (combinedVertices[compareVertexIndex])
                                    continue;

                                totalDistChecks++;
                                // A tolerance of 0 is passed, so how exact the match is depends on
                                // CheckVertexMatching and options alone.
                                if (mesh.CheckVertexMatching(vertexIndex, compareVertexIndex,0f,options))
                                {
                                    newVerts[compareVertexIndex] = newVertIndex;
                                    combinedVertices[compareVertexIndex] = true;

                                }
                            }
                        }
                    }

                }
                Log.DebugFormat("OptimizeForPRT() tested against {0} verts on average per vertex", (float) totalDistChecks/totalTests);

                for (int vertexIndex = 0; vertexIndex < newVertsList.Count; vertexIndex++)
                {
                    int mappedvertindex = newVertsList[vertexIndex];

                    if (mesh.HasColors)
                        projected.AddColor(mesh.Colors[mappedvertindex]);

                    if (mesh.HasNormals)
                        projected.AddNormal(mesh.Normals[mappedvertindex]);

                    if (mesh.HasTangents)
                        projected.AddTangent(mesh.Tangents[mappedvertindex]);

                    if (mesh.HasVertices)
                        projected.AddVertex(mesh.Vertices[mappedvertindex], true);

                    if (mesh.HasPrtCoeffs)
                    {
                        if (mesh.PrtData.CompressedSelfShadowCoeffs != null)
                        {
                            projected.PrtData.PrtCoeffBias = mesh.PrtData.PrtCoeffBias;
                            projected.PrtData.PrtCoeffScale = mesh.PrtData.PrtCoeffScale;
                            projected.AddCompressedPRTCoeffsAtVertex(mappedvertindex, mesh);
                        }
                        projected.AddPRTCoeffsAtVertex(mappedvertindex, mesh);
                    }
                    else if (mesh.HasTwoSidedPrtCoeffs)
                    {
                        if (mesh.TwoSidedPrtData.CompressedSelfShadowCoeffs != null)
                        {
                            projected.TwoSidedPrtData.PrtCoeffBias = mesh.TwoSidedPrtData.PrtCoeffBias;
                            projected.TwoSidedPrtData.PrtCoeffScale = mesh.TwoSidedPrtData.PrtCoeffScale;
                            projected.AddTwoSidedCompressedPRTCoeffsAtVertex(mappedvertindex, mesh);
                        }
                        projected.AddTwoSidedPRTCoeffsAtVertex(mappedvertindex, mesh);
                    }

                    for (int textureChannel = 0;
                         textureChannel < mesh.TextureCoordinates.NumberOfChannels;
                         textureChannel++)
                    {
                        projected.TextureCoordinates[textureChannel].
                            AddTextureCoordinate(mesh.TextureCoordinates[textureChannel].Tex2[mappedvertindex]);
                    }
                }

                if (mesh.HasFaces)
                {
                    for (int faceIndex = 0; faceIndex < mesh.Faces.Count; faceIndex++)
                    {
                        Int3 vertIndices = mesh.Faces[faceIndex];
                        vertIndices.x = newVerts[vertIndices.x];
                        vertIndices.y = newVerts[vertIndices.y];
                        vertIndices.z = newVerts[vertIndices.z];

                        // Triangles that collapse after remapping are dropped, as in Optimize2.
                        if ((vertIndices.x != vertIndices.y) && (vertIndices.x != vertIndices.z) && (vertIndices.y != vertIndices.z))
                        {
                            projected.AddTriangle(vertIndices);
                        }
                    }
                }

                if (mesh.HasFacesStrip)
                {
                    foreach (int index in mesh.FacesStrip)
                    {
                        projected.AddFacesStrip(newVerts[index]);
                    }
                }

                if (mesh.HasLines)
                {
                    for (int faceIndex = 0; faceIndex < mesh.Lines.Count; faceIndex++)
                    {
                        Int2 vertIndices = mesh.Lines[faceIndex];
                        vertIndices.x = newVerts[vertIndices.x];
                        vertIndices.y = newVerts[vertIndices.y];
                        if (vertIndices.x != vertIndices.y)
                            projected.AddLine(vertIndices);
                    }
                }

                if (mesh.HasPoints)
                {
                    foreach (int index in mesh.Points)
                    {
                        projected.AddPoint(newVerts[index]);
                    }
                }

                return projected;
            }
        }

    }
}
