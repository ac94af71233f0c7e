using System;
using System.Collections.Generic;

using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Interfaces.Draw
{
    /// <summary>
    /// Represents an interface to a mesh in Panarchy space. Meshes can be composed of any combination of vertices, colors, normals, texture coordinates,
    /// triangles, quads, polys, line, lineloops and tristrips
    /// </summary>
    public interface IMesh : ICloneable
    {
        /// <summary>
        /// Gets the vertices of this mesh
        /// </summary>
        List<Float3> Vertices { get; }

        /// <summary>
        /// Gets the colors of this mesh
        /// </summary>
        List<Color4> Colors { get; }

        /// <summary>
        /// Gets the normals of this mesh.
        /// </summary>
        List<Float3> Normals { get; }

        /// <summary>
        /// Gets the tangents of this mesh.
        /// </summary>
        List<Float3> Tangents { get; }

        /// <summary>
        /// Gets the texture atlases of this mesh, ie: the collection of 2 dimensional texture maps.
        /// </summary>
        List<Float2> Atlas { get; }

        /// <summary>
        /// Gets the triangular faces of this mesh.
        /// </summary>
        List<Int3> Faces { get; }

        /// <summary>
        /// Gets the triangular faces of this mesh, in triangle strip format.
        /// </summary>
        List<int> FacesStrip { get; }

        /// <summary>
        /// Gets the lines of this mesh.
        /// </summary>
        List<Int2> Lines { get; }

        /// <summary>
        /// Gets the points of this mesh.
        /// </summary>
        List<int> Points { get; }

        /// <summary>
        /// Gets the TwoSided PRT data, in PRT M2 format. This is M2 coefficients, in the same order as the
        /// vertices. For a given vertex, the coeffs are of the form 
        ///     [1 0 0 0] for the first sample
        ///     [0 2 0 0] for the second sample
        ///     etc...
        /// </summary>
        PRTData TwoSidedPrtData { get; set; }

        /// <summary>
        /// Gets the PRT data, in PRT M2 format. This is M2 coefficients, in the same order as the
        /// vertices. For a given vertex, the coeffs are of the form 
        ///     [1 0 0 0] for the first sample
        ///     [0 2 0 0] for the second sample
        ///     etc...
        /// </summary>
        PRTData PrtData { get; set; }

        /// <summary>
        /// Two-sided AO data for the mesh. HasTwoSidedAOCoeffs reports whether it is present.
        /// CreateTwoSidedAOCoeffList and CreateTwoSidedCompressedAOCoeffList are the allocating
        /// counterparts.
        /// </summary>
        AOMeshData TwoSidedAOData { get; set; }

        /// <summary>
        /// Gets the texture coordinates of this mesh. A mesh may have zero to any number of channels. Individual channels can be specified in a sparse fashion,
        /// without the need to initialize all intermediate channels.
        /// </summary>
        IMeshTextureCoordinates TextureCoordinates { get; }

        /// <summary>
        /// Gets the bounding box of this mesh's geometry.
        /// </summary>
        AxisAlignedBoundingBox BoundingBox { get; }

        /// <summary>
        /// Gets a value indicating whether this is a mesh has vertices or not.
        /// </summary>
        bool HasVertices { get; }

        /// <summary>
        /// Gets a value indicating whether this instance has colors or not.
        /// </summary>
        bool HasColors { get; }

        /// <summary>
        /// Gets a value indicating whether this instance has any types of texture coordinates or not.
        /// </summary>
        bool HasAnyTextureCoordinates { get; }

        /// <summary>
        /// Gets a value indicating whether this instance has normals or not.
        /// </summary>
        bool HasNormals { get; }

        /// <summary>
        /// Gets a value indicating whether this instance has tangents or not.
        /// </summary>
        bool HasTangents { get; }

        /// <summary>
        /// Gets a value indicating whether this instance has atlases or not.
        /// </summary>
        bool HasAtlas { get; }

        /// <summary>
        /// Gets a value indicating whether this instance has face data or not.
        /// </summary>
        bool HasFaces { get; }

        /// <summary>
        /// Gets a value indicating whether this instance has face strip data or not.
        /// </summary>
        bool HasFacesStrip { get; }

        /// <summary>
        /// Gets a value indicating whether this instance has either face data or strip data or not.
        /// </summary>
        bool HasAnyFaces { get; }

        /// <summary>
        /// Gets a value indicating whether this instance has lines or not.
        /// </summary>
        bool HasLines { get; }

        /// <summary>
        /// Gets a value indicating whether this instance has points or not.
        /// </summary>
        bool HasPoints { get; }

        /// <summary>
        /// Gets a value indicating whether this instance has PRT data or not.
        /// </summary>
        bool HasPrtCoeffs { get; }

        /// <summary>
        /// Gets a value indicating whether this instance has TwoSided PRT data or not.
        /// </summary>
        bool HasTwoSidedPrtCoeffs { get; }

        /// <summary>
        /// Gets a value indicating whether this instance has TwoSided AO data or not.
        /// </summary>
        bool HasTwoSidedAOCoeffs { get; }

        /// <summary>
        /// Gets the number of total indices [ 3 * num faces + 2 * num lines + 2 * total length of linestrips + total points ]
        /// </summary>
        int NumTotalIndices { get; }

        /// <summary>
        /// Gets the number of [ num faces + num lines + total length of linestrips + total points ]
        /// </summary>
        int PrimitiveCount { get; }

        /// <summary> call only from Mesh module, giving the list to the user can
        /// compromise the entire system.
        /// </summary>
        void CreateVertexList();

        /// <summary> call only from Mesh module, giving the list to the user can
        /// compromise the entire system.
        /// </summary>
        void CreateVertexList(int estimatedCount);

        /// <summary>
        /// call only from Mesh module, giving the list to the user can
        /// compromise the entire system. All AddXX() on this class should
        /// be used instead of exposing the lists as a whole.
        /// This method will far, far out perform call to Vertices.Add().
        /// </summary>
        void AddVertex(Float3 v, bool updateBoundingBox = true);

        /// <summary> call only from Mesh module, giving the list to the user can
        /// compromise the entire system. All AddXX() on this class should
        /// be used instead of exposing the lists as a whole.
        /// This method will far, far out perform calls to
        /// Vertices.Add().
        /// </summary>
        void AddVertices(IEnumerable<Float3> v, bool updateBoundingBox = true);

        /// <summary> call only from Mesh module, giving the list to the user can
        /// compromise the entire system.
        /// </summary>
        void CreateColorList();

        /// <summary> call only from Mesh module, giving the list to the user can
        /// compromise the entire system.
        /// </summary>
        void CreateColorList(int estimatedCount);

        /// <summary>
        /// call only from Mesh module, giving the list to the user can
        /// compromise the entire system. All AddXX() on this class should
        /// be used instead of exposing the lists as a whole.
        /// This method will far, far out perform call to Colors.Add().
        /// </summary>
        int AddColor(Color4 c);

        /// <summary> call only from Mesh module, giving the list to the user can
        /// compromise the entire system. All AddXX() on this class should
        /// be used instead of exposing the lists as a whole.
        /// This method will far, far out perform calls to
        /// Colors.Add().
        /// </summary>
        void AddColors(IEnumerable<Color4> cs);

        /// <summary> call only from Mesh module, giving the list to the user can
        /// compromise the entire system.
        /// </summary>
        void CreateNormalList();

        /// <summary> call only from Mesh module, giving the list to the user can
        /// compromise the entire system.
        /// </summary>
        void CreateNormalList(int estimatedCount);

        /// <summary>
        /// call only from Mesh module, giving the list to the user can
        /// compromise the entire system. All AddXX() on this class should
        /// be used instead of exposing the lists as a whole.
        /// This method will far, far out perform call to Normals.Add().
        /// </summary>
        int AddNormal(Float3 n);

        /// <summary> call only from Mesh module, giving the list to the user can
        /// compromise the entire system. All AddXX() on this class should
        /// be used instead of exposing the lists as a whole.
        /// This method will far, far out perform calls to
        /// Normals.Add().
        /// </summary>
        void AddNormals(IEnumerable<Float3> ns);

        /// <summary> call only from Mesh module, giving the list to the user can
        /// compromise the entire system.
        /// </summary>
        void CreateTangentList();

        /// <summary> call only from Mesh module, giving the list to the user can
        /// compromise the entire system.
        /// </summary>
        void CreateTangentList(int initialCapacity);

        /// <summary>
        /// call only from Mesh module, giving the list to the user can
        /// compromise the entire system. All AddXX() on this class should
        /// be used instead of exposing the lists as a whole.
        /// This method will far, far out perform call to Tangents.Add().
        /// </summary>
        int AddTangent(Float3 tan);

        /// <summary> call only from Mesh module, giving the list to the user can
        /// compromise the entire system. All AddXX() on this class should
        /// be used instead of exposing the lists as a whole.
        /// This method will far, far out perform calls to
        /// Tangents.Add().
        /// </summary>
        void AddTangents(IEnumerable<Float3> tans);

        /// <summary> call only from Mesh module, giving the list to the user can
        /// compromise the entire system.
        /// </summary>
        void CreateAtlasList();

        /// <summary> call only from Mesh module, giving the list to the user can
        /// compromise the entire system.
        /// </summary>
        void CreateAtlasList(int initialCapacity);

        /// <summary>
        /// call only from Mesh module, giving the list to the user can
        /// compromise the entire system. All AddXX() on this class should
        /// be used instead of exposing the lists as a whole.
        /// This method will far, far out perform call to Atlas.Add().
        /// </summary>
        int AddAtlas(Float2 atl);

        /// <summary> call only from Mesh module, giving the list to the user can
        /// compromise the entire system. All AddXX() on this class should
        /// be used instead of exposing the lists as a whole.
        /// This method will far, far out perform calls to
        /// Atlas.Add().
        /// </summary>
        void AddAtlas(IEnumerable<Float2> atlases);

        /// <summary> Allocates data and enables the PRT coefficient stream.
        /// </summary>
        void CreatePRTCoeffList();

        /// <summary> Allocates data and enables the PRT coefficient stream.
        /// </summary>
        /// <param name="numverts">The expected number of vertices.</param>
        void CreatePRTCoeffList(int numverts);

        /// <summary> Allocates data and enables the PRT coefficient stream.
        /// </summary>
        void CreateTwoSidedPRTCoeffList();

        /// <summary> Allocates data and enables the PRT coefficient stream.
        /// </summary>
        /// <param name="numverts">The expected number of vertices.</param>
        void CreateTwoSidedPRTCoeffList(int numverts);

        /// <summary>
        /// This is the parameterless form of the compressed PRT stream allocation. Compressed
        /// coefficients are bytes, see AddCompressedPRTCoeff(byte), while the uncompressed stream
        /// from CreatePRTCoeffList holds floats, see AddPRTCoeff(float). The numverts overload
        /// takes the expected vertex count up front.
        /// </summary>
        void CreateCompressedPRTCoeffList();

        /// <summary> Allocates data and enables the PRT coefficient stream.
        /// </summary>
        /// <param name="numverts">The expected number of vertices.</param>
        void CreateCompressedPRTCoeffList(int numverts);

        /// <summary> Allocates data and enables the PRT coefficient stream.
        /// </summary>
        void CreateTwoSidedCompressedPRTCoeffList();

        /// <summary> Allocates data and enables the PRT coefficient stream.
        /// </summary>
        /// <param name="numverts">The expected number of vertices.</param>
        void CreateTwoSidedCompressedPRTCoeffList(int numverts);


        /// <summary>
        /// This is the parameterless form of the two-sided AO allocation. It pairs with
        /// AddTwoSidedAOCoeffs and AddTwoSidedAOCoeffsAtVertex, which work with float coefficients,
        /// and with HasTwoSidedAOCoeffs for querying. The numverts overload below takes the
        /// expected vertex count.
        /// </summary>
        void CreateTwoSidedAOCoeffList();

        /// <summary> Allocates data and enables the PRT coefficient stream.
        /// </summary>
        /// <param name="numverts">The expected number of vertices.</param>
        void CreateTwoSidedAOCoeffList(int numverts);

        /// <summary>
        /// This is the parameterless form of the compressed two-sided AO allocation. Its
        /// coefficients are bytes, see AddTwoSidedCompressedAOCoeffs(IEnumerable&lt;byte&gt;),
        /// unlike the float stream from CreateTwoSidedAOCoeffList. Keep the compressed and
        /// uncompressed add calls matched to the list that was created.
        /// </summary>
        void CreateTwoSidedCompressedAOCoeffList();

        /// <summary> Allocates data and enables the PRT coefficient stream.
        /// </summary>
        /// <param name="numverts">The expected number of vertices.</param>
        void CreateTwoSidedCompressedAOCoeffList(int numverts);

        /// <summary> 
        /// Adds the PRT coefflist compressed to the array of compressed coeffs.
        /// </summary>
        /// <param name="coeff">The coeff to add.</param>
        /// <returns>The vertex index of the added coeff list.</returns>
        int AddCompressedPRTCoeff(byte coeff);

        /// <summary> 
        /// Adds the relevant PRT coefficients at a particular vertex from a source mesh to this mesh.
        /// The meshes are assumed to have the same number of samples per vertex.
        /// </summary>
        /// <param name="sourceMesh">The source mesh.</param>
        /// <param name="vert">The vert.</param>
        void AddCompressedPRTCoeffsAtVertex(int vert, IMesh sourceMesh);

        /// <summary> 
        /// Adds the PRT coefflist compressed to the array of compressed   TwoSided coeffs .
        /// </summary>
        /// <param name="coeff">The coeff to add.</param>
        /// <returns>The vertex index of the added coeff list.</returns>
        int AddTwoSidedCompressedPRTCoeff(byte coeff);

        /// <summary>
        /// Adds the relevant AO coefficients at a particular vertex from a source mesh to this mesh.
        /// The meshes are assumed to have the same number of samples per vertex.
        /// </summary>
        /// <param name="sourceMesh">The source mesh.</param>
        /// <param name="vert">The vert.</param>
        void AddTwoSidedAOCoeffsAtVertex(int vert, IMesh sourceMesh);
        /// <summary>
        /// Adds the relevant AO coefficients at a particular vertex from a source mesh to this mesh.
        /// The meshes are assumed to have the same number of samples per vertex.
        /// </summary>
        /// <param name="sourceMesh">The source mesh.</param>
        /// <param name="vert">The vert.</param>
        void AddTwoSidedCompressedAOCoeffsAtVertex(int vert, IMesh sourceMesh);

        /// <summary>
        /// This copies the compressed two-sided PRT coefficients of one vertex from sourceMesh into
        /// this mesh. It is the byte counterpart of AddTwoSidedPRTCoeffsAtVertex. As with the other
        /// AtVertex methods, both meshes are assumed to have the same number of samples per vertex.
        /// </summary>
        void AddTwoSidedCompressedPRTCoeffsAtVertex(int vert, IMesh sourceMesh);


        /// <summary>
        /// This appends many compressed PRT coefficients at once and is the bulk form of
        /// AddCompressedPRTCoeff(byte). Coefficients are stored in vertex order, so a vertex's
        /// samples must be contiguous and in sample order.
        /// </summary>
        void AddCompressedPRTCoeffs(IEnumerable<byte> coeffs);

        /// <summary>
        /// This is the bulk byte form of AddTwoSidedCompressedPRTCoeff. It feeds the two-sided
        /// stream, not the one-sided stream filled by AddCompressedPRTCoeffs.
        /// </summary>
        void AddTwoSidedCompressedPRTCoeffs(IEnumerable<byte> coeffs);

        /// <summary> 
        /// Adds the PRT coeff to the array of coeffs.
        /// </summary>
        /// <param name="coeff">The coeff to add.</param>
        /// <returns>The vertex index of the added coeff list.</returns>
        int AddPRTCoeff(float coeff);
        /// <summary> 
        /// Adds the relevant PRT coefficients at a particular vertex from a source mesh to this mesh.
        /// The meshes are assumed to have the same number of samples per vertex.
        /// </summary>
        /// <param name="sourceMesh">The source mesh.</param>
        /// <param name="vert">The vert.</param>
        void AddPRTCoeffsAtVertex(int vert, IMesh sourceMesh);

        /// <summary> 
        /// Adds the PRT coeff to the array of coeffs.
        /// </summary>
        /// <param name="coeff">The coeff to add.</param>
        /// <returns>The vertex index of the added coeff list.</returns>
        int AddTwoSidedPRTCoeff(float coeff);
        /// <summary>
        /// Adds the relevant PRT coefficients at a particular vertex from a source mesh to this mesh.
        /// The meshes are assumed to have the same number of samples per vertex.
        /// </summary>
        /// <param name="sourceMesh">The source mesh.</param>
        /// <param name="vert">The vert.</param>
        void AddTwoSidedPRTCoeffsAtVertex(int vert, IMesh sourceMesh);

        /// <summary>
        /// This is the bulk float form of AddPRTCoeff. Per the PrtData docs, coefficients run in
        /// the same order as the vertices, so with 4 samples per vertex, vertex 2 occupies entries
        /// 8 to 11.
        /// </summary>
        void AddPRTCoeffs(IEnumerable<float> coeffs);

        /// <summary>
        /// This is the bulk float form of AddTwoSidedPRTCoeff and feeds TwoSidedPrtData rather than
        /// PrtData.
        /// </summary>
        void AddTwoSidedPRTCoeffs(IEnumerable<float> coeffs);

        /// <summary>
        /// This bulk-appends byte coefficients to the compressed two-sided AO stream created by
        /// CreateTwoSidedCompressedAOCoeffList.
        /// </summary>
        void AddTwoSidedCompressedAOCoeffs(IEnumerable<byte> coeffs);
 
        /// <summary>
        /// This bulk-appends float coefficients to the two-sided AO stream created by
        /// CreateTwoSidedAOCoeffList.
        /// </summary>
        void AddTwoSidedAOCoeffs(IEnumerable<float> coeffs);


        /// <summary> call only from Mesh module, giving the list to the user can
        /// compromise the entire system.
        /// </summary>
        void CreateFacesList();

        /// <summary> call only from Mesh module, giving the list to the user can
        /// compromise the entire system.
        /// </summary>
        void CreateFacesList(int initialCapacity);

        /// <summary> call only from Mesh module, giving the list to the user can
        /// compromise the entire system.
        /// </summary>
        void CreateFacesStripList();

        /// <summary> call only from Mesh module, giving the list to the user can
        /// compromise the entire system.
        /// </summary>
        void CreateFacesStripList(int initialCapacity);

        /// <summary> call only from Mesh module, giving the list to the user can
        /// compromise the entire system.
        /// </summary>
        void CreateFacesStripList(List<int> striplist);

        /// <summary> Clears the faces.
        /// </summary>
        void ClearFaces();

        /// <summary> Clears the faces strip
        /// </summary>
        void ClearFacesStrip();

        /// <summary>
        /// Normals are a per-vertex attribute. If clearing leaves them out of step with Vertices,
        /// CheckArrayLengthMatching reports the mismatch, and EnforceArrayLengthMatching is the
        /// call that brings the attribute arrays back to one length.
        /// </summary>
        void ClearNormals();

        /// <summary>
        /// call only from Mesh module, giving the list to the user can
        /// compromise the entire system. All AddXX() on this class should
        /// be used instead of exposing the List as a whole.
        /// this method will far, far out perform call to Faces.Add
        /// </summary>
        void AddTriangle(Int3 tri);

        /// <summary> call only from Mesh module, giving the list to the user can
        /// compromise the entire system. All AddXX() on this class should
        /// be used instead of exposing the List as a whole.
        /// this method will far, far out perform calls to Faces.Add
        /// </summary>
        void AddTriangles(IEnumerable<Int3> tris);

        /// <summary> Calls Faces.Add for every Int3 in tris, adding offset to ALL entries of tris prior to putting them in the array,
        /// This is a convenient way of merging 2 groups of faces with shared vertices
        /// </summary>
        void AddTrianglesWithOffset(List<Int3> tris, int offset);

        /// <summary> this is a convenient method for adding triangle data from a file to a mesh.
        /// performs the equivilant of AddTriangle with each set of 3 indices in newtris
        /// </summary>
        void AddTriangles(short[] newtris);

        /// <summary> call only from Mesh module, giving the list to the user can
        /// compromise the entire system. All AddXX() on this class should
        /// be used instead of exposing the List as a whole.
        /// this method will far, far out perform call to Faces.Add
        /// NOTE: make sure that before calling this method you should always
        /// call CreateFacesStripList() before calling this function.
        /// </summary>
        void AddFacesStrip(int index);

        /// <summary>
        /// Calls Faces.Add for every integer in striplist, adding offset to ALL entries of streiplist prior to putting them in the array,
        /// This is a convenient way of merging 2 groups of faces with shared vertices
        /// NOTE: make sure that before calling this method you should always
        /// call CreateFacesStripList() before calling this function.
        /// </summary>
        void AddFacesStripWithOffset(List<int> striplist, int offset);

        /// <summary> call only from Mesh module, giving the list to the user can
        /// compromise the entire system. All AddXX() on this class should
        /// be used instead of exposing the List as a whole.
        /// the addition of a quadrangle will split the quad into two triangles.
        /// </summary>
        void AddQuadrangle(Int4 quad);

        /// <summary>
        /// call only from Mesh module, giving the list to the user can
        /// compromise the entire system. All AddXX() on this class should
        /// be used instead of exposing the List as a whole.
        /// the addition of quads will split each quad into two triangles.
        /// </summary>
        void AddQuadrangles(int[] newquads);

        /// <summary>
        /// Call only from Mesh module, giving the list to the user can
        /// compromise the entire system. All AddXX() on this class should
        /// be used instead of exposing the List as a whole.
        /// the addition of quads will split each quad into two triangles.
        /// </summary>
        void AddQuadrangles(List<Int4> newquads);

        /// <summary>
        /// call only from Mesh module, giving the list to the user can
        /// compromise the entire system. All AddXX() on this class should
        /// be used instead of exposing the List as a whole.
        /// the addition of a poly will split the poly into a fan of component triangles.
        /// The effect of this is to convert from a TriangleFan to just plain Triangle list.
        /// </summary>
        void AddPolygon(List<int> newpoly);

        /// <summary>
        /// call only from Mesh module, giving the list to the user can
        /// compromise the entire system. All AddXX() on this class should
        /// be used instead of exposing the List as a whole.
        /// the addition of a poly will split the poly into a fan of component triangles.
        /// The effect of this is to convert from a TriangleFan to just plain Triangle list.
        /// </summary>
        void AddPolygon(int[] newpoly);

        /// <summary> call only from Mesh module, giving the list to the user can
        ///compromise the entire system.
        /// </summary>
        void CreateLineList();

        /// <summary> call only from Mesh module, giving the list to the user can
        /// compromise the entire system.
        /// </summary>
        void CreateLineList(int initialCapacity);

        /// <summary>
        /// call only from Mesh module, giving the list to the user can
        /// compromise the entire system. All AddXX() on this class should
        /// be used instead of exposing the List as a whole.
        /// this method will far, far out perform call to Lines.Add
        /// </summary>
        void AddLine(Int2 l);

        /// <summary>
        /// add a line strip (connects each index to the next)
        /// this is a convenience command for adding a set of lines
        /// that are connected end to end in a list. each line index is
        /// used twice, except for the first and last.
        /// </summary>
        void AddLineStrip(List<int> newlines);

        /// <summary>
        /// add a line strip (connects each index to the next)
        /// this is a convenience command for adding a set of lines
        /// that are connected end to end in a list. each line index is
        /// used twice, except for the first and last.
        /// </summary>
        void AddLineStrip(int[] newlines);

        /// <summary>
        /// add a line strip (connects each index to the next)
        /// this is a convenience command for adding a set of lines
        /// that are connected end to end in a list. each line index is
        /// used twice, except for the first and last.
        /// </summary>
        void AddLineStrip(short[] newlines);

        /// <summary>
        /// add a line list (connects each index in pairs)
        /// this is a convenience command for adding a set of lines
        /// wher each index specifies the first or second endpoint of a line in a list
        /// </summary>
        void AddLineList(List<int> newlines);

        /// <summary>
        /// add a line list (connects each index in pairs)
        /// this is a convenience command for adding a set of lines
        /// wher each index specifies the first or second endpoint of a line in a list
        /// </summary>
        void AddLineList(int[] newlines);

        /// <summary>
        /// add a line list (connects each index in pairs)
        /// this is a convenience command for adding a set of lines
        /// wher each index specifies the first or second endpoint of a line in a list
        /// </summary>
        void AddLineList(short[] newlines);

        /// <summary>
        /// This appends the Int2 pairs unchanged, unlike AddLinesWithOffset. For comparison, a
        /// strip of 4 indices from AddLineStrip gives 3 lines, and a list of 4 indices from
        /// AddLineList gives 2. Each line counts 2 in NumTotalIndices and 1 in PrimitiveCount.
        /// </summary>
        void AddLines(List<Int2> newlines);

        /// <summary> Calls Lines.Add() for every Int2 in newlines, adding offset to ALL entries of newlines before adding them,
        /// This is a convenient way of merging 2 groups of lines with shared vertices
        /// </summary>
        void AddLinesWithOffset(List<Int2> newlines, int offset);

        /// <summary> call only from Mesh module, giving the list to the user can
        /// compromise the entire system.
        /// </summary>
        void CreatePointList();

        /// <summary> call only from Mesh module, giving the list to the user can
        /// compromise the entire system.
        /// </summary>
        void CreatePointList(int initialCapacity);

        /// <summary>
        /// call only from Mesh module, giving the list to the user can
        /// compromise the entire system. All AddXX() on this class should
        /// be used instead of exposing the List as a whole.
        /// </summary>
        void AddPoint(int p);

        /// <summary> 
        /// call only from Mesh module, giving the list to the user can
        /// compromise the entire system. All AddXX() on this class should
        /// be used instead of exposing the List as a whole.
        /// </summary>
        void AddPoints(List<int> points);

        /// <summary> 
        /// call only from Mesh module, giving the list to the user can
        /// compromise the entire system. All AddXX() on this class should
        /// be used instead of exposing the List as a whole.
        /// </summary>
        void AddPoints(params int[] points);

        /// <summary> 
        /// Calls Points.Add() for every index in points, adding offset to ALL entries of points before adding them,
        /// This is a convenient way of merging 2 groups of points with shared vertices
        /// </summary>
        void AddPointsWithOffset(List<int> newpoints, int offset);


        /// <summary>
        /// transforms all vertices, normals and positional information with world transform
        /// </summary>
        void Transform(Matrix34 transform);

        /// <summary>
        /// transforms vertices, normals and positional information within the indicated region with world transform
        /// </summary>
        void TransformSubRegion(Matrix34 transform, int firstvert, int numverts);

        /// <summary> call only from Mesh module, giving the list to the user can
        /// compromise the entire system. Use this method to enforce all vertex attribute
        /// arrays being the same length.
        /// </summary>
        void EnforceArrayLengthMatching();

        /// <summary>
        /// duplicate the vertex with contents in this mesh, and return the index
        /// of the new vertex
        /// </summary>
        int DuplicateVertex(int index);

        /// <summary>
        /// duplicate the vertex with contents in this mesh, and return the index
        /// of the new vertex, also put this duplicated vertex into the designated mesh
        /// </summary>
        int DuplicateVertexIntoMesh(int index, IMesh destinationMesh);

        /// <summary>
        /// replace all occurances of the indicated source vertex with the new destination vertex
        /// </summary>
        void ChangeFaceVertex(int faceindex, int sourcevertex, int destinationvertex);

        /// <summary> Returns a boolean indicating whether or not the vertex
        /// is the same as another vertex a certain tolerance away.
        /// </summary>
        /// <param name="vert1">first vertex to compare, in mesh space</param>
        /// <param name="vert2">second vertex to compare, in mesh space</param>
        /// <param name="tolerance">maximum difference between two vectors</param>
        /// <returns>true if within tolerance, false otherwise</returns>
        bool CheckVertexMatching(int vert1, int vert2, float tolerance, VertexComparisonOptions options);

        /// <summary> call only from Mesh module, giving the list to the user can
        ///compromise the entire system. Use this method to enforce all vertex attribute
        /// arrays being the same length.
        ///
        /// Returns a boolean indicating whether or not the calculated count
        /// for the individual arrays, including the vertex array, are aligned.
        /// </summary>
        bool CheckArrayLengthMatching();

        /// <summary>
        /// sets all allocated arrays to Trim() to free up unallocated memory.
        ///
        /// this method is different from the individual CompactMemory on
        /// IMeshTextureCoordinate interface and its derivatives.
        /// </summary>
        void CompactMemory();

        /// <summary>
        /// recalculates the bounding box of this mesh after geometry
        /// changes have been made
        /// </summary>
        void RecalculateBoundingBox();

        /// <summary> empties the atlases if they exist
        /// </summary>
        void ClearAtlas();
 
       /// <summary> empties the PRTData table if it exists
        /// </summary>
        void ClearPRTData();
    }
}
