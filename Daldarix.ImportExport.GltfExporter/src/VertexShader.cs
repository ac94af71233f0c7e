/*
 * Software-rasterizes a mesh's triangles with an orthographic camera and gives each triangle
 * texture coordinates taken from the view that faces it most; it can also paint per-pixel shading
 * into a bitmap. The constructor filters triangles and records which normal and UV arrays exist.
 * Each Render call builds ModelView, Projection and Viewport from the camera fields, runs vertex()
 * on every corner and triangle() over covered pixels, and files each triangle whose averaged
 * normal faces this camera better than in any earlier call into a new bin. Bins, per-triangle best
 * scores and depth buffers live on the instance, so FinalizeGeometry runs after the Render calls
 * and writes the chosen UVs back into the mesh, cloning vertices that more than one bin claims.
 * The nested vec and mat classes supply the small linear algebra.
 */
using Daldarix.ImportExport.SceneExportUtility;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene.Types;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System;
using System.Drawing.Imaging;

namespace Daldarix.ImportExport.GltfExporter
{
    /// <summary>
    /// Base shader: subclasses can override vertex, fragment, Initialize and DoShading, and can
    /// register textures through GetShaderTexture, which Render locks around each pass.
    /// </summary>
    public class VertexShader
    {
        /// <summary>
        /// Fixed-length float vector whose length is set at construction and never changes; x, y, z
        /// and w throw IndexOutOfRangeException when the vector is shorter than that slot. Binary
        /// operators size their result from the left operand and read the right one at the same
        /// indices, so the right operand must be at least as long.
        /// </summary>
        public class vec{

            /// <summary>
            /// The setter discards its value; the length comes only from the backing array.
            /// </summary>
            public int DIM { get {return data_.Length;} set{} }

            protected float[] data_;

            public float x {
                get { return data_[0]; }
                set { data_[0]=value;}
            }
            public float y {
                get { return data_[1]; }
                set { data_[1]=value;}
            }
            public float z {
                get { return data_[2]; }
                set { data_[2]=value;}
            }
            public float w {
                get { return data_[3]; }
                set { data_[3]=value;}
            }

            public vec(int cols) {
                data_ = new float[cols];
            }

            /// <summary>
            /// Deep copy: the new vector owns its own array, so later writes to either one leave
            /// the other unchanged.
            /// </summary>
            public vec(vec other) {
                data_ = new float[other.DIM];
                for (int i = 0; i < other.DIM; i++) {
                    data_[i] = other.data_[i];
                }
            }

            public vec(float v0, float v1, float v2, float v3) {
                data_ = new float[4];
                data_[0] = v0;
                data_[1] = v1;
                data_[2] = v2;
                data_[3] = v3;
            }

            public vec(float v0, float v1, float v2) {
                data_ = new float[3];
                data_[0] = v0;
                data_[1] = v1;
                data_[2] = v2;
            }

            public vec(float v0, float v1) {
                data_ = new float[2];
                data_[0] = v0;
                data_[1] = v1;
            }

            public vec(Float2 v) {
                data_ = new float[2];
                data_[0] = v.X;
                data_[1] = v.Y;
            }

            public vec(Float3 v) {
                data_ = new float[3];
                data_[0] = v.X;
                data_[1] = v.Y;
                data_[2] = v.Z;
            }

            public vec(Float4 v) {
                data_ = new float[4];
                data_[0] = v.X;
                data_[1] = v.Y;
                data_[2] = v.Z;
                data_[3] = v.W;
            }

            public Float3 toFloat3() {
                return new Float3(x, y, z);
            }


            public float this[int i]
            {
                get
                {
                    return data_[i];
                }
                set
                {
                    data_[i] = value;
                }
            }

            /// <summary>
            /// Euclidean length of the first three components only, so a fourth component is
            /// ignored and a vector shorter than three throws.
            /// </summary>
            public float norm() {
                return (float)Math.Sqrt((double)(data_[0]*data_[0] + data_[1]*data_[1] + data_[2]*data_[2]));
            }

            /// <summary>
            /// Scales to length l by multiplying by l/norm(); (3,0,4) with l=1 gives (0.6,0,0.8),
            /// while a zero vector divides by zero and gives NaN or infinite components.
            /// </summary>
            public vec normalize(float l = 1.0f) {
                return (this * (l / this.norm()));
            }

            public static vec operator *(vec lhs, float rhs) {
                vec res = new vec(lhs.DIM);
                for (int i = 0; i < lhs.DIM; i++) {
                    res[i] = lhs[i] * rhs;
                }
                return res;
            }

            /// <summary>
            /// Dot product over the left operand's length, e.g. (1,2,3)*(4,5,6) = 32.
            /// </summary>
            public static float operator *(vec lhs, vec rhs) {
                float res = 0;
                for (int i = 0; i < lhs.DIM; i++) {
                    res += lhs[i] * rhs[i];
                }
                return res;
            }

            public static vec operator +(vec lhs, vec rhs) {
                vec res = new vec(lhs.DIM);
                for (int i = 0; i < lhs.DIM; i++) {
                    res[i] = lhs[i] + rhs[i];
                }
                return res;
            }

            public static vec operator -(vec lhs, vec rhs) {
                vec res = new vec(lhs.DIM);
                for (int i = 0; i < lhs.DIM; i++) {
                    res[i] = lhs[i] - rhs[i];
                }
                return res;
            }

            public static vec operator /(vec lhs, float rhs) {
                vec res = new vec(lhs.DIM);
                for (int i = 0; i < lhs.DIM; i++) {
                    res[i] = lhs[i] / rhs;
                }
                return res;
            }

            /// <summary>
            /// Copies v into a vector of length LEN, filling extra slots with fill or dropping
            /// trailing components; embed(4,(1,2,3)) is the point (1,2,3,1), and with fill 0 the
            /// direction (1,2,3,0) that translation leaves unchanged.
            /// </summary>
            public static vec embed(int LEN, vec v, float fill = 1.0f) {
                vec res = new vec(LEN);
                for (int i=0; i < LEN; i++) {
                    res[i] = (i < v.DIM) ? v[i] : fill;
                }
                return res;
            }

            /// <summary>
            /// First LEN components of v; throws if v is shorter than LEN.
            /// </summary>
            public static vec proj(int LEN, vec v) {
                vec res = new vec(LEN);
                for (int i = 0; i < LEN; i++) {
                    res[i] = v[i];
                }
                return res;
            }

            /// <summary>
            /// 3D cross product from x, y and z only; the result is perpendicular to both inputs
            /// and is zero when they are parallel.
            /// </summary>
            public static vec cross(vec v1, vec v2) {
                vec res = new vec(3);
                res.x = v1.y*v2.z - v1.z*v2.y;
                res.y = v1.z*v2.x - v1.x*v2.z;
                res.z = v1.x*v2.y - v1.y*v2.x;
                return res;
            }
        }

        /// <summary>
        /// Matrix stored as an array of row vectors. The indexer hands out live rows whose edits
        /// change the matrix, and its setter stores the given vec without copying.
        /// </summary>
        protected class mat {

            public int ROWS { get { return rows.Length; } set {} }
            /// <summary>
            /// Column count is read from row 0, so it throws on a matrix with no rows.
            /// </summary>
            public int COLS { get { return rows[0].DIM; } set {} }

            protected vec[] rows;

            public mat (int Rows, int Cols) {
                rows = new vec[Rows];
                for (int i=0; i<Rows; i++) {
                    rows[i] = new vec(Cols);
                }
            }

            public vec this[int i]
            {
                get
                {
                    return rows[i];
                }
                set
                {
                    rows[i] = value;
                }
            }

            public vec col(int idx) {
                vec res = new vec(ROWS);
                for (int i = 0; i < ROWS; i++) {
                    res[i] = rows[i][idx];
                }
                return res;
            }

            /// <summary>
            /// Writes v[i] into row i at column idx, so v needs at least ROWS components; the
            /// varying matrices use this to hold one vertex per column.
            /// </summary>
            public void set_col(int idx, vec v) {
                for (int i = 0; i < ROWS; i++) {
                    rows[i][idx] = v[i];
                }
            }

            /// <summary>
            /// Laplace expansion along row 0, recursing through cofactor and get_minor down to the
            /// 0x0 minor, whose determinant counts as 1; assumes a square matrix. For [[a,b],[c,d]]
            /// this gives a*d + b*(-c).
            /// </summary>
            public static float det(mat src) {
                if (src.ROWS == 0) return 1.0f;
                float sum = 0;
                for (int i = 0; i < src.ROWS; i++) {
                    sum += src[0][i] * src.cofactor(0, i);
                }
                return sum;
            }

            public static mat identity(int Rows, int Cols) {
                mat res = new mat(Rows, Cols);
                for (int i = 0; i < Rows; i++) {
                    for (int j = 0; j < Cols; j++) {
                        res[i][j] = (i == j) ? 1.0f : 0.0f;
                    }
                }
                return res;
            }

            public float det() {
                return det(this);
            }

            /// <summary>
            /// Indices at or past the removed row or column shift by one; for a 3x3, get_minor(1,2)
            /// keeps rows 0 and 2 and columns 0 and 1.
            /// </summary>
            public mat get_minor(int row, int col) {
                mat res = new mat(ROWS-1, COLS-1);
                for (int i = 0; i < ROWS-1; i++) {
                    for (int j = 0; j < COLS-1; j++) {
                        res[i][j] = rows[(i < row ? i : i+1)][j < col ? j : j+1];
                    }
                }
                return res;
            }

            /// <summary>
            /// Signed minor: the minor's determinant, negated when row+col is odd.
            /// </summary>
            public float cofactor(int row, int col) {
                return get_minor(row, col).det() * ((row + col) % 2 != 0 ? -1 : 1);
            }

            /// <summary>
            /// Returns the cofactor matrix C[i][j] in its own layout, without transposing;
            /// invert_transpose depends on that.
            /// </summary>
            public mat adjugate() {
                mat res = new mat(ROWS, COLS);
                for (int i = 0; i < ROWS; i++) {
                    for (int j = 0; j < COLS; j++) {
                        res[i][j] = cofactor(i, j);
                    }
                }
                return res;
            }

            /// <summary>
            /// Row 0 of the cofactors dotted with row 0 of this matrix is the determinant by the
            /// same expansion det uses, so dividing the cofactors by it gives the transposed
            /// inverse; a singular matrix yields infinite or NaN entries.
            /// </summary>
            public mat invert_transpose() {
                mat ct = adjugate();
                float tmp = ct[0] * rows[0];
                return ct / tmp;
            }

            /// <summary>
            /// Transposing the inverse-transpose yields the inverse.
            /// </summary>
            public mat invert() {
                return invert_transpose().transpose();
            }

            /// <summary>
            /// Fills the first COLS rows of a ROWS by COLS result with this matrix's columns; for
            /// square matrices this is the ordinary transpose, and for the 4x3 screen matrix in
            /// triangle only rows 0 to 2 are read, each one vertex's 4-component position.
            /// </summary>
            public mat transpose()
            {
                mat res = new mat(ROWS, COLS);
                for (int i = 0; i < COLS; i++)
                {
                    res[i] = col(i);
                }
                return res;
            }

            /// <summary>
            /// Each result component is one row dotted with rhs, so rhs needs at least COLS
            /// components.
            /// </summary>
            public static vec operator *(mat lhs, vec rhs)
            {
                vec res = new vec(lhs.ROWS);
                for (int i = 0; i < lhs.ROWS; i++)
                {
                    res[i] = lhs[i] * rhs;
                }
                return res;
            }

            /// <summary>
            /// Entry (i,j) is row i of lhs dotted with column j of rhs.
            /// </summary>
            public static mat operator *(mat lhs, mat rhs)
            {
                mat res = new mat(lhs.ROWS, rhs.COLS);
                for (int i = 0; i < lhs.ROWS; i++)
                {
                    for (int j = 0; j < rhs.COLS; j++)
                    {
                        res[i][j] = lhs[i] * rhs.col(j);
                    }
                }
                return res;
            }

            /// <summary>
            /// Divides every row of lhs in place and returns that same object, so the operand
            /// itself changes; invert_transpose applies it only to a freshly built matrix.
            /// </summary>
            public static mat operator /(mat lhs, float rhs) {
                for (int i = 0; i < lhs.ROWS; i++) {
                    lhs[i] = lhs[i] / rhs;
                }
                return lhs;
            }
        }


        private MeshData mData;

        /// <summary>
        /// For each goodTriangles index, the largest positive facing score any Render call has
        /// recorded; seeded with float.MinValue so the first positive score always wins.
        /// </summary>
        private List<float> mMemoryBuffer;

        /// <summary>
        /// The setters of mWidth and mHeight ignore their value; both report the size passed to the
        /// last Render.
        /// </summary>
        public int mWidth {
            get { return m_width; }
            set {}
        }
        public int mHeight {
            get { return m_height; }
            set {}
        }
        /// <summary>
        /// Camera properties copy values between Float3 and the private vec fields, so editing a
        /// returned Float3 does not move the camera; Render reads eye, center and up when it
        /// starts.
        /// </summary>
        public Float3 mEye {
            get { return new Float3(eye.x, eye.y, eye.z); }
            set { eye = new vec(value); }
        }
        public Float3 mCenter {
            get { return new Float3(center.x, center.y, center.z); }
            set { center = new vec(value); }
        }
        public Float3 mUp {
            get { return new Float3(up.x, up.y, up.z); }
            set { up = new vec(value); }
        }
        /// <summary>
        /// Half-extent of the square orthographic view: Render maps [-mOrthoSpan, mOrthoSpan] onto
        /// the full image width and height, and zero gives infinite scale factors.
        /// </summary>
        public float mOrthoSpan;
        /// <summary>
        /// When true, Render neither creates nor locks a bitmap and never calls fragment, but still
        /// fills the depth buffers and UV bins.
        /// </summary>
        public bool mNoShading;
        /// <summary>
        /// Farthest and nearest interpolated depth per pixel, indexed x + y*m_width and reallocated
        /// by each Render; NaN marks a pixel no triangle has covered.
        /// </summary>
        public float[] mZbufferFar;
        public float[] mZbufferNear;

        #region TEXTURES
        private List<ShaderTexture> mTextures = new List<ShaderTexture>();
        #endregion

        #region FRAMEBUFFER
        private BitmapData fb_Data = null;
        /// <summary>
        /// Points at the locked bitmap's first scanline and is valid only between LockBits and
        /// UnlockBits inside Render; fb_Stride holds the row pitch in pixels, not bytes.
        /// </summary>
        private unsafe Int32* fb_Pointer = null;
        private Int32 fb_Stride;
        private int m_width;
        private int m_height;
        #endregion

        #region CAMERA
        /// <summary>
        /// With the default eye and center both at the origin, lookat normalizes a zero vector, so
        /// mEye and mCenter must differ, and up must not be parallel to eye minus center.
        /// </summary>
        private vec eye = new vec(0.0f, 0.0f, 0.0f);
        private vec center = new vec(0.0f, 0.0f, 0.0f);
        private vec up = new vec(0.0f, 1.0f, 0.0f);
        #endregion

        #region CONTRACT
        /// <summary>
        /// Set only at the end of a constructor that found usable data.
        /// </summary>
        private bool renderReady = false;
        private bool hasNormals;
        private int numNormals;
        private bool hasUVs;
        private int numUVs;
        private List<Float4> vertices;
        private GeometryLayerData geometryLayer;
        /// <summary>
        /// Triangles kept by the constructor; a triangle's position in this list is the id used by
        /// mMemoryBuffer and by the bins.
        /// </summary>
        private List<PolygonData> goodTriangles;
        #endregion

        #region SHADING DATA
        /// <summary>
        /// Set by triangle just before each fragment call: the pixel's interpolated depth and its
        /// nearest and farthest buffered depths.
        /// </summary>
        protected float frag_depth;
        protected float frag_depth_near;
        protected float frag_depth_far;
        #endregion

        #region UVOVERRIDE
        /// <summary>
        /// Triangles assigned to one Render pass with the UVs they got there, plus, per vertex
        /// index, how many of those triangles use it.
        /// </summary>
        private class BinData {
            public Dictionary<int, Float2[]> triangles;
            public Dictionary<int, int> vertices;

            public BinData() {
                triangles = new Dictionary<int, Float2[]>();
                vertices = new Dictionary<int, int>();
            }

            private void AddVertex(int v) {
                if (!vertices.ContainsKey(v)) {
                    vertices.Add(v, 1);
                } else {
                    vertices[v] += 1;
                }
            }

            private void RemoveVertex(int v) {
                if (vertices.ContainsKey(v)) {
                    vertices[v] -= 1;
                    if (vertices[v] == 0) {
                        vertices.Remove(v);
                    }
                }
            }

            /// <summary>
            /// Dictionary.Add throws if t is already present; within one Render each triangle is
            /// visited once, so the current bin never gets a repeat.
            /// </summary>
            public void AddTriangle(int t, Float2[] uvs, List<PolygonData> allTris) {
                triangles.Add(t, uvs);
                for (int i = 0; i < 3; i++) AddVertex(allTris[t].VertexIndices[i]);
            }

            /// <summary>
            /// Drops the triangle and the entries for its three vertex indices from this bin; an
            /// absent triangle is ignored.
            /// </summary>
            public void RemoveTriangle(int t, List<PolygonData> allTris) {
                if (triangles.ContainsKey(t)) {
                    for (int i = 0; i < 3; i++) vertices.Remove(allTris[t].VertexIndices[i]);
                    triangles.Remove(t);
                }
            }
        }

        /// <summary>
        /// Applied after pixel coordinates are divided by the image size: a pixel x of 256 in a
        /// 512-wide image becomes 0.5, then 0.5 * uvScale 0.5 + uvOffset 0.25 = 0.5.
        /// </summary>
        public Float2 uvOffset = new Float2(0.0f, 0.0f);
        public Float2 uvScale = new Float2(1.0f, 1.0f);
        /// <summary>
        /// One bin per Render call, in call order.
        /// </summary>
        private List<BinData> triangleBins = new List<BinData>();
        #endregion

        /// <summary>
        /// Per-vertex varyings, one column per triangle corner: UVs (2 rows), clip-space positions
        /// (4), transformed normals (3) and divided positions (3); vertex fills column nthvert and
        /// triangle reads varying_tri.
        /// </summary>
        protected mat varying_uv = new mat(2, 3);
        protected mat varying_tri = new mat(4, 3);
        protected mat varying_nrm = new mat(3, 3);
        protected mat ndc_tri = new mat(3, 3);
        /// <summary>
        /// ModelView, Projection and Viewport are rebuilt by lookat, orthographic and viewport at
        /// the start of each Render.
        /// </summary>
        protected mat ModelView = mat.identity(4, 4);
        protected mat Projection = mat.identity(4, 4);
        protected mat Viewport = mat.identity(4, 4);


        public VertexShader(MeshData data) {
            mData = data;
            vertices = mData.Vertices;
            List<PolygonData> polygons = mData.Polygons;
            List<GeometryLayerData> geometryLayerData = mData.GeometryLayerData;

            // Missing layers, vertices or polygons leave renderReady false; Render then adds no
            // bin, so FinalizeGeometry has nothing to do.
            if (geometryLayerData == null || geometryLayerData.Count <= 0) return;
            if (vertices == null || vertices.Count == 0) return;
            if (polygons == null || polygons.Count == 0) return;

            // Only the first geometry layer supplies normals and UVs and receives the results.
            geometryLayer = geometryLayerData[0];

            goodTriangles = new List<PolygonData>();
            // A triangle is dropped when any two of its corner positions compare equal through
            // GltfUtility.IsSameValue; only the first three vertex indices of each polygon are
            // ever used.
            if (GltfOptions.mSuppressDegenerateTriangles) {
                foreach (var tri in polygons) {
                    var in0 = vertices[tri.VertexIndices[0]];
                    var in1 = vertices[tri.VertexIndices[1]];
                    var in2 = vertices[tri.VertexIndices[2]];
                    if (GltfUtility.IsSameValue(in0, in1) || GltfUtility.IsSameValue(in0, in2) || GltfUtility.IsSameValue(in1, in2)) continue;
                    goodTriangles.Add(tri);
                }
            } else {
                foreach (var tri in polygons) goodTriangles.Add(tri);
            }

            // if this is a degenerate mesh
            if (goodTriangles.Count == 0) return;

            // filling memory buffer with minimal values, to replace them later on the fly
            mMemoryBuffer = Enumerable.Repeat(float.MinValue, goodTriangles.Count).ToList();

            // Normals and UVs are indexed by vertex index; these counts let Render fall back for
            // vertices past the end of either array.
            hasNormals = geometryLayer.Normals != null && geometryLayer.Normals.Data != null;
            numNormals = hasNormals ? geometryLayer.Normals.Data.Count : 0;

            hasUVs = geometryLayer.TextureCoordinates != null && geometryLayer.TextureCoordinates.Data != null;
            numUVs = hasUVs ? geometryLayer.TextureCoordinates.Data.Count : 0;

            renderReady = true;
        }

        public unsafe Bitmap Render(int width, int height, Bitmap toExistingBitmap = null) {
            Bitmap framebuffer = toExistingBitmap;
            // When not ready, the caller's bitmap, or null, comes back unchanged.
            if (!renderReady) return framebuffer;

            // m_width and m_height keep the requested size even when an existing bitmap's size
            // replaces width and height below; rasterizing clamps and indexes with m_width and
            // m_height, while the depth buffers and UV normalization use width and height.
            m_width = width;
            m_height = height;
            
            #region SHADING INITIALIZATION
            if (!mNoShading) {
                // if we don't have existing frameBuffer, we're rendering for texture baking purposes
                if (framebuffer == null) {
                    framebuffer = GltfTextureOps.CreateBitmap(width, height);
                } else {
                    width  = framebuffer.Width;
                    height = framebuffer.Height;
                }
                // Locked as 32-bit premultiplied ARGB, so each pixel is one Int32 that triangle
                // writes directly.
                fb_Data = GltfUtility.LockBits(framebuffer, new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, PixelFormat.Format32bppPArgb);
                fb_Pointer = (Int32*)fb_Data.Scan0.ToPointer();
                // Extra length of a row in pixels is corrected ( translated from in bytes )
                fb_Stride = fb_Data.Stride >> 2;
            }
            #endregion

            Float2 uv_normalization = new Float2(1.0f / width, 1.0f / height);

            // Camera, viewport and an orthographic projection with near 0 and far 1 are rebuilt on
            // every call from the current fields.
            lookat(eye, center, up);
            viewport(0, 0, m_width, m_height);
            orthographic(-mOrthoSpan, mOrthoSpan, -mOrthoSpan, mOrthoSpan, 0.0f, 1.0f);
            // Row 2 of ModelView, the view z axis pointing toward eye, plus a translation term.
            // Only its first three components are used, via toFloat3.
            vec LIGHT_DIR01 = ModelView[2];

            // Subclass hook, called after the matrices are built and before textures are locked.
            Initialize();

            foreach (var tex in mTextures) tex.Lock();

            // Triangles that face this camera better than in any earlier call move into this new
            // bin.
            BinData currentBin = new BinData();
            triangleBins.Add(currentBin);

            // Marker for a vertex without a stored normal, so the check below replaces it.
            Float3 undefinedNormal = new Float3(float.NaN, float.NaN, float.NaN);

            #region RENDER LOOP
            int[] vI = new int[3];
            Float3[] vPos = new Float3[3];
            Float3[] vNrm = new Float3[3];
            Float2[] vUV = new Float2[3];

            mZbufferFar = new float[width * height];
            mZbufferNear = new float[width * height];
            for (int i = 0; i < width * height; i++) {
                mZbufferFar[i] = float.NaN;
                mZbufferNear[i] = float.NaN;
            }

            int n = goodTriangles.Count;
            for (int t = 0; t < n; t++) {
                PolygonData tri = goodTriangles[t];

                vI[0] = tri.VertexIndices[0];
                vI[1] = tri.VertexIndices[1];
                vI[2] = tri.VertexIndices[2];

                vPos[0] = vertices[vI[0]].XYZ; vPos[1] = vertices[vI[1]].XYZ; vPos[2] = vertices[vI[2]].XYZ;
                // Stored normals are normalized; vertices past the end of the normal array get the
                // NaN marker.
                vNrm[0] = (vI[0] < numNormals) ? Float3.Normalize(geometryLayer.Normals.Data[vI[0]].XYZ) : undefinedNormal;
                vNrm[1] = (vI[1] < numNormals) ? Float3.Normalize(geometryLayer.Normals.Data[vI[1]].XYZ) : undefinedNormal;
                vNrm[2] = (vI[2] < numNormals) ? Float3.Normalize(geometryLayer.Normals.Data[vI[2]].XYZ) : undefinedNormal;

                // Any normal with a NaN or infinite component is replaced by one that
                // GltfMeshBank.ComputeVertexNormal computes from the mesh.
                for (int i = 0; i < 3; i++) {
                    if (float.IsNaN(vNrm[i].X) || float.IsInfinity(vNrm[i].X) ||
                        float.IsNaN(vNrm[i].Y) || float.IsInfinity(vNrm[i].Y) ||
                        float.IsNaN(vNrm[i].Z) || float.IsInfinity(vNrm[i].Z))
                        vNrm[i] = GltfMeshBank.ComputeVertexNormal(mData, vI[i]);
                }

                // Missing UVs default to (0,0); they go into varying_uv but do not affect the UVs
                // produced here, which come from screen positions.
                vUV[0] = (vI[0] < numUVs) ? geometryLayer.TextureCoordinates.Data[vI[0]] : new Float2(0, 0);
                vUV[1] = (vI[1] < numUVs) ? geometryLayer.TextureCoordinates.Data[vI[1]] : new Float2(0, 0);
                vUV[2] = (vI[2] < numUVs) ? geometryLayer.TextureCoordinates.Data[vI[2]] : new Float2(0, 0);


                // All three corners must pass through vertex before triangle, which reads every
                // column of varying_tri.
                for (int i = 0; i < 3; i++) vertex(i, new vec(vPos[i]), new vec(vNrm[i]), new vec(vUV[i]));

                // Rasterizes for depth and optional shading and returns the corners' clamped,
                // y-flipped pixel positions, the basis of the new UVs.
                Float2[] tmpUVs = triangle(varying_tri);

                // Unnormalized mean of the corner normals; its dot with the view z axis is
                // positive when the triangle faces toward the eye.
                Float3 normal = (vNrm[0] + vNrm[1] + vNrm[2]) * 0.333333333f;
                float dot = Float3.Dot(LIGHT_DIR01.toFloat3(), normal);

                // A triangle scoring 0.4 in the first call and 0.9 in the second ends in the
                // second call's bin; one scoring 0.9 and then 0.4 stays in the first.
                if (dot > 0 && dot > mMemoryBuffer[t]) {
                    mMemoryBuffer[t] = dot;
                    // Stops before the last bin, which is currentBin.
                    for (int i = 0; i < triangleBins.Count - 1; i++) {
                        triangleBins[i].RemoveTriangle(t, goodTriangles);
                    }
                    Float2[] curUVs = new Float2[3];
                    curUVs[0] = tmpUVs[0] * uv_normalization * uvScale + uvOffset;
                    curUVs[1] = tmpUVs[1] * uv_normalization * uvScale + uvOffset;
                    curUVs[2] = tmpUVs[2] * uv_normalization * uvScale + uvOffset;

                    currentBin.AddTriangle(t, curUVs, goodTriangles);
                }
            }
            #endregion

            // Releases the lock taken above; fb_Pointer must not be used after this.
            if (!mNoShading) framebuffer.UnlockBits(fb_Data);

            foreach (var tex in mTextures) tex.Unlock();

            return framebuffer;
        }

        /// <summary>
        /// This function modifies the geometry if any duplicate vertices receive different custom uvs,
        /// it doesn't touch geometry if no additional texture uvs were introduced
        /// </summary>
        public void FinalizeGeometry() {
            int TotalBins = triangleBins.Count;
            for (int curBin = 0; curBin < TotalBins; curBin++) {
                var currentBin = triangleBins[curBin];
                // Each triangle corner takes the UV its bin recorded; corners in one bin that
                // share a vertex index got the same UV in that pass, because the UV depends only
                // on the vertex position.
                foreach (var tri in currentBin.triangles) {
                    var tobj = goodTriangles[tri.Key];
                    for (int i = 0; i < 3; i++) {
                        int vi = tobj.VertexIndices[i];

                        bool changeDetected = false;
                        // A vertex conflicts when any other bin also lists it, meaning it needs
                        // two different UVs.
                        for (int j = 0; j < TotalBins; j++) {
                            if (j == curBin) continue;
                            if (triangleBins[j].vertices.ContainsKey(vi)) {
                                changeDetected = true;
                                break;
                            }
                        }

                        // Without conflict the vertex's UV is overwritten in place, which requires
                        // TextureCoordinates to be non-null.
                        if (!changeDetected) {
                            geometryLayer.TextureCoordinates.Data[vi] = tri.Value[i];
                        } else {
                            // make a clone of the vertex
                            int nvi = mData.Vertices.Count;
                            // Appends copies of the vertex and of each present per-vertex layer at
                            // the new index, with this bin's UV; each conflicting corner gets its
                            // own clone, so a vertex shared by several triangles yields several
                            // new vertices.
                            mData.Vertices.Add(mData.Vertices[vi]);
                            if (geometryLayer.TextureCoordinates != null)
                                geometryLayer.TextureCoordinates.Data.Add(tri.Value[i]);
                            if (geometryLayer.Normals != null)
                                geometryLayer.Normals.Data.Add(geometryLayer.Normals.Data[vi]);
                            if (geometryLayer.Tangents != null)
                                geometryLayer.Tangents.Data.Add(geometryLayer.Tangents.Data[vi]);
                            if (geometryLayer.VertexColors != null)
                                geometryLayer.VertexColors.Data.Add(geometryLayer.VertexColors.Data[vi]);
                            if (geometryLayer.Atlas != null)
                                geometryLayer.Atlas.Data.Add(geometryLayer.Atlas.Data[vi]);

                            // Points this corner at the clone; the bins still list the original
                            // index, so later bins keep seeing the conflict.
                            tobj.VertexIndices[i] = nvi;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unregisters previous and, unless bmp is null (which returns null), registers a new
        /// wrapper around bmp, so passing the earlier result back as previous keeps a single entry
        /// for that slot.
        /// </summary>
        protected ShaderTexture GetShaderTexture(ShaderTexture previous, Bitmap bmp) {
            if (previous != null) mTextures.Remove(previous);
            if (bmp == null) return null;
            
            previous = new ShaderTexture(bmp);
            mTextures.Add(previous);
            return previous;
        }


        /// <summary>
        /// Returns a default-initialized ShaderFloat4; Render does not call it.
        /// </summary>
        public virtual ShaderFloat4 DoShading(Float3 pos, Float3 normal, Float3 uv) {
            return new ShaderFloat4();
        }

        #region PUBLIC VIRTUAL
        public virtual void Initialize() {
            // initialization events can go here
        }

        #endregion

        #region SHADING PIPELINE
        /// <summary>
        /// Maps x in [-1,1] to [x, x+w] and y likewise: with w = 512, -1 goes to 0, 0 to 256 and 1
        /// to 512. Row 2 has z scale 0 and offset 1, so it outputs the input w and discards z.
        /// </summary>
        public void viewport(float x, float y, float w, float h) {
            Viewport = mat.identity(4, 4);
            Viewport[0][3] = x + w / 2.0f;
            Viewport[1][3] = y + h / 2.0f;
            Viewport[2][3] = 1.0f;
            Viewport[0][0] = w / 2.0f;
            Viewport[1][1] = h / 2.0f;
            Viewport[2][2] = 0.0f;
        }

        /// <summary>
        /// Puts coeff*z into w for perspective; Render rebuilds Projection with orthographic on
        /// every call, but a call from Initialize, which runs afterwards, would replace it.
        /// </summary>
        public void projection(float coeff) {
            Projection = mat.identity(4, 4);
            Projection[3][2] = coeff;
        }

        /// <summary>
        /// Affine Matrix
        /// Computes linear transformation between two coordinate systems
        /// </summary>
        public void orthographic(float left, float right,float bottom, float top, float near, float far) {
            // With Render's symmetric span s, x and y scale by 1/s with zero offset; with near 0
            // and far 1, z maps to -2z + 1 (view z 0 gives 1, -0.5 gives 2), and w stays 1, so the
            // divide in triangle changes nothing.
            Projection = mat.identity(4, 4);
            Projection[0][0] = 2.0f / (right-left);
            Projection[1][1] = 2.0f / (top-bottom);
            Projection[2][2] = -2.0f / (far-near);
            Projection[0][3] = (right+left)/(right-left);
            Projection[1][3] = (top+bottom) / (top - bottom);
            Projection[2][3] = (far + near) / (far- near);
        }

        /// <summary>
        /// construct a ModelView matrix
        /// constructs a geometric transform between standard OpenGL camera view and provided one
        /// </summary>
        public void lookat(vec eye, vec center, vec up) {
            // The view z axis points from center toward eye, and x and y complete an orthonormal
            // basis; eye equal to center, or up parallel to z, yields a zero vector whose
            // normalization gives NaN.
            vec z = (eye - center).normalize(1.0f);
            vec x = vec.cross(up, z).normalize(1.0f);
            vec y = vec.cross(z, x).normalize(1.0f);
            // rotation matrix (3x3)
            mat rotationR = mat.identity(4, 4);
            // translation matrix (3x1)
            mat translationR = mat.identity(4, 4);
            for (int i = 0; i < 3; i++) {
                rotationR[0][i] = x[i];
                rotationR[1][i] = y[i];
                rotationR[2][i] = z[i];
                // The translation moves center, not eye, to the origin; the eye only sets the view
                // direction.
                translationR[i][3] = -center[i];
            }
            // The translation applies first, then the rotation into the camera basis.
            ModelView = rotationR * translationR;
        }

        /// <summary>
        /// Returns weights for A, B and C from the 2D components: u crosses the x-differences with
        /// the y-differences, and u.z is twice the signed area. A=(0,0), B=(2,0), C=(0,2),
        /// P=(0.5,0.5) gives u=(-1,-1,-4) and weights (0.5,0.25,0.25).
        /// </summary>
        private vec barycentric(vec A, vec B, vec C, vec P) {
            vec[] s = new vec[2];
            s[0] = new vec(3);
            s[1] = new vec(3);
            for (int i = 0; i < 2; i++) {
                s[i][0] = C[i] - A[i];
                s[i][1] = B[i] - A[i];
                s[i][2] = A[i] - P[i];
            }
            vec u = vec.cross(s[0], s[1]);
            if (Math.Abs(u[2]) > 1e-2)
                return new vec(1.0f - (u.x + u.y) / u.z, u.y / u.z, u.x / u.z);
            // triangle is degenerate, in this case return smth with negative coordinates
            return new vec(-1.0f, 1.0f, 1.0f);
        }

        /// <summary>
        /// clipc holds clip-space corners in columns; the returned pixel positions serve as UVs,
        /// and pixels inside the triangle's bounding box update the depth buffers and, when
        /// shading, the bitmap.
        /// </summary>
        private unsafe Float2[] triangle(mat clipc) {
            mat pts = (Viewport * clipc).transpose();
            mat pts2 = new mat(3, 2);
            Float2[] res = new Float2[3];
            // Perspective divide, then only x and y are kept.
            for (int i = 0; i < 3; i++) {
                pts2[i] = vec.proj(2, pts[i] / pts[i][3]);
            }
            // Returned coordinates are clamped to the image and flip y; the bounding box below
            // stays in unflipped y.
            for (int i = 0; i < 3; i++) {
                res[i].X = Math.Max(0.0f, Math.Min(pts2[i].x, m_width - 1));
                res[i].Y = Math.Max(0.0f, Math.Min(m_height - pts2[i].y, m_height - 1));
            }
            // The bounding box is truncated to whole pixels and clamped to [0, m_width-1] by [0,
            // m_height-1].
            vec bboxmin = new vec(float.MaxValue, float.MaxValue);
            vec bboxmax = new vec(float.MinValue, float.MinValue);
            vec clamp = new vec(m_width - 1, m_height - 1);
            for (int i = 0; i < 3; i++) {
                for (int j = 0; j < 2; j++) {
                    bboxmin[j] = (int)Math.Max(0.0f, Math.Min(bboxmin[j], pts2[i][j]));
                    bboxmax[j] = (int)Math.Min(clamp[j], Math.Max(bboxmax[j], pts2[i][j]));
                }
            }
            vec P = new vec(2);
            for (P.x = bboxmin.x; P.x <= bboxmax.x; P.x++) {
                for (P.y = bboxmin.y; P.y <= bboxmax.y; P.y++) {

                    vec bc_screen = barycentric(pts2[0], pts2[1], pts2[2], P);
                    // Each weight is divided by its corner's w and then renormalized; under the
                    // orthographic projection w is 1, so this equals bc_screen.
                    vec bc_clip = new vec(bc_screen.x / pts[0][3], bc_screen.y / pts[1][3], bc_screen.z / pts[2][3]);
                    bc_clip = bc_clip / (bc_clip.x + bc_clip.y + bc_clip.z);

                    // calculate depth at point
                    frag_depth = clipc[2] * bc_clip;

                    int bufferPos = (int)P.x + (int)P.y * m_width;

                    if (bc_screen.x < 0 || bc_screen.y < 0 || bc_screen.z < 0) continue;

                    // A pixel is shaded when first covered or when this fragment extends its
                    // nearest or farthest depth, and discarded when its depth lies between the
                    // two: after depths 0.3 and 0.7, 0.5 is discarded while 0.8 is shaded and
                    // becomes the far value.
                    bool perPixelDiscard = true;

                    if (float.IsNaN(mZbufferNear[bufferPos])) {
                        mZbufferNear[bufferPos] = frag_depth;
                        perPixelDiscard = false;
                    }
                    if (float.IsNaN(mZbufferFar[bufferPos])) {
                        mZbufferFar[bufferPos] = frag_depth;
                        perPixelDiscard = false;
                    }

                    if (perPixelDiscard) {
                        if (frag_depth < mZbufferNear[bufferPos]) {
                            mZbufferNear[bufferPos] = frag_depth;
                            perPixelDiscard = false;
                        }

                        if (frag_depth > mZbufferFar[bufferPos]) {
                            mZbufferFar[bufferPos] = frag_depth;
                            perPixelDiscard = false;
                        }
                    }

                    if (!perPixelDiscard && !mNoShading) {
                        frag_depth_near = mZbufferNear[bufferPos];
                        frag_depth_far = mZbufferFar[bufferPos];
                        ShaderFloat4 color = new ShaderFloat4(0, 0, 0, 1);

                        // fragment may replace color and returns true to skip the write.
                        bool discard = fragment(bc_clip, ref color);

                        if (!discard) {
                            // write additional shading stage to framebuffer
                            int* target = fb_Pointer + ((m_height - (int)P.y) * fb_Stride + (int)P.x);
                            // Channels are scaled from [0,1] to bytes; the packed ARGB is stored
                            // at row m_height - y, flipping vertically like the returned UVs.
                            byte r = (byte)(color.r * 255.0f);
                            byte g = (byte)(color.g * 255.0f);
                            byte b = (byte)(color.b * 255.0f);
                            byte a = (byte)(color.a * 255.0f);

                            *target = Color.FromArgb(a, r, g, b).ToArgb();
                        }
                    }
                }
            }

            return res;
        }
        #endregion




        #region SHADER
        /// <summary>
        /// combined convenience function to minimize code writings
        /// </summary>
        public virtual vec vertex(int nthvert, vec pos, vec normal, vec uv) {
            varying_uv.set_col(nthvert, uv);
            // Normals use the inverse transpose of Projection*ModelView with w = 0, so translation
            // does not affect them.
            varying_nrm.set_col(nthvert, vec.proj(3, (Projection * ModelView).invert_transpose() * vec.embed(4, normal, 0.0f)));
            vec gl_Vertex = Projection * ModelView * vec.embed(4, pos);
            varying_tri.set_col(nthvert, gl_Vertex);
            // Divides by w and keeps x, y and z.
            ndc_tri.set_col(nthvert, vec.proj(3, gl_Vertex / gl_Vertex[3]));
            return gl_Vertex;
        }

        /// <summary>
        /// returns true if pixel is to be discarded, returns false if it is to be rendered
        /// </summary>
        public virtual bool fragment(vec bar, ref ShaderFloat4 color) {
            // Gray by half the gap between the pixel's farthest and nearest depth, so a pixel
            // covered at a single depth is black.
            float df = (frag_depth_far * 0.5f - frag_depth_near * 0.5f);
            color = new ShaderFloat4(df, df, df, 1.0f);
            return false;
        }

        #endregion

    }
}
