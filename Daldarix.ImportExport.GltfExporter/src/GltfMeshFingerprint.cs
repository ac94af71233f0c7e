/*
 * Builds a cheap summary of a mesh so two meshes can be compared without walking all their data.
 * The summary holds the index and vertex counts, a bounding box, and evenly strided samples of
 * vertex positions taken relative to the centroid, plus first-layer normals, colors, UVs, second
 * UVs and triangle indices. The constructor fills everything once. IsEqualTo then checks the
 * scalars first and the samples after. Each fingerprint can also carry a GltfMeshFingerprintCache:
 * BuildCache creates it and GetCache returns it, holding primitive lists and buffers for regular,
 * inverted and clearcoat output.
 */
using System;
using System.Collections.Generic;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Exchange.Common.Types;

namespace Daldarix.ImportExport.GltfExporter
{
    /// <summary>
    /// Plain holder of three primitive-list and buffer pairs; nothing here initializes them, so
    /// each stays null until a caller assigns it.
    /// </summary>
    public class GltfMeshFingerprintCache
    {
        public List<GltfPrimitive> mPrimitives;
        public GltfBuffer mBuffer;

        public List<GltfPrimitive> mInvertedPrimitives;
        public GltfBuffer mInvertedBuffer;

        public List<GltfPrimitive> mClearcoatPrimitives;
        public GltfBuffer mClearcoatBuffer;
    }

    public class GltfMeshFingerprint
    {
        public int mNumIndices;
        public int mNumVertices;
        public GltfBoundingBox mBoundingBox;
        /// <summary>
        /// Gets the same points as mBoundingBox but is never centroid-adjusted, and IsEqualTo does
        /// not compare it.
        /// </summary>
        public GltfBoundingBox mWorldBoundingBox;

        /// <summary>
        /// True only when the first geometry layer has normals and at least one vertex was sampled;
        /// the same holds for the colors, UVs and UV2s below.
        /// </summary>
        public bool mHasNormals
        {
            get => mNormalSamples.Count > 0;
        }
        public bool mHasColors
        {
            get => mColorSamples.Count > 0;
        }
        public bool mHasUVs
        {
            get => mUVSamples.Count > 0;
        }

        public bool mHasUV2s
        {
            get => mUV2Samples.Count > 0;
        }

        public List<Float3> mVertexSamples;
        public List<Float3> mNormalSamples;
        public List<Float3> mColorSamples;
        public List<Float2> mUVSamples;
        public List<Float2> mUV2Samples;
        public List<int> mIndexSamples;
        /// <summary>
        /// Not assigned or compared anywhere in this class.
        /// </summary>
        public ushort[] BakedNormals;

        /// <summary>
        /// Random for each instance, so two fingerprints of identical meshes still get different
        /// values; IsEqualTo ignores it.
        /// </summary>
        public int mHashCode;

        private GltfMeshFingerprintCache cacheRegular;

        public GltfMeshFingerprint(MeshData data)
        {
            Guid guid = Guid.NewGuid();
            // Mixes the 16 Guid bytes as h = h * 983 + byte, starting from 173; in the default
            // unchecked context the int product wraps on overflow.
            mHashCode = 173;
            foreach(byte byt in guid.ToByteArray())
            {
                mHashCode = mHashCode * 983 + byt;
            }

            mBoundingBox = new GltfBoundingBox();
            mWorldBoundingBox = new GltfBoundingBox();
            mVertexSamples = new List<Float3>();
            mNormalSamples = new List<Float3>();
            mColorSamples = new List<Float3>();
            mUVSamples = new List<Float2>();
            mUV2Samples = new List<Float2>();
            mIndexSamples = new List<int>();
            // Stays null until BuildCache is called.
            cacheRegular = null;

            Fill(data);
        }

        /// <summary>
        /// Returns null before the first BuildCache call.
        /// </summary>
        public GltfMeshFingerprintCache GetCache()
        {
            return cacheRegular;
        }

        /// <summary>
        /// Replaces any earlier cache with a new empty one and returns it.
        /// </summary>
        public GltfMeshFingerprintCache BuildCache()
        {
            cacheRegular = new GltfMeshFingerprintCache();
            return cacheRegular;
        }

        /// <summary>
        /// A null mesh, or one with no vertices or no polygons, leaves the counts at 0 and every
        /// sample list empty.
        /// </summary>
        private void Fill(MeshData data)
        {
            if(data != null)
            {
                List<Float4> vertices = data.Vertices;
                List<PolygonData> polygons = data.Polygons;
                List<GeometryLayerData> geoData = data.GeometryLayerData;
                if (vertices != null && vertices.Count > 0 && polygons != null && polygons.Count > 0)
                {
                    // Counts three indices per polygon, matching the loop below that reads only
                    // the first three vertex indices of each polygon.
                    mNumIndices = polygons.Count * 3;
                    mNumVertices = vertices.Count;

                    foreach(Float4 vert in vertices)
                    {
                        mBoundingBox.AddPoint(vert.XYZ);
                        mWorldBoundingBox.AddPoint(vert.XYZ);
                    }
                    // Must run before sampling, because the vertex samples are taken relative to
                    // the centroid computed here.
                    mBoundingBox.ComputeCentroidAndAdjust();

                    // Aims for about 25 samples. For example, 100 vertices give stride 4 and
                    // samples at 0, 4, …, 96 (25 samples), while 49 vertices give stride 1 (49
                    // samples); fewer than 25 vertices give stride 0, which is raised to 1.
                    int stride = mNumVertices / 25;
                    if(stride <= 0)
                    {
                        stride = 1;
                    }

                    // Only the first geometry layer contributes attribute samples.
                    GeometryLayerData geoLayer = null;
                    if (geoData != null && geoData.Count > 0)
                    {
                        geoLayer = geoData[0];
                    }

                    //grab samples
                    for(int i = 0; i < mNumVertices; i += stride)
                    {
                        mVertexSamples.Add(vertices[i].XYZ - mBoundingBox.mCentroid);

                        if(geoLayer != null)
                        {
                            if(geoLayer.Normals != null)
                            {
                                // Attribute streams are read at the vertex index i, so they are
                                // treated as one entry per vertex.
                                mNormalSamples.Add(geoLayer.Normals.GetData(i).XYZ);
                            }

                            if(geoLayer.VertexColors != null)
                            {
                                mColorSamples.Add(geoLayer.VertexColors.GetData(i).XYZ);
                            }

                            if(geoLayer.TextureCoordinates != null)
                            {
                                mUVSamples.Add(geoLayer.TextureCoordinates.GetData(i));
                            }

                            if(geoLayer.Atlas != null)
                            {
                                mUV2Samples.Add(geoLayer.Atlas.GetData(i));
                            }
                        }
                    }

                    // Same stride rule, applied to polygons.
                    stride = polygons.Count / 25;
                    if (stride <= 0)
                    {
                        stride = 1;
                    }
                    for (int i = 0; i < polygons.Count; i += stride)
                    {
                        PolygonData polygon = polygons[i];
                        mIndexSamples.Add(polygon.VertexIndices[0]);
                        mIndexSamples.Add(polygon.VertexIndices[1]);
                        mIndexSamples.Add(polygon.VertexIndices[2]);
                    }
                }
            }
        }

        /// <summary>
        /// Walks both lists in step and stops when list1 runs out. Callers must pass lists of equal
        /// length, which IsEqualTo ensures by comparing the counts first.
        /// </summary>
        private static bool AreListsEqual(List<Float3> list1, List<Float3> list2)
        {
            bool ret = true;
            var iter1 = list1.GetEnumerator();
            var iter2 = list2.GetEnumerator();

            while(true)
            {
                // On the first pass no MoveNext has run yet, so both Current values are default(T)
                // and compare equal.
                if(GltfUtility.IsSameValue(iter1.Current, iter2.Current) == false)
                {
                    ret = false;
                    break;
                }

                // The second enumerator's result is not checked because the lengths are already
                // known to match.
                bool v1 = iter1.MoveNext();
                iter2.MoveNext();
                if(v1 == false)
                {
                    break;
                }
            }

            return ret;
        }

        private static bool AreListsEqual(List<Float2> list1, List<Float2> list2)
        {
            bool ret = true;
            var iter1 = list1.GetEnumerator();
            var iter2 = list2.GetEnumerator();

            while (true)
            {
                if (GltfUtility.IsSameValue(iter1.Current, iter2.Current) == false)
                {
                    ret = false;
                    break;
                }

                bool v1 = iter1.MoveNext();
                iter2.MoveNext();
                if (v1 == false)
                {
                    break;
                }
            }

            return ret;
        }

        private static bool AreListsEqual(List<int> list1, List<int> list2)
        {
            bool ret = true;
            var iter1 = list1.GetEnumerator();
            var iter2 = list2.GetEnumerator();

            while (true)
            {
                // Indices compare exactly, while the float overloads go through
                // GltfUtility.IsSameValue.
                if (iter1.Current != iter2.Current)
                {
                    ret = false;
                    break;
                }

                bool v1 = iter1.MoveNext();
                iter2.MoveNext();
                if (v1 == false)
                {
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// The scalar tests, attribute-presence flags, sample counts and bounding-box test run
        /// first, so the element-wise comparisons only run on equal-length lists. Passing null for
        /// that throws.
        /// </summary>
        public bool IsEqualTo(GltfMeshFingerprint that)
        {
            bool ret = false;

            if(mNumIndices == that.mNumIndices && mNumVertices == that.mNumVertices &&
                mHasColors == that.mHasColors && mHasNormals == that.mHasNormals && mHasUVs == that.mHasUVs && mHasUV2s == that.mHasUV2s &&
                mVertexSamples.Count == that.mVertexSamples.Count && mNormalSamples.Count == that.mNormalSamples.Count &&
                mColorSamples.Count == that.mColorSamples.Count && mUVSamples.Count == that.mUVSamples.Count &&
                mUV2Samples.Count == that.mUV2Samples.Count && mIndexSamples.Count == that.mIndexSamples.Count &&
                mBoundingBox.IsEqualTo(that.mBoundingBox))
            {
                ret = true;

                // Vertex samples are compared even when empty; the other lists are checked only
                // when non-empty, and each check is skipped once ret is false.
                if(AreListsEqual(mVertexSamples, that.mVertexSamples) == false)
                {
                    ret = false;
                }

                if (ret && mNormalSamples.Count > 0 && AreListsEqual(mNormalSamples, that.mNormalSamples) == false)
                {
                    ret = false;
                }

                if (ret && mUVSamples.Count > 0 && AreListsEqual(mUVSamples, that.mUVSamples) == false)
                {
                    ret = false;
                }

                if (ret && mUV2Samples.Count > 0 && AreListsEqual(mUV2Samples, that.mUV2Samples) == false)
                {
                    ret = false;
                }

                if (ret && mColorSamples.Count > 0 && AreListsEqual(mColorSamples, that.mColorSamples) == false)
                {
                    ret = false;
                }

                if (ret && mIndexSamples.Count > 0 && AreListsEqual(mIndexSamples, that.mIndexSamples) == false)
                {
                    ret = false;
                }
            }

            return ret;
        }
    }
}
