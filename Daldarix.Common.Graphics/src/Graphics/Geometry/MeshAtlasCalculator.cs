/*
 * Builds a texture atlas for a triangle mesh. Faces are flattened into 2D charts, each grown
 * outward from a random seed face across shared edges; each new triangle is placed so its 3D shape
 * is kept, and it is rejected if it would overlap the chart's existing triangles. Charting is
 * repeated with different random seeds, and the run with the fewest charts is kept. The charts are
 * then packed in rows and columns by bounding box and scaled into unit space. Finally they are
 * written into a new mesh where each chart gets its own copies of its vertices, each with one
 * atlas coordinate. MeshChart holds the per-chart state that every stage shares: the face map, the
 * chart vertices with their UVs, and the running bounds and area.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Progress;

namespace Daldarix.Common.Graphics.Geometry
{
    public static class MeshAtlasCalculator
    {
        /// <summary>
        /// Returns the input mesh untouched when it has no vertices or no faces; otherwise it
        /// returns a newly built mesh. Degenerate triangles are removed before charting because the
        /// charting code builds a frame from each face's normal, which a zero-area face does not
        /// have.
        /// </summary>
        public static IMesh GenerateAtlasMeshFor(IMesh mesh, ProgressTask progress)
        {
            if (!mesh.HasVertices || mesh.Vertices.Count == 0 ||
                !mesh.HasFaces || mesh.Faces.Count == 0)
            {
                return mesh;
            }
            mesh.ClearAtlas();

            if (mesh.Vertices.Count > 18000)
            {
                List<int> duplicateToUnOptimized;
                // Only meshes with more than 18000 vertices go through MeshOptimizer, and from
                // here on mesh refers to its result.
                mesh = MeshOptimizer.Optimize(mesh, VertexComparisonOptions.Default, out duplicateToUnOptimized);
            }
            MeshOperator.ClearDegenerateTriangles(mesh);

            List<MeshChart> uvCharts = BuildMeshChartsMultiply(mesh, progress);
            PackCharts(uvCharts);

            return RebuildChartedMesh(mesh, uvCharts, progress);
        }

        /// <summary>
        /// Runs BuildMeshCharts up to 100 times, each drawing seed faces from the same Random, and
        /// keeps the result with the fewest charts. A single-chart result is returned at once
        /// because nothing can beat it. Ties do not replace the current best.
        /// </summary>
        private static List<MeshChart> BuildMeshChartsMultiply(IMesh mesh, ProgressTask progress)
        {
            DateTime start = DateTime.Now;

            Random seedsRandom = new Random();

            List<MeshChart> bestResult = null;
            int minCount = 10000000;
            int alreadyAcheived = 0;

            for (int i = 0; i < 100; ++i)
            {
                var charts = BuildMeshCharts(mesh, seedsRandom, progress);
                if (charts.Count == 1)
                {
                    return charts;
                }

                if (charts.Count < minCount)
                {
                    minCount = charts.Count;
                    bestResult = charts;
                    alreadyAcheived = 0;
                }
                
                // alreadyAcheived counts attempts since the last improvement. An improvement
                // resets it to 0 and this line makes it 1, so the loop stops after ten further
                // attempts that give no strictly smaller count.
                alreadyAcheived += 1;

                // The time limit is checked only after an attempt has finished, so one slow
                // attempt can run past the 15 seconds.
                if ((DateTime.Now - start).TotalMilliseconds > 15 * 1000  || // 15 seconds ought to be enough for anybody
                    alreadyAcheived > 10)
                {
                    break;
                }
            }

            return bestResult;
        }

        /// <summary>
        /// Adjacency is rebuilt on every attempt. Each pass seeds a chart with a random face not
        /// yet charted. BuildMeshChart always removes at least that seed from remainingFaces, so
        /// the loop ends. Faces a chart rejects stay in the list and can seed or join a later
        /// chart, because faceIsCharted is shared by all charts of one attempt.
        /// </summary>
        private static List<MeshChart> BuildMeshCharts(IMesh mesh, Random r, ProgressTask progress)
        {
            ConnectivityMesh.VertexFaceAdjacency vfa = ConnectivityMesh.GenerateVertexFaceAdjacency(mesh);
            ConnectivityMesh.FaceFaceAdjacency ffa = ConnectivityMesh.GenerateFaceFaceAdjacency(mesh, vfa);

            bool[] faceIsCharted = new bool[mesh.Faces.Count];
            List<int> remainingFaces = new List<int>();
            for (int f = 0; f < mesh.Faces.Count; ++f)
            {
                remainingFaces.Add(f);
            }

            var charts = new List<MeshChart>();

            while (remainingFaces.Count > 0)
            {
                int startFaceInd = remainingFaces[r.Next(0, remainingFaces.Count)];
                MeshChart chart = BuildMeshChart(mesh, ffa, startFaceInd, faceIsCharted, remainingFaces, progress);
                charts.Add(chart);
            }
            return charts;
        }

        /// <summary>
        /// Grows one chart breadth-first from startFace. Each queue entry names a neighbouring face
        /// plus the two chart vertices of the edge it shares with a placed triangle. The face is
        /// placed either by adding one new UV for its third vertex or, when that vertex already has
        /// copies in the chart, by reusing a well-shaped copy first. Faces whose placement would
        /// overlap in 2D stay uncharted. Each chart has its own BSP2D, so overlap is only tested
        /// within the chart.
        /// </summary>
        private static MeshChart BuildMeshChart(IMesh mesh, ConnectivityMesh.FaceFaceAdjacency ffa, int startFace,
            bool[] faceIsCharted, List<int> remainingFaces, ProgressTask progress)
        {
            var triangleSpace = new BSP2D<Triangle2D>();
            var chart = new MeshChart();
            Int3 initialFaceChartInfo = AddUnconnectedTriangleToChart(mesh, startFace, chart, triangleSpace);

            Queue<QueuedFaceToProcess> queue = new Queue<QueuedFaceToProcess>();
            Int3 faceAdjacents = ffa.FaceAdjacency[startFace].Faces;
            faceIsCharted[startFace] = true;
            remainingFaces.Remove(startFace);
            // Neighbour slot x is paired with chart vertices (y, x), slot y with (z, y) and slot z
            // with (x, z). Each pair is the edge's two vertices in the order opposite to the
            // seed's winding.
            if (faceAdjacents.x != -1 && !faceIsCharted[faceAdjacents.x])
            {
                queue.Enqueue(new QueuedFaceToProcess
                {
                    SourceFace = faceAdjacents.x,
                    TargetFaceVert1 = initialFaceChartInfo.y,
                    TargetFaceVert2 = initialFaceChartInfo.x
                });
            }
            if (faceAdjacents.y != -1 && !faceIsCharted[faceAdjacents.y])
            {
                queue.Enqueue(new QueuedFaceToProcess
                {
                    SourceFace = faceAdjacents.y,
                    TargetFaceVert1 = initialFaceChartInfo.z,
                    TargetFaceVert2 = initialFaceChartInfo.y
                });
            }
            if (faceAdjacents.z != -1 && !faceIsCharted[faceAdjacents.z])
            {
                queue.Enqueue(new QueuedFaceToProcess
                {
                    SourceFace = faceAdjacents.z,
                    TargetFaceVert1 = initialFaceChartInfo.x,
                    TargetFaceVert2 = initialFaceChartInfo.z
                });
            }

            // BFS
            while (queue.Count > 0)
            {
                QueuedFaceToProcess faceToProcess = queue.Dequeue();

                // A face can be queued by several neighbours, so entries for faces that were
                // charted in the meantime are skipped.
                if (!faceIsCharted[faceToProcess.SourceFace])
                {
                    // Afterwards z is the vertex opposite the shared edge. The call may also swap
                    // faceToProcess's two target vertices, so that TargetFaceVert1 is a copy of x
                    // and TargetFaceVert2 a copy of y.
                    Int3 rotatedFaceOperating = GetRotatedOperatingFace(mesh, chart, faceToProcess);
                    if (!chart.VertexMapping.ContainsKey(rotatedFaceOperating.z))
                    {
                        // then we will simply expand the chart to include the vertex
                        if (ExpandChartToInclude(mesh, ffa, chart, rotatedFaceOperating.z, rotatedFaceOperating.x,
                            rotatedFaceOperating.y, faceToProcess.TargetFaceVert1, faceToProcess.TargetFaceVert2,
                            triangleSpace, out Int3 newFace))
                        {
                            chart.AddFace(faceToProcess.SourceFace, newFace);
                            faceIsCharted[faceToProcess.SourceFace] = true;
                            remainingFaces.Remove(faceToProcess.SourceFace);
                            
                            // Only the face's other two edges, z–x and y–z, are queued, because
                            // the edge it came in by is already in the chart. newFace.x and
                            // newFace.y correspond to the rotated x and y, so the pairs (z, x) and
                            // (y, z) match those edges.
                            int tgtV1FaceInd = ffa.VFA.FindCommonFace(rotatedFaceOperating.z, rotatedFaceOperating.x, faceToProcess.SourceFace);
                            if (tgtV1FaceInd != -1 && !faceIsCharted[tgtV1FaceInd])
                            {
                                queue.Enqueue(new QueuedFaceToProcess
                                {
                                    SourceFace = tgtV1FaceInd,
                                    TargetFaceVert1 = newFace.z,
                                    TargetFaceVert2 = newFace.x
                                });
                            }
                            int tgtV2FaceInd = ffa.VFA.FindCommonFace(rotatedFaceOperating.y, rotatedFaceOperating.z, faceToProcess.SourceFace);
                            if (tgtV2FaceInd != -1 && !faceIsCharted[tgtV2FaceInd])
                            {
                                queue.Enqueue(new QueuedFaceToProcess
                                {
                                    SourceFace = tgtV2FaceInd,
                                    TargetFaceVert1 = newFace.y,
                                    TargetFaceVert2 = newFace.z
                                });
                            }
                        }
                    }
                    else
                    {
                        // there's potential available space to connect another one extract triangle between the two existing verts of the face.
                        int newVertInd = ScanForBestThirdVertex(mesh, chart, rotatedFaceOperating,
                            faceToProcess.TargetFaceVert1, faceToProcess.TargetFaceVert2);
                        // -1 means no existing copy of the third vertex gave an acceptable
                        // triangle on the correct side of the edge.
                        if (newVertInd != -1)
                        {
                            Int3 newFace = new Int3(faceToProcess.TargetFaceVert1, faceToProcess.TargetFaceVert2, newVertInd);
                            // Reusing a vertex adds no UV, so only the overlap test decides. If it
                            // fails, nothing else is tried here and the face stays uncharted.
                            if (TestAndInsertNewFaceIntersection(chart, triangleSpace, newFace))
                            { // yes - there's a big partially skewed triangle that nonetheless fits into the chart in question.
                                chart.AddFace(faceToProcess.SourceFace, newFace);
                                faceIsCharted[faceToProcess.SourceFace] = true;
                                remainingFaces.Remove(faceToProcess.SourceFace);
                                
                                int tgtV1FaceInd = ffa.VFA.FindCommonFace(rotatedFaceOperating.z, rotatedFaceOperating.x, faceToProcess.SourceFace);
                                if (tgtV1FaceInd != -1 && !faceIsCharted[tgtV1FaceInd])
                                {
                                    queue.Enqueue(new QueuedFaceToProcess
                                    {
                                        SourceFace = tgtV1FaceInd,
                                        TargetFaceVert1 = newFace.z,
                                        TargetFaceVert2 = newFace.x
                                    });
                                }
                                int tgtV2FaceInd = ffa.VFA.FindCommonFace(rotatedFaceOperating.y, rotatedFaceOperating.z, faceToProcess.SourceFace);
                                if (tgtV2FaceInd != -1 && !faceIsCharted[tgtV2FaceInd])
                                {
                                    queue.Enqueue(new QueuedFaceToProcess
                                    {
                                        SourceFace = tgtV2FaceInd,
                                        TargetFaceVert1 = newFace.y,
                                        TargetFaceVert2 = newFace.z
                                    });
                                }
                            }
                        }
                        else
                        {
                            // it doesn't appear you can intersect an already present vertex, without causing a projected 2d space intersection
                            // so, we will need to search in order to find a way to extend space that is good enough.
                            if (ExpandChartToInclude(mesh, ffa, chart, rotatedFaceOperating.z, rotatedFaceOperating.x,
                                rotatedFaceOperating.y, faceToProcess.TargetFaceVert1, faceToProcess.TargetFaceVert2,
                                triangleSpace, out Int3 newFace))
                            {
                                chart.AddFace(faceToProcess.SourceFace, newFace);
                                faceIsCharted[faceToProcess.SourceFace] = true;
                                remainingFaces.Remove(faceToProcess.SourceFace);

                                int tgtV1FaceInd = ffa.VFA.FindCommonFace(rotatedFaceOperating.z, rotatedFaceOperating.x, faceToProcess.SourceFace);
                                if (tgtV1FaceInd != -1 && !faceIsCharted[tgtV1FaceInd])
                                {
                                    queue.Enqueue(new QueuedFaceToProcess
                                    {
                                        SourceFace = tgtV1FaceInd,
                                        TargetFaceVert1 = newFace.z,
                                        TargetFaceVert2 = newFace.x
                                    });
                                }
                                int tgtV2FaceInd = ffa.VFA.FindCommonFace(rotatedFaceOperating.y, rotatedFaceOperating.z, faceToProcess.SourceFace);
                                if (tgtV2FaceInd != -1 && !faceIsCharted[tgtV2FaceInd])
                                {
                                    queue.Enqueue(new QueuedFaceToProcess
                                    {
                                        SourceFace = tgtV2FaceInd,
                                        TargetFaceVert1 = newFace.y,
                                        TargetFaceVert2 = newFace.z
                                    });
                                }

                            }
                        }
                    }
                }
            }
            return chart;
        }

        /// <summary>
        /// A queue entry. It is a class so that GetRotatedOperatingFace can reorder the two target
        /// vertices in place and the caller sees the change.
        /// </summary>
        private class QueuedFaceToProcess
        {
            public int SourceFace;
            public int TargetFaceVert1;
            public int TargetFaceVert2;
        }

        /// <summary>
        /// Builds the 2D triangle from newFace's chart UVs and shrinks it by 0.01. Neighbouring
        /// triangles share edges exactly, so the shrunken copy is both tested and stored. It is
        /// inserted and true is returned only when it overlaps nothing in the chart.
        /// </summary>
        private static bool TestAndInsertNewFaceIntersection(MeshChart chart, BSP2D<Triangle2D> triangleSpace, Int3 newFace)
        {
            Triangle2D newFaceTriangle = new Triangle2D(chart.UVByNewVertex[newFace.x].UV, chart.UVByNewVertex[newFace.y].UV, chart.UVByNewVertex[newFace.z].UV);
            newFaceTriangle.ShrinkBy(0.01f);
            if (!triangleSpace.IntersectAny(newFaceTriangle))
            {
                triangleSpace.Insert(newFaceTriangle);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the face's source vertices rotated, keeping their winding, so that the vertex to
        /// place comes last. In the simple case, the first vertex without any chart copy goes last.
        /// </summary>
        private static Int3 GetRotatedOperatingFace(IMesh mesh, MeshChart chart, QueuedFaceToProcess newFace)
        {
            Int3 sourceFace = mesh.Faces[newFace.SourceFace];
            // Simple Case - Exactly one of the vertices of the face is not in the chart already.
            bool v1not = !chart.VertexMapping.ContainsKey(sourceFace.x);
            bool v2not = !chart.VertexMapping.ContainsKey(sourceFace.y);
            bool v3not = !chart.VertexMapping.ContainsKey(sourceFace.z);
            if (v1not)
            {
                return new Int3(sourceFace.y, sourceFace.z,sourceFace.x);
            }
            else if (v2not)
            {
                return new Int3(sourceFace.z, sourceFace.x, sourceFace.y);
            }
            else if (v3not)
            {
                return sourceFace;
            }

            // More complex case - The two adjacent verts are already in the mesh chart,
            // we need to figure out which two match with which other one
            bool v1Match = chart.VertexMapping[sourceFace.x].Contains(newFace.TargetFaceVert1) || chart.VertexMapping[sourceFace.x].Contains(newFace.TargetFaceVert2);
            bool v2Match = chart.VertexMapping[sourceFace.y].Contains(newFace.TargetFaceVert1) || chart.VertexMapping[sourceFace.y].Contains(newFace.TargetFaceVert2);
            bool v3Match = chart.VertexMapping[sourceFace.z].Contains(newFace.TargetFaceVert1) || chart.VertexMapping[sourceFace.z].Contains(newFace.TargetFaceVert2);
            if (!v1Match && v2Match && v3Match)
            {
                if (!chart.VertexMapping[sourceFace.y].Contains(newFace.TargetFaceVert1))
                {
                    // rotate test verts to match expectations of rotatedFaceOperating
                    int swap = newFace.TargetFaceVert1;
                    newFace.TargetFaceVert1 = newFace.TargetFaceVert2;
                    newFace.TargetFaceVert2 = swap;
                }
                return new Int3(sourceFace.y, sourceFace.z, sourceFace.x);
            }
            else if (!v2Match && v1Match && v3Match)
            {
                if (!chart.VertexMapping[sourceFace.z].Contains(newFace.TargetFaceVert1))
                {
                    // rotate test verts to match expectations of rotatedFaceOperating
                    int swap = newFace.TargetFaceVert1;
                    newFace.TargetFaceVert1 = newFace.TargetFaceVert2;
                    newFace.TargetFaceVert2 = swap;
                }
                return new Int3(sourceFace.z, sourceFace.x, sourceFace.y);
            }
            else if (!v3Match && v1Match && v2Match)
            {
                if (!chart.VertexMapping[sourceFace.x].Contains(newFace.TargetFaceVert1))
                {
                    // rotate test verts to match expectations of rotatedFaceOperating
                    int swap = newFace.TargetFaceVert1;
                    newFace.TargetFaceVert1 = newFace.TargetFaceVert2;
                    newFace.TargetFaceVert2 = swap;
                }
                return new Int3(sourceFace.x, sourceFace.y, sourceFace.z);
            }

            // Reached when the match flags do not single out exactly one vertex, for example when
            // all three match or only one does.
            throw new ApplicationException("Algorithm error when rotating face for progression alignment.");
              
        }

        /// <summary>
        /// Chooses, among the existing chart copies of the rotated z, the one whose triangle with
        /// the edge TargetFaceVert1→TargetFaceVert2 best keeps the 3D face's shape. Returns that
        /// copy's chart index, or -1 if none qualifies.
        /// </summary>
        private static int ScanForBestThirdVertex(IMesh mesh, MeshChart chart, Int3 rotatedSourceFace, int targetFaceVert1, int targetFaceVert2)
        {
            // Search solutions for a good third triangle vertex that will fit well on the 
            // existing chart's vertex space to form a triangle.

            int returnValue = -1;
            // Shape is compared as height over edge length, in 2D and in 3D. aspectMatch is the
            // larger of their ratio and its inverse, so 1 is a perfect match, and only candidates
            // below 3 are accepted.
            float bestAspect = 3; // we want to get this as close to one as possible from the positive side.
            foreach (int testVert in chart.VertexMapping[rotatedSourceFace.z])
            {
                Float2 engageOffset = chart.UVByNewVertex[targetFaceVert1].UV;
                Float2 chartTi = chart.UVByNewVertex[targetFaceVert2].UV;
                Float2 testVertPos = chart.UVByNewVertex[testVert].UV;
                Float2 chartOffsetTi = (chartTi - engageOffset);
                Float2 chartOffsetTiPerp = chartOffsetTi.Rotate90();
                if (chartOffsetTi.Magnitude() < 0.0000001f)
                {
                    continue;
                }
                
                // Only candidates on the Rotate90 side of the edge are kept. That is the same side
                // ExpandChartToInclude puts new vertices on.
                bool perpSign = Float2.Dot(chartOffsetTiPerp.Normalize(), testVertPos - engageOffset) > 0;
                if (!perpSign)
                {
                    continue;
                }

                float perpHgt = Math.Abs(Float2.Dot(chartOffsetTiPerp.Normalize(), testVertPos - engageOffset));
                float chartOffsetTiLen = chartOffsetTi.Magnitude();
                // For example, an edge of length 2 and a candidate 1 unit away from it give 0.5.
                float candidateHgt = perpHgt / chartOffsetTiLen;

                // now scan for the triangle that can stand as long as possible...
                Float3 rotatedVert1 = mesh.Vertices[rotatedSourceFace.x];
                Float3 rotatedVert2 = mesh.Vertices[rotatedSourceFace.y];
                Float3 rotatedVert3 = mesh.Vertices[rotatedSourceFace.z];

                Float3 rotatedVert12Vect = rotatedVert2 - rotatedVert1;
                Float3 rotatedVert13Vect = rotatedVert3 - rotatedVert1;
                if (Float3.Cross(rotatedVert12Vect, rotatedVert13Vect).Magnitude() < 0.0000001f)
                {
                    continue;
                }

                Float3 rotatedVertNorm = Float3.Cross(rotatedVert12Vect, rotatedVert13Vect).Normalize();
                Float3 originalOriginalVectNorm = rotatedVert12Vect;
                // The 3D face's height over edge x–y divided by that edge's length. With a 3D
                // value of 0.5, a 2D value of 0.25 gives widthDivHgt 2 and aspectMatch 2, a 2D
                // value of 1.0 also gives 2, and a 2D value of 2.0 gives 4, which is rejected.
                float original3dWidth = Math.Abs(Float3.Dot(Float3.Cross(rotatedVertNorm, originalOriginalVectNorm).Normalize(), (rotatedVert13Vect)) /
                    originalOriginalVectNorm.Magnitude());
                float widthDivHgt = original3dWidth / candidateHgt;
                float aspectMatch = widthDivHgt < 1 ? candidateHgt / original3dWidth : widthDivHgt;

                if (aspectMatch > 0 && aspectMatch < bestAspect)
                {
                    bestAspect = aspectMatch;
                    returnValue = testVert;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Places source vertex newVertInd as a new chart vertex opposite the chart edge
        /// newV1Ind–newV2Ind. v3 is expressed in the 3D face's in-plane frame (along v1→v2, then
        /// perpendicular toward v3). Those coordinates are laid off from chartV1 along the chart
        /// edge and its Rotate90. Distances from v1 are kept as in 3D and are not scaled to the
        /// chart edge's length.
        /// </summary>
        private static bool ExpandChartToInclude(IMesh mesh, ConnectivityMesh.FaceFaceAdjacency ffa, MeshChart chart, int newVertInd, int v1Ind, int v2Ind,
            int newV1Ind, int newV2Ind, BSP2D<Triangle2D> triangleSpace, out Int3 newFace)
        {
            // The queue order of the two chart vertices may be reversed relative to v1 and v2, so
            // they are swapped to make newV1Ind a copy of v1Ind.
            if (chart.UVByNewVertex[newV1Ind].SourceVert == v2Ind) // rotating triangle faces rotates expectations on order...
            {
                int swap = newV1Ind;
                newV1Ind = newV2Ind;
                newV2Ind = swap;
            }
            Float3 v1 = mesh.Vertices[v1Ind];
            Float3 v2 = mesh.Vertices[v2Ind];
            Float3 v3 = mesh.Vertices[newVertInd];

            Float3 originalFaceNorm = Float3.Cross(Float3.FromTo(v1, v2), Float3.FromTo(v1, v3)).Normalize();
            Float3 originalFacePriVect = Float3.FromTo(v1, v2).Normalize();
            Float3 originalFaceSecVect = Float3.Cross(originalFaceNorm, originalFacePriVect);

            Float3 deltaVect = Float3.FromTo(v1, v3);
            // For any non-degenerate face ofsVect.y is positive, so the new UV falls on the
            // Rotate90 side of the chart edge.
            Float2 ofsVect = new Float2(Float3.Dot(deltaVect, originalFacePriVect), Float3.Dot(deltaVect, originalFaceSecVect));


            Float2 chartV1 = chart.UVByNewVertex[newV1Ind].UV;
            Float2 chartV2 = chart.UVByNewVertex[newV2Ind].UV;
            Float2 tgtVectNorm = (chartV2 - chartV1).Normalize();
            Float2 tgtVectPerpNorm = tgtVectNorm.Rotate90();

            Float2 newUV = chartV1 + tgtVectNorm * ofsVect.x + tgtVectPerpNorm * ofsVect.y;
            Triangle2D newTestTriangle = new Triangle2D(chartV1, chartV2, newUV);
            newTestTriangle.ShrinkBy(0.01f);

            if (triangleSpace.IntersectAny(newTestTriangle))
            {
                newFace = new Int3();
                return false;
            }
            else
            {
                // The UV is added only on success, so a rejected face leaves no chart vertex
                // behind.
                newFace = new Int3(newV1Ind, newV2Ind, chart.AddUV(newVertInd, newUV));
                triangleSpace.Insert(newTestTriangle);
                return true;
            }
        }

        /// <summary>
        /// Seeds a chart by laying the face flat. The first vertex goes at the origin, the second
        /// on the positive x axis at the 3D edge length, and the third at its in-plane coordinates,
        /// which have a positive y. Returns the chart vertex indices in the face's own order.
        /// Unlike later triangles, this one goes into the BSP without shrinking.
        /// </summary>
        private static Int3 AddUnconnectedTriangleToChart(IMesh mesh, int faceInd, MeshChart chart, BSP2D<Triangle2D> triangleSpace)
        {
            Int3 faceSource = mesh.Faces[faceInd];
            Float3 v1 = mesh.Vertices[faceSource.x];
            Float3 v2 = mesh.Vertices[faceSource.y];
            Float3 v3 = mesh.Vertices[faceSource.z];
            Float2 c1 = Float2.Origin;
            Float2 c2 = new Float2(Float3.Distance(v1, v2), 0);
            Float3 originalFaceNorm = Float3.Cross(Float3.FromTo(v1, v2), Float3.FromTo(v1, v3)).Normalize();
            Int3 toFace = new Int3();
            toFace.x = chart.AddUV(faceSource.x, c1);
            toFace.y = chart.AddUV(faceSource.y, c2);
            // straighten out v3...
            Float3 originalFacePriVect = Float3.FromTo(v1, v2).Normalize();
            Float3 originalFaceSecVect = Float3.Cross(originalFaceNorm, originalFacePriVect);
            Float3 deltaVect = Float3.FromTo(v1, v3);
            Float2 ofsVect = new Float2(Float3.Dot(deltaVect, originalFacePriVect), Float3.Dot(deltaVect, originalFaceSecVect));

            toFace.z = chart.AddUV(faceSource.z, ofsVect);
            chart.AddFace(faceInd, toFace);
            Triangle2D tri2d = new Triangle2D(c1, c2, ofsVect);
            triangleSpace.Insert(tri2d);
            return toFace;
        }

        /// <summary>
        /// Chooses the packing width from the total UV area and the narrowest chart, packs the
        /// charts, then rescales every chart into unit space.
        /// </summary>
        private static void PackCharts(List<MeshChart> charts)
        {
            if (charts == null || charts.Count == 0)
            {
                return;
            }

            const float FRACTIONAL_PADDING = 0.03f;
            // padding of 0.03 fractionally expands each shell
            // on the output map, so there's a little space betweeen
            // chart triangles.

            float surfaceArea = charts.Sum(c => c.UVArea);
            float longestDistance = charts.Min(c => c.Size.x) * (1 + FRACTIONAL_PADDING) * (1 + FRACTIONAL_PADDING);
            // Example: a total UV area of 100 gives 1.5·√100 = 15, and a narrowest width of 4
            // gives 4·1.03² ≈ 4.24. The width is therefore 15 and the buffer 15·0.03 = 0.45.
            float resolutionX = (float)Math.Max((float)Math.Sqrt(surfaceArea) * 1.5f, longestDistance);
            float packingSpace = resolutionX * FRACTIONAL_PADDING;
            DoPackCharts(charts, resolutionX, packingSpace, out float resultWidth, out float resultHeight);
            DoCompressChartsToUnitSpace(charts, resultWidth, resultHeight);
        }

        /// <summary>
        /// Shelf packing. The charts are sorted by descending key, and each row is opened by the
        /// first remaining chart, whose height plus the buffer becomes the row height. The opening
        /// chart is placed even if it is wider than widthAllowed. The reported width is the
        /// furthest row end, and the height is the sum of the row heights.
        /// </summary>
        private static void DoPackCharts(List<MeshChart> charts, float widthAllowed, float packingBufferSpace,
            out float outResultWidth, out float outResultHeight)
        {
            var unPacked = new List<MeshChart>(charts);
            Random r = new Random();
            foreach (var chart in unPacked)
            {
                // The key is the bounding-box area × 10000 plus 0 to 99. The random part only
                // reorders charts whose box areas differ by less than about 0.01.
                chart.RandomStore = r.Next(0, 100) + (int)(10000 * chart.Size.x * chart.Size.y); // semi-randomization to break up repetitive packing.
            }
            unPacked.Sort((a, b) => b.RandomStore - a.RandomStore);

            Float2 packingSpace = new Float2(packingBufferSpace * 0.5f, packingBufferSpace * 0.5f);

            // pack chart by chart from the next available slot
            Float2 current = Float2.Origin;
            outResultWidth = 0;
            while (unPacked.Count > 0)
            {
                MeshChart biggestRemaining = unPacked.First();
                float currentRowHeight = biggestRemaining.Size.y + packingSpace.y * 2;
                // Center − Size/2 is the box minimum, so this offset moves the chart's lower
                // corner to current plus half the buffer. Neighbours in a row, and consecutive
                // rows, are therefore a full buffer apart.
                biggestRemaining.SetPacking(current - biggestRemaining.Center + biggestRemaining.Size * 0.5f + packingSpace, new Float2(1, 1));
                current.x += biggestRemaining.Size.x + packingSpace.x * 2;
                unPacked.Remove(biggestRemaining);
                current = PackRow(unPacked, packingSpace, current, currentRowHeight, widthAllowed);

                outResultWidth = Math.Max(current.x, outResultWidth);
                current.x = 0;
                current.y += currentRowHeight;
            }
            outResultHeight = current.y;
        }

        /// <summary>
        /// Walks the remaining charts in sorted order and places each one that fits both the row
        /// height and the width left. Beneath each placed chart, PackColumn stacks smaller charts
        /// into the leftover height. Returns the x position after the last chart placed.
        /// </summary>
        private static Float2 PackRow(List<MeshChart> unPacked, Float2 packingSpace, Float2 current, float rowHgt, float widthAllowed)
        {
            // while searching, see if we can pack packable triangles into the open column space...
            int i = 0;
            while (i < unPacked.Count)
            {
                var chart = unPacked[i];
                // find the first piece that can fit into the gap, if any
                if (chart.Size.y + packingSpace.y * 2f > rowHgt)
                {
                    ++i;
                    continue;
                }

                if (current.x + chart.Size.x + packingSpace.x * 2 > widthAllowed)
                {
                    ++i;
                    continue;
                }

                // After RemoveAt, slot i holds the next chart, so i is not advanced. The column
                // search starts at i+1 and leaves that chart to this loop.
                unPacked.RemoveAt(i);
                chart.SetPacking(current - chart.Center + chart.Size * 0.5f + packingSpace, new Float2(1, 1));
                // The column starts half a pad below the chart's bottom edge. The next chart is
                // then placed a further pad down, so the gap between them is half a pad.
                PackColumn(unPacked, packingSpace, current + new Float2(0, chart.Size.y + packingSpace.y * 0.5f),
                    rowHgt - chart.Size.y - packingSpace.y, chart.Size.x, i + 1);
                current.x += chart.Size.x + packingSpace.x * 2;
            }
            return current;
        }

        /// <summary>
        /// Stacks charts downward from current into a column colWidth wide and rowHgt tall. Each
        /// placed chart uses its height plus one pad of the budget. Charts that don't fit are
        /// skipped and the scan continues.
        /// </summary>
        private static void PackColumn(List<MeshChart> unPacked, Float2 packingSpace, Float2 current, float rowHgt, float colWidth, int startIndex)
        {
            int i = startIndex;
            while (i < unPacked.Count)
            {
                MeshChart chart = unPacked[i];
                if (chart.Size.y + packingSpace.y > rowHgt)
                {
                    ++i;
                    continue; // too tall
                }

                if (chart.Size.x + packingSpace.x > colWidth)
                {
                    ++i;
                    continue;
                }

                unPacked.RemoveAt(i);
                chart.SetPacking(current - chart.Center + chart.Size * 0.5f + packingSpace, new Float2(1, 1));
                rowHgt -= chart.Size.y + packingSpace.y;
                current.y += chart.Size.y + packingSpace.y;
            }
        }

        private static void DoCompressChartsToUnitSpace(List<MeshChart> charts, float resultWidth, float resultHeight)
        {
            // The final UV is uv·AdjustScale + AdjustOffset, which equals (uv + packing offset)
            // divided by (W, H) per axis. Example: with W = 20 and H = 10, an offset of (4, 2)
            // becomes (0.2, 0.2) and uv (1, 1) maps to (0.25, 0.3). The axes are scaled
            // separately, so charts are stretched whenever W ≠ H.
            Float2 ofs = new Float2(1f / resultWidth, 1f / resultHeight);

            foreach (var chart in charts)
            {
                chart.AdjustOffset = chart.AdjustOffset * ofs;
                chart.AdjustScale = ofs;
            }
        }

        /// <summary>
        /// Builds a new Mesh, appending each chart's vertices, atlas coordinates and triangles in
        /// chart order.
        /// </summary>
        private static IMesh RebuildChartedMesh(IMesh mesh, List<MeshChart> charts, ProgressTask progress)
        {
            var newMesh = new Mesh();
            newMesh.CreateVertexList(mesh.Vertices.Count);
            newMesh.CreateFacesList(mesh.Faces.Count);
            newMesh.CreateAtlasList();
            foreach (var chart in charts)
            {
                IntegrateChartIntoMesh(newMesh, mesh, chart, progress);
            }

            return newMesh;
        }

        /// <summary>
        /// verticesCharted maps chart vertex indices to new mesh vertices, so triangles within a
        /// chart share vertices. Vertices on chart borders, and separate copies within one chart,
        /// become separate mesh vertices. Each atlas coordinate is added right after the vertex it
        /// belongs to and carries the chart's packing transform.
        /// </summary>
        private static void IntegrateChartIntoMesh(Mesh newMesh, IMesh sourceMesh, MeshChart chart, ProgressTask progress)
        {
            Dictionary<int, int> verticesCharted = new Dictionary<int, int>();
            foreach (var kvp in chart.FaceMap)
            {
                Int3 originalFace = kvp.Value;
                Int3 newFaceVert = new Int3();
                if (!verticesCharted.TryGetValue(originalFace.x, out newFaceVert.x))
                {
                    newFaceVert.x = sourceMesh.DuplicateVertexIntoMesh(chart.UVByNewVertex[originalFace.x].SourceVert, newMesh);
                    newMesh.AddAtlas(chart.UVByNewVertex[originalFace.x].UV * chart.AdjustScale + chart.AdjustOffset);
                    verticesCharted.Add(originalFace.x, newFaceVert.x);
                }
                if (!verticesCharted.TryGetValue(originalFace.y, out newFaceVert.y))
                {
                    newFaceVert.y = sourceMesh.DuplicateVertexIntoMesh(chart.UVByNewVertex[originalFace.y].SourceVert, newMesh);
                    newMesh.AddAtlas(chart.UVByNewVertex[originalFace.y].UV * chart.AdjustScale + chart.AdjustOffset);
                    verticesCharted.Add(originalFace.y, newFaceVert.y);
                }
                if (!verticesCharted.TryGetValue(originalFace.z, out newFaceVert.z))
                {
                    newFaceVert.z = sourceMesh.DuplicateVertexIntoMesh(chart.UVByNewVertex[originalFace.z].SourceVert, newMesh);
                    newMesh.AddAtlas(chart.UVByNewVertex[originalFace.z].UV * chart.AdjustScale + chart.AdjustOffset);
                    verticesCharted.Add(originalFace.z, newFaceVert.z);
                }
                newMesh.AddTriangle(newFaceVert);
            }
        }
    }

    /// <summary>
    /// One chart vertex, holding its source vertex index and 2D position. A source vertex can have
    /// several of these in one chart.
    /// </summary>
    class MeshChartNewVertex
    {
        public int SourceVert;
        public Float2 UV;
    }

    class MeshChart
    {
        /// <summary>
        /// Maps a source face index to its three chart vertex indices. Dictionary.Add throws on a
        /// repeated key, so each face must be added once, which callers ensure by checking
        /// faceIsCharted.
        /// </summary>
        public Dictionary<int, Int3> FaceMap = new Dictionary<int, Int3>();
        public List<MeshChartNewVertex> UVByNewVertex = new List<MeshChartNewVertex>();
        /// <summary>
        /// Maps a source vertex to the chart indices of its copies, in order of creation.
        /// </summary>
        public Dictionary<int, List<int>> VertexMapping = new Dictionary<int, List<int>>();
        public float UVArea {get; private set;}
        public Float2 Size {get; private set;}
        public Float2 Center {get; private set;}
        public int RandomStore { get; set; }

        /// <summary>
        /// The bounds start at the origin, so the box always contains (0,0). Every chart's first
        /// vertex is placed at the origin, so this never widens the box.
        /// </summary>
        private Float2 min = Float2.Origin;
        private Float2 max = Float2.Origin;
        public Float2 AdjustOffset = Float2.Origin;
        /// <summary>
        /// AdjustScale starts at zero. SetPacking sets it first, and DoCompressChartsToUnitSpace
        /// replaces it.
        /// </summary>
        public Float2 AdjustScale = Float2.Origin;
        public bool Packed = false;

        /// <summary>
        /// Appends a chart vertex, records it under its source vertex, widens the bounds, and
        /// recomputes Size and Center before returning the new index.
        /// </summary>
        public int AddUV(int vert, Float2 uv)
        {
            var mvert = new MeshChartNewVertex
            {
                SourceVert = vert, UV = uv
            };
            UVByNewVertex.Add(mvert);
            int ind = UVByNewVertex.Count - 1;

            if (VertexMapping.ContainsKey(vert))
            {
                VertexMapping[vert].Add(ind);
            }
            else
            {
                VertexMapping.Add(vert, new List<int>());
                VertexMapping[vert].Add(ind);
            }

            min.x = (float)Math.Min(uv.x, min.x);
            min.y = (float)Math.Min(uv.y, min.y);
            max.x = (float)Math.Max(uv.x, max.x);
            max.y = (float)Math.Max(uv.y, max.y);
            Size = max - min;
            Center = ((min + max) * 0.5f);

            return ind;
        }

        /// <summary>
        /// Adds half of base times height to UVArea. Example: (0,0), (4,0), (1,3) has base 4 and
        /// height 3, giving 6.
        /// </summary>
        public void AddFace(int faceInd, Int3 face)
        {
            FaceMap.Add(faceInd, face);
            
            Float2 v1 = UVByNewVertex[face.x].UV;
            Float2 v2 = UVByNewVertex[face.y].UV;
            Float2 v3 = UVByNewVertex[face.z].UV;

            Float2 originalEdgeVect = v2 - v1;
            Float2 originalNormVect = v3 - v1;

            float originalEdgeLen = originalEdgeVect.Magnitude();
            float orgiginalHeight = Math.Abs(Float2.Dot(originalNormVect, (originalEdgeVect.Normalize()).Rotate90()));
            UVArea += originalEdgeLen * orgiginalHeight * 0.5f;
        }

        public void SetPacking(Float2 offset, Float2 scale)
        {
            AdjustOffset = offset;
            AdjustScale = scale;
            Packed = true;
        }
    }
}
