/*
 * Turns scene mesh data into glTF meshes, primitives, accessors, buffer views and buffers, and
 * registers all of them on the shared GltfScene. GetMesh is the entry point for each node. It
 * picks the material, fingerprints the geometry and either reuses cached primitives from an equal
 * fingerprint (BuildCachedNode) or encodes the geometry anew (BuildNode, which calls ProcessMesh).
 * Besides the regular surface, it can also build an inverted copy for transparent materials and an
 * outset copy for clearcoat. ProcessMesh splits large meshes into streams and writes them either
 * as a plain binary buffer assembled from temporary files or as Draco-compressed data appended to
 * the scene's shared Draco buffer.
 */
using System;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene;
using Daldarix.ImportExport.SceneExportUtility;
using System.Collections.Generic;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Exchange.Scene.Types.Materials;
using System.IO;
using Float4 = Daldarix.Exchange.Common.Types.Float4;

namespace Daldarix.ImportExport.GltfExporter {

    /// <summary>
    /// Keeps per-exporter state between GetMesh calls: the fingerprints of distinct geometry seen
    /// so far, each carrying a cache of already-encoded primitives and buffers. Every mesh, buffer,
    /// buffer view and accessor it creates is added to mScene.
    /// </summary>
    public class GltfMeshBank {
        /// <summary>
        /// Result of GetMesh for one node. Each mesh ID is -1 when that surface was not built, and
        /// every ID can be -1 when the node has no usable geometry.
        /// </summary>
        public class MeshProperties {
            /// <summary>
            /// Offset that was subtracted from every written vertex position. It is the geometry
            /// bounding-box centroid when duplicate detection is on, otherwise zero.
            /// </summary>
            public Float3   mCentroid;
            /// <summary>
            /// ID of the regular surface mesh in mScene.mMeshes.
            /// </summary>
            public int      mMeshID;
            /// <summary>
            /// ID of the copy with flipped normals and winding that is built for transparent
            /// materials.
            /// </summary>
            public int      mInvertedMeshID;
            /// <summary>
            /// ID of the copy pushed slightly outward along the normals that uses the clearcoat
            /// material.
            /// </summary>
            public int      mClearcoatMeshID;
            /// <summary>
            /// World-space bounding box of the node's geometry. It is left unset when GetMesh finds
            /// no geometry layer.
            /// </summary>
            public GltfBoundingBox mBoundingBox;

            /// <summary>
            /// Starts every mesh ID at -1, so callers can test for "not built" without checking for
            /// null.
            /// </summary>
            public MeshProperties() {
                mCentroid = new Float3();
                mMeshID = -1;
                mInvertedMeshID     = -1;
                mClearcoatMeshID    = -1;
            }
        }

        /// <summary>
        /// Output of ProcessMesh. mPrimitives and mBuffer stay null when the mesh has no vertices,
        /// no polygons, or only degenerate triangles after filtering.
        /// </summary>
        public class ProcessMeshData {
            /// <summary>
            /// One primitive per GeomStream, in stream order.
            /// </summary>
            public List<GltfPrimitive> mPrimitives;
            /// <summary>
            /// The standalone buffer written for this mesh, or the scene's shared Draco buffer when
            /// Draco output is on.
            /// </summary>
            public GltfBuffer   mBuffer;
            /// <summary>
            /// Input, not output: ProcessMesh subtracts this from each vertex position before
            /// writing it.
            /// </summary>
            public Float3       mCentroid;
        }

        /// <summary>
        /// One chunk of a mesh small enough that its local vertex indices fit below 65535.
        /// </summary>
        public class GeomStream {
            /// <summary>
            /// Maps each local vertex position to its index in the source MeshData.Vertices.
            /// </summary>
            public int[]    mVertices;
            /// <summary>
            /// Triangle list of local vertex positions, three entries per triangle.
            /// </summary>
            public UInt32[] mIndices;
        }

        /// <summary>
        /// Projection used by BakeUV to make texture coordinates from position and normal.
        /// ProcessMesh only ever passes Cube.
        /// </summary>
        public enum EUVBakeType {
            Spherical,
            Cube,
            Cylinder
        }

        /// <summary>
        /// Chooses which of the three slots in a fingerprint cache BuildNode and BuildCachedNode
        /// read or fill.
        /// </summary>
        private enum SurfaceType {
            Regular,
            Inverted,
            Clearcoat
        }

        /// <summary>
        /// Distinct fingerprints seen since the last Clear, in insertion order. GetMesh searches it
        /// linearly and only while duplicate detection is enabled.
        /// </summary>
        private List<GltfMeshFingerprint> mFingerprints;
        private GltfScene mScene;

        public GltfMeshBank( GltfScene scene ) {
            mScene = scene;
            mFingerprints = new List<GltfMeshFingerprint>();
        }

        /// <summary>
        /// Forgets every cached fingerprint, so later meshes are no longer matched against earlier
        /// ones. Meshes already added to mScene are untouched.
        /// </summary>
        public void Clear() {
            mFingerprints.Clear();
        }

        /// <summary>
        /// Makes a new scene mesh from primitives already cached for the chosen surface type,
        /// without re-encoding geometry. The mesh shares the cached buffer and gets clones of the
        /// cached primitives, each with the requested material. It returns -1 when the fingerprint
        /// has no cache or that slot's primitives or buffer is null; GetMesh relies on this to
        /// decide whether it must still call BuildNode.
        /// </summary>
        private int BuildCachedNode( GltfMeshFingerprint print, int materialID, SurfaceType type ) {
            int iMeshID = -1;
            GltfMeshFingerprintCache cache = print.GetCache();
            if( cache != null ) {
                bool hasMatchingPrimitives = false;

                if ( type == SurfaceType.Regular )
                {
                    if ( cache.mPrimitives != null && cache.mBuffer != null )
                    {
                        hasMatchingPrimitives = true;
                    }
                }
                else if ( type == SurfaceType.Inverted ) {
                    if( cache.mInvertedPrimitives != null && cache.mInvertedBuffer != null ) {
                        hasMatchingPrimitives = true;
                    }
                }
                else if ( type == SurfaceType.Clearcoat )
                {
                    if ( cache.mClearcoatPrimitives != null && cache.mClearcoatBuffer != null )
                    {
                        hasMatchingPrimitives = true;
                    }
                }

                // A slot counts as filled only when both its primitive list and its buffer are
                // set.
                if ( hasMatchingPrimitives ) {
                    GltfMesh  mesh = new GltfMesh();
                    // Takes the current mesh count as the new ID, so each call appends the next
                    // sequential ID.
                    mesh.mID = mScene.mMeshes.Count;
                    mScene.mMeshes[mesh.mID] = mesh;
                    iMeshID = mesh.mID;
                    List<GltfPrimitive> sourcePrimitives = null;
                    if ( type == SurfaceType.Regular )
                    {
                        mesh.mBuffer = cache.mBuffer;
                        sourcePrimitives = cache.mPrimitives;
                    }
                    else if (type == SurfaceType.Inverted)
                    {
                        mesh.mBuffer = cache.mInvertedBuffer;
                        sourcePrimitives = cache.mInvertedPrimitives;
                    }
                    else if ( type == SurfaceType.Clearcoat )
                    {
                        mesh.mBuffer = cache.mClearcoatBuffer;
                        sourcePrimitives = cache.mClearcoatPrimitives;
                    }

                    // Clones are needed because the cached primitives are shared by every
                    // duplicate of this geometry, and each user may need a different material ID.
                    foreach ( GltfPrimitive sPrim in sourcePrimitives ) {
                        GltfPrimitive prim = sPrim.Clone();
                        mesh.mPrimitives.Add(prim);
                        prim.mMaterialID = materialID;
                    }
                }
            }
            return iMeshID;
        }

        /// <summary>
        /// Encodes the node's geometry through ProcessMesh and wraps the result in a new scene
        /// mesh. The uncloned primitives and the buffer are stored in the fingerprint's cache slot
        /// for the given type, so later duplicates can reuse them through BuildCachedNode.
        /// invertNormals, vertexScale and ior are passed through to ProcessMesh. Returns -1 when
        /// ProcessMesh produced nothing.
        /// </summary>
        private int BuildNode( Float3 centroid, SceneNode node, MeshData meshData, GltfMeshFingerprint print, int materialID, SurfaceType type, bool invertNormals = false, float vertexScale = 1.0f, float ior = 0.0f) {
            int iMeshID = -1;
            ProcessMeshData pmd = new ProcessMeshData();
            pmd.mCentroid = centroid;
            ProcessMesh( node.Name, meshData, pmd, invertNormals, vertexScale, ior);
            // Primitives exist only if ProcessMesh got past its early returns for empty or fully
            // degenerate meshes.
            bool hasPrims = pmd.mPrimitives != null;
            // Without a buffer, the result is still accepted when its first primitive carries a
            // Draco extension, because Draco primitives point at data through that extension.
            if( hasPrims && pmd.mBuffer == null ) {
                hasPrims = false;
                GltfPrimitive prim = pmd.mPrimitives[0];
                if( prim.mExtensions.Count > 0 && prim.mExtensions[0] is GltfPrimitiveDracoExtension ) {
                    hasPrims = true;
                }
            }
            if( hasPrims ) {
                GltfMeshFingerprintCache cache = print.GetCache();
                // The first surface built for a fingerprint creates its cache; later surface types
                // for the same fingerprint fill further slots in it.
                if( cache == null ) {
                    cache = print.BuildCache();
                }
                // The slot is reset to a fresh list, so calling again for the same type replaces
                // earlier cached primitives rather than adding to them.
                if( type == SurfaceType.Regular ) {
                    cache.mBuffer       = pmd.mBuffer;
                    cache.mPrimitives   = new List<GltfPrimitive>();
                } else if( type == SurfaceType.Inverted ) {
                    cache.mInvertedBuffer = pmd.mBuffer;
                    cache.mInvertedPrimitives   = new List<GltfPrimitive>();
                } else if( type == SurfaceType.Clearcoat ) {
                    cache.mClearcoatBuffer = pmd.mBuffer;
                    cache.mClearcoatPrimitives = new List<GltfPrimitive>();
                }
                GltfMesh  mesh = new GltfMesh();
                mesh.mID = mScene.mMeshes.Count;
                mScene.mMeshes[mesh.mID] = mesh;
                mesh.mBuffer = pmd.mBuffer;
                iMeshID = mesh.mID;
                // The cache keeps the original primitive while the mesh gets a clone with this
                // call's material, so the cached copy is never tied to one node's material.
                foreach( GltfPrimitive srcPrim in pmd.mPrimitives ) {
                    if ( type == SurfaceType.Regular )
                    {
                        cache.mPrimitives.Add( srcPrim );
                    }
                    else if ( type == SurfaceType.Inverted )
                    {
                        cache.mInvertedPrimitives.Add(srcPrim);
                    }
                    else if ( type == SurfaceType.Clearcoat )
                    {
                        cache.mClearcoatPrimitives.Add(srcPrim);
                    }
                    GltfPrimitive prim = srcPrim.Clone();
                    mesh.mPrimitives.Add( prim );
                    prim.mMaterialID = materialID;
                }
            }
            return iMeshID;
        }

        /// <summary>
        /// Builds every surface a node needs and returns their mesh IDs. Order matters here.
        /// Normals are generated first if missing, then the material and transparency are found,
        /// then vertex colors are converted with the world matrix, then the geometry is
        /// fingerprinted and matched against earlier meshes. A match reuses cached surfaces and
        /// builds only the ones the cache lacks. Without a match, the regular surface is always
        /// built, and the inverted and clearcoat surfaces are built only when the material and
        /// options call for them.
        /// </summary>
        public MeshProperties GetMesh( SceneNode node, SceneNodeData sceneNodeData ) {
            MeshProperties props = new MeshProperties();
            // Nodes with no mesh data or no geometry layer return props with all IDs at -1.
            if ( ( sceneNodeData != null )
                    && ( sceneNodeData.MeshData != null )
                    && ( sceneNodeData.MeshData.GeometryLayerData != null )
                    && ( sceneNodeData.MeshData.GeometryLayerData.Count > 0 )
            ) {
                // Only the first layer is checked, and generated normals are written into that
                // layer with one normal per vertex.
                if ( ( sceneNodeData.MeshData.GeometryLayerData[0] ).Normals == null  ) {
                    ComputeAllNormals( sceneNodeData.MeshData );
                }

                MeshData data = sceneNodeData.MeshData;
                bool hasTransparency = false;
                // GetMaterial sets hasTransparency from the material and may change the material's
                // double-sided flag.
                int materialID = GetMaterial( node, sceneNodeData, ref hasTransparency );
                if ( materialID == -1 ) {
                    materialID = mScene.GetDefaultMaterial();
                }
                GltfMaterial mat = mScene.GetMaterial( materialID );

                float ior = 0.0f;

                GlassMaterialData glass = mat.mSource as GlassMaterialData;
                // A glass material forces the transparent path and supplies the index of
                // refraction. ProcessMesh later uses that value to pick radial normals for the
                // inverted surface when it is at least 1.
                if ( glass != null ) {
                    ior = glass.IndexOfRefractionIn.DefaultValue;
                    hasTransparency = true;
                }

                // A clearcoat material ID of -1 means no clearcoat surface is built or reused.
                int idClearcoatMat = -1;
                if ( mat.mClearcoatMaterial != null ) {
                    idClearcoatMat = mat.mClearcoatMaterial.mID;
                }

                Daldarix.Exchange.Common.Types.Matrix34 primMatrix34 = Daldarix.
                    ImportExport.SceneExportUtility.TransformationDataUtility.CalculateGlobalTransformationMatrix(node, mScene.mSceneProvider);

                // Runs before fingerprinting, so the fingerprint and every encoded buffer see the
                // converted vertex colors.
                mat.DoConversionVertexColors(mScene, data, primMatrix34);

                // The fingerprint is built from this node's data and is replaced by an equal
                // cached one if a match is found.
                GltfMeshFingerprint print = new GltfMeshFingerprint( sceneNodeData.MeshData );

                // Subtracting the geometry's own centroid makes two copies of a shape placed at
                // different positions produce identical vertex data. The value is returned so the
                // offset can be accounted for elsewhere.
                if ( GltfOptions.mDetectDuplicateMeshes ) {
                    // geometry bounding box centroid
                    props.mCentroid = print.mBoundingBox.mCentroid;
                } else {
                    props.mCentroid = new Float3( 0.0f, 0.0f, 0.0f );
                }

                // The world box is transformed in place and its centroid recomputed before being
                // handed back in props.
                print.mWorldBoundingBox.Transform( primMatrix34 );
                print.mWorldBoundingBox.ComputeCentroid();

                // world bounding box, required for lights
                props.mBoundingBox = print.mWorldBoundingBox;

                // With duplicate detection off, the fingerprint list is never filled and every
                // node takes the non-cached branch.
                bool bFoundSame = false;
                if ( GltfOptions.mDetectDuplicateMeshes ) {
                    foreach ( GltfMeshFingerprint cachedPrint in mFingerprints ) {
                        // The first equal fingerprint wins. Swapping in the cached instance means
                        // the BuildNode calls below write into the shared cache, so later
                        // duplicates can reuse surfaces built here as well.
                        if ( print.IsEqualTo( cachedPrint ) ) {
                            print = cachedPrint;
                            bFoundSame = true;
                            break;
                        }
                    }
                    if ( !bFoundSame ) {
                        mFingerprints.Add( print );
                    }
                }

                if ( bFoundSame ) {
                    props.mMeshID = BuildCachedNode( print, materialID, SurfaceType.Regular );
                    // The inverted slot is reused whenever the shared cache holds one, whatever
                    // this node's own transparency.
                    props.mInvertedMeshID = BuildCachedNode( print, materialID, SurfaceType.Inverted );
                    props.mClearcoatMeshID = ( idClearcoatMat >= 0 ) ? BuildCachedNode( print, idClearcoatMat, SurfaceType.Clearcoat ) : -1;

                    // A duplicate whose first occurrence was opaque has no cached inverted
                    // surface, so it is built and cached now.
                    if ( ( props.mInvertedMeshID < 0 ) && ( hasTransparency ) && GltfOptions.mBuildDoubleTransparency ) {
                        props.mInvertedMeshID = BuildNode( props.mCentroid, node, data, print, materialID, SurfaceType.Inverted, true, 1.0f, ior);
                    }

                    if ( ( props.mClearcoatMeshID < 0 ) && ( idClearcoatMat >= 0 ) && GltfOptions.mBuildClearcoat ) {
                        // The clearcoat shell is pushed out along the normals by a thousandth of
                        // the smallest bounding-box extent. For example, a smallest extent of 2.0
                        // gives an offset of 0.002.
                        float sizeBias = ( print.mBoundingBox.mMinSize * 0.001f );
                        props.mClearcoatMeshID = BuildNode( props.mCentroid, node, data, print, idClearcoatMat, SurfaceType.Clearcoat, false, sizeBias );
                    }

                } else {
                    // vertexScale of 1.0 means no offset, since ProcessMesh only displaces
                    // vertices when the scale differs from 1.0.
                    props.mMeshID = BuildNode( props.mCentroid, node, data, print, materialID, SurfaceType.Regular, false, 1.0f, 0.0f);
                    
                    // The inverted surface is built with flipped normals and winding, and it
                    // carries ior so ProcessMesh can choose radial normals.
                    if ( hasTransparency && GltfOptions.mBuildDoubleTransparency ) {
                        props.mInvertedMeshID = BuildNode( props.mCentroid, node, data, print, materialID, SurfaceType.Inverted, true, 1.0f, ior);
                    }

                    if ( ( idClearcoatMat >= 0 ) && GltfOptions.mBuildClearcoat ){
                        float sizeBias = ( print.mBoundingBox.mMinSize * 0.001f );
                        props.mClearcoatMeshID = BuildNode( props.mCentroid, node, data, print, idClearcoatMat, SurfaceType.Clearcoat, false, sizeBias );
                    }
                }
            }

            return props;
        }

        /// <summary>
        /// Returns the triangle's face normal scaled by the corner angle at its first vertex, so
        /// summing these over a vertex's triangles gives an angle-weighted normal. The sine of the
        /// angle is |e1 × e2| / (|e1|·|e2|). For a right angle at v0 with legs (1,0,0) and (0,1,0),
        /// the cross product has length 1, the sine is 1, and the weight is asin(1) ≈ 1.571.
        /// Math.Asin only returns values from 0 to π/2. Only the first three vertex indices are
        /// read.
        /// </summary>
        public static Float3 ComputeTriangleNormal( Daldarix.Exchange.Scene.Types.PolygonData triangle, MeshData data ) {
            Float3 v0 = ( data.Vertices[triangle.VertexIndices[0]] ).XYZ;
            Float3 v1 = ( data.Vertices[triangle.VertexIndices[1]] ).XYZ;
            Float3 v2 = ( data.Vertices[triangle.VertexIndices[2]] ).XYZ;

            Float3 cross = Float3.Cross( v1-v0, v2-v0 );
            float  sinVal = cross.Magnitude() / ( ( v1 - v0 ).Magnitude() * ( v2 - v0 ).Magnitude() );
            return ( cross.Normalized() * (float)Math.Asin( sinVal ) );
        }

        /// <summary>
        /// Same angle-weighted face normal as the polygon overload, taken from three points
        /// directly, with the angle measured at A.
        /// </summary>
        public static Float3 ComputeTriangleNormal( Float3 A, Float3 B, Float3 C ) {
            Float3 cross = Float3.Cross( B-A, C-A );
            float  sinVal = cross.Magnitude() / ( ( B - A ).Magnitude() * ( C - A ).Magnitude() );
            return ( cross.Normalized() * (float)Math.Asin( sinVal ) );
        }

        //! Compute vertex normal based on surrounding triangless
        public static Float3 ComputeVertexNormal( MeshData data, int idx ) {
            Float3 vecNormal = new Float3( 0.0f, 0.0f, 0.0f );
            for ( int p = 0; p < data.Polygons.Count; p++ ) {
                PolygonData poly = data.Polygons[p];
                if ( poly.VertexIndices[0] == idx || poly.VertexIndices[1] == idx || poly.VertexIndices[2] == idx ) {
                    vecNormal += ComputeTriangleNormal( poly, data );
                }
            }
            vecNormal = vecNormal.Normalized();
            return vecNormal;
        }

        /// <summary>
        /// Fills the first layer's normals with one normal per control point, in vertex order, with
        /// W set to 0. GetMesh only calls this when that layer had no normals, so the list starts
        /// out newly created. The total cost is vertices × polygons, because each vertex scans
        /// every polygon.
        /// </summary>
        private static void ComputeAllNormals( MeshData data ) {
            try
            {
                if (data.GeometryLayerData[0].Normals == null)
                {
                    data.GeometryLayerData[0].Normals = new LayerElementData<Float4>(LayerMappingModeType.ControlPoint, LayerReferenceModeType.Direct);
                }

                // Reserving capacity up front avoids repeated growth while one entry is appended
                // for each vertex.
                data.GeometryLayerData[0].Normals.Data.Capacity = data.Vertices.Count;
                for (int i = 0; i < data.Vertices.Count; i++)
                {
                    Float3 vecNormal = ComputeVertexNormal(data, i);
                    data.GeometryLayerData[0].Normals.Data.Add(new Float4(vecNormal, 0.0f));
                }
            }
            catch ( Exception e )
            {
                String s = e.Message;
                throw;
            }
        }

        /// <summary>
        /// Projects a vertex into texture space. In Spherical mode, u = atan2(-z, x)/(2π) is
        /// wrapped into [0,1) and v = asin(y/r)/π + 0.5 lies in [0,1]. Cylinder uses the same u and
        /// the raw y as v. Cube planar-projects the position onto the plane facing the normal's
        /// dominant axis. Results are in object units, not normalized. The constant 0.31830987 is
        /// 1/π.
        /// </summary>
        private static Float2 BakeUV( Float4 v, Float4 n, EUVBakeType type ) {
            Float2 uv = new Float2( 0.0f, 0.0f );
            if ( type == EUVBakeType.Spherical ) {
                float r = (float)Math.Sqrt( ( v.X * v.X ) + ( v.Y * v.Y ) + ( v.Z * v.Z ) );
                // For example, a point at (0, 0, -1) gives atan2(1, 0) = π/2, so u = 0.25.
                uv.X = (float)Math.Atan2( -v.Z, v.X ) * 0.31830987f * 0.5f;
                // atan2 returns values in (-π, π], so a negative u is shifted by one to keep u in
                // [0,1).
                if ( uv.X < 0 ) {
                    uv.X += 1.0f;
                }
                if ( r > 0 ) {
                    uv.Y = (float)Math.Asin( v.Y / r ) * 0.31830987f + 0.5f;
                } else {
                    // A point at the origin has no defined elevation, so it gets the equator
                    // value.
                    uv.Y = 0.5f;
                }
            } else if ( type == EUVBakeType.Cylinder ) {
                uv.X = (float)Math.Atan2( -v.Z, v.X ) * 0.31830987f * 0.5f;
                if ( uv.X < 0 ) {
                    uv.X += 1.0f;
                }
                uv.Y = v.Y;
            } else if ( type == EUVBakeType.Cube ) {
                Float3 axis;
                axis = new Float3();
                Float3 vn = n.XYZ;

                axis = new Float3( 1.0f, 0.0f, 0.0f ); // +-X
                float dotx = Float3.Dot( vn, axis );
                axis = new Float3( 0.0f, 1.0f, 0.0f ); // +-Y
                float doty = Float3.Dot( vn, axis );
                axis = new Float3( 0.0f, 0.0f, 1.0f ); // +-Z
                float dotz = Float3.Dot( vn, axis );

                float maxAxisX = (float)Math.Abs( dotx );
                float maxAxisY = (float)Math.Abs( doty );
                float maxAxisZ = (float)Math.Abs( dotz );
                float maxAxis = GltfUtility.Max3( maxAxisX, maxAxisY, maxAxisZ );

                // Only the dominant component(s) survive. A tie between axes leaves more than one
                // nonzero, and the later tests below then overwrite the earlier ones, so Z wins
                // over Y and Y wins over X.
                if ( maxAxisX < maxAxis ) {
                    dotx = 0.0f;
                }
                if ( maxAxisY < maxAxis ) {
                    doty = 0.0f;
                }
                if ( maxAxisZ < maxAxis ) {
                    dotz = 0.0f;
                }
                // With a unit normal, the dominant component is at least about 0.577, so one of
                // these thresholds is met. For example, a normal of (0.2, 0.9, 0.1) keeps only
                // doty = 0.9 and gives uv = (-x, z). A non-unit normal whose dominant component is
                // at most 0.5 leaves uv at (0, 0).
                if ( dotx > 0.5f ) {
                    uv.X = v.Y;
                    uv.Y = v.Z;
                }
                if ( dotx < -0.5f ) {
                    uv.X = -v.Y;
                    uv.Y = v.Z;
                }
                if ( doty > 0.5f ) {
                    uv.X = -v.X;
                    uv.Y = v.Z;
                }
                if ( doty < -0.5f ) {
                    uv.X = v.X;
                    uv.Y = v.Z;
                }
                if ( dotz > 0.5f ) {
                    uv.X = v.X;
                    uv.Y = v.Y;
                }
                if ( dotz < -0.5f ) {
                    uv.X = v.X;
                    uv.Y = -v.Y;
                }

            }
            return uv;
        }

        /// <summary>
        /// Resolves the glTF material ID for a node and reports whether it is transparent. A
        /// configuration override that affects materials takes precedence. Otherwise the first
        /// material of the first geometry layer is used, and the scene default is the fallback. It
        /// also sets the material's double-sided flag and attaches an ambient-occlusion texture
        /// when the mesh has one.
        /// </summary>
        int GetMaterial( SceneNode node, SceneNodeData sceneNodeData, ref bool hasTransparency ) {
            GeometryLayerData layer = (sceneNodeData.MeshData.GeometryLayerData[0]);
            MeshData data = sceneNodeData.MeshData;
            int iMaterialID = -1;

            if( data.GeometryLayerData != null && data.GeometryLayerData.Count > 0 ) {
                MaterialData sceneMat = null;

                // sometimes nodes are overriden by the current configuration
                ConfigurationRecordData ovrRecord = mScene.mCurrentConfig.GetOverride( node );
                // An override record that exists but does not affect materials leaves the layer's
                // own material in charge.
                if( ovrRecord != null && ovrRecord.AffectsMaterial ) {
                    sceneMat = ovrRecord.Material;
                }

                // if material wasn't altered by a configuration, get existing one
                if( sceneMat == null ) {
                    //!! we always use the first layer
                    GeometryLayerData geoLayer = data.GeometryLayerData[0];
                    if( geoLayer != null && geoLayer.Materials != null && geoLayer.Materials.Data != null && geoLayer.Materials.Data.Count > 0 ) {
                        sceneMat = geoLayer.Materials.Data[0];
                    }
                }

                if( sceneMat != null ) {
                    // Registers the scene material with the glTF scene, using the destination
                    // folder for any texture output, and returns its ID.
                    iMaterialID = mScene.GetMaterial( sceneMat, mScene.mDestFolder, true );
                }

                if( iMaterialID < 0 ) {
                    iMaterialID = mScene.GetDefaultMaterial();
                }
                GltfMaterial  gmat = mScene.GetMaterial( iMaterialID );

                // Reset on every call, so the flag reflects only the options and transparency seen
                // by the latest node that used this material.
                gmat.mDoubleSided = false;

                hasTransparency = gmat.HasTransparency(); ;

                if ( !hasTransparency && ( sceneMat != null ) ) {
                    // A transparency texture alone also counts as transparent, even when the
                    // converted material does not report transparency itself.
                    hasTransparency = ( sceneMat.TransparencyTextureData != null );
                }

                // Forced double-siding applies only to opaque materials; transparent ones stay
                // single-sided, and the separate inverted surface covers their back faces.
                if ( !hasTransparency ) {
                    if( GltfOptions.mForceDoubleSided ) {
                        gmat.mDoubleSided = true;
                    }
                } 

                if ( data.aoTexture != null ) {
                    gmat.mAOTextureID = ConvertMaterialTextureAO.Convert(gmat, data.aoTexture, mScene);
                }
            }
            return iMaterialID;
        }

        /// <summary>
        /// Encodes one mesh into glTF primitives and stores them and their buffer in props. First
        /// it filters out degenerate triangles, then it splits the mesh into GeomStreams with
        /// 16-bit-sized local indices. After that it writes either a standalone binary buffer built
        /// from per-attribute temporary files, or Draco-compressed data appended to the scene's
        /// shared Draco buffer. Only the first geometry layer is read, and polygons are treated as
        /// triangles. On empty input or when every triangle is degenerate it returns without
        /// setting props.mPrimitives or props.mBuffer.
        /// </summary>
        public void ProcessMesh( String nodeName, MeshData data, ProcessMeshData props, bool invertNormals = false, float vertexScale = 1.0f, float ior = 0.0f) {
            List<Float4> verts = data.Vertices;
            List<Daldarix.Exchange.Scene.Types.PolygonData> polys = data.Polygons;
            List<GeometryLayerData> layers = data.GeometryLayerData;

            if( verts != null && verts.Count > 0 && polys != null && polys.Count > 0) {
                GeometryLayerData layer = null;
                if( layers != null && layers.Count > 0 ) {
                    layer = layers[0];
                }
                // hasUVs set to true selects baked cube-projected UVs further down. It stays true
                // when there are no texture coordinates, or when every coordinate matches the
                // first one within 0.00001 in U or in V.
                bool hasUVs = true;
                if( layer != null && layer.TextureCoordinates != null ) {
                    Float2 firstUV = layer.TextureCoordinates.GetData(0);
                    for( int i = 1; i < layer.TextureCoordinates.Data.Count; i++ ) {
                        Float2 uv = layer.TextureCoordinates.GetData(i);
                        float du = Math.Abs( firstUV.X - uv.X );
                        float dv = Math.Abs( firstUV.Y - uv.Y );
                        // A coordinate has to differ from the first one in both U and V to switch
                        // to writing the stored texture coordinates.
                        if( du > 0.00001f && dv > 0.00001f ) {
                            // If first UV coordinate in list is not essentially identical to any other UV,
                            // we are going to assume we have texture coordinates
                            hasUVs = false;
                            break;
                        }
                    }
                }

                List<Daldarix.Exchange.Scene.Types.PolygonData> outPolygons = new List<Daldarix.Exchange.Scene.Types.PolygonData>();
                // A triangle is dropped when any two of its corner positions compare equal through
                // IsSameValue. Dropping it does not remove its vertices from the vertex list.
                if( GltfOptions.mSuppressDegenerateTriangles ) {
                    foreach( Daldarix.Exchange.Scene.Types.PolygonData poly in polys ) {
                        if( ( GltfUtility.IsSameValue( verts[poly.VertexIndices[0]], verts[poly.VertexIndices[1]] ) )
                            || ( GltfUtility.IsSameValue( verts[poly.VertexIndices[0]], verts[poly.VertexIndices[2]] ) )
                            || ( GltfUtility.IsSameValue( verts[poly.VertexIndices[1]], verts[poly.VertexIndices[2]] ) ) ) {
                            continue;
                        }
                        outPolygons.Add( poly );
                    }
                } else {
                    foreach( Daldarix.Exchange.Scene.Types.PolygonData poly in polys ) {
                        outPolygons.Add( poly );
                    }
                }

                if( outPolygons.Count == 0 ) {
                    //!! we shouldn't even get anything into the mesh bank for empty meshes... but there is currently no way to stop that
                    return;
                }

                // Streams are built so that no stream's local vertex index goes past the 16-bit
                // range, even though the indices are written as 32-bit values.
                List<GeomStream> streams = new List<GeomStream>();
                // With fewer than 65535 vertices, one stream maps local index to source index
                // one-to-one, so polygon indices are copied unchanged and every vertex is written,
                // including vertices no remaining triangle uses.
                if( verts.Count < 65535 ) {
                    // wahoo, a single stream
                    int nTris = outPolygons.Count;
                    int nVerts = verts.Count;

                    GeomStream  stream = new GeomStream();
                    streams.Add( stream );
                    stream.mVertices = new int[ nVerts ];
                    stream.mIndices = new UInt32[ 3 * nTris ];

                    UInt32 idx = 0;
                    for( int v = 0; v < nVerts; v++ ) {
                        stream.mVertices[v] = v;
                    }
                    foreach( Daldarix.Exchange.Scene.Types.PolygonData poly in outPolygons ) {
                        stream.mIndices[idx++] = (UInt32)poly.VertexIndices[0];
                        stream.mIndices[idx++] = (UInt32)poly.VertexIndices[1];
                        stream.mIndices[idx++] = (UInt32)poly.VertexIndices[2];
                    }
                } else {
                    // too many vertices for a single stream, need multiple
                    GeomStream stream = null;
                    // A stream is closed once it reaches 65533 vertices. Since one triangle adds
                    // at most three new vertices, a stream holding 65532 can grow to 65535 at
                    // most, so local indices never exceed 65534.
                    const int MAX_PER_STREAM = ( 65535 - 2 );
                    // Maps source vertex index to local index within the current stream. A source
                    // vertex shared by triangles in two streams is duplicated into each of them.
                    Dictionary<int, int> inStreamMap = new Dictionary<int, int>();
                    List<UInt32>    tmpIndices = new List<UInt32>();
                    List<int>       tmpVertices = new List<int>();
                    for( int i = 0; i < outPolygons.Count; i++ ) {
                        Daldarix.Exchange.Scene.Types.PolygonData srcPoly = outPolygons[i];
                        if( stream == null ) {
                            stream = new GeomStream();
                        }
                        //!! go through polygon to ensure stream won't be overrun
                        for( int v = 0; v < 3; v++ ) {
                            int iIndex = srcPoly.VertexIndices[v];
                            if( inStreamMap.ContainsKey( iIndex ) ) {
                                tmpIndices.Add( (UInt32)inStreamMap[iIndex] );
                            } else {
                                int vIdx = tmpVertices.Count;
                                tmpVertices.Add( iIndex );
                                inStreamMap.Add( iIndex, vIdx );
                                tmpIndices.Add( (UInt32)vIdx );
                            }
                        }
                        // if we approach a 16 bit index count or are done with the set, write out stream
                        if( tmpVertices.Count >= MAX_PER_STREAM || i == ( outPolygons.Count - 1 ) ) {
                            stream.mIndices = tmpIndices.ToArray();
                            stream.mVertices = tmpVertices.ToArray();
                            // Clearing all three temporary structures makes the next stream number
                            // its vertices from 0 again.
                            inStreamMap.Clear();
                            tmpIndices.Clear();
                            tmpVertices.Clear();
                            streams.Add( stream );
                            stream = null;
                        }
                    }
                }

                // output geometry streams
                if( mScene.mDracoData == null ) {
                    // Create buffer for normal geometry
                    props.mBuffer = new GltfBuffer();

                    // Each non-Draco mesh gets its own buffer file, and the URI keeps only the
                    // file name.
                    string fname = mScene.GetMeshAssetFilename();
                    props.mBuffer.mURI = Path.GetFileName( fname );

                    // Add buffer to scene
                    int iBufferID = mScene.mBuffers.Count;
                    props.mBuffer.mID = iBufferID;
                    mScene.mBuffers[iBufferID] = props.mBuffer;

                    // Create a BufferView for each element
                    GltfBufferView bvVerts = new GltfBufferView();
                    bvVerts.mBufferID = iBufferID;
                    // A stride of 12 bytes holds three 4-byte floats, and the UV views below use 8
                    // bytes for two floats.
                    bvVerts.mByteStride = 3 * 4;
                    // 34962 is the glTF ARRAY_BUFFER target for vertex attributes, and 34963 below
                    // is ELEMENT_ARRAY_BUFFER for indices.
                    bvVerts.mTarget = 34962;
                    int iVBV = mScene.mBufferViews.Count;
                    mScene.mBufferViews[iVBV] = bvVerts;

                    GltfBufferView bvColors = null;
                    int iCBV = -1;
                    if( layer != null && layer.VertexColors != null ) {
                        bvColors = new GltfBufferView();
                        bvColors.mBufferID = iBufferID;
                        bvColors.mByteStride = 3 * 4;
                        bvColors.mTarget = 34962;
                        iCBV = mScene.mBufferViews.Count;
                        mScene.mBufferViews[iCBV] = bvColors;
                    }

                    GltfBufferView bvNormals = new GltfBufferView();
                    bvNormals.mBufferID = iBufferID;
                    bvNormals.mByteStride = 3 * 4;
                    bvNormals.mTarget = 34962;
                    int iNBV = mScene.mBufferViews.Count;
                    mScene.mBufferViews[iNBV] = bvNormals;

                    GltfBufferView bvUVs = new GltfBufferView();
                    bvUVs.mBufferID = iBufferID;
                    bvUVs.mByteStride = 2 * 4;
                    bvUVs.mTarget = 34962;
                    int iUVsBV = mScene.mBufferViews.Count;
                    mScene.mBufferViews[iUVsBV] = bvUVs;

                    GltfBufferView bvUV2s = null;
                    int iUV2sBV = -1;
                    if( layer != null && layer.Atlas != null ) {
                        bvUV2s = new GltfBufferView();
                        bvUV2s.mBufferID = iBufferID;
                        bvUV2s.mByteStride = 2 * 4;
                        bvUV2s.mTarget = 34962;
                        iUV2sBV = mScene.mBufferViews.Count;
                        mScene.mBufferViews[iUV2sBV] = bvUV2s;
                    }

                    GltfBufferView bvIndices = new GltfBufferView();
                    bvIndices.mBufferID = iBufferID;
                    bvIndices.mTarget = 34963;
                    int iIBV = mScene.mBufferViews.Count;
                    mScene.mBufferViews[iIBV] = bvIndices;

                    // Create temp files into which we can write each element in turn
                    String tmpFileVertices = Path.GetTempFileName();
                    String tmpFileNormals = Path.GetTempFileName();
                    String tmpFileUVs = Path.GetTempFileName();
                    String tmpFileIndices = Path.GetTempFileName();
                    String tmpFileColors = "";
                    if( layer != null && layer.VertexColors != null ) {
                        tmpFileColors = Path.GetTempFileName();
                    }
                    String tmpFileUV2s = "";
                    if( layer != null && layer.Atlas != null ) {
                        tmpFileUV2s = Path.GetTempFileName();
                    }

                    // Create file stream and binary writer for each element
                    FileStream fsVertices = System.IO.File.Create( tmpFileVertices, 65535, FileOptions.RandomAccess );
                    FileStream fsNormals = System.IO.File.Create( tmpFileNormals, 65535, FileOptions.RandomAccess );
                    FileStream fsUVs = System.IO.File.Create( tmpFileUVs, 65535, FileOptions.RandomAccess );
                    FileStream fsIndices = System.IO.File.Create( tmpFileIndices, 65535, FileOptions.RandomAccess );
                    FileStream fsColors = null;
                    if( layer != null && layer.VertexColors != null ) {
                        fsColors = System.IO.File.Create( tmpFileColors, 65535, FileOptions.RandomAccess );
                    }
                    FileStream fsUV2s = null;
                    if( layer != null && layer.Atlas != null ) {
                        fsUV2s = System.IO.File.Create( tmpFileUV2s, 65535, FileOptions.RandomAccess );
                    }

                    BinaryWriter wVertices = new BinaryWriter( fsVertices );
                    BinaryWriter wNormals = new BinaryWriter( fsNormals );
                    BinaryWriter wUVs = new BinaryWriter( fsUVs );
                    BinaryWriter wIndices = new BinaryWriter( fsIndices );
                    BinaryWriter wColors = null;
                    if( layer != null && layer.VertexColors != null ) {
                        wColors = new BinaryWriter( fsColors );
                    }
                    BinaryWriter wUV2s = null;
                    if( layer != null && layer.Atlas != null ) {
                        wUV2s = new BinaryWriter( fsUV2s );
                    }

                    // A fresh list replaces anything props held, and the loop adds one primitive
                    // per stream.
                    props.mPrimitives = new List<GltfPrimitive>();

                    foreach( GeomStream stream in streams ) {
                        GltfPrimitive prim = new GltfPrimitive();
                        props.mPrimitives.Add( prim );

                        // The number of vertices in the stream, which every per-vertex accessor
                        // uses as its count.
                        int iCount = stream.mVertices.Length;

                        // Create the accessor for each element
                        GltfAccessor accIndices = new GltfAccessor();
                        GltfAccessor accVertices = new GltfAccessor();
                        // Position accessors track min and max, which are filled through UpdateMin
                        // and UpdateMax in the vertex loop.
                        accVertices.InstrumentMinMax();
                        GltfAccessor accNormals = new GltfAccessor();
                        GltfAccessor accUVs = new GltfAccessor();
                        GltfAccessor accColors = null;
                        if( layer != null && layer.VertexColors != null ) {
                            accColors = new GltfAccessor();
                        }
                        GltfAccessor accUV2s = null;
                        if( layer != null && layer.Atlas != null ) {
                            accUV2s = new GltfAccessor();
                        }

                        // Link accessor to primitive
                        prim.mIndicesID = mScene.mAccessors.Count;
                        mScene.mAccessors[prim.mIndicesID] = accIndices;
                        prim.mPositionID = mScene.mAccessors.Count;
                        mScene.mAccessors[prim.mPositionID] = accVertices;
                        prim.mNormalID = mScene.mAccessors.Count;
                        mScene.mAccessors[prim.mNormalID] = accNormals;
                        prim.mTexUVID = mScene.mAccessors.Count;
                        mScene.mAccessors[prim.mTexUVID] = accUVs;
                        if( layer != null && layer.VertexColors != null ) {
                            prim.mVertexColorsID = mScene.mAccessors.Count;
                            mScene.mAccessors[prim.mVertexColorsID] = accColors;
                        }
                        if( layer != null && layer.Atlas != null ) {
                            prim.mTexUV2ID = mScene.mAccessors.Count;
                            mScene.mAccessors[prim.mTexUV2ID] = accUV2s;
                        }

                        // Link accessor to buffer view and set up counts
                        accIndices.mBufferViewID = iIBV;
                        // glTF component type 5125 is UNSIGNED_INT and 5126 is FLOAT.
                        accIndices.mComponentType = 5125;
                        accIndices.mType = GltfAccessor.DataType.Scalar;

                        accVertices.mBufferViewID = iVBV;
                        accVertices.mComponentType = 5126;
                        accVertices.mType = GltfAccessor.DataType.Vec3;

                        accNormals.mBufferViewID = iNBV;
                        accNormals.mComponentType = 5126;
                        accNormals.mType = GltfAccessor.DataType.Vec3;

                        accUVs.mBufferViewID = iUVsBV;
                        accUVs.mComponentType = 5126;
                        accUVs.mType = GltfAccessor.DataType.Vec2;

                        if( layer != null && layer.VertexColors != null ) {
                            accColors.mBufferViewID = iCBV;
                            accColors.mComponentType = 5126;
                            accColors.mType = GltfAccessor.DataType.Vec3;
                        }
                        if( layer != null && layer.Atlas != null ) {
                            accUV2s.mBufferViewID = iUV2sBV;
                            accUV2s.mComponentType = 5126;
                            accUV2s.mType = GltfAccessor.DataType.Vec2;
                        }

                        //! update byte offsets for accessors for this geometry
                        accVertices.mByteOffset = fsVertices.Position;
                        accNormals.mByteOffset = fsNormals.Position;
                        accUVs.mByteOffset = fsUVs.Position;
                        accIndices.mByteOffset = fsIndices.Position;
                        if( layer != null && layer.VertexColors != null ) {
                            accColors.mByteOffset = fsColors.Position;
                        }
                        if( layer != null && layer.Atlas != null ) {
                            accUV2s.mByteOffset = fsUV2s.Position;
                        }

                        accVertices.mCount = iCount;
                        accNormals.mCount = iCount;
                        accUVs.mCount = iCount;
                        accIndices.mCount = stream.mIndices.Length;
                        if( layer != null && layer.VertexColors != null ) {
                            accColors.mCount = iCount;
                        }
                        if( layer != null && layer.Atlas != null ) {
                            accUV2s.mCount = iCount;
                        }

                        // Any vertexScale other than 1.0 displaces vertices along their normals by
                        // that distance. For example, the clearcoat bias of 0.002 moves each
                        // vertex 0.002 units outward, while 1.0 leaves positions untouched.
                        bool scaleVerts = !GltfUtility.IsSameValue( vertexScale, 1.0f ); //static vertex emission mat outset

                        for ( int j = 0; j < iCount; j++ ) {
                            int iVertIdx = stream.mVertices[j];

                            // Without layer normals, the offset direction is +Z, but no normal
                            // data is written in that case.
                            Float4 normal = new Float4( 0.0f, 0.0f, 1.0f, 0.0f );
                            if ( layer != null && layer.Normals != null ) {
                                Float4 normalToUse = layer.Normals.GetData( iVertIdx );
                                normal = new Float4( Float3.Normalize( normalToUse.XYZ ), normal.W );

                                
                                // A zero-length stored normal normalizes to NaN or infinity, so
                                // the normal is rebuilt from the surrounding triangles instead.
                                if ( float.IsNaN( normal.X ) || float.IsInfinity( normal.X ) 
                                    || float.IsNaN( normal.Y ) || float.IsInfinity( normal.Y )
                                    || float.IsNaN( normal.Z ) || float.IsInfinity( normal.Z ) ) {
                                        try {
                                            normal = new Float4(ComputeVertexNormal(data, iVertIdx), 0.0f );
                                        } catch ( Exception e ) {
                                            String s = e.Message;
                                            throw;
                                        }
                                }
                                
                            }

                            Float4 vertToUse = verts[iVertIdx];
                            // Positions are written relative to the centroid chosen in GetMesh.
                            Float3 vert = vertToUse.XYZ - props.mCentroid;
                            
                            if ( scaleVerts ) {
                                vert += ( normal.XYZ * vertexScale );
                            }
                            wVertices.Write( vert.X );
                            wVertices.Write( vert.Y );
                            wVertices.Write( vert.Z );
                            // W is set to 0 so that only the XYZ components add to the bounds.
                            accVertices.UpdateMin( new Float4( vert, 0.0f ) );
                            accVertices.UpdateMax( new Float4( vert, 0.0f ) );

                            if( layer != null && layer.VertexColors != null ) {
                                Float4 color = layer.VertexColors.GetData( iVertIdx );
                                // Only RGB is written to match the Vec3 color accessor, so any
                                // alpha in the source color is dropped.
                                wColors.Write( color.X );
                                wColors.Write( color.Y );
                                wColors.Write( color.Z );
                            }

                            if( layer != null && layer.Normals != null ) {
                                // For an inverted refractive surface with an ior of at least 1,
                                // the normal becomes the reversed direction from the centroid to
                                // the vertex, pointing inward radially. Otherwise the stored
                                // normal is simply negated. Only XYZ is written, so the W set here
                                // has no effect on output.
                                if ( invertNormals && ior >= 1.0f ) {
                                    Float3 wPos = vert;
                                    Float3 wDir = wPos.Normalized();

                                    normal = new Float4( wDir.Normalized(), 1.0f ) * -1.0f;
                                }
                                else if ( invertNormals ) {
                                    normal *= -1.0f;
                                }
                                wNormals.Write( normal.X );
                                wNormals.Write( normal.Y );
                                wNormals.Write( normal.Z );
                            }
                            if( hasUVs && layer != null && layer.Normals != null ) { // we are baking UVs so we need both normals (almost always) and UVs
                                // Baking uses the raw source position and the raw stored normal,
                                // not the centroid-relative or displaced values written above.
                                Float2 uv = BakeUV( verts[iVertIdx], layer.Normals.GetData( iVertIdx ), EUVBakeType.Cube );
                                wUVs.Write( uv.X );
                                wUVs.Write( uv.Y );
                            } else if( !hasUVs && layer != null && layer.TextureCoordinates != null ) {
                                Float2 uv = layer.TextureCoordinates.GetData( iVertIdx );
                                wUVs.Write( uv.X );
                                wUVs.Write( uv.Y );
                            }
                            if( layer != null && layer.Atlas != null ) {
                                Float2 uv = layer.Atlas.GetData( iVertIdx );
                                wUV2s.Write( uv.X );
                                wUV2s.Write( uv.Y );
                            }
                        }

                        // Swapping the second and third index of each triangle reverses its
                        // winding, so the front face agrees with the flipped normals. For example,
                        // (0,1,2) becomes (0,2,1).
                        if ( invertNormals ) {
                            for ( int j = 0; j < stream.mIndices.Length; j+=3 ) {
                                wIndices.Write( stream.mIndices[j] );
                                wIndices.Write( stream.mIndices[j+2] );
                                wIndices.Write( stream.mIndices[j+1] );
                            }
                        } else {
                            foreach ( UInt32 i in stream.mIndices ) {
                                wIndices.Write( i );
                            }
                        }
                    }

                    // Flushing before reading Position makes sure the lengths below count every
                    // byte written.
                    wVertices.Flush();
                    wNormals.Flush();
                    wUVs.Flush();
                    wIndices.Flush();
                    if( layer != null && layer.VertexColors != null ) {
                        wColors.Flush();
                    }
                    if( layer != null && layer.Atlas != null ) {
                        wUV2s.Flush();
                    }

                    // Setup the byte lengths of the buffer views
                    bvVerts.mByteLenght = fsVertices.Position;
                    bvNormals.mByteLenght = fsNormals.Position;
                    bvUVs.mByteLenght = fsUVs.Position;
                    bvIndices.mByteLenght = fsIndices.Position;
                    if( layer != null && layer.VertexColors != null ) {
                        bvColors.mByteLenght = fsColors.Position;
                    }
                    if( layer != null && layer.Atlas != null ) {
                        bvUV2s.mByteLenght = fsUV2s.Position;
                    }

                    // Setup the offsets as we write the files out into the buffer
                    Int64 iByteOffset = 0;
                    bvVerts.mByteOffset = iByteOffset;
                    iByteOffset += bvVerts.mByteLenght;
                    bvNormals.mByteOffset = iByteOffset;
                    iByteOffset += bvNormals.mByteLenght;
                    bvUVs.mByteOffset = iByteOffset;
                    iByteOffset += bvUVs.mByteLenght;
                    if ( layer != null && layer.VertexColors != null ) {
                        bvColors.mByteOffset = iByteOffset;
                        iByteOffset += bvColors.mByteLenght;
                    }
                    if ( layer != null && layer.Atlas != null ) {
                        bvUV2s.mByteOffset = iByteOffset;
                        iByteOffset += bvUV2s.mByteLenght;
                    }
                    bvIndices.mByteOffset = iByteOffset;
                    iByteOffset += bvIndices.mByteLenght;

                    // Combine our per- attribute temp files into a large buffer sequentially... 
                    wVertices.Close();
                    wNormals.Close();
                    wUVs.Close();
                    wIndices.Close();
                    if( layer != null && layer.VertexColors != null ) {
                        wColors.Close();
                    }
                    if( layer != null && layer.Atlas != null ) {
                        wUV2s.Close();
                    }
					// Concatenates the temporary files into the final buffer file in the same
					// order the view offsets were computed, then pads and deletes the temporary
					// files.
					using ( FileStream fs = System.IO.File.Create( fname ) ) {
						using ( BinaryWriter w = new BinaryWriter( fs ) ) {
							using ( FileStream fsVertexColors = layer == null || layer.VertexColors == null ? null : System.IO.File.OpenRead( tmpFileColors ) ) {
								using ( FileStream fsTexCoord1 = layer == null || layer.Atlas == null ? null : System.IO.File.OpenRead( tmpFileUV2s ) ) {

									using ( FileStream fsVertices2 = System.IO.File.OpenRead( tmpFileVertices ) )
									using ( FileStream fsNormals2 = System.IO.File.OpenRead( tmpFileNormals ) )
									using ( FileStream fsUVs2 = System.IO.File.OpenRead( tmpFileUVs ) )
									using ( FileStream fsIndices2 = System.IO.File.OpenRead( tmpFileIndices ) ) {
										fsVertices2.CopyTo( fs );
										fsNormals2.CopyTo( fs );
										fsUVs2.CopyTo( fs );
										if ( fsVertexColors != null ) {
											fsVertexColors.CopyTo( fs );
										}
										if ( fsTexCoord1 != null ) {
											fsTexCoord1.CopyTo( fs );
										}
										fsIndices2.CopyTo( fs );

										// The buffer length is the sum of the section lengths,
										// which the copy above has written back to back.
										props.mBuffer.mByteLenght =
											bvVerts.mByteLenght +
											bvNormals.mByteLenght +
											bvUVs.mByteLenght +
											bvIndices.mByteLenght;
										if ( layer != null && layer.VertexColors != null ) {
											props.mBuffer.mByteLenght += bvColors.mByteLenght;
										}
										if ( layer != null && layer.Atlas != null ) {
											props.mBuffer.mByteLenght += bvUV2s.mByteLenght;
										}

										// Know we are writing out buffer with appropriate alignment
										if ( props.mBuffer.mByteLenght != ( ( props.mBuffer.mByteLenght >> 2 ) << 2 ) ) {
											byte pad = 0;
											Int64 iRem = ( ( ( props.mBuffer.mByteLenght >> 2 ) + 1 ) << 2 ) - props.mBuffer.mByteLenght;
											for ( Int64 i = 0; i < iRem; i++ ) {
												w.Write( pad );
											}
											props.mBuffer.mByteLenght += iRem;
										}

										w.Close();
										fsVertices2.Close();
										fsNormals2.Close();
										fsUVs2.Close();
										fsIndices2.Close();
										if ( fsVertexColors != null ) {
											fsVertexColors.Close();
										}
										if ( fsTexCoord1 != null ) {
											fsTexCoord1.Close();
										}

										// Delete temp files
										GltfUtility.DeleteFile( tmpFileVertices );
										GltfUtility.DeleteFile( tmpFileNormals );
										GltfUtility.DeleteFile( tmpFileUVs );
										GltfUtility.DeleteFile( tmpFileIndices );
										if ( layer != null && layer.VertexColors != null ) {
											GltfUtility.DeleteFile( tmpFileColors );
										}
										if ( layer != null && layer.Atlas != null ) {
											GltfUtility.DeleteFile( tmpFileUV2s );
										}
									}
								}
							}
						}
					}
                } else {
                    // We have Draco output, write draco encoded data for each stream
                    props.mBuffer = mScene.mDracoData.mBuffer;
                    props.mPrimitives = new List<GltfPrimitive>();

                    IntPtr encoderPtr = IntPtr.Zero;
                    // One encoder is created for all streams of this mesh and released after the
                    // loop.
                    DracoInterop.InitializeEncoderManaged( 7, ref encoderPtr );

                    foreach( GeomStream stream in streams ) {
                        GltfPrimitive prim = new GltfPrimitive();
                        props.mPrimitives.Add( prim );

                        GltfPrimitiveDracoExtension extension = new GltfPrimitiveDracoExtension();
                        prim.mExtensions.Add( extension );
                        // The extension name is registered as used and required only once per
                        // scene, however many primitives carry it.
                        if( !mScene.mUsedExtensions.Contains( extension.mName ) ) {
                            mScene.mUsedExtensions.Add( extension.mName ); 
                        }

                        if( !mScene.mRequiredExtensions.Contains( extension.mName ) ) {
                            mScene.mRequiredExtensions.Add( extension.mName );
                        }

                        // Accessors in this path get no buffer view. Their data lives in the
                        // compressed block the extension points at, and only their types and
                        // counts are filled in here.
                        GltfAccessor accReference = new GltfAccessor();
                        GltfAccessor accVertices = new GltfAccessor();
                        accVertices.InstrumentMinMax();
                        GltfAccessor accNormals = new GltfAccessor();
                        GltfAccessor accUVs = new GltfAccessor();
                        GltfAccessor accColors = null;
                        if( layer != null && layer.VertexColors != null ) {
                            accColors = new GltfAccessor();
                        }
                        GltfAccessor accUV2s = null;
                        if( layer != null && layer.Atlas != null ) {
                            accUV2s = new GltfAccessor();
                        }

                        prim.mIndicesID = mScene.mAccessors.Count;
                        mScene.mAccessors[prim.mIndicesID] = accReference;
                        prim.mPositionID = mScene.mAccessors.Count;
                        mScene.mAccessors[prim.mPositionID] = accVertices;
                        prim.mNormalID = mScene.mAccessors.Count;
                        mScene.mAccessors[prim.mNormalID] = accNormals;
                        prim.mTexUVID = mScene.mAccessors.Count;
                        mScene.mAccessors[prim.mTexUVID] = accUVs;
                        if( layer != null && layer.VertexColors != null ) {
                            prim.mVertexColorsID = mScene.mAccessors.Count;
                            mScene.mAccessors[prim.mVertexColorsID] = accColors;
                        }
                        if( layer != null && layer.Atlas != null ) {
                            prim.mTexUV2ID = mScene.mAccessors.Count;
                            mScene.mAccessors[prim.mTexUV2ID] = accUV2s;
                        }

                        accReference.mComponentType = 5125;
                        accReference.mType = GltfAccessor.DataType.Scalar;

                        accVertices.mComponentType = 5126;
                        accVertices.mType = GltfAccessor.DataType.Vec3;

                        accNormals.mComponentType = 5126;
                        accNormals.mType = GltfAccessor.DataType.Vec3;

                        accUVs.mComponentType = 5126;
                        accUVs.mType = GltfAccessor.DataType.Vec2;

                        if( layer != null && layer.VertexColors != null ) {
                            accColors.mComponentType = 5126;
                            accColors.mType = GltfAccessor.DataType.Vec3;
                        }
                        if( layer != null && layer.Atlas != null ) {
                            accUV2s.mComponentType = 5126;
                            accUV2s.mType = GltfAccessor.DataType.Vec2;
                        }

                        int iCount = stream.mVertices.Length;
                        bool scaleVerts = !GltfUtility.IsSameValue( vertexScale, 1.0f ); //static vertex emission mat outset

                        uint vertexCount = ( uint )iCount;
                        uint indexCount = ( uint )stream.mIndices.Length;
                        // Flat arrays hold vertex j's components at j·3 (or j·2 for UVs). Optional
                        // attributes get a count of 0 and a null array, which is how the encoder
                        // and the attribute list below tell that they are absent.
                        uint vertValCount = vertexCount * 3;
                        uint colorCount = layer == null || layer.VertexColors == null ? 0u : vertexCount * 3u;
                        uint normalCount = vertexCount * 3;
                        uint uvValCount = vertexCount * 2;
                        uint uv2valcount =
                            layer == null || layer.Atlas == null ? 0u : vertexCount * 2u;


                        UInt32[] refs =
                            indexCount == 0 ?
                                null : new UInt32[indexCount];
                        float[] position_array =
                            vertValCount == 0 ?
                                null : new float[vertValCount];
                        float[] normal_array =
                            normalCount == 0 ?
                                null : new float[normalCount];
                        float[] uv_array =
                            uvValCount == 0 ?
                                null : new float[uvValCount];
            
                        float[] color_array =
                            colorCount == 0 ?
                                null : new float[colorCount];
						float[] uv2_array =
                            uv2valcount == 0 ?
                                null : new float[uv2valcount];

                        for( int j = 0; j < iCount; j++ ) {
                            int iVertIdx = stream.mVertices[j];

                            Float4 normal = new Float4( 0.0f, 0.0f, 1.0f, 0.0f );
                            if ( layer != null && layer.Normals != null ) {
                                Float4 normalToUse = layer.Normals.GetData( iVertIdx );
                                normal = new Float4( Float3.Normalize( normalToUse.XYZ ), normal.W );

                                if ( float.IsNaN(normal.X) || float.IsInfinity(normal.X)
                                    || float.IsNaN(normal.Y) || float.IsInfinity(normal.Y)
                                    || float.IsNaN(normal.Z) || float.IsInfinity(normal.Z)) {
                                    try {
                                        normal = new Float4(ComputeVertexNormal(data, iVertIdx), 0.0f);
                                    }
                                    catch (Exception e) {
                                        String s = e.Message;
                                        throw;
                                    }
                                }
                            }
                            
                            Float4 vertToUse = verts[iVertIdx];
                            Float3 vert = vertToUse.XYZ  - props.mCentroid;
                            if ( scaleVerts ) {
                                vert += ( normal.XYZ * vertexScale );
                            }

                            position_array[j * 3] = vert.X;
                            position_array[j * 3 + 1] = vert.Y;
                            position_array[j * 3 + 2] = vert.Z;
                            accVertices.UpdateMin( new Float4( vert, 0.0f ) );
                            accVertices.UpdateMax( new Float4( vert, 0.0f ) );

                            if( layer != null && layer.VertexColors != null ) {
                                Float4 color = layer.VertexColors.GetData( iVertIdx );
                                color_array[j * 3] = color.X;
                                color_array[j * 3 + 1] = color.Y;
                                color_array[j * 3 + 2] = color.Z;
                            }

                            if( layer != null && layer.Normals != null ) {
                                // Same normal rule as the uncompressed path: radial inward normals
                                // for a refractive inverted surface, plain negation otherwise.
                                if ( invertNormals && ior >= 1.0f ) {
                                    Float3 wPos = vert;
                                    Float3 wDir = wPos.Normalized();

                                    normal = new Float4( wDir.Normalized(), 1.0f ) * -1.0f;
                                }
                                else if ( invertNormals ) {
                                    normal *= -1.0f;
                                }
                                normal_array[j * 3] = normal.X;
                                normal_array[j * 3 + 1] = normal.Y;
                                normal_array[j * 3 + 2] = normal.Z;
                            }

                            // encode uvs, uvs baked from normals when no uvs supplied
                            if( hasUVs && layer != null && layer.Normals != null ) {
                                Float2 uv = BakeUV( verts[iVertIdx], layer.Normals.GetData( iVertIdx ), EUVBakeType.Cube );
                                uv_array[j*2] = uv.X;
                                uv_array[j*2+1] = uv.Y;
                            } else if( !hasUVs && layer != null && layer.TextureCoordinates != null ) {
                                Float2 uv = layer.TextureCoordinates.GetData( iVertIdx );
                                uv_array[j*2] = uv.X;
                                uv_array[j*2+1] = uv.Y;
                            }
                            if( layer != null && layer.Atlas != null ) {
                                Float2 uv = layer.Atlas.GetData( iVertIdx );
                                uv2_array[j * 2] = uv.X;
                                uv2_array[j * 2 + 1] = uv.Y;
                            }
                        }

                        // Reverses the winding of each triangle, as in the uncompressed path, so
                        // faces agree with inverted normals.
                        if ( invertNormals ) {
                            for (int i = 0; i < stream.mIndices.Length; i+=3 ) {
                                refs[i] = ( stream.mIndices[i] );
                                refs[i + 1] = ( stream.mIndices[i+2] );
                                refs[i + 2] = ( stream.mIndices[i+1] );
                            }
                        } else {
                            for ( int i = 0; i < stream.mIndices.Length; i++ ) {
                                refs[i] = stream.mIndices[i];
                            }
                        }

                        ulong encodedSizeOut = 0;
                        IntPtr bufferOut = IntPtr.Zero;

                        ulong referenceCount = 0;
                        ulong positionCount = 0;
                        ulong encodedNormalCount = 0;
                        ulong texcoordCount = 0;
                        ulong encodedColorCount = 0;
                        ulong tex2Count = 0;

                        int positionAccessorId = -1;
                        int normalAccessorId = -1;
                        int texcoordAccessorId = -1;
                        int colorAccessorId = -1;
                        int tex2AccessorId = -1;

                        // Hands every attribute array to the native encoder. It returns a native
                        // buffer and its size, the attribute IDs to place in the extension, and
                        // the element counts for the accessors.
                        DracoInterop.CompressManaged(
                            encoderPtr, refs, indexCount,
                            position_array, vertValCount,
                            normal_array, normalCount,
                            uv_array, uvValCount,
                            color_array, colorCount,
                            uv2_array, uv2valcount,
                            ref encodedSizeOut, ref bufferOut,
                            ref positionAccessorId,
                            ref normalAccessorId,
                            ref texcoordAccessorId,
                            ref colorAccessorId,
                            ref tex2AccessorId,
                            ref referenceCount,
                            ref positionCount,
                            ref encodedNormalCount,
                            ref texcoordCount,
                            ref encodedColorCount,
                            ref tex2Count );

                        // Position, normal and first texture coordinate are always listed, while
                        // color and second texture coordinate are listed only when their arrays
                        // exist.
                        extension.mAttributes.Add( new Tuple<string, int>( "POSITION", positionAccessorId ) );
                        extension.mAttributes.Add( new Tuple<string, int>( "NORMAL", normalAccessorId ) );
                        extension.mAttributes.Add( new Tuple<string, int>( "TEXCOORD_0", texcoordAccessorId ) );

                        if ( color_array != null ) {
                            extension.mAttributes.Add( new Tuple<string, int>( "COLOR_0", colorAccessorId ) );
                        }

                        if ( uv2_array != null ) {
                            extension.mAttributes.Add( new Tuple<string, int>( "TEXCOORD_1", tex2AccessorId ) );
                        }

                        byte[] encodedData = new byte[encodedSizeOut];
                        // The encoded bytes are copied into managed memory before the native
                        // buffer is freed, so nothing reads from the native pointer after the
                        // delete.
                        System.Runtime.InteropServices.Marshal.Copy( bufferOut, encodedData, 0, (int)encodedSizeOut );
                        DracoInterop.DeleteBufferManaged( bufferOut );

                        accReference.mCount = ( long )referenceCount;
                        accVertices.mCount = ( long )positionCount;
                        accNormals.mCount = ( long )encodedNormalCount;
                        accUVs.mCount = ( long )texcoordCount;
                        if( accColors != null ) {
                            accColors.mCount = ( long )encodedColorCount;
                        }
                        if( accUV2s != null ) {
                            accUV2s.mCount = ( long )tex2Count;
                        }

                        GltfBufferView bufferView = new GltfBufferView();
                        bufferView.mBufferID = mScene.mDracoData.mBuffer.mID;
                        // The view starts at the shared buffer's current length, which is the end
                        // of the data already written, so views follow one another in write order.
                        bufferView.mByteOffset = mScene.mDracoData.mBuffer.mByteLenght;
                        extension.mBufferView = mScene.mBufferViews.Count;
                        mScene.mBufferViews[mScene.mBufferViews.Count] = bufferView;

                        // write out encoded bytes
                        mScene.mDracoData.mWout.Write( encodedData );
                        // haz padding ?
                        if ( encodedSizeOut != ( ( encodedSizeOut >> 2 ) << 2 ) ) {
                            byte pad = 0;
                            ulong iRem = ( ( ( encodedSizeOut >> 2 ) + 1 ) << 2 ) - encodedSizeOut;
                            for ( ulong i = 0; i < iRem; i++ ) {
                                mScene.mDracoData.mWout.Write( pad );
                            }
                            encodedSizeOut += iRem;
                        }
                        // add to buffer count
                        mScene.mDracoData.mBuffer.mByteLenght += ( long )encodedSizeOut;
                        // and set bufferview byte lenght
                        bufferView.mByteLenght = ( long )encodedSizeOut;
                    }

                    // Releases the native encoder created before the stream loop.
                    DracoInterop.DeleteEncoderManaged( encoderPtr );
                }
            }
        }
    }
}
