/*
 * Holds a mesh as parallel per-vertex lists (positions, colors, normals, tangents, atlas
 * coordinates, texture-coordinate channels, and coefficient blocks of 9, 18 or 2 values per
 * vertex) plus index topology as triangles, a triangle strip, lines and points. The attribute and
 * topology lists start out null, so a Create*List call must come before the matching Add* calls,
 * which append without null checks; the Has* properties treat a null list and an empty list alike.
 * Vertex adds, TransformSubRegion and RecalculateBoundingBox keep the bounding box in step with
 * the positions. DuplicateVertexIntoMesh, EnforceArrayLengthMatching and CheckArrayLengthMatching
 * rely on entry i of each attribute list belonging to vertex i.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Draw;

namespace Daldarix.Common.Graphics.Geometry
{
    /// <summary>
    /// The getters below hand out the live lists rather than copies, so code that edits them
    /// changes this mesh directly and skips any bounding-box bookkeeping. Clone builds new lists
    /// for the list-backed data when an independent mesh is needed.
    /// </summary>
    [Serializable]
    public class Mesh : IMesh, ICloneable
    {
        #region Vertex Data

        // position vectors
        private List<Float3> _vertices;
        /// <summary>
        /// Adding through this list leaves the bounding box untouched. AddVertex or AddVertices
        /// with updateBoundingBox set, or a RecalculateBoundingBox call afterwards, keeps the box
        /// in step with the positions.
        /// </summary>
        public List<Float3> Vertices
        {
            get { return _vertices; }
        }

        // colors
        private List<Color4> _colors;
        /// <summary>
        /// Entry i is the color of vertex i. CheckArrayLengthMatching compares its length against
        /// the vertex count, and EnforceArrayLengthMatching pads it with white.
        /// </summary>
        public List<Color4> Colors
        {
            get { return _colors; }
        }

        /// <summary>
        /// Created together with the mesh, so it stays non-null unless a caller assigns null
        /// through PrtData, and the Create*PRTCoeffList methods rebuild it in that case. Its
        /// coefficient lists hold 9 values per vertex, as float or as byte.
        /// </summary>
        private PRTData _prtData = new PRTData();
        public PRTData PrtData
        {
            get { return _prtData; }
            set { _prtData = value; }
        }

        /// <summary>
        /// Same layout as the one-sided data, but with 18 values per vertex in each list, so vertex
        /// v owns entries v*18 through v*18+17.
        /// </summary>
        private PRTData _twoSidedPrtData = new PRTData();
        public PRTData TwoSidedPrtData
        {
            get { return _twoSidedPrtData; }
            set { _twoSidedPrtData = value; }
        }

        /// <summary>
        /// Holds 2 values per vertex, as float or as byte, plus the bias, scale and smoothed flag
        /// that Clone copies across.
        /// </summary>
        private AOMeshData _twoSidedAOData = new AOMeshData();
        public AOMeshData TwoSidedAOData
        {
            get { return _twoSidedAOData; }
            set { _twoSidedAOData = value; }
        }

        // texture coordinates
        private readonly IMeshTextureCoordinates _texturecoordinates = new MeshTextureCoordinates();
        /// <summary>
        /// The channel set is readonly and created with the mesh, so this getter never returns null
        /// and HasAnyTextureCoordinates can read its channel count without a null check.
        /// </summary>
        public IMeshTextureCoordinates TextureCoordinates
        {
            get { return _texturecoordinates; }
        }

        // normals
        private List<Float3> _normals;
        /// <summary>
        /// TransformSubRegion renormalizes these after transforming them, and CheckVertexMatching
        /// compares them by direction only, so their length carries no meaning for either.
        /// </summary>
        public List<Float3> Normals
        {
            get { return _normals; }
        }

        // tangents
        private List<Float3> _tangents;
        /// <summary>
        /// AddTangent stores the origin in place of any tangent with a NaN component, and
        /// EnforceArrayLengthMatching pads missing entries with the origin too.
        /// </summary>
        public List<Float3> Tangents
        {
            get { return _tangents; }
        }

        // atlases
        private List<Float2> _atlas;
        /// <summary>
        /// CheckVertexMatching compares these against the squared tolerance whatever comparison
        /// options are passed.
        /// </summary>
        public List<Float2> Atlas
        {
            get { return _atlas; }
        }

        // bounding box
        private AxisAlignedBoundingBox _boundingbox;
        /// <summary>
        /// The constructor sets this to a point at the origin, CreateVertexList resets it to
        /// accumulation start values, and vertex adds, TransformSubRegion and
        /// RecalculateBoundingBox rewrite or grow it.
        /// </summary>
        public AxisAlignedBoundingBox BoundingBox
        {
            get { return _boundingbox; }
        }
        #endregion

        #region Topology

        // faces
        private List<Int3> _faces;
        /// <summary>
        /// Each entry holds three vertex indices. AddQuadrangle, AddQuadrangles and AddPolygon
        /// split larger shapes into these triangles before storing them.
        /// </summary>
        public List<Int3> Faces
        {
            get { return _faces; }
        }

        // facesstrip
        private List<int> _facesStrip;
        /// <summary>
        /// A flat index list. PrimitiveCount counts a strip of n indices as n - 2 triangles.
        /// </summary>
        public List<int> FacesStrip
        {
            get { return _facesStrip; }
        }

        // lines
        private List<Int2> _lines;
        /// <summary>
        /// Each entry is a pair of vertex indices. Strip input and list input both end up here as
        /// separate pairs.
        /// </summary>
        public List<Int2> Lines
        {
            get { return _lines; }
        }

        // points
        private List<int> _points;
        /// <summary>
        /// Each entry is a single vertex index.
        /// </summary>
        public List<int> Points
        {
            get { return _points; }
        }

        #region Properties

        /// <summary>
        /// checks whether the VertexDataType is okay
        /// </summary>
        public bool HasVertices
        {
            // False for a null list as well as for an empty one. Many methods below return early
            // or skip vertex work when this is false.
            get { return _vertices != null && _vertices.Count > 0; }
        }

        public bool HasColors
        {
            // Colors are optional, so a null list only makes this false and never counts as an
            // error.
            get { return _colors != null && _colors.Count > 0; }
        }

        public bool HasAnyTextureCoordinates
        {
            // Reads the channel count directly, since the channel set is created with the mesh and
            // never replaced.
            get { return _texturecoordinates.NumberOfChannels > 0; }
        }

        public bool HasNormals
        {
            get { return _normals != null && _normals.Count > 0; }
        }

        public bool HasTangents
        {
            get { return _tangents != null && _tangents.Count > 0; }
        }

        public bool HasAtlas
        {
            get { return _atlas != null && _atlas.Count > 0; }
        }

        /// <summary>
        /// checks whether the TopologyFaces is okay
        /// </summary>
        public bool HasFaces
        {
            get { return _faces != null && _faces.Count > 0; }
        }

        public bool HasFacesStrip
        {
            get { return _facesStrip != null && _facesStrip.Count > 0; }
        }

        public bool HasAnyFaces
        {
            // True when either triangle form is present, so a mesh holding only a strip still
            // counts as having faces.
            get { return HasFaces || HasFacesStrip; }
        }

        /// <summary>
        /// checks whether the TopologyLines is okay
        /// </summary>
        public bool HasLines
        {
            get { return _lines != null && _lines.Count > 0; }
        }

        /// <summary>
        /// checks whether the TopologyPoints is okay
        /// </summary>
        public bool HasPoints
        {
            get { return _points != null && _points.Count > 0; }
        }

        public bool HasPrtCoeffs
        {
            get
            {
                // True when either the float list or the compressed list has entries. Code that
                // needs one particular form has to check that list itself, as
                // DuplicateVertexIntoMesh does.
                return _prtData != null 
                    && ((_prtData.SelfShadowCoeffs != null && _prtData.SelfShadowCoeffs.Count > 0)
                        || (_prtData.CompressedSelfShadowCoeffs != null && _prtData.CompressedSelfShadowCoeffs.Count > 0));
            }
        }

        public bool HasTwoSidedPrtCoeffs
        {
            get
            {
                // Same test as HasPrtCoeffs, applied to the two-sided data with its 18 values per
                // vertex.
                return _twoSidedPrtData != null
                       && ((_twoSidedPrtData.SelfShadowCoeffs != null && _twoSidedPrtData.SelfShadowCoeffs.Count > 0)
                           || (_twoSidedPrtData.CompressedSelfShadowCoeffs != null
                               && _twoSidedPrtData.CompressedSelfShadowCoeffs.Count > 0));
            }
        }

        public bool HasTwoSidedAOCoeffs
        {
            get
            {
                // True when either the float or the compressed AO list has entries.
                return _twoSidedAOData != null
                       && ((_twoSidedAOData.AOCoeffs != null && _twoSidedAOData.AOCoeffs.Count > 0)
                           || (_twoSidedAOData.CompressedAOCoeffs != null
                               && _twoSidedAOData.CompressedAOCoeffs.Count > 0));
            }
        }

        /// <summary>
        /// Number of indices references to vertices made by all list elements
        /// </summary>
        public int NumTotalIndices
        {
            get
            {
                // Adds three indices per triangle, one per strip entry, two per line and one per
                // point. Example: 2 triangles, a 5-entry strip, 3 lines and 4 points give 6 + 5 +
                // 6 + 4 = 21.
                int ret = 0;
                if (_faces != null) ret += _faces.Count * 3;
                if (_facesStrip != null) ret += _facesStrip.Count;
                if (_lines != null) ret += _lines.Count * 2;
                if (_points != null) ret += _points.Count;

                return ret;
            }
        }

        /// <summary>
        /// Number of primitives returned by all list elements
        /// </summary>
        public int PrimitiveCount
        {
            get
            {
                // Triangles, lines and points count one each, and a strip of n indices counts as n
                // - 2 triangles. With the same example as above: 2 + 3 + 3 + 4 = 12.
                int ret = 0;
                if (_faces != null) ret += _faces.Count;
                if (_facesStrip != null) ret += _facesStrip.Count - 2;
                if (_lines != null) ret += _lines.Count;
                if (_points != null) ret += _points.Count;

                return ret;
            }
        }
        /// <summary>
        /// Wraps a single pair of vertex indices.
        /// </summary>
        public struct LineInfo
        {
            public Int2 indices;
        }

        #endregion

        #endregion

        /// <summary>
        /// Leaves every attribute and topology list null and gives the box zero size at the origin.
        /// A mesh that never receives vertices keeps reporting that box.
        /// </summary>
        public Mesh()
        {
            _boundingbox.min = Float3.Origin;
            _boundingbox.max = Float3.Origin;
        }

        /// <summary>
        /// Vertices
        /// </summary>
        public void CreateVertexList()
        {
            // Creates the vertex list with no capacity hint.
            CreateVertexList(0);
        }
        public void CreateVertexList(int estimatedCount)
        {
            // Replaces any existing vertex list, so earlier positions are dropped. The count only
            // sets the starting capacity, not the length.
            _vertices = new List<Float3>(estimatedCount);
            // Resets the box so that the first vertex added with a box update defines it, rather
            // than the box also stretching to include the origin.
            _boundingbox.SetAccumulationStartValues();
        }
        public void AddVertex(Float3 v, bool updateBoundingBox)
        {
            // Requires CreateVertexList to have run first. The box grows only when the flag is
            // set, so adds without it leave the box behind until RecalculateBoundingBox runs.
            _vertices.Add(v);
            if (updateBoundingBox) _boundingbox.ExpandToInclude(v);
        }
        public void AddVertices(IEnumerable<Float3> v, bool updateBoundingBox)
        {
            // The box is grown from the new positions before they are appended. With the flag off,
            // the positions are added and the box is left as it is.
            if (updateBoundingBox)
                foreach (Float3 a in v)
                    _boundingbox.ExpandToInclude(a);
            _vertices.AddRange(v);
        }


        /// <summary>
        /// Colors
        /// </summary>
        public void CreateColorList()
        {
            CreateColorList(0);
        }
        public void CreateColorList(int estimatedCount)
        {
            // Replaces any existing color list, like CreateVertexList does for positions.
            _colors = new List<Color4>(estimatedCount);
        }
        /// <summary>
        /// Colors
        /// </summary>
        public int AddColor(Color4 c)
        {
            _colors.Add(c);
            // Returns the index of the new color, which is Count - 1 after the add. Example:
            // adding to a list of 4 returns 4.
            return _colors.Count - 1;
        }

        public void AddColors(IEnumerable<Color4> cs)
        {
            _colors.AddRange(cs);
        }

        /// <summary>
        /// Normals
        /// </summary>
        public void CreateNormalList()
        {
            CreateNormalList(0);
        }
        public void CreateNormalList(int estimatedCount)
        {
            // Replaces any existing normal list, dropping earlier normals.
            _normals = new List<Float3>(estimatedCount);
        }
        public int AddNormal(Float3 n)
        {
            _normals.Add(n);
            // Returns the position of the new normal in the list, Count - 1 after the add.
            return _normals.Count - 1;
        }
        public void AddNormals(IEnumerable<Float3> ns)
        {
            _normals.AddRange(ns);
        }

        /// <summary>
        /// Tangents
        /// </summary>
        public void CreateTangentList()
        {
            CreateTangentList(0);
        }
        public void CreateTangentList(int estimatedCount)
        {
            // Unlike the vertex, color and normal lists, an existing tangent list is kept here, so
            // calling this twice does not drop earlier tangents.
            if (_tangents == null) _tangents = new List<Float3>(estimatedCount);
        }
        public int AddTangent(Float3 tan)
        {
            // A tangent with a NaN in any component is stored as the origin. Example: (NaN, 0, 1)
            // becomes (0, 0, 0). Infinite components are not caught by this test.
            if (float.IsNaN(tan.X) || float.IsNaN(tan.Y) || float.IsNaN(tan.Z))
            {
                tan = Float3.Origin;
            }
            _tangents.Add(tan);
            return _tangents.Count - 1;
        }

        public void AddTangents(IEnumerable<Float3> tans)
        {
            // The range overload appends the values as given, without the NaN replacement that
            // AddTangent does.
            _tangents.AddRange(tans);
        }

        /// <summary>
        /// Atlases
        /// </summary>
        public void CreateAtlasList()
        {
            CreateAtlasList(0);
        }
        public void CreateAtlasList(int estimatedCount)
        {
            // Like CreateTangentList, this keeps an existing atlas list and only creates one when
            // none is present.
            if (_atlas == null) _atlas = new List<Float2>(estimatedCount);
        }
        public int AddAtlas(Float2 tan)
        {
            // Returns the index of the new atlas entry.
            _atlas.Add(tan);
            return _atlas.Count - 1;
        }

        public void AddAtlas(IEnumerable<Float2> tans)
        {
            _atlas.AddRange(tans);
        }

        #region PRT Coeff


        public void CreatePRTCoeffList()
        {
            CreatePRTCoeffList(0);
        }
        /// <summary>
        /// Initializes PRT data structure
        /// </summary>
        public void CreatePRTCoeffList(int numverts)
        {
            // Rebuilds the container if a caller has nulled it, and keeps an existing float list
            // untouched. The capacity is 9 per vertex, so numverts 100 reserves 900 entries.
            if (_prtData == null)
                _prtData = new PRTData();

            if (_prtData.SelfShadowCoeffs == null)
                _prtData.SelfShadowCoeffs = new List<float>(numverts * 9);

        }

        public void CreateTwoSidedPRTCoeffList()
        {
            CreateTwoSidedPRTCoeffList(0);
        }
        public void CreateTwoSidedPRTCoeffList(int numverts)
        {
            if (_twoSidedPrtData == null)
                _twoSidedPrtData = new PRTData();

            if (_twoSidedPrtData.SelfShadowCoeffs == null)
                _twoSidedPrtData.SelfShadowCoeffs = new List<float>(numverts * 18);

        }

        public void CreateCompressedPRTCoeffList()
        {
            CreateCompressedPRTCoeffList(0);
        }

        public void CreateCompressedPRTCoeffList(int numverts)
        {
            if (_prtData == null)
                _prtData = new PRTData();

            if (_prtData.CompressedSelfShadowCoeffs == null)
                _prtData.CompressedSelfShadowCoeffs = new List<byte>(numverts * 9);
        }

        public void CreateTwoSidedCompressedPRTCoeffList()
        {
            CreateTwoSidedCompressedPRTCoeffList(0);
        }

        public void CreateTwoSidedCompressedPRTCoeffList(int numverts)
        {
            if (_twoSidedPrtData == null)
                _twoSidedPrtData = new PRTData();

            if (_twoSidedPrtData.CompressedSelfShadowCoeffs == null)
                _twoSidedPrtData.CompressedSelfShadowCoeffs = new List<byte>(numverts * 18);
        }

        public void CreateTwoSidedAOCoeffList()
        {
            CreateTwoSidedAOCoeffList(0);
        }

        public void CreateTwoSidedAOCoeffList(int numverts)
        {
            if (_twoSidedAOData == null)
                _twoSidedAOData = new AOMeshData();

            if (_twoSidedAOData.AOCoeffs == null)
                _twoSidedAOData.AOCoeffs = new List<float>(numverts * 2);
        }

        public void CreateTwoSidedCompressedAOCoeffList()
        {
            CreateTwoSidedCompressedAOCoeffList(0);
        }

        public void CreateTwoSidedCompressedAOCoeffList(int numverts)
        {
            if (_twoSidedAOData == null)
                _twoSidedAOData = new AOMeshData();

            if (_twoSidedAOData.CompressedAOCoeffs == null)
                _twoSidedAOData.CompressedAOCoeffs = new List<byte>(numverts * 2);
        }

        public int AddCompressedPRTCoeff(byte coeff)
        {
            _prtData.CompressedSelfShadowCoeffs.Add(coeff);
            // The returned value is a position in the flat coefficient list, not a vertex index.
            // The vertex it belongs to is that index divided by 9.
            return _prtData.CompressedSelfShadowCoeffs.Count - 1;
        }

        public void AddCompressedPRTCoeffsAtVertex(int vert, IMesh sourceMesh)
        {
            // Appends the source's 9-byte block for the vertex, entries vert*9 through vert*9+8.
            // Example: vert 3 copies entries 27 to 35. The destination list must already exist.
            _prtData.CompressedSelfShadowCoeffs.Add(sourceMesh.PrtData.CompressedSelfShadowCoeffs[vert * 9]);
            _prtData.CompressedSelfShadowCoeffs.Add(sourceMesh.PrtData.CompressedSelfShadowCoeffs[vert * 9 + 1]);
            _prtData.CompressedSelfShadowCoeffs.Add(sourceMesh.PrtData.CompressedSelfShadowCoeffs[vert * 9 + 2]);
            _prtData.CompressedSelfShadowCoeffs.Add(sourceMesh.PrtData.CompressedSelfShadowCoeffs[vert * 9 + 3]);
            _prtData.CompressedSelfShadowCoeffs.Add(sourceMesh.PrtData.CompressedSelfShadowCoeffs[vert * 9 + 4]);
            _prtData.CompressedSelfShadowCoeffs.Add(sourceMesh.PrtData.CompressedSelfShadowCoeffs[vert * 9 + 5]);
            _prtData.CompressedSelfShadowCoeffs.Add(sourceMesh.PrtData.CompressedSelfShadowCoeffs[vert * 9 + 6]);
            _prtData.CompressedSelfShadowCoeffs.Add(sourceMesh.PrtData.CompressedSelfShadowCoeffs[vert * 9 + 7]);
            _prtData.CompressedSelfShadowCoeffs.Add(sourceMesh.PrtData.CompressedSelfShadowCoeffs[vert * 9 + 8]);
        }

        public int AddTwoSidedCompressedPRTCoeff(byte coeff)
        {
            _twoSidedPrtData.CompressedSelfShadowCoeffs.Add(coeff);
            // Returns the flat-list position of the new byte, whose vertex is that index divided
            // by 18.
            return _twoSidedPrtData.CompressedSelfShadowCoeffs.Count - 1;
        }

        public void AddTwoSidedCompressedPRTCoeffsAtVertex(int vert, IMesh sourceMesh)
        {
            // When the source has no two-sided compressed list, nothing is appended. The
            // destination then holds fewer blocks than vertices until EnforceArrayLengthMatching
            // pads it.
            if (sourceMesh.TwoSidedPrtData.CompressedSelfShadowCoeffs == null)
            {
                return;
            }
            // Copies the 18-byte block for the vertex. Example: vert 2 copies source entries 36
            // through 53.
            _twoSidedPrtData.CompressedSelfShadowCoeffs.Add(sourceMesh.TwoSidedPrtData.CompressedSelfShadowCoeffs[vert * 18]);
            _twoSidedPrtData.CompressedSelfShadowCoeffs.Add(sourceMesh.TwoSidedPrtData.CompressedSelfShadowCoeffs[vert * 18 + 1]);
            _twoSidedPrtData.CompressedSelfShadowCoeffs.Add(sourceMesh.TwoSidedPrtData.CompressedSelfShadowCoeffs[vert * 18 + 2]);
            _twoSidedPrtData.CompressedSelfShadowCoeffs.Add(sourceMesh.TwoSidedPrtData.CompressedSelfShadowCoeffs[vert * 18 + 3]);
            _twoSidedPrtData.CompressedSelfShadowCoeffs.Add(sourceMesh.TwoSidedPrtData.CompressedSelfShadowCoeffs[vert * 18 + 4]);
            _twoSidedPrtData.CompressedSelfShadowCoeffs.Add(sourceMesh.TwoSidedPrtData.CompressedSelfShadowCoeffs[vert * 18 + 5]);
            _twoSidedPrtData.CompressedSelfShadowCoeffs.Add(sourceMesh.TwoSidedPrtData.CompressedSelfShadowCoeffs[vert * 18 + 6]);
            _twoSidedPrtData.CompressedSelfShadowCoeffs.Add(sourceMesh.TwoSidedPrtData.CompressedSelfShadowCoeffs[vert * 18 + 7]);
            _twoSidedPrtData.CompressedSelfShadowCoeffs.Add(sourceMesh.TwoSidedPrtData.CompressedSelfShadowCoeffs[vert * 18 + 8]);
            _twoSidedPrtData.CompressedSelfShadowCoeffs.Add(sourceMesh.TwoSidedPrtData.CompressedSelfShadowCoeffs[vert * 18 + 9]);
            _twoSidedPrtData.CompressedSelfShadowCoeffs.Add(sourceMesh.TwoSidedPrtData.CompressedSelfShadowCoeffs[vert * 18 + 10]);
            _twoSidedPrtData.CompressedSelfShadowCoeffs.Add(sourceMesh.TwoSidedPrtData.CompressedSelfShadowCoeffs[vert * 18 + 11]);
            _twoSidedPrtData.CompressedSelfShadowCoeffs.Add(sourceMesh.TwoSidedPrtData.CompressedSelfShadowCoeffs[vert * 18 + 12]);
            _twoSidedPrtData.CompressedSelfShadowCoeffs.Add(sourceMesh.TwoSidedPrtData.CompressedSelfShadowCoeffs[vert * 18 + 13]);
            _twoSidedPrtData.CompressedSelfShadowCoeffs.Add(sourceMesh.TwoSidedPrtData.CompressedSelfShadowCoeffs[vert * 18 + 14]);
            _twoSidedPrtData.CompressedSelfShadowCoeffs.Add(sourceMesh.TwoSidedPrtData.CompressedSelfShadowCoeffs[vert * 18 + 15]);
            _twoSidedPrtData.CompressedSelfShadowCoeffs.Add(sourceMesh.TwoSidedPrtData.CompressedSelfShadowCoeffs[vert * 18 + 16]);
            _twoSidedPrtData.CompressedSelfShadowCoeffs.Add(sourceMesh.TwoSidedPrtData.CompressedSelfShadowCoeffs[vert * 18 + 17]);
        }

        public void AddTwoSidedCompressedAOCoeffsAtVertex(int vert, IMesh sourceMesh)
        {
            // Returns without appending when the source AO byte list is null or empty.
            if (sourceMesh.TwoSidedAOData.CompressedAOCoeffs == null || sourceMesh.TwoSidedAOData.CompressedAOCoeffs.Count == 0)
            {
                return;
            }
            // Each vertex owns two consecutive entries. Example: vert 5 copies entries 10 and 11.
            _twoSidedAOData.CompressedAOCoeffs.Add(sourceMesh.TwoSidedAOData.CompressedAOCoeffs[vert * 2]);
            _twoSidedAOData.CompressedAOCoeffs.Add(sourceMesh.TwoSidedAOData.CompressedAOCoeffs[vert * 2 + 1]);
        }

        public void AddTwoSidedAOCoeffsAtVertex(int vert, IMesh sourceMesh)
        {
            // Returns without appending when the source float AO list is null or empty.
            if (sourceMesh.TwoSidedAOData.AOCoeffs == null || sourceMesh.TwoSidedAOData.AOCoeffs.Count == 0)
            {
                return;
            }
            // Copies the two float AO values at vert*2 and vert*2+1.
            _twoSidedAOData.AOCoeffs.Add(sourceMesh.TwoSidedAOData.AOCoeffs[vert * 2]);
            _twoSidedAOData.AOCoeffs.Add(sourceMesh.TwoSidedAOData.AOCoeffs[vert * 2 + 1]);
        }

        public void AddCompressedPRTCoeffs(IEnumerable<byte> coeffs)
        {
            // Appends the bytes as given. Keeping the total a multiple of 9 is up to the caller,
            // since the per-vertex readers index in blocks of 9.
            _prtData.CompressedSelfShadowCoeffs.AddRange(coeffs);
        }

        public void AddTwoSidedCompressedPRTCoeffs(IEnumerable<byte> coeffs)
        {
            // Appends the bytes as given. The per-vertex readers expect whole blocks of 18.
            _twoSidedPrtData.CompressedSelfShadowCoeffs.AddRange(coeffs);
        }

        public int AddPRTCoeff(float coeff)
        {
            _prtData.SelfShadowCoeffs.Add(coeff);

            // Returns the flat position of the new float. The vertex it belongs to is that
            // position divided by 9.
            return _prtData.SelfShadowCoeffs.Count - 1;
        }

        public void AddPRTCoeffsAtVertex(int vert, IMesh sourceMesh)
        {
            // Returns without appending when the source has no float coefficient list, so only a
            // present source list is copied.
            if (sourceMesh.PrtData.SelfShadowCoeffs == null)
            {
                return;
            }
            // Copies the 9-float block at vert*9. Example: vert 1 copies entries 9 through 17.
            _prtData.SelfShadowCoeffs.Add(sourceMesh.PrtData.SelfShadowCoeffs[vert * 9]);
            _prtData.SelfShadowCoeffs.Add(sourceMesh.PrtData.SelfShadowCoeffs[vert * 9 + 1]);
            _prtData.SelfShadowCoeffs.Add(sourceMesh.PrtData.SelfShadowCoeffs[vert * 9 + 2]);
            _prtData.SelfShadowCoeffs.Add(sourceMesh.PrtData.SelfShadowCoeffs[vert * 9 + 3]);
            _prtData.SelfShadowCoeffs.Add(sourceMesh.PrtData.SelfShadowCoeffs[vert * 9 + 4]);
            _prtData.SelfShadowCoeffs.Add(sourceMesh.PrtData.SelfShadowCoeffs[vert * 9 + 5]);
            _prtData.SelfShadowCoeffs.Add(sourceMesh.PrtData.SelfShadowCoeffs[vert * 9 + 6]);
            _prtData.SelfShadowCoeffs.Add(sourceMesh.PrtData.SelfShadowCoeffs[vert * 9 + 7]);
            _prtData.SelfShadowCoeffs.Add(sourceMesh.PrtData.SelfShadowCoeffs[vert * 9 + 8]);
        }

        public int AddTwoSidedPRTCoeff(float coeff)
        {
            _twoSidedPrtData.SelfShadowCoeffs.Add(coeff);

            // Returns the flat position of the new float, whose vertex is that position divided by
            // 18.
            return _twoSidedPrtData.SelfShadowCoeffs.Count - 1;
        }

        public void AddTwoSidedPRTCoeffsAtVertex(int vert, IMesh sourceMesh)
        {
            // A missing source two-sided float list means no coefficients are appended for this
            // vertex.
            if (sourceMesh.TwoSidedPrtData.SelfShadowCoeffs == null)
            {
                return;
            }
            // Copies the 18-float block at vert*18. Example: vert 1 copies entries 18 through 35.
            _twoSidedPrtData.SelfShadowCoeffs.Add(sourceMesh.TwoSidedPrtData.SelfShadowCoeffs[vert * 18]);
            _twoSidedPrtData.SelfShadowCoeffs.Add(sourceMesh.TwoSidedPrtData.SelfShadowCoeffs[vert * 18 + 1]);
            _twoSidedPrtData.SelfShadowCoeffs.Add(sourceMesh.TwoSidedPrtData.SelfShadowCoeffs[vert * 18 + 2]);
            _twoSidedPrtData.SelfShadowCoeffs.Add(sourceMesh.TwoSidedPrtData.SelfShadowCoeffs[vert * 18 + 3]);
            _twoSidedPrtData.SelfShadowCoeffs.Add(sourceMesh.TwoSidedPrtData.SelfShadowCoeffs[vert * 18 + 4]);
            _twoSidedPrtData.SelfShadowCoeffs.Add(sourceMesh.TwoSidedPrtData.SelfShadowCoeffs[vert * 18 + 5]);
            _twoSidedPrtData.SelfShadowCoeffs.Add(sourceMesh.TwoSidedPrtData.SelfShadowCoeffs[vert * 18 + 6]);
            _twoSidedPrtData.SelfShadowCoeffs.Add(sourceMesh.TwoSidedPrtData.SelfShadowCoeffs[vert * 18 + 7]);
            _twoSidedPrtData.SelfShadowCoeffs.Add(sourceMesh.TwoSidedPrtData.SelfShadowCoeffs[vert * 18 + 8]);
            _twoSidedPrtData.SelfShadowCoeffs.Add(sourceMesh.TwoSidedPrtData.SelfShadowCoeffs[vert * 18 + 9]);
            _twoSidedPrtData.SelfShadowCoeffs.Add(sourceMesh.TwoSidedPrtData.SelfShadowCoeffs[vert * 18 + 10]);
            _twoSidedPrtData.SelfShadowCoeffs.Add(sourceMesh.TwoSidedPrtData.SelfShadowCoeffs[vert * 18 + 11]);
            _twoSidedPrtData.SelfShadowCoeffs.Add(sourceMesh.TwoSidedPrtData.SelfShadowCoeffs[vert * 18 + 12]);
            _twoSidedPrtData.SelfShadowCoeffs.Add(sourceMesh.TwoSidedPrtData.SelfShadowCoeffs[vert * 18 + 13]);
            _twoSidedPrtData.SelfShadowCoeffs.Add(sourceMesh.TwoSidedPrtData.SelfShadowCoeffs[vert * 18 + 14]);
            _twoSidedPrtData.SelfShadowCoeffs.Add(sourceMesh.TwoSidedPrtData.SelfShadowCoeffs[vert * 18 + 15]);
            _twoSidedPrtData.SelfShadowCoeffs.Add(sourceMesh.TwoSidedPrtData.SelfShadowCoeffs[vert * 18 + 16]);
            _twoSidedPrtData.SelfShadowCoeffs.Add(sourceMesh.TwoSidedPrtData.SelfShadowCoeffs[vert * 18 + 17]);
        }

        public void AddPRTCoeffs(IEnumerable<float> coeffs)
        {
            // Appends the floats as given. The caller keeps the total at 9 per vertex.
            _prtData.SelfShadowCoeffs.AddRange(coeffs);
        }

        public void AddTwoSidedPRTCoeffs(IEnumerable<float> coeffs)
        {
            // Appends the floats as given. The caller keeps the total at 18 per vertex.
            _twoSidedPrtData.SelfShadowCoeffs.AddRange(coeffs);
        }

        public void AddTwoSidedCompressedAOCoeffs(IEnumerable<byte> coeffs)
        {
            // Appends AO bytes as given, at 2 per vertex.
            _twoSidedAOData.CompressedAOCoeffs.AddRange(coeffs);
        }

        public void AddTwoSidedAOCoeffs(IEnumerable<float> coeffs)
        {
            // Appends AO floats as given, at 2 per vertex.
            _twoSidedAOData.AOCoeffs.AddRange(coeffs);
        }

        #endregion


        /// <summary>
        /// Faces
        /// </summary>
        public void CreateFacesList()
        {
            CreateFacesList(0);
        }
        public void CreateFacesList(int initialCapacity)
        {
            // Replaces any existing triangle list, dropping earlier faces.
            _faces = new List<Int3>(initialCapacity);
        }

        public void CreateFacesStripList()
        {
            CreateFacesStripList(0);
        }
        public void CreateFacesStripList(int initialCapacity)
        {
            // Replaces any existing strip with an empty one of the given capacity.
            _facesStrip = new List<int>(initialCapacity);
        }
        public void ClearNormals()
        {
            // Nulling the list makes HasNormals false, so transforms, clones and vertex
            // duplication all skip normals afterwards.
            _normals = null;
        }

        public void ClearFaces()
        {
            // Nulling the list makes HasFaces false, which also makes ToString report the mesh as
            // uninitialized.
            _faces = null;
        }
        public void CreateFacesStripList(List<int> strip)
        {
            // Stores the caller's list itself rather than a copy, so later edits to that list show
            // up in the mesh. Clone passes in a fresh list for that reason.
            _facesStrip = strip;
        }
        public void ClearFacesStrip()
        {
            _facesStrip = null;
        }

        public void AddTriangle(Int3 tri)
        {
            // Requires the triangle list to exist. The indices are stored as given, without any
            // range check against the vertex count.
            _faces.Add(tri);
        }
        public void AddFacesStrip(int ind)
        {
            // Appends one strip index. Each index after the first two adds one triangle to
            // PrimitiveCount.
            _facesStrip.Add(ind);
        }
        public void AddTriangles(IEnumerable<Int3> tris)
        {
            _faces.AddRange(tris);
        }
        public void AddTrianglesWithOffset(List<Int3> tris, int offset)
        {
            // Shifts every corner by offset. Example: offset 100 turns (0, 1, 2) into (100, 101,
            // 102).
            for (int i = 0; i < tris.Count; i++)
                AddTriangle(new Int3(tris[i].x + offset, tris[i].y + offset, tris[i].z + offset));
        }
        public void AddFacesStripWithOffset(List<int> strip, int offset)
        {
            // Adds offset to each strip index before appending it.
            foreach (int i in strip)
                _facesStrip.Add(i + offset);
        }

        public void AddTriangles(short[] newtris)
        {
            // Reads the array in groups of three and drops trailing values that do not make a
            // whole triangle. Example: 7 shorts give 2 triangles, and the last value is ignored.
            for (int i = 0; i < newtris.Length / 3; i++)
                _faces.Add(new Int3(newtris[i * 3], newtris[i * 3 + 1], newtris[i * 3 + 2]));
        }
        public void AddQuadrangle(Int4 quad)
        {
            // Splits the quad along its x–z diagonal into (x, y, z) and (x, z, w), which keeps the
            // corner order. Example: (0, 1, 2, 3) becomes (0, 1, 2) and (0, 2, 3).
            _faces.Add(new Int3(quad.x, quad.y, quad.z));
            _faces.Add(new Int3(quad.x, quad.z, quad.w));
        }
        public void AddQuadrangles(int[] newquads)
        {
            for (int i = 0; i < newquads.Length / 4; i++)
            {
                // Same split as AddQuadrangle over groups of four, dropping incomplete groups.
                // Example: 10 ints give 2 quads, which become 4 triangles.
                _faces.Add(new Int3(newquads[i * 4], newquads[i * 4 + 1], newquads[i * 4 + 2]));
                _faces.Add(new Int3(newquads[i * 4], newquads[i * 4 + 2], newquads[i * 4 + 3]));
            }
        }
        public void AddQuadrangles(List<Int4> newquads)
        {
            // Splits each quad through AddQuadrangle, so every quad adds two triangles.
            for (int i = 0; i < newquads.Count; i++)
                AddQuadrangle(newquads[i]);
        }
        public void AddPolygon(List<int> newpoly)
        {
            // Fans the polygon out from its first index, giving n - 2 triangles. Example: [0, 1,
            // 2, 3, 4] gives (0,1,2), (0,2,3) and (0,3,4). Fewer than 3 indices add nothing.
            for (int j = 1; j < newpoly.Count - 1; j++)
                _faces.Add(new Int3(newpoly[0], newpoly[j], newpoly[j + 1]));
        }
        public void AddPolygon(int[] newpoly)
        {
            // Same fan split as the list overload, giving n - 2 triangles for n indices.
            for (int j = 1; j < newpoly.Length - 1; j++)
                _faces.Add(new Int3(newpoly[0], newpoly[j], newpoly[j + 1]));
        }


        /// <summary>
        /// Lines
        /// </summary>
        public void CreateLineList()
        {
            CreateLineList(0);
        }
        public void CreateLineList(int initialCapacity)
        {
            // Replaces any existing line list.
            _lines = new List<Int2>(initialCapacity);
        }
        public void AddLine(Int2 l)
        {
            // Requires CreateLineList to have run first.
            _lines.Add(l);
        }
        public void AddLineStrip(List<int> newlines)
        {
            // Joins each index to the next, so n indices give n - 1 lines. Example: [4, 5, 6]
            // gives (4,5) and (5,6). An empty or single-entry input adds nothing.
            for (int i = 0; i < newlines.Count - 1; i++)
                _lines.Add(new Int2(newlines[i], newlines[i + 1]));
        }
        public void AddLineStrip(int[] newlines)
        {
            // Same chaining as the list overload: consecutive indices form a line each.
            for (int i = 0; i < newlines.Length - 1; i++)
                _lines.Add(new Int2(newlines[i], newlines[i + 1]));
        }
        public void AddLineStrip(short[] newlines)
        {
            // Same chaining, with the short indices widened to int.
            for (int i = 0; i < newlines.Length - 1; i++)
                _lines.Add(new Int2(newlines[i], newlines[i + 1]));
        }
        public void AddLineList(List<int> newlines)
        {
            // Takes disjoint pairs, stepping by two, so an odd final index is dropped. Example:
            // [1, 2, 3, 4, 5] gives (1,2) and (3,4).
            for (int i = 0; i < newlines.Count - 1; i += 2)
                _lines.Add(new Int2(newlines[i], newlines[i + 1]));
        }
        public void AddLineList(int[] newlines)
        {
            // Same pairing as the list overload, stepping by two.
            for (int i = 0; i < newlines.Length - 1; i += 2)
                _lines.Add(new Int2(newlines[i], newlines[i + 1]));
        }
        public void AddLineList(short[] newlines)
        {
            // Same pairing, with the short indices widened to int.
            for (int i = 0; i < newlines.Length - 1; i += 2)
                _lines.Add(new Int2(newlines[i], newlines[i + 1]));
        }
        public void AddLines(List<Int2> newlines)
        {
            // Appends each pair unchanged.
            for (int i = 0; i < newlines.Count; i++)
                _lines.Add(newlines[i]);
        }
        public void AddLinesWithOffset(List<Int2> newlines, int offset)
        {
            // Adds offset to both ends of each pair. Example: offset 10 turns (0, 3) into (10,
            // 13).
            for (int i = 0; i < newlines.Count; i++)
                _lines.Add(new Int2(newlines[i].x + offset, newlines[i].y + offset));
        }

        /// <summary>
        /// Points
        /// </summary>
        public void CreatePointList()
        {
            CreatePointList(0);
        }
        public void CreatePointList(int initialCapacity)
        {
            // Replaces any existing point list.
            _points = new List<int>(initialCapacity);
        }
        public void AddPoint(int p)
        {
            // Requires CreatePointList to have run first.
            _points.Add(p);
        }
        public void AddPoints(List<int> points)
        {
            // Appends the indices from the list as given.
            _points.AddRange(points);
        }
        public void AddPoints(params int[] points)
        {
            // The params form lets callers pass single indices or an array.
            _points.AddRange(points);
        }
        public void AddPointsWithOffset(List<int> newpoints, int offset)
        {
            // Adds offset to each index. Example: offset 5 turns [0, 2] into [5, 7].
            for (int i = 0; i < newpoints.Count; i++)
                _points.Add(newpoints[i] + offset);
        }

        /// <summary>
        /// Transform the whole mesh (aonly special content is updated, normals, bounding box)
        /// </summary>
        public void Transform(Matrix34 transform)
        {
            // Passes the full vertex range, so every position, normal and tangent is transformed.
            // The face winding step below then runs as for any range.
            TransformSubRegion(transform, 0, _vertices.Count);
        }

        /// <summary>
        /// Transform a sub region of the mesh
        /// </summary>
        public void TransformSubRegion(Matrix34 transform, int firstvert, int numverts)
        {
            if (HasVertices)
            {
                // A box that reports itself inverted before the transform is reset and never
                // regrown below, so it stays at its accumulation start values.
                var boundingBoxInverted = _boundingbox.IsInverted();
                _boundingbox.SetAccumulationStartValues();

                // The box is rebuilt from scratch over all vertices, not just the moved ones.
                // Without this loop, unmoved vertices before the range would fall outside the new
                // box.
                if (!boundingBoxInverted)
                {
                    // include the region before the requested range
                    for (int i = 0; i < firstvert; i++)
                        _boundingbox.ExpandToInclude(_vertices[i]);
                }

                // transform the requested region
                for (int i = firstvert; i < firstvert + numverts; i++)
                {
                    // The position is overwritten in place, so a repeated call with the same range
                    // applies the transform twice.
                    _vertices[i] = transform.Transform(_vertices[i]);
                    if (!boundingBoxInverted)
                        _boundingbox.ExpandToInclude(_vertices[i]);
                }

                if (!boundingBoxInverted)
                {
                    // include the region after the requested range
                    for (int i = firstvert + numverts; i < _vertices.Count; i++)
                        _boundingbox.ExpandToInclude(_vertices[i]);
                }
            }

            if (HasNormals)
            {
                // Normals use the inverse of the transposed matrix so they stay perpendicular
                // under non-uniform scale. Example: scaling x by 2 tilts the surface with normal
                // (1,1,0) to tangent (2,-1,0). The plain matrix would give (2,1,0), which is no
                // longer perpendicular; this matrix gives (0.5,1,0), which is, and it is then
                // renormalized.
                Matrix34 n = Matrix34.Transpose(transform).Invert();
                for (int i = firstvert; i < (firstvert + numverts); i++)
                    _normals[i] = n.Transform(_normals[i]).Normalize();
            }

            if (HasTangents)
            {
                // Tangents lie in the surface, so they get the transform itself without its
                // translation, and are renormalised in the same way as the normals.
                for (int i = firstvert; i < firstvert + numverts; i++)
                    _tangents[i] = transform.Transform3x3(_tangents[i]).Normalize();
            }

            // Every triangle in the list is flipped, regardless of which vertex range was
            // transformed. The strip list is left unchanged.
            if (transform.CalculateDeterminant() < 0 && HasFaces)
            {
                // the transformation contains an odd number of flipped axes -> change
                // winding order to CCW (if previously CW, otherwise the other way round)
                for (int i = 0; i < _faces.Count; i++)
                {
                    // Swapping y and z reverses the triangle's corner order while keeping the same
                    // three vertices. The changed value is written back into the list.
                    Int3 f = _faces[i];
                    int temp = f.z;
                    f.z = f.y;
                    f.y = temp;
                    _faces[i] = f;
                }
            }
        }

        /// <summary>
        /// Used in file export check - the array length should match VertexCount if you try to render it. This enforces it by repeating some values
        /// </summary>
        public void EnforceArrayLengthMatching()
        {
            // Returns at once when there are no vertices. Lists are only lengthened, never
            // shortened, and null lists are left null.
            if (!HasVertices) return;
            if (_colors != null)
            {
                // Missing colors are padded with white, while tangents, atlas entries and normals
                // below are padded with the origin.
                while (_colors.Count < _vertices.Count)
                    _colors.Add(Color4.White);
            }

            if (_tangents != null)
            {
                while (_tangents.Count < _vertices.Count)
                    _tangents.Add(Float3.Origin);
            }

            if (_atlas != null)
            {
                while (_atlas.Count < _vertices.Count)
                    _atlas.Add(Float2.Origin);
            }

            // Each texture channel is padded by the channel set's own method, to the vertex count.
            _texturecoordinates.EnforceArrayLengthMatching(_vertices.Count);

            if (_normals != null)
            {
                while (_normals.Count < _vertices.Count)
                    _normals.Add(Float3.Origin);
            }

            if (_prtData != null && _prtData.SelfShadowCoeffs != null)
            {
                // need 9 floats per vertex
                while (_prtData.SelfShadowCoeffs.Count / 9 < _vertices.Count)
                {
                    // add 9 values
                    for (int i = 0; i < 9; i++)
                    {
                        _prtData.SelfShadowCoeffs.Add(0);
                    }
                }
            }

            if (_prtData != null && _prtData.CompressedSelfShadowCoeffs != null)
            {
                // need 9 bytes per vertex
                while (_prtData.CompressedSelfShadowCoeffs.Count / 9 < _vertices.Count)
                {
                    // add 9 values
                    for (int i = 0; i < 9; i++)
                    {
                        _prtData.CompressedSelfShadowCoeffs.Add(0);
                    }
                }
            }

            if (_twoSidedPrtData != null && _twoSidedPrtData.SelfShadowCoeffs != null)
            {
                // need 18 floats per vertex
                while (_twoSidedPrtData.SelfShadowCoeffs.Count / 18 < _vertices.Count)
                {
                    // add 18 values
                    for (int i = 0; i < 18; i++)
                    {
                        _twoSidedPrtData.SelfShadowCoeffs.Add(0);
                    }
                }
            }

            if (_twoSidedPrtData != null && _twoSidedPrtData.CompressedSelfShadowCoeffs != null)
            {
                // need 18 bytes per vertex
                while (_twoSidedPrtData.CompressedSelfShadowCoeffs.Count / 18 < _vertices.Count)
                {
                    // add 18 values
                    for (int i = 0; i < 18; i++)
                    {
                        _twoSidedPrtData.CompressedSelfShadowCoeffs.Add(0);
                    }
                }
            }
        }

        /// <summary>
        /// Creates new vertex all data (clr,normal,tan,etc), and returns the duplicated index
        /// </summary>
        public int DuplicateVertex(int index)
        {
            // Copies the vertex and all of its attributes onto the end of this mesh. It returns
            // the new index, or -1 when the mesh has no vertices.
            return DuplicateVertexIntoMesh(index, this);
        }

        public int DuplicateVertexIntoMesh(int index, IMesh destinationIMesh)
        {
            // The cast requires the destination to be a Mesh; any other IMesh throws
            // InvalidCastException here.
            Mesh destinationMesh = (Mesh)destinationIMesh;
            // Stays -1 when the source has no vertices, though the other attributes are still
            // copied.
            int newindex = -1;
            // get the data source location
            if (HasVertices)
            {
                // A new destination list is created here, and that call also resets the
                // destination box before the expansion below.
                if (destinationMesh.Vertices == null)
                    destinationMesh.CreateVertexList();
                destinationMesh._vertices.Add(_vertices[index]);
                newindex = destinationMesh._vertices.Count - 1;
                // The destination box always grows to include the copied position, whatever its
                // previous state.
                destinationMesh._boundingbox.ExpandToInclude(_vertices[index]);
            }
            // Each attribute the source has is appended at the same source index. The destination
            // list is created on demand when it is missing.
            if (HasColors)
            {
                if (destinationMesh.Colors == null)
                    destinationMesh.CreateColorList();
                destinationMesh._colors.Add(_colors[index]);
            }
            if (HasTangents)
            {
                if (destinationMesh.Tangents == null)
                    destinationMesh.CreateTangentList();
                destinationMesh._tangents.Add(_tangents[index]);
            }
            if (HasAtlas)
            {
                if (destinationMesh.Atlas == null)
                    destinationMesh.CreateAtlasList();
                destinationMesh._atlas.Add(_atlas[index]);
            }
            if (HasNormals)
            {
                if (destinationMesh.Normals == null)
                    destinationMesh.CreateNormalList();
                destinationMesh._normals.Add(_normals[index]);
            }

            if (HasPrtCoeffs)
            {
                // The byte and float forms are checked and copied independently, so a source with
                // both forms fills both in the destination.
                if (_prtData.CompressedSelfShadowCoeffs != null && _prtData.CompressedSelfShadowCoeffs.Count > 0)
                {
                    // init dest buffer if it's not already there
                    if (destinationMesh._prtData.CompressedSelfShadowCoeffs == null)
                        destinationMesh.CreateCompressedPRTCoeffList(destinationMesh._vertices.Count);

                    // Copies the 9-byte block for the vertex, entries index*9 through index*9+8.
                    for (int i = 0; i < 9; i++)
                    {
                        destinationMesh._prtData.CompressedSelfShadowCoeffs.Add(_prtData.CompressedSelfShadowCoeffs[index * 9 + i]);
                    }
                }
                if (_prtData.SelfShadowCoeffs != null && _prtData.SelfShadowCoeffs.Count > 0)
                {
                    // init dest buffer if it's not already there
                    if (destinationMesh._prtData.SelfShadowCoeffs == null)
                        destinationMesh.CreatePRTCoeffList(destinationMesh._vertices.Count);

                    // Copies the 9-float block for the vertex at index*9.
                    for (int i = 0; i < 9; i++)
                    {
                        destinationMesh._prtData.SelfShadowCoeffs.Add(_prtData.SelfShadowCoeffs[index * 9 + i]);
                    }
                }
            }

            if (HasTwoSidedPrtCoeffs)
            {
                if (_twoSidedPrtData.CompressedSelfShadowCoeffs != null && _twoSidedPrtData.CompressedSelfShadowCoeffs.Count > 0)
                {
                    // init dest buffer if it's not already there
                    if (destinationMesh._twoSidedPrtData.CompressedSelfShadowCoeffs == null)
                        destinationMesh.CreateTwoSidedCompressedPRTCoeffList(destinationMesh._vertices.Count);

                    // Copies the 18-byte two-sided block at index*18.
                    for (int i = 0; i < 18; i++)
                    {
                        destinationMesh._twoSidedPrtData.CompressedSelfShadowCoeffs.Add(_twoSidedPrtData.CompressedSelfShadowCoeffs[index * 18 + i]);
                    }
                }
                if (_twoSidedPrtData.SelfShadowCoeffs != null && _twoSidedPrtData.SelfShadowCoeffs.Count > 0)
                {
                    // init dest buffer if it's not already there
                    if (destinationMesh._twoSidedPrtData.SelfShadowCoeffs == null)
                        destinationMesh.CreateTwoSidedPRTCoeffList(destinationMesh._vertices.Count);

                    // Copies the 18-float two-sided block at index*18.
                    for (int i = 0; i < 18; i++)
                    {
                        destinationMesh._twoSidedPrtData.SelfShadowCoeffs.Add(_twoSidedPrtData.SelfShadowCoeffs[index * 18 + i]);
                    }
                }
            }

            if (HasTwoSidedAOCoeffs)
            {
                if (_twoSidedAOData.CompressedAOCoeffs != null && _twoSidedAOData.CompressedAOCoeffs.Count > 0)
                {
                    // init dest buffer if it's not already there
                    if (destinationMesh._twoSidedAOData.CompressedAOCoeffs == null)
                        destinationMesh.CreateTwoSidedCompressedAOCoeffList(destinationMesh._vertices.Count);

                    // Copies the two AO bytes at index*2 and index*2+1.
                    for (int i = 0; i < 2; i++)
                    {
                        destinationMesh._twoSidedAOData.CompressedAOCoeffs.Add(_twoSidedAOData.CompressedAOCoeffs[index * 2 + i]);
                    }
                }
                if (_twoSidedAOData.AOCoeffs != null && _twoSidedAOData.AOCoeffs.Count > 0)
                {
                    // init dest buffer if it's not already there
                    if (destinationMesh._twoSidedAOData.AOCoeffs == null)
                        destinationMesh.CreateTwoSidedAOCoeffList(destinationMesh._vertices.Count);

                    // Copies the two AO floats at index*2 and index*2+1.
                    for (int i = 0; i < 2; i++)
                    {
                        destinationMesh._twoSidedAOData.AOCoeffs.Add(_twoSidedAOData.AOCoeffs[index * 2 + i]);
                    }
                }
            }

            // Texture channels are copied by the channel set itself, entry for entry, at the same
            // index.
            _texturecoordinates.DuplicateIndexIntoMesh(index, destinationMesh._texturecoordinates);

            return newindex;
        }


        /// <summary>
        /// Change a vertex index in a face to a new value
        /// </summary>
        public void ChangeFaceVertex(int faceindex, int sourcevertex, int destinationvertex)
        {
            // Returns at once when there are no triangles. The strip is not searched.
            if (!HasFaces) return;
            // Each test reads the face as already updated by the test before it, and every corner
            // equal to sourcevertex is replaced. Example: face (5, 7, 5) with 5 → 9 becomes (9, 7,
            // 9).
            if (_faces[faceindex].x == sourcevertex)
                _faces[faceindex] = new Int3(destinationvertex, _faces[faceindex].y, _faces[faceindex].z);
            if (_faces[faceindex].y == sourcevertex)
                _faces[faceindex] = new Int3(_faces[faceindex].x, destinationvertex, _faces[faceindex].z);
            if (_faces[faceindex].z == sourcevertex)
                _faces[faceindex] = new Int3(_faces[faceindex].x, _faces[faceindex].y, destinationvertex);
        }



        /// <summary>
        /// test whether two vertices are almost equal (according to thresholds)
        /// </summary>
        public bool CheckVertexMatching(int vert1, int vert2, float tolerance, VertexComparisonOptions options)
        {
            // Distances are compared squared, so no square roots are needed. Example: tolerance
            // 0.01 gives 0.0001, and an offset of (0.005, 0.005, 0.005) sums to 0.000075, so the
            // positions match.
            float tolSq = tolerance * tolerance;
            // Equal indices match at once, even a pair of negative ones, because this test comes
            // before the sign check.
            if (vert1 == vert2) return true;
            if (vert1 < 0 || vert2 < 0) return false;

            // Positions are compared only when both indices are inside the list. Out-of-range
            // indices skip this test instead of failing it.
            if (_vertices != null && Vertices.Count > vert1 && Vertices.Count > vert2)
            {
                // XYZ compare
                Float3 a = _vertices[vert1];
                Float3 b = _vertices[vert2];
                Float3 dif = new Float3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
                if (dif.X * dif.X + dif.Y * dif.Y + dif.Z * dif.Z > tolSq)
                    return false;
            }

            // Atlas coordinates are compared whatever the options are, using the same squared
            // tolerance.
            if (_atlas != null && Atlas.Count > vert1 && Atlas.Count > vert2)
            {
                // Atlas compare
                Float2 a = _atlas[vert1];
                Float2 b = _atlas[vert2];
                if (Float2.Distance2(a, b) > tolSq) return false;
            }


            // Normals are skipped under IgnoreNormals and IgnoreNormalsAndTexCoords, and also when
            // either index lies outside the normal list.
            if (options != VertexComparisonOptions.IgnoreNormals &&
                options != VertexComparisonOptions.IgnoreNormalsAndTexCoords &&
                _normals != null && Normals.Count > vert1 && Normals.Count > vert2)
            {
                // NormalXYZ compare
                Float3 a = _normals[vert1];
                Float3 b = _normals[vert2];
                float normlena = a.X * a.X + a.Y * a.Y + a.Z * a.Z;
                float normlenb = b.X * b.X + b.Y * b.Y + b.Z * b.Z;
                // A zero-length normal has no direction, so the normal test is skipped when either
                // one is zero length.
                if (normlena != 0.0f && normlenb != 0.0f)
                {
                    a = a.Normalize();
                    b = b.Normalize();
                    // The test is on the dot product of the unit normals. Example: perpendicular
                    // normals give 0 and fail, identical normals give 1 and pass, and opposite
                    // normals give -1 and fail.
                    if (a.X * b.X + a.Y * b.Y + a.Z * b.Z < 0.134)
                    {
                        return false;
                    }
                }
            }

            // Texture channels are skipped under IgnoreTexCoords and IgnoreNormalsAndTexCoords.
            // Only channels with 2 or 3 components are compared.
            if (options != VertexComparisonOptions.IgnoreNormalsAndTexCoords &&
                options != VertexComparisonOptions.IgnoreTexCoords)
            {
                // compare all texture coordinates
                for (int i = 0; i < _texturecoordinates.NumberOfChannels; i++)
                {
                    switch (_texturecoordinates[i].NumberOfComponents)
                    {
                        case 2:
                            // texture coordinate has 2 dimensions -> compare the u/v pair
                            if (Float2.Distance2(_texturecoordinates[i].Tex2[vert1], _texturecoordinates[i].Tex2[vert2]) > tolSq)
                                return false;
                            break;
                        case 3:
                            // texture coordinate has 3 dimensions -> compare the u/v/w triple position
                            if (Float3.Distance2(_texturecoordinates[i].Tex3[vert1], _texturecoordinates[i].Tex3[vert2]) > tolSq)
                                return false;
                            break;
                    }
                }
            }

            // Reached only when every applicable test stayed within tolerance.
            return true;
        }

        /// <summary>
        /// Used in file export check - the array length should match VertexCount if you try to render it.
        /// </summary>
        public bool CheckArrayLengthMatching()
        {
            // A mesh without vertices fails. Null or empty attribute lists pass, because their
            // Has* property is false; only colors, tangents, normals, atlas and texture channels
            // are measured.
            if (!HasVertices) return false;
            if (HasColors)
                if (Colors.Count != Vertices.Count)
                    return false;

            if (HasTangents)
                if (Tangents.Count != Vertices.Count)
                    return false;

            if (HasNormals)
                if (Normals.Count != Vertices.Count)
                    return false;

            if (HasAtlas)
                if (Atlas.Count != Vertices.Count)
                    return false;

            // Texture channels are checked against the vertex count by the channel set itself.
            if (!_texturecoordinates.CheckArrayLengthMatching(_vertices.Count)) return false;

            return true;
        }
        
        public override string ToString()
        {
            // A mesh needs both triangles and vertices for the detailed text, so a strip-only mesh
            // also gets the fallback string.
            if (HasFaces && HasVertices)
                return string.Format("Mesh: {0} faces, {1} vertices", _faces.Count, _vertices.Count);

            // NOTE: please don't remove the "Mesh: Uninitialized (No faces or vertices)" and change it to something else.
            // it's used for checking whether the object is so uninitialized. It's safer!!
            return "Mesh: Uninitialized (No faces or vertices)";
        }

        public object Clone()
        {
            // create new object
            Mesh clonemesh = new Mesh();

            // copy values (all values are value types, and can be copied this way no matter how complex the struct is.. the "new" here makes a deep copy, not a reference)
            if (HasVertices)
            {
                // The clone's box is rebuilt from the copied positions, because CreateVertexList
                // resets it and AddVertices grows it. A source without vertices leaves the clone
                // with the constructor's origin box.
                clonemesh.CreateVertexList(_vertices.Count);
                clonemesh.AddVertices(_vertices, true);
            }
            if (HasColors)
            {
                clonemesh.CreateColorList(_colors.Count);
                clonemesh.AddColors(_colors);
            }
            if (HasFaces)
            {
                clonemesh.CreateFacesList(_faces.Count);
                // The faces are appended into the clone's own new list, so later edits to either
                // mesh's triangles do not affect the other.
                clonemesh.AddTriangles(_faces);
            }
            if (HasFacesStrip)
            {
                // The strip list is copied into a new list, so the clone and this mesh do not
                // share strip data.
                clonemesh.CreateFacesStripList(new List<int>(_facesStrip));
            }
            if (HasLines)
            {
                // Lines and points are copied into lists created without a capacity hint.
                clonemesh.CreateLineList();
                clonemesh.AddLines(_lines);
            }
            if (HasPoints)
            {
                clonemesh.CreatePointList();
                clonemesh.AddPoints(_points);
            }
            if (HasNormals)
            {
                clonemesh.CreateNormalList(_normals.Count);
                clonemesh.AddNormals(_normals);
            }
            if (HasTangents)
            {
                clonemesh.CreateTangentList(_tangents.Count);
                clonemesh.AddTangents(_tangents);
            }
            if (HasAtlas)
            {
                clonemesh.CreateAtlasList(_atlas.Count);
                clonemesh.AddAtlas(_atlas);
            }
            if (HasPrtCoeffs)
            {
                // Bias and scale are copied only when coefficients exist; otherwise the clone
                // keeps whatever its new PRT data starts with.
                clonemesh._prtData.PrtCoeffBias = this._prtData.PrtCoeffBias;
                clonemesh._prtData.PrtCoeffScale = this._prtData.PrtCoeffScale;

                // Only null is tested here, so a list that exists but is empty is still recreated
                // in the clone as an empty list.
                if (_prtData.CompressedSelfShadowCoeffs != null)
                {
                    clonemesh.CreateCompressedPRTCoeffList(clonemesh._vertices.Count);
                    clonemesh.AddCompressedPRTCoeffs(this._prtData.CompressedSelfShadowCoeffs);
                }
                if (_prtData.SelfShadowCoeffs != null)
                {
                    clonemesh.CreatePRTCoeffList(clonemesh._vertices.Count);
                    clonemesh.AddPRTCoeffs(this._prtData.SelfShadowCoeffs);
                }
            }
            if (HasTwoSidedPrtCoeffs)
            {
                // Same copy pattern as the one-sided data, for the 18-per-vertex lists.
                clonemesh._twoSidedPrtData.PrtCoeffBias = this._twoSidedPrtData.PrtCoeffBias;
                clonemesh._twoSidedPrtData.PrtCoeffScale = this._twoSidedPrtData.PrtCoeffScale;

                if (_twoSidedPrtData.CompressedSelfShadowCoeffs != null)
                {
                    clonemesh.CreateTwoSidedCompressedPRTCoeffList(clonemesh._vertices.Count);
                    clonemesh.AddTwoSidedCompressedPRTCoeffs(this._twoSidedPrtData.CompressedSelfShadowCoeffs);
                }
                if (_twoSidedPrtData.SelfShadowCoeffs != null)
                {
                    clonemesh.CreateTwoSidedPRTCoeffList(clonemesh._vertices.Count);
                    clonemesh.AddTwoSidedPRTCoeffs(this._twoSidedPrtData.SelfShadowCoeffs);
                }
            }
            if (HasTwoSidedAOCoeffs)
            {
                // The AO bias, scale and smoothed flag come across before the coefficient lists.
                clonemesh._twoSidedAOData.AoCoeffBias = this._twoSidedAOData.AoCoeffBias;
                clonemesh._twoSidedAOData.AoCoeffScale = this._twoSidedAOData.AoCoeffScale;
                clonemesh._twoSidedAOData.BeenSmoothed = this._twoSidedAOData.BeenSmoothed;

                if (_twoSidedAOData.CompressedAOCoeffs != null)
                {
                    clonemesh.CreateTwoSidedCompressedAOCoeffList(clonemesh.Vertices.Count);
                    clonemesh.AddTwoSidedCompressedAOCoeffs(this._twoSidedAOData.CompressedAOCoeffs);
                }
                if (_twoSidedAOData.AOCoeffs != null)
                {
                    clonemesh.CreateTwoSidedAOCoeffList(clonemesh.Vertices.Count);
                    clonemesh.AddTwoSidedAOCoeffs(this._twoSidedAOData.AOCoeffs);
                }
            }

            // Texture channels are copied by the channel set's own method.
            clonemesh._texturecoordinates.CopyChannelsFrom(this._texturecoordinates);

            // return the new object
            return clonemesh;
        }

        #region Memory

        public void CompactMemory()
        {
            // Shrinks each list's capacity down to its count. Strip and coefficient lists are left
            // as they are.
            if (_vertices != null) _vertices.TrimExcess();
            if (_colors != null) _colors.TrimExcess();
            if (_normals != null) _normals.TrimExcess();
            if (_tangents != null) _tangents.TrimExcess();
            if (_atlas != null) _atlas.TrimExcess();

            if (_faces != null) _faces.TrimExcess();
            if (_lines != null) _lines.TrimExcess();
            if (_points != null) _points.TrimExcess();
        }

        #endregion

        #region Bounding Box

        public void RecalculateBoundingBox()
        {
            // With no vertices the box becomes the library's Empty value, not the origin point
            // that the constructor sets.
            if (!HasVertices)
            {
                _boundingbox = AxisAlignedBoundingBox.Empty;
                return;
            }

            // The extremes start at the far ends of the float range so the first vertex replaces
            // them. Example: (1, 2, 3) and (-1, 5, 0) give min (-1, 2, 0) and max (1, 5, 3).
            float minX = float.MaxValue;
            float minY = float.MaxValue;
            float minZ = float.MaxValue;
            float maxX = float.MinValue;
            float maxY = float.MinValue;
            float maxZ = float.MinValue;
            foreach (Float3 v in _vertices)
            {
                minX = Math.Min(minX, v.x);
                minY = Math.Min(minY, v.y);
                minZ = Math.Min(minZ, v.z);
                maxX = Math.Max(maxX, v.x);
                maxY = Math.Max(maxY, v.y);
                maxZ = Math.Max(maxZ, v.z);
            }
            _boundingbox = new AxisAlignedBoundingBox(new Float3(minX, minY, minZ),
                                                      new Float3(maxX, maxY, maxZ));
        }

        #endregion

        #region Clear data

        public void ClearAtlas()
        {
            // Nulling the list makes HasAtlas false, so matching, duplication and cloning skip
            // atlas data.
            _atlas = null;
        }

        /// <summary>
        /// Clears all argument data (self shadow, etc)
        /// </summary>
        public void ClearPRTData()
        {
            // Only the coefficient lists are nulled. The containers, bias and scale values stay,
            // and the Has*Coeffs properties become false afterwards.
            _prtData.CompressedSelfShadowCoeffs = null;
            _prtData.SelfShadowCoeffs = null;

            _twoSidedPrtData.CompressedSelfShadowCoeffs = null;
            _twoSidedPrtData.SelfShadowCoeffs = null;

            // AO data is nulled only when its container exists.
            if (_twoSidedAOData != null)
            {
                _twoSidedAOData.AOCoeffs = null;
                _twoSidedAOData.CompressedAOCoeffs = null;

            }
        }

        #endregion
    }
}
