/*
 * Builds meshes for a fixed set of primitive shapes, either as triangle lists or as line lists,
 * and answers whether a given primitive is closed or flat. GenerateProcedural is the entry point.
 * It picks a private generator by the ProceduralMeshType value. Each generator creates the
 * attribute lists it needs on a new Mesh, then appends vertices, per-vertex attributes and index
 * lists in matching order, and GenerateProcedural then applies the creation data's Transform to
 * the finished mesh. Most generators replace missing data with a default object, so a null or
 * mismatched data argument usually still yields a shape. GenerateCombination calls back into
 * GenerateProcedural for each part and merges the results, while the two Determine methods reason
 * from the same type and data without building a mesh.
 */
using System;
using System.Collections.Generic;
using Daldarix.Common.Base;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Interfaces.Draw;
using Daldarix.Common.Interfaces.Draw;

namespace Daldarix.Common.Graphics.Geometry
{
    /// <summary>
    /// Every member is static and each call builds a new Mesh, so generators can be called in any
    /// order. Each generator keeps one rule: the vertex, normal, tangent, colour,
    /// texture-coordinate and atlas lists it fills get the same number of entries in the same
    /// order. Entry i of each list describes vertex i, and the index lists refer to those
    /// positions.
    /// </summary>
    public class ProceduralMeshCreator
    {
        /// <summary>
        /// Generates a procedural mesh of the given type from its creation data
        /// </summary>
        /// <param name="type"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static IMesh GenerateProcedural(ProceduralMeshType type, IProceduralMeshData data)
        {
            // Stays null when no case matches, so an unrecognised type returns null and no
            // transform is applied.
            IMesh mesh = null;
            switch(type)
            {
            case ProceduralMeshType.Axis:
                // Each case casts with 'as', so data of the wrong class arrives as null. Most
                // generators then fall back to their default data, so a mismatch yields a default
                // shape rather than an error.
                mesh = GenerateAxes(data as ProceduralAxisData); break;
            case ProceduralMeshType.Box:
                mesh = GenerateBox(data as ProceduralBoxData); break;
            case ProceduralMeshType.LineBox:
                mesh = GenerateLineBox(data as ProceduralBoxData); break;
            case ProceduralMeshType.Plane:
                mesh = GeneratePlane(data as ProceduralPlaneData); break;
            case ProceduralMeshType.GroundPlane:
                mesh = GenerateGroundPlane(data as ProceduralGroundPlaneData); break;
            case ProceduralMeshType.ScreenQuad:
                // ScreenQuad and CubeMapQuad take no data; their fixed coordinates change only
                // through data.Transform below, when data is given.
                mesh = GenerateScreenQuad(); break;
            case ProceduralMeshType.Sphere:
                mesh = GenerateSphere(data as ProceduralSphereData); break;
            case ProceduralMeshType.CubeMapQuad:
                mesh = GenerateCubeMapQuad(); break;
            case ProceduralMeshType.Gumdrop:
                mesh = GenerateGumdrop(data as ProceduralGumdropData); break;
            case ProceduralMeshType.Cone:
                mesh = GenerateCone(data as ProceduralConeData); break;
            case ProceduralMeshType.LineCone:
                mesh = GenerateLineCone(data as ProceduralConeData); break;
            case ProceduralMeshType.Cylinder:
                mesh = GenerateCylinder(data as ProceduralCylinderData); break;
            case ProceduralMeshType.Arc:
                mesh = GenerateArc(data as ProceduralArcData); break;
            case ProceduralMeshType.Arrow:
                mesh = GenerateArrow(data as ProceduralArrowData); break;
            case ProceduralMeshType.Torus:
                mesh = GenerateTorus(data as ProceduralTorusData); break;
            case ProceduralMeshType.LineSquare:
                mesh = GenerateSquareLine(data as ProceduralPlaneData); break;
            case ProceduralMeshType.ScreenCubeFace:
                // This generator reads pscfd.Face without a null check, so this type needs a
                // non-null ProceduralScreenCubeFaceData.
                mesh = GenerateScreenCubeFace(data as ProceduralScreenCubeFaceData); break;
            case ProceduralMeshType.Line:
                mesh = GenerateLine(data as ProceduralLineData); break;
            case ProceduralMeshType.Circle:
                mesh = GenerateCircle(data as ProceduralCircleData); break;
            case ProceduralMeshType.Combination:
                // Combination recurses: each part passes through GenerateProcedural and gets its
                // own Transform, and the merged result then gets this data's Transform below as
                // well.
                mesh = GenerateCombination(data as ProceduralCombinationData); break;
            case ProceduralMeshType.Grid:
                mesh = GenerateGrid(data as ProceduralGridData); break;
            case ProceduralMeshType.GroundSmoothingPlane:
                mesh = GenerateGroundSmoothingPlane(data as ProceduralGroundPlaneData); break;
            }

            // The transform comes from the caller's data object, not from a generator's default,
            // so null data skips it. Non-null data of the wrong class still transforms the default
            // shape. Plane and LineSquare have already been placed by their own LookAt matrix, so
            // for them this transform is applied on top of that placement.
            if (mesh != null && data != null)
            {
                // apply the transform to the mesh
                if (data.Transform != Matrix34.Identity)
                {
                    // Skipped for the identity matrix, which would leave every position unchanged.
                    mesh.Transform(data.Transform);
                }
            }

            return mesh;
        }

        /// <summary>
        /// Generates a radial sphere mesh
        /// </summary>
        /// <param name="psd"></param>
        private static IMesh GenerateSphere(ProceduralSphereData psd)
        {
            if (psd == null) psd = new ProceduralSphereData(1);

            float radius = psd.Radius;
            // Resolution is fixed at 64 quad columns around and 32 vertex rows from pole to pole.
            // Each row holds vertex_wide + 1 = 65 vertices, because the column at u = 1 repeats
            // the position of u = 0 with a different texture coordinate, forming the texture seam.
            // That makes 32 × 65 = 2080 vertices in all.
            int vertex_wide = 64;
            int vertex_high = 32;

            IMesh mesh = new Mesh();
            mesh.CreateVertexList();
            mesh.CreateFacesList();
            mesh.CreateNormalList();
            mesh.CreateTangentList();
            mesh.CreateAtlasList();
            mesh.TextureCoordinates.CreateTextureCoordinateChannel(2);

            for (int y = 0; y < vertex_high; y++)
            {
                for (int x = 0; x < vertex_wide + 1; x++)
                {
                    // u runs 0..1 in 64 steps with both ends included. v divides by vertex_high -
                    // 1 = 31, so the first row sits exactly at latitude -π/2 and the last at +π/2.
                    float u = (float)x / (float)vertex_wide;
                    float v = (float)y / (float)(vertex_high - 1);

                    // Adding π moves where the seam falls: x = 0 gives longitude π and x = 64
                    // gives 3π, the same direction.
                    float longitude = MathConstants.PiTwo * u + MathConstants.Pi;
                    float latitude = MathConstants.Pi * v - MathConstants.PiOverTwo;

                    // The unit direction doubles as the normal, and scaling it by the radius gives
                    // the position, so the normals are exact for the sphere.
                    Float3 normal = Float3.FromPolar(longitude, latitude, 1);
                    Float3 vertex = normal * radius;

                    // The tangent is perpendicular to both the normal and the Y axis, so it runs
                    // along the line of latitude. At the poles the normal is parallel to YAxis and
                    // the cross product is zero, which is the case the safe normalisation has to
                    // handle.
                    Float3 normalModified = -Float3.Cross(normal, Float3.YAxis).NormalizeSafely();

                    // Subtracting (0, -TextureHeight, 0) raises the point by TextureHeight before
                    // its angle is measured. TextureHeight therefore shifts the vertical texture
                    // mapping without moving the geometry. U is mirrored as 1 - u, and V is 1
                    // minus the Range result for the CalculatePsi angle over [-π/2, π/2].
                    Float3 newLocation = vertex - new Float3(0, -psd.TextureHeight, 0);
                    Float2 texturePoint = new Float2(1 - u, 1 - MathHelpers.Range(Float3.CalculatePsi(newLocation), -MathConstants.PiOverTwo, MathConstants.PiOverTwo));

                    // An inverted sphere mirrors every position through the origin and mirrors
                    // both texture axes. Normals, tangents and triangle order stay as for the
                    // outward sphere.
                    if (psd.Invertedsphere)
                    {
                        vertex = Float3.Subtract(Float3.Origin, vertex);
                        texturePoint = new Float2(1 - texturePoint.X, 1 - texturePoint.Y);
                    }

                    // Vertex, normal, texture coordinate, atlas and tangent are appended together
                    // so all five lists stay index-aligned.
                    mesh.AddVertex(vertex, true);
                    mesh.AddNormal(normal);
                    mesh.TextureCoordinates.AddTextureCoordinate(0, texturePoint);
                    // The atlas channel receives the same coordinate as texture channel 0.
                    mesh.AddAtlas(texturePoint);
                    mesh.AddTangent(normalModified);
                }
            }

            // Quads join row y to row y + 1, giving vertex_high - 1 = 31 bands and 31 × 64 × 2 =
            // 3968 triangles.
            for (int y = 0; y < vertex_high - 1; y++)
            {
                for (int x = 0; x < vertex_wide; x++)
                {
                    int x2 = x + 1;
                    // A vertex sits at row × (vertex_wide + 1) + column. For y = 0, x = 0 the
                    // triangles are (0, 66, 1) and (0, 65, 66), splitting the quad 0, 1, 65, 66
                    // along the diagonal 0-66. x2 reaches 64, the duplicated seam column, so no
                    // index ever wraps around.
                    Int3 triangle1 = new Int3((y + 0) * (vertex_wide + 1) + x, (y + 1) * (vertex_wide + 1) + x2, (y + 0) * (vertex_wide + 1) + x2);
                    Int3 triangle2 = new Int3((y + 0) * (vertex_wide + 1) + x, (y + 1) * (vertex_wide + 1) + x, (y + 1) * (vertex_wide + 1) + x2);
                    mesh.AddTriangle(triangle1);
                    mesh.AddTriangle(triangle2);
                }
            }

            return mesh;
        }

        /// <summary>
        /// Generates a box
        /// </summary>
        /// <param name="pbd"></param>
        private static IMesh GenerateBox(ProceduralBoxData pbd)
        {
            if (pbd == null) pbd = new ProceduralBoxData();

            IMesh m = new Mesh();
            m.CreateVertexList();
            m.CreateNormalList();
            m.CreateTangentList();
            m.TextureCoordinates.CreateTextureCoordinateChannel(2);
            m.CreateFacesList();
            m.CreateAtlasList();

            // Size is the full edge length, so each corner lies at ±half on each axis: Size (2, 4,
            // 2) puts corners at x = ±1, y = ±2, z = ±1.
            Float3 half = (pbd.Size * 0.5f);

            // There are 24 vertices, four per face, so each face gets its own normal, tangent and
            // UVs. Faces come in the order +Z (0-3), -Z (4-7), +Y (8-11), -Y (12-15), +X (16-19),
            // -X (20-23), matching the order of the normals and tangents arrays.
            Float3[] vertices = new Float3[] {
                new Float3(-half.X,-half.Y, half.Z),
                new Float3( half.X,-half.Y, half.Z),
                new Float3( half.X, half.Y, half.Z),
                new Float3(-half.X, half.Y, half.Z),
                new Float3( half.X,-half.Y,-half.Z),
                new Float3(-half.X,-half.Y,-half.Z),
                new Float3(-half.X, half.Y,-half.Z),
                new Float3( half.X, half.Y,-half.Z),
                new Float3( half.X, half.Y, half.Z),
                new Float3( half.X, half.Y,-half.Z),
                new Float3(-half.X, half.Y,-half.Z),
                new Float3(-half.X, half.Y, half.Z),
                new Float3( half.X,-half.Y,-half.Z),
                new Float3( half.X,-half.Y, half.Z),
                new Float3(-half.X,-half.Y, half.Z),
                new Float3(-half.X,-half.Y,-half.Z),
                new Float3( half.X,-half.Y, half.Z),
                new Float3( half.X,-half.Y,-half.Z),
                new Float3( half.X, half.Y,-half.Z),
                new Float3( half.X, half.Y, half.Z),
                new Float3(-half.X,-half.Y,-half.Z),
                new Float3(-half.X,-half.Y, half.Z),
                new Float3(-half.X, half.Y, half.Z),
                new Float3(-half.X, half.Y,-half.Z),
            };

            Float3[] normals = new Float3[] {
                Float3.ZAxis, Float3.NegZAxis, Float3.YAxis, Float3.NegYAxis, Float3.XAxis, Float3.NegXAxis
            };

            Float3[] tangents = new Float3[] {
                Float3.XAxis, Float3.NegXAxis, Float3.ZAxis, Float3.NegZAxis, Float3.YAxis, Float3.NegYAxis,
            };

            // All six faces use the same four UVs, with corner k of a face taking uvs[k].
            Float2[] uvs = new Float2[] {
               new Float2(0.0f, 1.0f), new Float2(1.0f, 1.0f), new Float2(1.0f, 0.0f), new Float2(0.0f, 0.0f)
            };

            // Atlas origin of each face, in face order: a layout of two columns and three rows, in
            // which a face's region starts at column 0 or 0.5 and at row 0, 0.33 or 0.66.
            Float2[] atlasUvs = new Float2[] {
                new Float2(0, 0),
                new Float2(0.5f, 0),
                new Float2(0, 0.33f),
                new Float2(0.5f, 0.33f),
                new Float2(0, 0.66f),
                new Float2(0.5f, 0.66f)
            };

            // Scales face UVs into the face's atlas region, 0.4 wide and 0.25 high, which leaves a
            // gap inside each 0.5 × 0.33 cell. For face 3 (-Y), the corner with UV (1, 1) lands at
            // (0.5 + 0.4, 0.33 + 0.25) = (0.9, 0.58).
            Float2 mltiply = new Float2(0.4f, 0.25f);

            // Always emitted: the ±Z faces (vertices 0-7) and the ±X faces (16-23), two triangles
            // each. The ±Y faces are added only for the caps below, so a box without caps is a
            // tube open along Y.
            short[] tris = new short[] {
                0, 1, 2, 0, 2, 3,
                4, 5, 6, 4, 6, 7,
                16,17,18,  16,18,19,
                20,21,22,  20,22,23
            };

            m.AddVertices(vertices);

            // Four copies per face, one per corner, so normal i and tangent i line up with vertex
            // i.
            for (int i = 0; i < 6; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    m.AddNormal(normals[i]);
                    m.AddTangent(tangents[i]);
                }
            }
            // Six passes of the four-entry UV array give 24 coordinates, one per vertex.
            for (int i = 0; i < 6; i++)
            {
                m.TextureCoordinates[0].AddTextureCoordinates(uvs);
            }

            for (int i = 0; i < 6; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    m.AddAtlas(atlasUvs[i] + new Float2((mltiply.x * uvs[j].x), (mltiply.y * uvs[j].y)));
                }
            }

            m.AddTriangles(tris);

            // BottomCap adds the -Y face (vertices 12-15) and TopCap the +Y face (8-11).
            // DetermineMeshClosureFromProceduralInitialization treats a box with data as closed
            // only when both flags are set.
            if (pbd.BottomCap)
            {
                m.AddTriangles(new short[] { 12, 13, 14, 12, 14, 15 });
            }
            if (pbd.TopCap)
            {
                m.AddTriangles(new short[] { 8, 9, 10, 8, 10, 11 });
            }

            return m;
        }

        /// <summary>
        /// Generates a Box, returning the line strip of the cube
        /// </summary>
        /// <param name="pbd"></param>
        private static IMesh GenerateLineBox(ProceduralBoxData pbd)
        {
            if (pbd == null) pbd = new ProceduralBoxData();

            // Twelve edges, as index pairs into the corner list below. The bits of a corner index
            // pick the signs: bit 0 set means -X, bit 1 means -Y, bit 2 means -Z. Every pair
            // therefore differs in exactly one bit; for example, 0-1 runs along X at +Y, +Z.
            short[] Indices = new short[] {
                0, 1,
                0, 2,
                0, 4,
                1, 3,
                1, 5,
                2, 3,
                2, 6,
                3, 7,
                4, 5,
                4, 6,
                5, 7,
                6, 7,
            };
            IMesh m = new Mesh();
            m.CreateVertexList();
            m.CreateNormalList();
            // Only a line list is created; this box has no faces, texture coordinates or tangents.
            m.CreateLineList();

            Float3 halfSize = pbd.Size * 0.5f;

            Float3[] Vertices = new Float3[] {
                new Float3(halfSize.X,  halfSize.Y,  halfSize.Z),
                new Float3(-halfSize.X,  halfSize.Y,  halfSize.Z),
                new Float3(halfSize.X, -halfSize.Y,  halfSize.Z),
                new Float3(-halfSize.X, -halfSize.Y,  halfSize.Z),
                new Float3(halfSize.X,  halfSize.Y, -halfSize.Z),
                new Float3(-halfSize.X,  halfSize.Y, -halfSize.Z),
                new Float3(halfSize.X, -halfSize.Y, -halfSize.Z),
                new Float3(-halfSize.X, -halfSize.Y, -halfSize.Z)
            };

            // Every corner gets the Y axis as its normal, keeping the normal list as long as the
            // vertex list.
            Float3[] Normals = new Float3[] {
                Float3.YAxis,Float3.YAxis,Float3.YAxis,Float3.YAxis,
                Float3.YAxis,Float3.YAxis,Float3.YAxis,Float3.YAxis
            };

            m.AddVertices(Vertices);
            m.AddNormals(Normals);
            m.AddLineList(Indices);

            return m;
        }


        /// <summary>
        /// Generates a set of axes
        /// </summary>
        /// <param name="pad"></param>
        private static IMesh GenerateAxes(ProceduralAxisData pad)
        {
            if (pad == null) pad = new ProceduralAxisData();

            // Read as pairs: segment 0-1 is X, 2-3 is Y and 4-5 is Z. Each axis has its own origin
            // vertex so that it can carry its own colour and normal.
            short[] Indices = new short[] { 0, 1, 2, 3, 4, 5 };
            // Each axis segment runs from the origin to Length along its positive axis.
            float AxisLength = pad.Length;
            IMesh mesh = new Mesh();
            mesh.CreateVertexList();
            mesh.CreateNormalList();
            mesh.CreateColorList();
            mesh.CreateLineList();

            // add vertices
            mesh.AddVertex(new Float3(0, 0, 0));
            mesh.AddVertex(new Float3(AxisLength, 0, 0));
            mesh.AddVertex(new Float3(0, 0, 0));
            mesh.AddVertex(new Float3(0, AxisLength, 0));
            mesh.AddVertex(new Float3(0, 0, 0));
            mesh.AddVertex(new Float3(0, 0, AxisLength));

            // add colors
            mesh.AddColor(new Color4(255, 0, 0, 255));
            // Colours follow vertex order: X red, Y green, Z blue, all fully opaque. Both ends of
            // a segment share a colour, so each line has a single colour.
            mesh.AddColor(new Color4(255, 0, 0, 255));
            mesh.AddColor(new Color4(0, 255, 0, 255));
            mesh.AddColor(new Color4(0, 255, 0, 255));
            mesh.AddColor(new Color4(0, 0, 255, 255));
            mesh.AddColor(new Color4(0, 0, 255, 255));

            // add normals
            mesh.AddNormal(Float3.XAxis);
            mesh.AddNormal(Float3.XAxis);
            mesh.AddNormal(Float3.YAxis);
            mesh.AddNormal(Float3.YAxis);
            mesh.AddNormal(Float3.ZAxis);
            mesh.AddNormal(Float3.ZAxis);

            // Add 'lines'
            mesh.AddLineList(Indices);
            return mesh;
        }

        /// <summary>
        /// Generates a plane, defined by the given 'Plane' object
        /// </summary>
        /// <param name="ppd"></param>
        private static IMesh GeneratePlane(ProceduralPlaneData ppd)
        {
            short[] Indices = new short[] { 0, 1, 2, 0, 2, 3 };

            // The default is the plane through the origin with normal Y and Size (4, 4).
            if (ppd == null) ppd = new ProceduralPlaneData(Plane.FromNormalAndPoint(Float3.YAxis, Float3.Origin), new Float2(4, 4));
            // The grid is built flat in local XY at z = 0 with normal -Z. It is then moved onto
            // the plane by a LookAt matrix from the plane's centre point toward a point one unit
            // along its normal.
            Matrix34 ProceduralTM = Matrix34.LookAt(ppd.Plane.CenterPoint, ppd.Plane.CenterPoint + ppd.Plane.Normal);

            IMesh mesh = new Mesh();
            mesh.CreateVertexList();
            mesh.CreateNormalList();
            mesh.TextureCoordinates.CreateTextureCoordinateChannel(2);
            mesh.CreateFacesList();
            mesh.CreateTangentList();
            mesh.CreateAtlasList();
            // Tesselation is the number of quads along each side and must be at least 1, since it
            // divides the interpolation factors below.
            int tesselationFactor = ppd.Tesselation;

            // Makes (T + 1)² vertices; the outer loop runs over X and the inner over Y, so vertex
            // (vertX, vertY) has index vertX × (T + 1) + vertY.
            for (int vertX = 0; vertX <= tesselationFactor; vertX++)
            {
                for (int vertY = 0; vertY <= tesselationFactor; vertY++)
                {
                    // Lerp runs from -Size to +Size, so Size is the half extent: Size (4, 4) gives
                    // an 8 × 8 plane. With T = 2, vertX = 1 gives x = 0.
                    float lerpedX = MathHelpers.Lerp(-ppd.Size.X, ppd.Size.X, (float)vertX / (float)tesselationFactor);
                    float lerpedY = MathHelpers.Lerp(-ppd.Size.Y, ppd.Size.Y, (float)vertY / (float)tesselationFactor);
                    mesh.AddVertex(new Float3(lerpedX, lerpedY, 0));
                    mesh.AddNormal(Float3.NegZAxis);

                    float uvX = MathHelpers.Lerp(0.0f, 1.0f, (float)vertX / (float)tesselationFactor);
                    float uvY = MathHelpers.Lerp(0.0f, 1.0f, (float)vertY / (float)tesselationFactor);
                    // V is flipped as 1 - uvY, so the vertex at Y = -Size gets V = 1; the atlas
                    // receives the same coordinate.
                    mesh.TextureCoordinates[0].AddTextureCoordinate(new Float2(uvX, 1.0f - uvY));
                    mesh.AddAtlas(new Float2(uvX, 1.0f - uvY));
                    mesh.AddTangent(Float3.NegXAxis);
                }
            }

            // Two triangles per cell. For T = 1 the vertices are 0 (-X,-Y), 1 (-X,+Y), 2 (+X,-Y)
            // and 3 (+X,+Y), and the triangles are (0, 3, 2) and (0, 1, 3).
            for (int vertX = 0; vertX < tesselationFactor; vertX++)
            {
                for (int vertY = 0; vertY < tesselationFactor; vertY++)
                {
                    mesh.AddTriangle(new Int3(vertX * (tesselationFactor + 1) + vertY, (vertX + 1) * (tesselationFactor + 1) + vertY + 1, (vertX + 1) * (tesselationFactor + 1) + vertY));
                    mesh.AddTriangle(new Int3(vertX * (tesselationFactor + 1) + vertY, vertX * (tesselationFactor + 1) + vertY + 1, (vertX + 1) * (tesselationFactor + 1) + vertY + 1));
                }
            }

            // Placement on the plane happens here, before GenerateProcedural applies
            // data.Transform, so both affect the final position.
            mesh.Transform(ProceduralTM);

            return mesh;
        }

        /// <summary>
        /// Generates a plane meant to be used for ground smoothing
        /// </summary>
        /// <param name="pgpd"></param>
        private static IMesh GenerateGroundSmoothingPlane(ProceduralGroundPlaneData pgpd)
        {
            // The default has size 75; only Size is read below.
            if (pgpd == null) pgpd = new ProceduralGroundPlaneData(75.0f, 2);

            // 18 triangles over 16 vertices: two cover the inner square (0-3) and sixteen fill the
            // ring between it and the outer border (4-15).
            short[] Indices = new short[] {
                0,2,1,   0,3,2,   // middle plane
                4,15,5,  5,15,0,  5,0,1, // 1
                5,1,6,   6,1,8,   6,8,7, // 2
                1,2,9,   1,9,8,   2,11,9,   9,11,10, // 3
                3,12,11,  3,11,2, 14,13,12, 14,12,3,  // 4
                15,14,3, 15,3,0
            };

            // HD is the half extent of the inner square and HD2 = 1.2 × HD that of the outer
            // border. Size 75 gives an inner square of ±75 and a border at ±90.
            float HD = pgpd.Size;
            float HD2 = pgpd.Size * 1.2f;

            IMesh mesh = new Mesh();

            mesh.TextureCoordinates.CreateTextureCoordinateChannel(2);
            mesh.CreateVertexList();
            mesh.CreateNormalList();
            mesh.CreateFacesList();
            mesh.CreateColorList();

            // create vertices for the middle plane
            mesh.AddVertex(new Float3(-HD, 0, -HD));
            mesh.AddVertex(new Float3(HD, 0, -HD));
            mesh.AddVertex(new Float3(HD, 0, HD));
            mesh.AddVertex(new Float3(-HD, 0, HD));

            // create vertices for the exterior plane
            mesh.AddVertex(new Float3(-HD2, 0, -HD2));
            // The ring vertices 4-15 walk the border once: along -Z from the (-X, -Z) corner, up
            // the +X side, back along +Z and down the -X side. They sit at each outer corner and
            // wherever an inner-square edge, extended, meets the border.
            mesh.AddVertex(new Float3(-HD, 0, -HD2));
            mesh.AddVertex(new Float3(HD, 0, -HD2));

            mesh.AddVertex(new Float3(HD2, 0, -HD2));
            mesh.AddVertex(new Float3(HD2, 0, -HD));
            mesh.AddVertex(new Float3(HD2, 0, HD));
            mesh.AddVertex(new Float3(HD2, 0, HD2));

            mesh.AddVertex(new Float3(HD, 0, HD2));
            mesh.AddVertex(new Float3(-HD, 0, HD2));

            mesh.AddVertex(new Float3(-HD2, 0, HD2));
            mesh.AddVertex(new Float3(-HD2, 0, HD));
            mesh.AddVertex(new Float3(-HD2, 0, -HD));

            // add texture coordinates
            mesh.TextureCoordinates[0].AddTextureCoordinate(new Float2(0, 0));
            mesh.TextureCoordinates[0].AddTextureCoordinate(new Float2(1.0f, 0));
            mesh.TextureCoordinates[0].AddTextureCoordinate(new Float2(1.0f, 1.0f));
            mesh.TextureCoordinates[0].AddTextureCoordinate(new Float2(0, 1.0f));

            // Every ring coordinate is built from components of 0 or 1, so the ring's texture
            // coordinates stay on the border of the 0..1 square used by the inner plane.
            float f0 = -0.0f;
            float f1 = 0;
            float f2 = 1.0f;
            float f3 = 1.0f;

            mesh.TextureCoordinates[0].AddTextureCoordinate(new Float2(f0, f0));
            mesh.TextureCoordinates[0].AddTextureCoordinate(new Float2(f1, f0));
            mesh.TextureCoordinates[0].AddTextureCoordinate(new Float2(f3, f0));
            mesh.TextureCoordinates[0].AddTextureCoordinate(new Float2(f2, f0));

            mesh.TextureCoordinates[0].AddTextureCoordinate(new Float2(f2, f1));
            mesh.TextureCoordinates[0].AddTextureCoordinate(new Float2(f2, f3));
            mesh.TextureCoordinates[0].AddTextureCoordinate(new Float2(f2, f2));
            mesh.TextureCoordinates[0].AddTextureCoordinate(new Float2(f3, f2));
            mesh.TextureCoordinates[0].AddTextureCoordinate(new Float2(f1, f2));
            mesh.TextureCoordinates[0].AddTextureCoordinate(new Float2(f0, f2));
            mesh.TextureCoordinates[0].AddTextureCoordinate(new Float2(f0, f3));
            mesh.TextureCoordinates[0].AddTextureCoordinate(new Float2(f0, f1));

            // add normals
            for (int i = 0; i < 16; i++)
            {
                mesh.AddNormal(Float3.YAxis);
            }

            // add colors
            for (int i = 0; i < 4; i++)
            {
                // The inner four vertices get opaque black and the twelve ring vertices
                // transparent black, so interpolated alpha fades from 1 at the inner square's edge
                // to 0 at the outer border.
                mesh.AddColor(new Color4(0f, 0f, 0f, 1f));
            }
            for (int t = 4; t < 16; t++)
            {
                mesh.AddColor(new Color4(0f, 0f, 0f, 0f));
            }

            // add indices
            mesh.AddTriangles(Indices);

            return mesh;
        }

        /// <summary>
        /// Generates a basic quad to project in screen coordinates
        /// </summary>
        private static IMesh GenerateScreenQuad()
        {
            // Vertices 0-3 run clockwise from top-left with +X right and +Y up. These indices
            // split the quad along the 0-2 diagonal.
            short[] Indices = new short[] { 0, 2, 1, 0, 3, 2 };

            IMesh m = new Mesh();
            m.CreateFacesList();
            m.CreateNormalList();
            m.CreateVertexList();
            m.TextureCoordinates.CreateTextureCoordinateChannel(2);

            // The quad covers -1..1 in X and Y at a constant z of -0.5.
            m.AddVertex(new Float3(-1, +1, -0.5f));
            m.AddVertex(new Float3(+1, +1, -0.5f));
            m.AddVertex(new Float3(+1, -1, -0.5f));
            m.AddVertex(new Float3(-1, -1, -0.5f));

            // Texture origin (0, 0) sits at the top-left vertex, so V grows downward on screen.
            m.TextureCoordinates[0].AddTextureCoordinate(new Float2(0.0f, 0.0f));
            m.TextureCoordinates[0].AddTextureCoordinate(new Float2(1.0f, 0.0f));
            m.TextureCoordinates[0].AddTextureCoordinate(new Float2(1.0f, 1.0f));
            m.TextureCoordinates[0].AddTextureCoordinate(new Float2(0.0f, 1.0f));

            m.AddNormal(Float3.ZAxis);
            m.AddNormal(Float3.ZAxis);
            m.AddNormal(Float3.ZAxis);
            m.AddNormal(Float3.ZAxis);

            m.AddTriangles(Indices);
            return m;
        }

        /// <summary>
        /// Generates a plane for a given cubemap axis applied as a screen plane
        /// </summary>
        private static IMesh GenerateScreenCubeFace(ProceduralScreenCubeFaceData pscfd)
        {
            // Splits the quad along the 0-2 diagonal, from the bottom-left vertex added below to
            // the top-right one.
            short[] Indices = new short[] { 0, 2, 1, 0, 3, 2 };

            IMesh m = new Mesh();
            m.CreateVertexList();
            // This channel has three components: each vertex's coordinate is a cube direction, not
            // a 2D UV.
            m.TextureCoordinates.CreateTextureCoordinateChannel(3);
            m.CreateNormalList();
            m.CreateTangentList();
            m.CreateFacesList();

            // Only the six CubeMapFaceEnum cases assign vertexPositions, and the cross products
            // below read it, so Face must be one of them.
            Float3[] vertexPositions = null;
            Float3 btUp = new Float3();
            Float3 faceNormal = Float3.YAxis;

            // Each case gives the four cube corners of that face in direction space, in the order
            // bottom-left, bottom-right, top-right, top-left to match the screen corners added
            // below. It also sets an up vector for the tangent and the face normal; the ±Y faces
            // use ±X as up instead of Y.
            switch (pscfd.Face)
            {
            case CubeMapFaceEnum.PositiveX:
                vertexPositions = new Float3[4];
                vertexPositions[0] = new Float3(+1, -1, +1);
                vertexPositions[1] = new Float3(+1, -1, -1);
                vertexPositions[2] = new Float3(+1, +1, -1);
                vertexPositions[3] = new Float3(+1, +1, +1);
                btUp.Set(0, 1, 0);
                faceNormal = Float3.XAxis;
                break;

            case CubeMapFaceEnum.PositiveY:
                vertexPositions = new Float3[4];
                vertexPositions[0] = new Float3(-1, +1, +1);
                vertexPositions[1] = new Float3(+1, +1, +1);
                vertexPositions[2] = new Float3(+1, +1, -1);
                vertexPositions[3] = new Float3(-1, +1, -1);
                btUp.Set(1, 0, 0);
                faceNormal = Float3.YAxis;
                break;
            case CubeMapFaceEnum.PositiveZ:
                vertexPositions = new Float3[4];
                vertexPositions[0] = new Float3(-1, -1, +1);
                vertexPositions[1] = new Float3(+1, -1, +1);
                vertexPositions[2] = new Float3(+1, +1, +1);
                vertexPositions[3] = new Float3(-1, +1, +1);
                btUp.Set(0, 1, 0);
                faceNormal = Float3.ZAxis;
                break;
            case CubeMapFaceEnum.NegativeX:
                vertexPositions = new Float3[4];
                vertexPositions[0] = new Float3(-1, -1, -1);
                vertexPositions[1] = new Float3(-1, -1, +1);
                vertexPositions[2] = new Float3(-1, +1, +1);
                vertexPositions[3] = new Float3(-1, +1, -1);
                btUp.Set(0, 1, 0);
                faceNormal = Float3.NegXAxis;
                break;
            case CubeMapFaceEnum.NegativeY:
                vertexPositions = new Float3[4];
                vertexPositions[0] = new Float3(-1, -1, -1);
                vertexPositions[1] = new Float3(+1, -1, -1);
                vertexPositions[2] = new Float3(+1, -1, +1);
                vertexPositions[3] = new Float3(-1, -1, +1);
                btUp.Set(-1, 0, 0);
                faceNormal = Float3.NegYAxis;
                break;
            case CubeMapFaceEnum.NegativeZ:
                vertexPositions = new Float3[4];
                vertexPositions[0] = new Float3(+1, -1, -1);
                vertexPositions[1] = new Float3(-1, -1, -1);
                vertexPositions[2] = new Float3(-1, +1, -1);
                vertexPositions[3] = new Float3(+1, +1, -1);
                btUp.Set(0, 1, 0);
                faceNormal = Float3.NegZAxis;
                break;
            }

            // Tangent for a corner direction d: r = d × up, then d × normalize(r), normalised. The
            // result is perpendicular to d and lies in the plane of d and up. For PositiveZ corner
            // 0, d = (-1, -1, 1), r = (-1, 0, -1), and the tangent is about (0.41, -0.82, -0.41).
            Float3 xAxis = Float3.Origin;
            Float3 temp = vertexPositions[0];
            Float3 res = Float3.Cross(vertexPositions[0], btUp);
            res = Float3.Cross(temp, res.Normalize());
            xAxis = res.Normalize();

            // The screen position is the same fixed quad corner for every face; only the
            // direction, tangent and normal change with Face.
            m.AddVertex(new Float3(-1, -1, -0.5f));
            m.TextureCoordinates[0].AddTextureCoordinate(vertexPositions[0]);
            m.AddTangent(xAxis);
            m.AddNormal(faceNormal);

            // The same tangent step repeats for corners 1 to 3, each from its own direction.
            temp = vertexPositions[1];
            res = Float3.Cross(vertexPositions[1], btUp);
            res = Float3.Cross(temp, res.Normalize());
            xAxis = res.Normalize();

            m.AddVertex(new Float3(+1, -1, -0.5f));
            m.TextureCoordinates[0].AddTextureCoordinate(vertexPositions[1]);
            m.AddTangent(xAxis);
            m.AddNormal(faceNormal);

            temp = vertexPositions[2];
            res = Float3.Cross(vertexPositions[2], btUp);
            res = Float3.Cross(temp, res.Normalize());
            xAxis = res.Normalize();

            m.AddVertex(new Float3(+1, +1, -0.5f));
            m.TextureCoordinates[0].AddTextureCoordinate(vertexPositions[2]);
            m.AddTangent(xAxis);
            m.AddNormal(faceNormal);

            temp = vertexPositions[3];
            res = Float3.Cross(vertexPositions[3], btUp);
            res = Float3.Cross(temp, res.Normalize());
            xAxis = res.Normalize();

            m.AddVertex(new Float3(-1, +1, -0.5f));
            m.TextureCoordinates[0].AddTextureCoordinate(vertexPositions[3]);
            m.AddTangent(xAxis);
            m.AddNormal(faceNormal);

            m.AddTriangles(Indices);

            return m;
        }

        /// <summary>
        /// Generates a square plane for rendering from N,E,W,S viewpoint
        /// </summary>
        /// <param name="data"></param>
        private static IMesh GenerateSquareLine(ProceduralPlaneData data)
        {
            // Four segments, 0-1, 1-2, 2-3 and 3-0, close the outline.
            short[] Indices = new short[] { 0, 1, 1, 2, 2, 3, 3, 0 };

            IMesh mesh = new Mesh();
            mesh.CreateLineList();
            mesh.CreateVertexList();
            mesh.CreateNormalList();
            mesh.TextureCoordinates.CreateTextureCoordinateChannel(2);

            // The default plane faces -Z through (0, 0, -0.5). Data is checked after the lists are
            // created but before anything reads it.
            if (data == null) data = new ProceduralPlaneData(Plane.FromNormalAndPoint(Float3.NegZAxis, new Float3(0, 0, -0.5f)));
            Matrix34 ProceduralTM = Matrix34.LookAt(data.Plane.CenterPoint, data.Plane.CenterPoint + data.Plane.Normal);

            // The square's extent is fixed at ±1 in local XY; the plane data only places it,
            // through the LookAt matrix applied at the end.
            mesh.AddVertex(new Float3(-1, +1, 0));
            mesh.AddVertex(new Float3(+1, +1, 0));
            mesh.AddVertex(new Float3(+1, -1, 0));
            mesh.AddVertex(new Float3(-1, -1, 0));

            mesh.AddNormal(Float3.NegZAxis);
            mesh.AddNormal(Float3.NegZAxis);
            mesh.AddNormal(Float3.NegZAxis);
            mesh.AddNormal(Float3.NegZAxis);

            mesh.TextureCoordinates[0].AddTextureCoordinate(new Float2(0.0f, 0.0f));
            mesh.TextureCoordinates[0].AddTextureCoordinate(new Float2(1.0f, 0.0f));
            mesh.TextureCoordinates[0].AddTextureCoordinate(new Float2(1.0f, 1.0f));
            mesh.TextureCoordinates[0].AddTextureCoordinate(new Float2(0.0f, 0.0f));

            mesh.AddLineList(Indices);

            mesh.Transform(ProceduralTM);

            return mesh;
        }

        /// <summary>
        /// Generates a ground plane
        /// </summary>
        /// <param name="pgpd"></param>
        private static IMesh GenerateGroundPlane(ProceduralGroundPlaneData pgpd)
        {
            // The default has size 75; only Size is read, as the half extent.
            if (pgpd == null) pgpd = new ProceduralGroundPlaneData(75.0f, 2);

            // Vertices run (-,-), (+,-), (+,+), (-,+) on the XZ plane, and these indices cut the
            // quad along the 0-2 diagonal.
            short[] Indices = new short[] { 0, 2, 1, 0, 3, 2 };

            float groundSize = pgpd.Size;

            IMesh mesh = new Mesh();
            mesh.TextureCoordinates.CreateTextureCoordinateChannel(2);
            mesh.CreateVertexList();
            mesh.CreateNormalList();
            mesh.CreateFacesList();
            mesh.CreateAtlasList();

            // A single flat quad from -Size to +Size in X and Z at y = 0, so Size 75 gives a 150 ×
            // 150 square. The same 0..1 corners serve as both texture and atlas coordinates.
            mesh.AddVertex(new Float3(-groundSize, 0, -groundSize));
            mesh.AddVertex(new Float3(groundSize, 0, -groundSize));
            mesh.AddVertex(new Float3(groundSize, 0, groundSize));
            mesh.AddVertex(new Float3(-groundSize, 0, groundSize));

            mesh.TextureCoordinates[0].AddTextureCoordinate(new Float2(0, 0));
            mesh.TextureCoordinates[0].AddTextureCoordinate(new Float2(1.0f, 0));
            mesh.TextureCoordinates[0].AddTextureCoordinate(new Float2(1.0f, 1.0f));
            mesh.TextureCoordinates[0].AddTextureCoordinate(new Float2(0, 1.0f));

            mesh.AddNormal(Float3.YAxis);
            mesh.AddNormal(Float3.YAxis);
            mesh.AddNormal(Float3.YAxis);
            mesh.AddNormal(Float3.YAxis);

            mesh.AddAtlas(new Float2(0, 0));
            mesh.AddAtlas(new Float2(1.0f, 0));
            mesh.AddAtlas(new Float2(1.0f, 1.0f));
            mesh.AddAtlas(new Float2(0, 1.0f));

            mesh.AddTriangles(Indices);

            return mesh;
        }

        /// <summary>
        /// Generates a plane for a given cubemap axis applied as a cubemap texture
        /// </summary>
        private static IMesh GenerateCubeMapQuad()
        {
            // Six quads of two triangles each lay the cube out as a cross. Four run across the
            // middle strip (cells 0-1-6-5, 1-2-7-6, 2-3-8-7, 3-4-9-8), one sits above the second
            // cell (6-7-11-10) and one below it (12-13-2-1).
            short[] Indices = new short[] { 0, 6, 1, 0, 5, 6, 1, 7, 2, 1, 6, 7, 2, 8, 3, 2, 7, 8, 3, 9, 4, 3, 8, 9, 6, 11, 7, 6, 10, 11, 12, 2, 13, 12, 1, 2 };

            // 14 screen positions at z = -0.5: two rows of five at y = -0.25 and 0.25, spaced 0.5
            // apart in X, plus two vertices at y = 0.75 and two at y = -0.75 bounding the second
            // cell.
            Float3[] Vertices = new Float3[] {
            new Float3(-1,  -0.25f,  -0.5f),
            new Float3(-0.5f,  -0.25f,  -0.5f),
            new Float3(0,  -0.25f,  -0.5f),
            new Float3(0.5f,  -0.25f,  -0.5f),
            new Float3(1,  -0.25f,  -0.5f),

            new Float3(-1,  0.25f,  -0.5f),
            new Float3(-0.5f,  0.25f,  -0.5f),
            new Float3(0,  0.25f,  -0.5f),
            new Float3(0.5f,  0.25f,  -0.5f),
            new Float3(1,  0.25f,  -0.5f),

            new Float3(-0.5f,  0.75f,  -0.5f),
            new Float3(0,  0.75f,  -0.5f),

            new Float3(-0.5f,  -0.75f,  -0.5f),
            new Float3(0,  -0.75f,  -0.5f)
            };

            // Cube directions for each screen vertex, index for index. Vertices 0 and 4 share (-1,
            // 1, -1) and vertices 5 and 9 share (-1, 1, 1), so the two ends of the strip meet on
            // the same cube edge.
            Float3[] TexCoords = new Float3[] {
            new Float3(-1,  1,  -1),
            new Float3(-1,  -1,  -1),
            new Float3(1,  -1,  -1),
            new Float3(1,  1,  -1),
            new Float3(-1,  1,  -1),

            new Float3(-1,  1,  1),
            new Float3(-1,  -1,  1),
            new Float3(1,  -1,  1),
            new Float3(1,  1,  1),
            new Float3(-1,  1,  1),

            new Float3(-1,  1,  1),
            new Float3(1,  1,  1),

            new Float3(-1,  1,  -1),
            new Float3(1,  1,  -1),
            };

            // All 14 normals are Y, keeping the normal list as long as the vertex list.
            Float3[] Normals = new Float3[] {
            Float3.YAxis,Float3.YAxis,Float3.YAxis,Float3.YAxis,Float3.YAxis,Float3.YAxis,Float3.YAxis,Float3.YAxis,Float3.YAxis,
            Float3.YAxis,Float3.YAxis, Float3.YAxis, Float3.YAxis, Float3.YAxis
              };

            IMesh mesh = new Mesh();

            mesh.CreateVertexList();
            mesh.TextureCoordinates.CreateTextureCoordinateChannel(3);
            mesh.CreateFacesList();
            mesh.CreateNormalList();

            mesh.AddVertices(Vertices);

            mesh.TextureCoordinates[0].AddTextureCoordinates(TexCoords);

            mesh.AddNormals(Normals);

            mesh.AddTriangles(Indices);

            return mesh;
        }

        /// <summary>
        /// Generates a sphere with one end flattened
        /// </summary>
        private static IMesh GenerateGumdrop(ProceduralGumdropData pgd)
        {
            if (pgd == null) pgd = new ProceduralGumdropData(20.0f, 200.0f);

            // 64 latitude steps and 32 longitude steps give 65 rows of 33 vertices. The last
            // column of each row repeats the first for the texture seam.
            const int ractange_horiz = 32;
            const int ractange_vert = 64;
            IMesh mesh = new Mesh();

            mesh.CreateVertexList();
            mesh.CreateNormalList();
            mesh.TextureCoordinates.CreateTextureCoordinateChannel(2);
            mesh.CreateFacesList();

            // Reference point for the V coordinate: height Imageheight on the Y axis.
            Float3 hMidPoint = new Float3(0.0f, pgd.Imageheight, 0);

            for (int x = 0; x < ractange_vert + 1; x++)
            {
                // u runs 0..1 across the rows, taking the latitude from -π/2 to +π/2.
                float u = (float)x / (float)ractange_vert;
                float latitude = MathConstants.Pi * u - MathConstants.PiOverTwo;
                // influence blends the flattened shape (0) into the sphere (1). It is 0 up to
                // ArcBegin, linear between ArcBegin and ArcEnd, and 1 after. With ArcBegin 0.25
                // and ArcEnd 0.75, u = 0.5 gives 0.5.
                float influence = 0;
                if (u <= pgd.ArcBegin)
                    influence = 0;
                else if (pgd.ArcBegin < u && u < pgd.ArcEnd)
                    influence = (u - pgd.ArcBegin) / (pgd.ArcEnd - pgd.ArcBegin);
                else
                    influence = 1;


                for (int y = 0; y < ractange_horiz + 1; y++)
                {
                    float v = (float)y / (float)ractange_horiz;
                    float longitude = MathConstants.PiTwo * v;

                    // The sphere point is blended with a point in the horizontal plane at the same
                    // longitude.
                    Float3 point = Float3.FromPolar(longitude, latitude, pgd.Radius);
                    // The flat point's radius grows with u², times 2 when ArcEnd exceeds 0.5 and
                    // times 4 otherwise. With ArcEnd 0.75 and u = 0.5, the flat radius is 0.25 ×
                    // Radius × 2 = 0.5 × Radius.
                    Float3 point_flat = Float3.FromPolar(longitude, 0, u * u * pgd.Radius * (pgd.ArcEnd > 0.5f ? 2.0f : 4.0f));
                    Float3 final_point = Float3.Lerp(point_flat, point, influence);
                    mesh.AddVertex(final_point);
                    // Placeholder normal: the outward mesh gets real normals from BuildNormals at
                    // the end, while the inverted one keeps Y.
                    mesh.AddNormal(Float3.YAxis);

                    // V comes from the CalculatePsi angle of the point measured from hMidPoint, as
                    // 0.5 - psi / π.
                    float polar_to_u = Float3.CalculatePsi(Float3.Subtract(final_point, hMidPoint));

                    // U is 1 - v for the outward surface and v when inverted, mirroring the
                    // texture horizontally.
                    if (!pgd.InvertSurface)
                        mesh.TextureCoordinates[0].AddTextureCoordinate(new Float2(1.0f - v, 1.0f - ((polar_to_u * 1.0f) / MathConstants.Pi) - 0.5f));
                    else
                        mesh.TextureCoordinates[0].AddTextureCoordinate(new Float2(v, 1.0f - ((polar_to_u * 1.0f) / MathConstants.Pi) - 0.5f));
                }
            }

            // Vertex (x, y) sits at x × 33 + y. Each cell gives two triangles, and InvertSurface
            // uses the same quads with the opposite winding.
            for (int x = 0; x < ractange_vert; x++)
            {
                for (int y = 0; y < ractange_horiz; y++)
                {
                    int y_next = y + 1;

                    if (pgd.InvertSurface)
                    {
                        Int3 triangle1 = new Int3(x * (ractange_horiz + 1) + y, x * (ractange_horiz + 1) + y_next, (x + 1) * (ractange_horiz + 1) + y_next);
                        Int3 triangle2 = new Int3(x * (ractange_horiz + 1) + y, (x + 1) * (ractange_horiz + 1) + y_next, (x + 1) * (ractange_horiz + 1) + y);
                        mesh.AddTriangle(triangle1);
                        mesh.AddTriangle(triangle2);
                    }
                    else
                    {
                        Int3 triangle1 = new Int3(x * (ractange_horiz + 1) + y, (x + 1) * (ractange_horiz + 1) + y_next, x * (ractange_horiz + 1) + y_next);
                        Int3 triangle2 = new Int3(x * (ractange_horiz + 1) + y, (x + 1) * (ractange_horiz + 1) + y, (x + 1) * (ractange_horiz + 1) + y_next);
                        mesh.AddTriangle(triangle1);
                        mesh.AddTriangle(triangle2);
                    }
                }
            }

            // Only the outward surface is post-processed. Faceted vertices are collapsed first, so
            // normals and tangents are built over the collapsed vertex set. The inverted surface
            // keeps the placeholder Y normals and gets no tangents.
            if (pgd.InvertSurface == false)
            {
                MeshOperator.CollapseFacetedVertices(mesh);

                MeshOperator.BuildNormals(mesh);
                MeshOperator.BuildTangentsFromUVs(mesh);
            }

            return mesh;
        }

        /// <summary>
        /// Generates a cone mesh
        /// </summary>
        /// <param name="pcd"></param>
        private static IMesh GenerateCone(ProceduralConeData pcd)
        {
            if (pcd == null) pcd = new ProceduralConeData(1, 1);

            // 32 segments around the base; the loop runs 33 times, so the last step repeats the
            // first angle for the texture seam.
            const int rectangle_horiz = 32;
            IMesh mesh = new Mesh();
            mesh.CreateFacesList();
            mesh.CreateVertexList();
            mesh.CreateNormalList();
            mesh.CreateTangentList();
            mesh.TextureCoordinates.CreateTextureCoordinateChannel(2);

            Float3 c1;
            // Each step appends three vertices at 3 × step: the side rim point, the apex and the
            // cap rim point. The apex and rim are repeated per step so each side triangle can
            // carry its own normal and the cap can carry -Y.
            for (int horiz = 0; horiz <= rectangle_horiz; horiz++)
            {
                float u = (float)horiz / (float)rectangle_horiz;
                float longitude = MathConstants.PiTwo * u;
                Float3 circPoint = Float3.FromPolar(longitude, 0, pcd.Radius);
                // Offset lifts the whole cone along Y: the base sits at Offset and the apex at
                // Offset + Height.
                circPoint.Y = pcd.Offset;
                // The side normal tilts up by atan(Radius / Height).
                Float3 normalToCone = Float3.FromPolar(longitude, (float)Math.Atan((pcd.Radius / pcd.Height)), 1);
                // The tangent is the horizontal direction 90° ahead in longitude, along the rim.
                Float3 tangentToCone = Float3.FromPolar((float)(longitude + Math.PI / 2), 0, 1);

                mesh.AddVertex(circPoint);
                mesh.AddNormal(normalToCone);
                mesh.AddTangent(tangentToCone);
                // U is 1 - u; V is 1 at the base and 0 at the apex.
                mesh.TextureCoordinates[0].AddTextureCoordinate(new Float2(1 - u, 1));

                mesh.AddVertex(new Float3(0, pcd.Height + pcd.Offset, 0));
                mesh.AddNormal(normalToCone);
                mesh.AddTangent(tangentToCone);
                mesh.TextureCoordinates[0].AddTextureCoordinate(new Float2(1 - u, 0));

                mesh.AddVertex(circPoint);
                mesh.AddNormal(-Float3.YAxis);
                mesh.AddTangent(Float3.XAxis);
                mesh.TextureCoordinates[0].AddTextureCoordinate(new Float2(1 - u, 1));
            }
            // The cap centre lands at index (32 + 1) × 3 = 99.
            c1 = new Float3(0, pcd.Offset, 0);
            mesh.AddVertex(c1);
            mesh.AddNormal(-Float3.YAxis);
            mesh.AddTangent(Float3.XAxis);
            mesh.TextureCoordinates[0].AddTextureCoordinate(Float2.Origin);

            // Side triangle for step x: next rim point (x × 3 + 3), this rim point, this apex. For
            // x = 0 it is (3, 0, 1).
            for (int x = 0; x < rectangle_horiz; x++)
            {
                Int3 c = new Int3(x * 3 + 3, x * 3, x * 3 + 1);
                mesh.AddTriangle(c);
            }

            // Cap fan: next cap rim point (x × 3 + 5), the centre 99, this cap rim point. Without
            // Capped the base stays open, and the closure check reports a cone as closed only with
            // non-null data that has this flag set.
            if (pcd.Capped)
            {
                for (int x = 0; x < rectangle_horiz; x++)
                {
                    Int3 cap = new Int3(x * 3 + 5, (rectangle_horiz + 1) * 3, x * 3 + 2);
                    mesh.AddTriangle(cap);
                }
            }
            return mesh;
        }


        /// <summary>
        /// Generates a line based cone mesh
        /// </summary>
        /// <param name="pcd"></param>
        private static IMesh GenerateLineCone(ProceduralConeData pcd)
        {
            if (pcd == null) pcd = new ProceduralConeData(1, 1);

            const uint rectangle_horiz = 32;
            IMesh mesh = new Mesh();
            mesh.CreateVertexList();
            mesh.CreateNormalList();
            mesh.CreateLineList();

            // Builds the same vertex layout as GenerateCone, with side rim, apex and cap rim per
            // step and then the base centre, and matching normals. No tangents or texture
            // coordinates are added.
            for (uint horiz = 0; horiz <= rectangle_horiz; horiz++)
            {
                float u = (float)horiz / rectangle_horiz;
                float longitude = MathConstants.PiTwo * u;
                Float3 circPoint = Float3.FromPolar(longitude, 0, pcd.Radius);

                circPoint.Y = pcd.Offset;
                Float3 normalToCone = Float3.FromPolar(longitude, (float)Math.Atan((pcd.Radius / pcd.Height)), 1);

                mesh.AddVertex(circPoint);
                mesh.AddNormal(normalToCone);

                mesh.AddVertex(new Float3(0, pcd.Height + pcd.Offset, 0));
                mesh.AddNormal(normalToCone);

                mesh.AddVertex(circPoint);
                mesh.AddNormal(-Float3.YAxis);
            }
            Float3 c1 = new Float3(0, pcd.Offset, 0);
            mesh.AddVertex(c1);
            mesh.AddNormal(-Float3.YAxis);
            return mesh;
        }

        /// <summary>
        /// Generates an arc mesh
        /// </summary>
        /// <param name="pad"></param>
        private static IMesh GenerateArc(ProceduralArcData pad)
        {
            // The default is radius 1 over the full circle, from 0 to 2π.
            if (pad == null) pad = new ProceduralArcData(1, 0.0f, MathConstants.PiTwo);

            // The point count is 30 per radian of span, truncated, so the full circle gives
            // (int)(2π × 30) = 188 points and 187 segments. The span must yield at least two
            // points, about 0.067 rad; a negative span yields none.
            int num_segments = (int)((pad.AngleMax - pad.AngleMin) * 30);
            IMesh mesh = new Mesh();
            mesh.CreateLineList();
            mesh.CreateVertexList();
            mesh.CreateNormalList();

            for (int x = 0; x < num_segments; x++)
            {
                // Dividing by num_segments - 1 puts the first point at AngleMin and the last
                // exactly at AngleMax.
                float t = (float)x / (float)(num_segments - 1);
                float angle = pad.AngleMin + (pad.AngleMax - pad.AngleMin) * t;
                Float3 v1 = Float3.FromPolar(angle, 0, pad.Radius);
                mesh.AddVertex(v1);

                // The normal points radially outward at each point.
                Float3 normal = Float3.FromPolar(angle, 0, 1);
                mesh.AddNormal(normal);
            }

            // Consecutive points are joined, so the arc is open unless its span covers a full
            // turn.
            for (int x = 0; x < num_segments - 1; x++)
            {
                Int2 c = new Int2(x, x + 1);
                mesh.AddLine(c);
            }
            return mesh;
        }

        /// <summary>
        /// Creates a mesh that is a cross-hair grid
        /// </summary>
        private static IMesh GenerateGrid(ProceduralGridData pgd)
        {
            if (pgd == null) pgd = new ProceduralGridData();

            IMesh mesh = new Mesh();
            mesh.CreateVertexList();
            mesh.CreateNormalList();
            mesh.TextureCoordinates.CreateTextureCoordinateChannel(2);

            // Sized to the exact number of segments added below: (x + 1) × y lines along Z plus x
            // × (y + 1) along X, which equals 2xy + x + y. Cells (4, 3) gives 15 + 16 = 31.
            mesh.CreateLineList((pgd.Cells.x * pgd.Cells.y) * 2 + pgd.Cells.x + pgd.Cells.y);

            mesh.CreateTangentList();

            // The grid is centred on the origin in the XZ plane, with square cells of CellWidth.
            // Cells (4, 3) with CellWidth 1 starts at x = -2, z = -1.5.
            float originX = -(pgd.CellWidth * pgd.Cells.x) * 0.5f;
            float originZ = -(pgd.CellWidth * pgd.Cells.y) * 0.5f;

            // Vertex (vertX, vertY) has index vertX × (Cells.y + 1) + vertY, which the line pairs
            // below rely on.
            for (int vertX = 0; vertX <= pgd.Cells.x; vertX++)
            {
                for (int vertY = 0; vertY <= pgd.Cells.y; vertY++)
                {
                    float lerpedX = originX + vertX * pgd.CellWidth;
                    float lerpedY = originZ + vertY * pgd.CellWidth;
                    mesh.AddVertex(new Float3(lerpedX, 0, lerpedY));
                    mesh.AddNormal(Float3.YAxis);

                    // Texture coordinates span 0..1 across the grid, with V flipped.
                    float uvX = MathHelpers.Lerp(0.0f, 1.0f, (float)vertX / (float)pgd.Cells.x);
                    float uvY = MathHelpers.Lerp(0.0f, 1.0f, (float)vertY / (float)pgd.Cells.y);
                    mesh.TextureCoordinates[0].AddTextureCoordinate(new Float2(uvX, 1.0f - uvY));

                    mesh.AddTangent(Float3.XAxis);
                }
            }

            for (int vertX = 0; vertX <= pgd.Cells.x; vertX++)
            {
                for (int vertY = 0; vertY < pgd.Cells.y; vertY++)
                {

                    mesh.AddLine(new Int2(vertX * (pgd.Cells.y + 1) + vertY, vertX * (pgd.Cells.y + 1) + (vertY + 1)));
                }
            }

            for (int vertX = 0; vertX < pgd.Cells.x; vertX++)
            {
                for (int vertY = 0; vertY <= pgd.Cells.y; vertY++)
                {
                    mesh.AddLine(new Int2(vertX * (pgd.Cells.y + 1) + vertY, (vertX + 1) * (pgd.Cells.y + 1) + vertY));
                }
            }

            return mesh;
        }

        /// <summary>
        /// Generates a circle mesh
        /// </summary>
        /// <param name="pcd"></param>
        private static IMesh GenerateCircle(ProceduralCircleData pcd)
        {
            if (pcd == null) pcd = new ProceduralCircleData(1);

            // The segment count aims at about 0.05 units of circumference per segment, clamped to
            // 32..256. Rings are 20 per unit of radius, clamped to 5..100. Radius 1 gives
            // (int)(6.283 / 0.05) = 125 segments and 20 rings.
            int num_segments = MathHelpers.Clamp((int)((pcd.Radius * 2.0f * MathConstants.Pi) / 0.05f), 32, 256);
            int num_rings = MathHelpers.Clamp((int)(pcd.Radius * 20), 5, 100);

            IMesh mesh = new Mesh();
            mesh.CreateFacesList();
            mesh.CreateVertexList();
            mesh.CreateNormalList();
            mesh.CreateTangentList();

            // Index 0 is the centre; point x of ring r is at 1 + r × segments + x. The disc gets
            // no texture coordinates.
            mesh.AddVertex(Float3.Origin);
            mesh.AddNormal(Float3.YAxis);
            mesh.AddTangent(Float3.XAxis);

            for (int r = 0; r < num_rings; r++)
            {
                // Rings are evenly spaced with the outermost at the full radius; with 20 rings,
                // ring 0 sits at radius / 20.
                float radius = pcd.Radius * ((r + 1f) / num_rings);
                for (int x = 0; x < num_segments; x++)
                {
                    // The angle divides by segments - 1, so the last point of each ring lands on
                    // the first and closes the ring without wrapping indices.
                    Float3 v1 = Float3.FromPolar(((float)x / (num_segments - 1)) * 2.0f * MathConstants.Pi, 0, radius);
                    mesh.AddVertex(v1);
                    mesh.AddNormal(Float3.YAxis);
                    mesh.AddTangent(Float3.XAxis);
                }
            }

            // Fan from the centre to the innermost ring.
            for (int x = 0; x < num_segments - 1; x++)
            {
                mesh.AddTriangle(new Int3(0, x + 2, x + 1));
            }
            // Quads between ring r and ring r + 1, two triangles each. The total is (s - 1) + 2
            // (rings - 1)(s - 1) triangles: 124 + 2 × 19 × 124 = 4836 for radius 1.
            for (int r = 0; r < num_rings - 1; r++)
            {
                for (int x = 0; x < num_segments - 1; x++)
                {
                    mesh.AddTriangle(new Int3(1 + r * num_segments + x, 1 + r * num_segments + (x + 1), 1 + (r + 1) * num_segments + (x + 1)));
                    mesh.AddTriangle(new Int3(1 + r * num_segments + x, 1 + (r + 1) * num_segments + (x + 1), 1 + (r + 1) * num_segments + x));
                }
            }
            return mesh;
        }

        /// <summary>
        /// Generates a line
        /// </summary>
        /// <param name="pld"></param>
        private static IMesh GenerateLine(ProceduralLineData pld)
        {
            if (pld == null) pld = new ProceduralLineData();

            IMesh mesh = new Mesh();
            mesh.CreateLineList();
            mesh.CreateNormalList();
            mesh.CreateVertexList();

            mesh.AddVertex(pld.Point);
            mesh.AddVertex(pld.Point2);

            // Both endpoints get the unit direction from Point to Point2 as their normal.
            mesh.AddNormal(Float3.Normalize(pld.Point2 - pld.Point));
            mesh.AddNormal(Float3.Normalize(pld.Point2 - pld.Point));

            mesh.AddLine(new Int2(0, 1));

            return mesh;
        }

        /// <summary>
        /// Generates a cylinder
        /// </summary>
        /// <param name="pcd"></param>
        /// <returns></returns>
        private static IMesh GenerateCylinder(ProceduralCylinderData pcd)
        {
            if (pcd == null) pcd = new ProceduralCylinderData(1, 1);

            // Aims at about 0.1 units of circumference per segment, clamped to 32..256; radius 1
            // gives (int)(6.283 / 0.1) = 62.
            int num_segments = MathHelpers.Clamp((int)((pcd.Radius * 2.0f * MathConstants.Pi) / 0.1f), 32, 256);

            IMesh mesh = new Mesh();
            mesh.CreateVertexList();
            mesh.TextureCoordinates.CreateTextureCoordinateChannel(2);
            mesh.CreateNormalList();
            mesh.CreateTangentList();
            mesh.CreateFacesList();

            // Vertices appended per step: side bottom and side top, plus one cap rim vertex for
            // each enabled cap. Every piece of index arithmetic below multiplies by this stride.
            int strips = 2 + (pcd.TopCap == true ? 1 : 0) + (pcd.BottomCap == true ? 1 : 0);

            // Runs num_segments + 1 steps, so the seam column repeats the first angle with U = 0
            // where the first column has U = 1.
            for (int x = 0; x <= num_segments; x++)
            {
                float u = (float)x / num_segments;
                float longitude = MathConstants.PiTwo * u;
                Float3 cylinder = Float3.FromPolar(longitude, 0, pcd.Radius);
                Float3 cylinderTangent = Float3.FromPolar(longitude + MathConstants.PiOverTwo, 0, 1);

                // The side runs from y = 0 to y = Length; V is 1 at the bottom and 0 at the top.
                mesh.AddVertex(new Float3(cylinder.X, 0, cylinder.Z));
                mesh.AddNormal(new Float3(cylinder.X, 0, cylinder.Z));
                mesh.AddTangent(new Float3(cylinder.Z, 0, -cylinder.X));
                mesh.TextureCoordinates[0].AddTextureCoordinate(new Float2(1.0f - u, 1));


                mesh.AddVertex(new Float3(cylinder.X, pcd.Length, cylinder.Z));
                mesh.AddNormal(new Float3(cylinder.X, 0, cylinder.Z));
                mesh.AddTangent(new Float3(cylinder.Z, 0, -cylinder.X));
                mesh.TextureCoordinates[0].AddTextureCoordinate(new Float2(1.0f - u, 0));


                if (pcd.BottomCap)
                {
                    mesh.AddVertex(new Float3(cylinder.X, 0, cylinder.Z));
                    mesh.AddNormal(-Float3.YAxis);
                    mesh.AddTangent(Float3.XAxis);
                    mesh.TextureCoordinates[0].AddTextureCoordinate(new Float2(1.0f - u, 1));
                }

                if (pcd.TopCap)
                {
                    mesh.AddVertex(new Float3(cylinder.X, pcd.Length, cylinder.Z));
                    mesh.AddNormal(Float3.YAxis);
                    mesh.AddTangent(Float3.XAxis);
                    mesh.TextureCoordinates[0].AddTextureCoordinate(new Float2(1.0f - u, 0));
                }

            }

            // The cap centres follow all steps: the bottom centre at (num_segments + 1) × strips
            // and the top centre one after it. With both caps and 62 segments, strips is 4, so
            // they are 252 and 253.
            mesh.AddVertex(Float3.Origin);
            mesh.AddNormal(-Float3.YAxis);
            mesh.AddTangent(Float3.XAxis);
            mesh.TextureCoordinates[0].AddTextureCoordinate(new Float2(0, 0));

            mesh.AddVertex(new Float3(0, pcd.Length, 0));
            mesh.AddNormal(Float3.YAxis);
            mesh.AddTangent(Float3.XAxis);
            mesh.TextureCoordinates[0].AddTextureCoordinate(new Float2(0, 0));

            for (int x = 0; x < num_segments; x++)
            {
                // Side quad for step x: t1 = (next bottom, this bottom, this top) and t2 = (next
                // bottom, this top, next top). With strips 2 and x = 0 these are (2, 0, 1) and (2,
                // 1, 3).
                Int3 t1 = new Int3(x * strips + strips, x * strips, x * strips + 1);
                Int3 t2 = new Int3(x * strips + strips, x * strips + 1, x * strips + strips + 1);
                mesh.AddTriangle(t1);
                mesh.AddTriangle(t2);

                // The bottom-cap vertex is at offset 2 and the top-cap vertex at the last offset
                // (strips - 1) within each step. They are built every pass but added only when the
                // matching flag is set.
                Int3 cap1 = new Int3(x * strips + strips + 2, (num_segments + 1) * strips, x * strips + 2);
                Int3 cap2 = new Int3(x * strips + 2 * strips - 1, x * strips + strips - 1, (num_segments + 1) * strips + 1);
                if (pcd.BottomCap)
                {
                    mesh.AddTriangle(cap1);
                }
                if (pcd.TopCap)
                {
                    mesh.AddTriangle(cap2);
                }
            }
            return mesh;
        }

        /// <summary>
        /// Generates an arrow
        /// </summary>
        /// <param name="pad"></param>
        private static IMesh GenerateArrow(ProceduralArrowData pad)
        {
            if (pad == null) pad = new ProceduralArrowData(3);
            const int num_segments = 32;

            IMesh mesh = new Mesh();
            mesh.CreateVertexList();
            mesh.TextureCoordinates.CreateTextureCoordinateChannel(2);
            mesh.CreateNormalList();
            mesh.CreateFacesList();

            // First block, three vertices per step at 3 × step: shaft bottom, shaft top, and a
            // bottom-cap rim copy facing -Y. Its 33 steps fill indices 0-98.
            for (int x = 0; x <= num_segments; x++)
            {
                float u = (float)x / num_segments;
                float longitude = MathConstants.PiTwo * u;
                Float3 arrow1 = Float3.FromPolar(longitude, 0, pad.CylinderRadius);
                Float3 tangentToCyl1 = Float3.FromPolar(longitude + MathConstants.PiOverTwo, 0, 1);

                mesh.AddVertex(new Float3(arrow1.X, 0, arrow1.Z));
                mesh.AddNormal(new Float3(arrow1.X, 0, arrow1.Z));
                mesh.TextureCoordinates[0].AddTextureCoordinate(new Float2(u, 0));

                // The shaft runs from y = 0 to CylinderLength, with V 0 at the bottom and 1 at the
                // top.
                mesh.AddVertex(new Float3(arrow1.X, pad.CylinderLength, arrow1.Z));
                mesh.AddNormal(new Float3(arrow1.X, 0, arrow1.Z));
                mesh.TextureCoordinates[0].AddTextureCoordinate(new Float2(u, 1));

                mesh.AddVertex(new Float3(arrow1.X, 0, arrow1.Z));
                mesh.AddNormal(-Float3.YAxis);
                mesh.TextureCoordinates[0].AddTextureCoordinate(new Float2(u, 0));
            }

            // Second block, two vertices per step from index 99: the cone base rim at height
            // CylinderLength with radius ConeRadius, then the apex at CylinderLength + ConeLength.
            for (int x = 0; x <= num_segments; x++)
            {
                float v = (float)x / num_segments;
                float longitude = MathConstants.PiTwo * v;
                Float3 arrow2 = Float3.FromPolar(longitude, 0, pad.ConeRadius);
                // The cone normal tilts up by atan(ConeRadius / ConeLength).
                Float3 normalToCone = Float3.FromPolar(longitude, (float)Math.Atan((pad.ConeRadius / pad.ConeLength)), 1);

                mesh.AddVertex(new Float3(arrow2.X, pad.CylinderLength, arrow2.Z));
                mesh.AddNormal(normalToCone);
                mesh.TextureCoordinates[0].AddTextureCoordinate(new Float2(v, 0.5f));

                mesh.AddVertex(new Float3(0, pad.ConeLength + pad.CylinderLength, 0));
                mesh.AddNormal(normalToCone);
                mesh.TextureCoordinates[0].AddTextureCoordinate(new Float2(v, 1));

            }

            // Third block, two vertices per step from index 165: the shaft radius and the cone
            // radius at the top of the shaft, both facing -Y, forming the ring under the head.
            for (int x = 0; x <= num_segments; x++)
            {
                float u = (float)x / num_segments;
                float longitude = MathConstants.PiTwo * u;

                Float3 arrow1 = Float3.FromPolar(longitude, 0, pad.CylinderRadius);
                Float3 arrow2 = Float3.FromPolar(longitude, 0, pad.ConeRadius);

                mesh.AddVertex(new Float3(arrow1.X, pad.CylinderLength, arrow1.Z));
                mesh.AddNormal(-Float3.YAxis);
                mesh.TextureCoordinates[0].AddTextureCoordinate(new Float2(u, 1));

                mesh.AddVertex(new Float3(arrow2.X, pad.CylinderLength, arrow2.Z));
                mesh.AddNormal(-Float3.YAxis);
                mesh.TextureCoordinates[0].AddTextureCoordinate(new Float2(u, 1));
            }

            // Other vertices
            mesh.AddVertex(Float3.Origin);
            // The bottom-cap centre lands at index 33 × 7 = 231, after 99 + 66 + 66 vertices.
            mesh.AddNormal(-Float3.YAxis);
            mesh.TextureCoordinates[0].AddTextureCoordinate(Float2.Origin);

            // create triangles for cylinder part
            for (int x = 0; x < num_segments; x++)
            {
                Int3 t1 = new Int3(x * 3 + 3, x * 3, x * 3 + 1);
                Int3 t2 = new Int3(x * 3 + 3, x * 3 + 1, x * 3 + 4);
                mesh.AddTriangle(t1);
                mesh.AddTriangle(t2);

                // Bottom-cap fan: next cap rim (x × 3 + 5), this cap rim (x × 3 + 2) and the
                // centre 231.
                Int3 cap1 = new Int3((x * 3) + 5, (x * 3) + 2, (num_segments + 1) * 7);
                mesh.AddTriangle(cap1);
            }

            // Create triangles for cone part
            for (int x = 0; x < num_segments; x++)
            {
                // Cone side: next base rim, this base rim and this apex, offset by 99. For x = 0
                // it is (101, 99, 100).
                Int3 t1 = new Int3((x * 2) + 2 + ((num_segments + 1) * 3), (x * 2) + ((num_segments + 1) * 3), (x * 2) + 1 + ((num_segments + 1) * 3));
                mesh.AddTriangle(t1);
            }

            // Create triangles for cylinder cap
            for (int x = 0; x < num_segments; x++)
            {
                // Ring quads between shaft and head, offset by 165, with the inner vertex at even
                // and the outer at odd positions. For x = 0 they are (167, 165, 166) and (167,
                // 166, 168).
                Int3 t1 = new Int3((x * 2) + 2 + ((num_segments + 1) * 5), (x * 2) + ((num_segments + 1) * 5), (x * 2) + 1 + ((num_segments + 1) * 5));
                Int3 t2 = new Int3((x * 2) + 2 + ((num_segments + 1) * 5), (x * 2) + 1 + ((num_segments + 1) * 5), (x * 2) + 3 + ((num_segments + 1) * 5));
                mesh.AddTriangle(t1);
                mesh.AddTriangle(t2);
            }

            // Tangents are derived only once all vertices, texture coordinates and faces exist; no
            // tangent list is filled by hand here.
            MeshOperator.BuildTangentsFromUVs(mesh);
            return mesh;
        }

        /// <summary>
        /// Generates the geometry for a torus
        /// </summary>
        /// <param name="ptd"></param>
        public static IMesh GenerateTorus(ProceduralTorusData ptd)
        {
            if (ptd == null) ptd = new ProceduralTorusData(1, 0.2f);

            float path_radius = ptd.Radius;

            // Makes 60 rings per π radians of sweep, truncated, so a full turn gives 120. The
            // sweep must be about π/30 or more to give the two rings the indexing needs.
            int sectionsCount = (int)(((ptd.Arcmax - ptd.Arcmin) / Math.PI) * 60);
            // 16 quads around the tube, with 17 vertices per ring because the last repeats the
            // first at v = 1.
            int pathCount = 16;

            IMesh mesh = new Mesh();

            mesh.CreateVertexList();
            mesh.CreateFacesList();
            mesh.CreateNormalList();
            mesh.CreateTangentList();
            mesh.CreateAtlasList();
            mesh.TextureCoordinates.CreateTextureCoordinateChannel(2);

            for (int path = 0; path < sectionsCount; path++)
            {
                for (int dist = 0; dist <= pathCount; dist++)
                {
                    // u divides by sectionsCount - 1, so the first ring sits at Arcmin and the
                    // last at Arcmax. For a full turn those two rings coincide in position but
                    // remain separate vertices.
                    float u = path / (sectionsCount - 1f);
                    float path_angle = ((ptd.Arcmax - ptd.Arcmin) * u) + ptd.Arcmin;
                    float v = (float)dist / pathCount;
                    float section_angle = MathConstants.PiTwo * v;

                    Float3 c2 = Float3.FromPolar(path_angle, 0, ptd.Radius);
                    // The section normal is the direction at the path angle tilted by the section
                    // angle; the vertex is the path point plus this normal times Tuberadius.
                    Float3 normal = Float3.FromPolar(path_angle, section_angle, 1);
                    // The tangent follows the path, 90° ahead of the path angle.
                    Float3 t1 = Float3.FromPolar((float)(path_angle + Math.PI / 2), 0, 1);

                    Float3 v1 = c2 + normal * ptd.Tuberadius;

                    // The same (u, v) goes to texture channel 0 and to the atlas.
                    Float2 atlasUv = new Float2(u, v);
                    mesh.AddVertex(v1);
                    mesh.AddNormal(normal);
                    mesh.TextureCoordinates[0].AddTextureCoordinate(atlasUv);
                    mesh.AddAtlas(atlasUv);
                    mesh.AddTangent(t1);
                }
            }

            // Vertex (path, dist) sits at path × 17 + dist. A full turn gives 120 × 17 = 2040
            // vertices and 119 × 16 × 2 = 3808 triangles.
            for (int path = 0; path < sectionsCount - 1; path++)
            {
                for (int dist = 0; dist < pathCount; dist++)
                {
                    int next_dist = dist + 1;
                    Int3 triangle1 = new Int3(path * (pathCount + 1) + dist, path * (pathCount + 1) + next_dist, (path + 1) * (pathCount + 1) + next_dist);
                    Int3 triangle2 = new Int3(path * (pathCount + 1) + dist, (path + 1) * (pathCount + 1) + next_dist, (path + 1) * (pathCount + 1) + dist);
                    mesh.AddTriangle(triangle1);
                    mesh.AddTriangle(triangle2);
                }
            }

            return mesh;
        }

        /// <summary>
        /// Generates a combination of procedural geometry primitives
        /// </summary>
        /// <param name="pcd"></param>
        public static IMesh GenerateCombination(ProceduralCombinationData pcd)
        {
            // Null data returns null, unlike the other generators, which fall back to defaults.
            if (pcd == null) return null;

            var vAllMeshes = new List<IMesh>();

            // pcd.data drives the count; pcd.type must have at least as many entries, with type[i]
            // pairing with data[i].
            for (int i = 0; i < pcd.data.Count; i++)
            {
                // Each part's data is cast to ProceduralMeshData, so entries of any other class
                // become null and that part's generator uses its default. Going through
                // GenerateProcedural applies each part's own Transform before merging.
                var newMesh = ProceduralMeshCreator.GenerateProcedural((ProceduralMeshType)pcd.type[i], pcd.data[i] as ProceduralMeshData);
                // A null result, for example from an unknown type, is added too; MeshCombiner
                // receives the list exactly as built.
                vAllMeshes.Add(newMesh);
            }

            var theMesh = MeshCombiner.Combine(vAllMeshes);

            return theMesh;
        }

        /// <summary>
        /// Determine the mesh closure, given the creation inputs if this was a procedural mesh
        /// Otherwise the mesh is assumed to be a "triangle soup"
        /// </summary>
        /// <param name="type"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static bool DetermineMeshClosureFromProceduralInitialization(ProceduralMeshType type, IProceduralMeshData data)
        {
            // Box and Cylinder count as closed when both caps are set, or when data is not of
            // their data class. Sphere, Gumdrop and Torus always count as closed, and Cone only
            // with non-null data that has Capped set. Every other type, Combination included, is
            // reported open.
            switch(type)
            {
            case ProceduralMeshType.Box:
                    var box_data = data as ProceduralBoxData;
                    // && binds tighter than ||, so this reads null || (BottomCap && TopCap), as in
                    // the cylinder case.
                    return box_data == null || box_data.BottomCap && box_data.TopCap;

                case ProceduralMeshType.Cylinder:
                    var cyl_data = data as ProceduralCylinderData;
                    return cyl_data == null || (cyl_data.BottomCap && cyl_data.TopCap);

                case ProceduralMeshType.Sphere:
                case ProceduralMeshType.Gumdrop:
                case ProceduralMeshType.Torus:
                    return true;

                case ProceduralMeshType.Cone:
                    var cone_data = data as ProceduralConeData;
                    return cone_data != null && cone_data.Capped;

            default:
                return false;
            }
        }

        /// <summary>
        /// Determine the mesh planar properties, given the creation inputs if this is a known procedural mesh
        /// Otherwise the mesh is assumed to be a "triangle soup", and the caller should assume a NON-PLANAR input
        /// 
        /// -------------
        /// !! KNOWN ISSUE !! This function does not work well if procedural data is passed for "procedural combination mesh"
        /// -------------
        /// </summary>
        /// 
        /// <param name="type"></param>
        /// <param name="data"></param>
        /// <param name="meshPlane"></param>
        /// <returns></returns>
        public static bool DeterminePlanarityFromProceduralInitialization(ProceduralMeshType type, IProceduralMeshData data, out Plane meshPlane)
        {
            // ground-plane and gumdrop are quad patches with local matrix specifying the plane. 
            if (type == ProceduralMeshType.GroundPlane || type == ProceduralMeshType.Gumdrop)
            {
                // Both types cast to ProceduralGroundPlaneData; when that gives null, the result
                // is the plane y = 0 with normal Y, and any Transform on the data is ignored.
                var grd_data = data as ProceduralGroundPlaneData;

                if (grd_data != null)
                {
                    // get the local/world space plane from the matrix data
                    meshPlane = Plane.FromNormalAndPoint(Float3.YAxis, Float3.Origin).Transform(grd_data.Transform);
                }
                else
                {
                    // default to the standard ground-plane definition
                    meshPlane = Plane.FromNormalAndPoint(Float3.YAxis, Float3.Origin);
                }

                // Always true for these types, with meshPlane set on both paths.
                return true;
            }
            // plane is a quad patch with local matrix specifying the plane. similar to above but with a different plane definition
            else if (type == ProceduralMeshType.Plane)
            {
                var pln_data = data as ProceduralPlaneData;

                // The Plane generator's mesh lies in pln_data.Plane before data.Transform is
                // applied, so transforming the stored plane by Transform gives the plane of the
                // final mesh.
                if (pln_data != null)
                {
                    // get the local/world space plane from the plan data
                    meshPlane = pln_data.Plane.Transform(pln_data.Transform);
                }
                else
                {
                    // default to the standard ground-plane definition
                    meshPlane = Plane.FromNormalAndPoint(Float3.YAxis, Float3.Origin);
                }

                return true;
            }
            // circle's are flat
            else if (type == ProceduralMeshType.Circle)
            {
                // GenerateCircle builds in the XZ plane at y = 0, so the Y-up plane through the
                // origin, moved by the data's Transform, contains the disc. The data is not cast
                // here, so any data object's Transform is used.
                if(data != null)
                {
                    meshPlane = Plane.FromNormalAndPoint(Float3.YAxis, Float3.Origin).Transform(data.Transform);
                }
                else
                {
                    meshPlane = Plane.FromNormalAndPoint(Float3.YAxis, Float3.Origin);
                }

                return true;
            }

            // The out parameter must be set on every path, so types not handled above get a
            // default Plane and false.
            meshPlane = new Plane();

            return false;
        }
    }
}
