/*
 * Renders blocker geometry into the six faces of a cube render target around a point, as a shared
 * base for baking executors whose subclasses supply DoExecute. Execute first merges every blocker
 * mesh into one world-space occlusion mesh, then runs DoExecute, then disposes that mesh. When
 * GetBakingPointsBounds returns a box that IsInverted does not reject, the merged triangles are
 * sorted into six per-face index ranges. InitializePass prepares per-mesh GPU meshes and bounding
 * spheres when no merged mesh exists, and builds the blocker shader when it is missing.
 * ComputeVisibilityOfMeshesFromPoint then clears and draws each face, using the merged mesh and
 * its ranges when present and per-mesh frustum culling otherwise.
 */
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics;
using Daldarix.Common.Graphics.Geometry;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.Drawing.Shader.Interfaces;
using Drawable = Daldarix.LorbeTra.Drawing.Pass.Drawable;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Graphics.Interfaces.Draw;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Graphics.Material;

namespace Daldarix.LorbeTra.Drawing.ComputeExecutors
{
    /// <summary>
    /// Subclasses implement DoExecute; Execute wraps it so the merged occlusion mesh exists only
    /// for the duration of that call.
    /// </summary>
    public abstract class BakingProjectionCommonComputeExecutor : IComputeExecutor
    {
        /// <summary>
        /// Clear colour for every cube face; its alpha is zero, and texels that no blocker covers
        /// keep it.
        /// </summary>
        private static readonly SharpDX.Color4 BG_COLOR_WHITE = new SharpDX.Color4(255.0f, 255.0f, 255.0f, 0.0f);

        /// <summary>
        /// Called by Execute after the occlusion mesh is built and before it is disposed.
        /// </summary>
        public abstract void DoExecute(IDrawingPass pass, IDeviceContext deviceContext, IDeviceAdapterContext adapterContext);

        /// <summary>
        /// Drawable that BlockerShader is generated from; it also holds a reference to the
        /// generated sequence.
        /// </summary>
        private IDrawable drawableRoot = null;

        /// <summary>
        /// Set by BuildBlockerShader only when it is null. It stays null when AllMeshes is empty,
        /// and faces are then cleared without any drawing.
        /// </summary>
        public IGeneratedShaderSequence BlockerShader { get; set; }

        /// <summary>
        /// Must be set before Execute or InitializePass, which enumerate it without a null check;
        /// each entry's Bounds and DirectXMesh are filled only by InitializePass.
        /// </summary>
        public List<BlockerMesh> AllMeshes { get; set; }

        public virtual void Setup(IDeviceContext deviceContext, IShaderManager shaderManager, IDrawTargetManager drawTargetManager)
        {
        }

        /// <summary>
        /// Merged world-space mesh of all blockers, non-null only while Execute runs DoExecute; its
        /// presence selects the merged drawing path in ComputeVisibilityOfMeshesFromPoint and
        /// BuildBlockerShader.
        /// </summary>
        private DirectXMeshWrapper occlusionMesh = null;

        public void Execute(IDrawingPass pass, IDeviceContext deviceContext, IDeviceAdapterContext adapterContext)
        {
            // Built first so that draws made inside DoExecute can use the merged mesh and its
            // per-face ranges.
            InitializeOcclusionMesh(deviceContext);
            DoExecute(pass, deviceContext, adapterContext);

            if (occlusionMesh != null)
            {
                // GPU buffers are released on every run, so each Execute rebuilds the merged mesh
                // from the current AllMeshes.
                occlusionMesh.DisposeMeshes();
            }

            // Clearing the field makes calls outside Execute take the per-mesh path instead of
            // touching disposed buffers.
            occlusionMesh = null;
        }

        public virtual void BuildLoadingLists(ICollection<ITextureUsage> texturesToBeRebuilt, ICollection<IMeshWrapper> meshesToBeRebuilt)
        {
        }

        public void InitializePass(IDrawingPass pass)
        {
            // Per-mesh GPU meshes and bounds are needed only by the fallback path, so they are
            // skipped while a merged mesh exists.
            if (occlusionMesh == null)
            {
                IMeshAssetStorage meshAssetStorage = pass.FrameContext.DeviceAdapterContext.MeshAssetStorage;
                foreach (BlockerMesh blockerMesh in AllMeshes)
                {
                    blockerMesh.DirectXMesh = meshAssetStorage.AcquireDirectXMeshWrapper(blockerMesh.Mesh);
                    // World-space bounding sphere of the transformed box, used by the per-face
                    // frustum test when drawing mesh by mesh.
                    blockerMesh.Bounds = new OrientedBox(blockerMesh.Mesh.BoundingBox, blockerMesh.Transform).GetBoundingSphere();
                }
            }

            // Gives the camera a cube-face 3D setup at the origin before the shader is generated;
            // each face is set again with the real point when drawing.
            pass.DrawingCamera.SetCubeFaceMode(Float3.Origin, CubeMapFaceEnum.PositiveX);
            pass.DrawingCamera.Set3DMode();

            if (BlockerShader == null)
            {
                // Generated once and then reused for every later pass and point.
                BuildBlockerShader(pass);
            }
        }

        public void ComputeVisibilityOfMeshesFromPoint(IDrawingPass pass, RenderTarget cubeTarget, Float3 at)
        {
            SharpDX.Direct3D11.DeviceContext deviceContext = pass.ImmediateContext;
            Dictionary<string, object> constants = new Dictionary<string, object>();

            pass.DrawingCamera.ViewFrustum.SuspendRebuildPlanes = true;

            // Solid fill, no culling and no depth test or write, so every blocker triangle reaches
            // the target whatever its winding or distance, and draw order decides the last value
            // at each texel.
            pass.DrawStateManager.FillMode = SharpDX.Direct3D11.FillMode.Solid;
            pass.DrawStateManager.ZBufferEnable = false;
            pass.DrawStateManager.CullMode = SharpDX.Direct3D11.CullMode.None;
            pass.DrawStateManager.AlphaBlendEnable = false;
            pass.DrawStateManager.AlphaTestEnable = false;
            pass.DrawStateManager.ZBufferWriteEnable = false;

            // Covers the whole face resolution of the cube target, e.g. 0,0 to 128,128 for a
            // 128x128 target.
            SharpDX.Viewport bakingViewport = new SharpDX.Viewport
            {
                X = 0,
                Y = 0,
                Width = cubeTarget.Resolution.x,
                Height = cubeTarget.Resolution.y,
                MinDepth = 0.0f,
                MaxDepth = 1.0f
            };

            deviceContext.Rasterizer.SetViewport(bakingViewport);
            // Marks the raster state dirty before applying, so the fill and cull settings above
            // are pushed to the device.
            pass.DrawStateManager.SetRasterDirty();
            pass.DrawStateManager.ApplyStateToDevice(pass.DeviceContext);

            // Only the first shader of the generated sequence is used; with no sequence the faces
            // are still cleared but nothing is drawn.
            IGeneratedShader shader = BlockerShader != null ? BlockerShader.ShaderSequence[0] : null;
            if (shader != null)
            {
                deviceContext.VertexShader.Set(shader.VertexShader);
                deviceContext.PixelShader.Set(shader.PixelShader);
            }

            // Faces are rendered in enum order 0 to 5, the same indices used by
            // occlusionMeshCubeFaceSet and IsInCubeFaceBoxCone.
            for (int cubeFaceIndex = 0; cubeFaceIndex < 6; ++cubeFaceIndex)
            {
                pass.DrawingCamera.SetCubeFaceMode(at, (CubeMapFaceEnum)cubeFaceIndex);
                // A small near plane keeps geometry very close to the point from being clipped; it
                // is assigned after SetCubeFaceMode on every face and before Set3DMode.
                pass.DrawingCamera.ViewFrustum.NearPlane = .002f;
                pass.DrawingCamera.Set3DMode();

                SharpDX.Direct3D11.RenderTargetView cubeFaceRenderTarget = cubeTarget.GetCubeMapFaceRenderTargetView((CubeMapFaceEnum)cubeFaceIndex);

                // Each face is cleared before drawing, so a face with no blockers ends up entirely
                // the clear colour.
                deviceContext.ClearRenderTargetView(cubeFaceRenderTarget, BG_COLOR_WHITE);
                deviceContext.OutputMerger.SetTargets(cubeFaceRenderTarget);

                if (AllMeshes.Count > 0 && shader != null)
                {
                    if (occlusionMesh != null)
                    {
                        // The merged mesh already holds world-space vertices, so the world matrix
                        // is identity and only CompositeMatrix is uploaded.
                        pass.DrawingState.WorldMatrix = Matrix34.Identity;
                        constants["CompositeMatrix"] = pass.CompositeMatrix;
                        shader.UploadOnlyProvidedConstants(constants);
                        // An x of -1 marks unsorted geometry, and the whole mesh is drawn;
                        // otherwise x is this face's running index offset and y is three times its
                        // triangle count, so a face whose count is zero draws nothing.
                        if (occlusionMeshCubeFaceSet[cubeFaceIndex].x > -1)
                        {
                            if (occlusionMeshCubeFaceSet[cubeFaceIndex].y > 0)
                            {
                                occlusionMesh.DrawTrianglesRange(pass.FrameContext.DeviceContext, shader.VertexByteCode, occlusionMeshCubeFaceSet[cubeFaceIndex].x, occlusionMeshCubeFaceSet[cubeFaceIndex].y);
                            }
                        }
                        else
                        {
                            occlusionMesh.Draw(pass.FrameContext.DeviceContext, shader.VertexByteCode);
                        }
                    }
                    else
                    {
                        // Fallback path, taken when no merged mesh exists; it relies on
                        // InitializePass having filled Bounds and DirectXMesh for each blocker.
                        foreach (BlockerMesh blockerMesh in AllMeshes)
                        {
                            // Simple frustum test to cull non-visible meshes
                            if (pass.DrawingCamera.ViewFrustum.IsSphereInside(blockerMesh.Bounds.Center, blockerMesh.Bounds.Radius))
                            {
                                pass.DrawingState.WorldMatrix = blockerMesh.Transform;
                                // The constants are rebuilt for each mesh because every blocker
                                // has its own transform.
                                constants["WorldMatrix"] = blockerMesh.Transform;
                                constants["CompositeMatrix"] = pass.CompositeMatrix;
                                constants["NormalMatrix"] = blockerMesh.Transform;		// Not used but needs to be provided.
                                constants["PartLocalMatrix"] = blockerMesh.Transform;	// Not used but needs to be provided.
                                constants["EyePoint"] = at;
                                constants["EmissiveColor"] = Color4F.Black; // Not used but needs to be provided

                                shader.UploadOnlyProvidedConstants(constants);
                                blockerMesh.DirectXMesh.Draw(pass.FrameContext.DeviceContext, shader.VertexByteCode);
                            }
                        }
                    }
                }
            }

            // Unbinds the cube face so the target is no longer held as an output after the loop.
            deviceContext.OutputMerger.SetTargets((SharpDX.Direct3D11.RenderTargetView)null);
        }

        private void BuildBlockerShader(IDrawingPass pass)
        {
            // With no blockers, no shader is built and BlockerShader stays null.
            if (AllMeshes.Count == 0)
            {
                return;
            }

            drawableRoot = new Drawable();
            drawableRoot.BakeData = null;
            drawableRoot.DrawState = new DrawState();
            drawableRoot.EnvironmentMaps = null;
            drawableRoot.IsSymmetriedPart = false;
            // The material's special output type determines which shader the manager generates for
            // this drawable.
            drawableRoot.Material = new SpecialOutputMaterial()
            {
                OutputType = MaterialDescription.SpecialOutputEnum.ShadowPass
            };
            // The shader is generated from the merged mesh if one exists, otherwise from the first
            // blocker, and then draws every blocker.
            if (occlusionMesh != null)
            {
                drawableRoot.WorldMatrix = Matrix34.Identity;
                drawableRoot.DirectXMeshWrapper = occlusionMesh;
            }
            else if (AllMeshes.Count > 0)
            {
                // FirstOrDefault cannot return null here, because the count was checked above.
                drawableRoot.MeshWrapper = AllMeshes.FirstOrDefault().Mesh;
                drawableRoot.WorldMatrix = AllMeshes.FirstOrDefault().Transform;
                drawableRoot.DirectXMeshWrapper = AllMeshes.FirstOrDefault().DirectXMesh;
            }
            BlockerShader = pass.FrameContext.DeviceAdapterContext.ShaderManager.AcquireGeneratedShaderSequence(drawableRoot, pass, new DummyProgressState());
            drawableRoot.GeneratedShaderSequence = BlockerShader;
        }

        /// <summary>
        /// One (offset, count) pair per cube face into the merged mesh's triangle indices, or (-1,
        /// -1) when triangles were not sorted by face.
        /// </summary>
        private Int2[] occlusionMeshCubeFaceSet = new Int2[6];

        private void InitializeOcclusionMesh(IDeviceContext deviceContext)
        {
            // Totals across all blockers, used to preallocate the merged vertex and face lists.
            int vertexCount = 0;
            int triangleCount = 0;

            foreach (BlockerMesh blockerMesh in AllMeshes)
            {
                vertexCount += blockerMesh.Mesh.Mesh.Vertices.Count;
                triangleCount += blockerMesh.Mesh.Mesh.Faces.Count;
            }

            Mesh occlusionRawMesh = new Mesh();
            occlusionRawMesh.CreateVertexList(vertexCount);
            occlusionRawMesh.CreateFacesList(triangleCount);

            // Box around the baking points; an inverted box disables per-face sorting.
            AxisAlignedBoundingBox bounds = GetBakingPointsBounds();
            List<Int3>[] cubeFaceTriangles = new List<Int3>[]
            {
                new List<Int3>(),
                new List<Int3>(),
                new List<Int3>(),
                new List<Int3>(),
                new List<Int3>(),
                new List<Int3>(),
            };

            // Running vertex base, which is the count of vertices already appended from earlier
            // meshes. Example: if the first mesh has 4 vertices, the second mesh's face (0,1,2)
            // becomes (4,5,6).
            int faceIndex = 0;
            foreach (BlockerMesh blockerMesh in AllMeshes)
            {
                for (int vertexIndex = 0; vertexIndex < blockerMesh.Mesh.Mesh.Vertices.Count; vertexIndex++)
                {
                    // Vertices are transformed into world space here, which is why the merged mesh
                    // is drawn with an identity world matrix. They must be appended before this
                    // mesh's faces, which read them back by index.
                    occlusionRawMesh.AddVertex(blockerMesh.Transform.Transform(blockerMesh.Mesh.Mesh.Vertices[vertexIndex]), false);
                }

                for (int faceIndexInMesh = 0; faceIndexInMesh < blockerMesh.Mesh.Mesh.Faces.Count; ++faceIndexInMesh)
                {
                    Int3 face = blockerMesh.Mesh.Mesh.Faces[faceIndexInMesh];
                    face.x += faceIndex;
                    face.y += faceIndex;
                    face.z += faceIndex;

                    // A face too close to the center of baking will have weird effect at edge, so we clamp them to the 6 faces of the bounding box
                    if (!bounds.IsInverted())
                    {
                        Float3 v0 = occlusionRawMesh.Vertices[face.x];
                        Float3 v1 = occlusionRawMesh.Vertices[face.y];
                        Float3 v2 = occlusionRawMesh.Vertices[face.z];
                        // A triangle can match several regions and is then stored in each list, so
                        // it is drawn on each of those faces. A triangle matching none is left out
                        // of the merged mesh.
                        for (int cubeFace = 0; cubeFace < 6; ++cubeFace)
                        {
                            if (IsInCubeFaceBoxCone(bounds, cubeFace, v0, v1, v2))
                            {
                                cubeFaceTriangles[cubeFace].Add(face);
                            }
                        }
                    }
                    else
                    {
                        // Without usable bounds, triangles are added directly in source order.
                        occlusionRawMesh.AddTriangle(face);
                    }
                }
                // Advances the base by this mesh's vertex count, not its face count, because
                // indices refer to vertices.
                faceIndex += blockerMesh.Mesh.Mesh.Vertices.Count;
            }

            if (!bounds.IsInverted())
            {
                // Triangles are appended face by face, so each range starts where the previous one
                // ended. Example: 10 triangles for face 0 and 4 for face 1 give (0,30) and
                // (30,12), and face 2 starts at 42.
                int iOffset = 0;
                for (int iCubeFaceIndex = 0; iCubeFaceIndex < 6; ++iCubeFaceIndex)
                {
                    occlusionMeshCubeFaceSet[iCubeFaceIndex] = new Int2(iOffset, cubeFaceTriangles[iCubeFaceIndex].Count * 3);
                    iOffset += occlusionMeshCubeFaceSet[iCubeFaceIndex].y;
                    occlusionRawMesh.AddTriangles(cubeFaceTriangles[iCubeFaceIndex]);
                }
            }
            else
            {
                for (int iCubeFaceIndex = 0; iCubeFaceIndex < 6; ++iCubeFaceIndex)
                {
                    // The -1 marker makes ComputeVisibilityOfMeshesFromPoint draw the whole mesh
                    // on every face.
                    occlusionMeshCubeFaceSet[iCubeFaceIndex] = new Int2(-1, -1);
                }
            }

            DirectXMeshWrapper occlusionMeshTmp = new DirectXMeshWrapper();
            occlusionMeshTmp.InitializeFrom(occlusionRawMesh, deviceContext);
            // The field is assigned only after InitializeFrom returns, so a throw there leaves
            // occlusionMesh null.
            occlusionMesh = occlusionMeshTmp;
        }

        /// <summary>
        /// Returns true if at least one vertex lies strictly inside the face's region: a slab
        /// beyond one box plane whose other two limits widen by one unit per unit of distance. A
        /// vertex strictly inside the box passes all six tests, and indices outside 0 to 5 give
        /// false.
        /// </summary>
        private bool IsInCubeFaceBoxCone(AxisAlignedBoundingBox aabb, int cubeface, Float3 v1, Float3 v2, Float3 v3)
        {
            switch (cubeface)
            {
                // Region below max.x; y and z limits match the box extent at x = max.x and widen
                // as x decreases. With bounds -1..1, (-3,3,0) passes because 3 < 3+1+1 = 5.
                case 1:
                    if (v1.x < aabb.max.x &&
                        v1.y > v1.x - aabb.max.x + aabb.min.y &&
                        v1.y < -v1.x + aabb.max.x + aabb.max.y &&
                        v1.z > v1.x - aabb.max.x + aabb.min.z &&
                        v1.z < -v1.x + aabb.max.x + aabb.max.z)
                    {
                        return true;
                    }
                    if (v2.x < aabb.max.x &&
                        v2.y > v2.x - aabb.max.x + aabb.min.y &&
                        v2.y < -v2.x + aabb.max.x + aabb.max.y &&
                        v2.z > v2.x - aabb.max.x + aabb.min.z &&
                        v2.z < -v2.x + aabb.max.x + aabb.max.z)
                    {
                        return true;
                    }
                    if (v3.x < aabb.max.x &&
                        v3.y > v3.x - aabb.max.x + aabb.min.y &&
                        v3.y < -v3.x + aabb.max.x + aabb.max.y &&
                        v3.z > v3.x - aabb.max.x + aabb.min.z &&
                        v3.z < -v3.x + aabb.max.x + aabb.max.z)
                    {
                        return true;
                    }
                    break;
                // Same test along y: below max.y, with x and z limits widening as y decreases.
                case 3:
                    if (v1.y < aabb.max.y &&
                        v1.x > v1.y - aabb.max.y + aabb.min.x &&
                        v1.x < -v1.y + aabb.max.y + aabb.max.x &&
                        v1.z > v1.y - aabb.max.y + aabb.min.z &&
                        v1.z < -v1.y + aabb.max.y + aabb.max.z)
                    {
                        return true;
                    }
                    if (v2.y < aabb.max.y &&
                        v2.x > v2.y - aabb.max.y + aabb.min.x &&
                        v2.x < -v2.y + aabb.max.y + aabb.max.x &&
                        v2.z > v2.y - aabb.max.y + aabb.min.z &&
                        v2.z < -v2.y + aabb.max.y + aabb.max.z)
                    {
                        return true;
                    }
                    if (v3.y < aabb.max.y &&
                        v3.x > v3.y - aabb.max.y + aabb.min.x &&
                        v3.x < -v3.y + aabb.max.y + aabb.max.x &&
                        v3.z > v3.y - aabb.max.y + aabb.min.z &&
                        v3.z < -v3.y + aabb.max.y + aabb.max.z)
                    {
                        return true;
                    }
                    break;
                // Same test along z: below max.z, with y and x limits widening as z decreases.
                case 5:
                    if (v1.z < aabb.max.z &&
                        v1.y > v1.z - aabb.max.z + aabb.min.y &&
                        v1.y < -v1.z + aabb.max.z + aabb.max.y &&
                        v1.x > v1.z - aabb.max.z + aabb.min.x &&
                        v1.x < -v1.z + aabb.max.z + aabb.max.x)
                    {
                        return true;
                    }
                    if (v2.z < aabb.max.z &&
                        v2.y > v2.z - aabb.max.z + aabb.min.y &&
                        v2.y < -v2.z + aabb.max.z + aabb.max.y &&
                        v2.x > v2.z - aabb.max.z + aabb.min.x &&
                        v2.x < -v2.z + aabb.max.z + aabb.max.x)
                    {
                        return true;
                    }
                    if (v3.z < aabb.max.z &&
                        v3.y > v3.z - aabb.max.z + aabb.min.y &&
                        v3.y < -v3.z + aabb.max.z + aabb.max.y &&
                        v3.x > v3.z - aabb.max.z + aabb.min.x &&
                        v3.x < -v3.z + aabb.max.z + aabb.max.x)
                    {
                        return true;
                    }
                    break;
                // Mirror of case 1: above min.x, widening as x grows. With bounds -1..1, (3,0,0)
                // passes, while (-2,0,0) fails the first comparison.
                case 0:
                    if (v1.x > aabb.min.x &&
                        v1.y < v1.x - aabb.min.x + aabb.max.y &&
                        v1.y > -v1.x + aabb.min.x + aabb.min.y &&
                        v1.z < v1.x - aabb.min.x + aabb.max.z &&
                        v1.z > -v1.x + aabb.min.x + aabb.min.z)
                    {
                        return true;
                    }
                    if (v2.x > aabb.min.x &&
                        v2.y < v2.x - aabb.min.x + aabb.max.y &&
                        v2.y > -v2.x + aabb.min.x + aabb.min.y &&
                        v2.z < v2.x - aabb.min.x + aabb.max.z &&
                        v2.z > -v2.x + aabb.min.x + aabb.min.z)
                    {
                        return true;
                    }
                    if (v3.x > aabb.min.x &&
                        v3.y < v3.x - aabb.min.x + aabb.max.y &&
                        v3.y > -v3.x + aabb.min.x + aabb.min.y &&
                        v3.z < v3.x - aabb.min.x + aabb.max.z &&
                        v3.z > -v3.x + aabb.min.x + aabb.min.z)
                    {
                        return true;
                    }
                    break;
                // Mirror of case 3: above min.y, with x and z limits widening as y grows.
                case 2:
                    if (v1.y > aabb.min.y &&
                        v1.x < v1.y - aabb.min.y + aabb.max.x &&
                        v1.x > -v1.y + aabb.min.y + aabb.min.x &&
                        v1.z < v1.y - aabb.min.y + aabb.max.z &&
                        v1.z > -v1.y + aabb.min.y + aabb.min.z)
                    {
                        return true;
                    }
                    if (v2.y > aabb.min.y &&
                        v2.x < v2.y - aabb.min.y + aabb.max.x &&
                        v2.x > -v2.y + aabb.min.y + aabb.min.x &&
                        v2.z < v2.y - aabb.min.y + aabb.max.z &&
                        v2.z > -v2.y + aabb.min.y + aabb.min.z)
                    {
                        return true;
                    }
                    if (v3.y > aabb.min.y &&
                        v3.x < v3.y - aabb.min.y + aabb.max.x &&
                        v3.x > -v3.y + aabb.min.y + aabb.min.x &&
                        v3.z < v3.y - aabb.min.y + aabb.max.z &&
                        v3.z > -v3.y + aabb.min.y + aabb.min.z)
                    {
                        return true;
                    }
                    break;
                // Mirror of case 5: above min.z, with y and x limits widening as z grows.
                case 4:
                    if (v1.z > aabb.min.z &&
                        v1.y < v1.z - aabb.min.z + aabb.max.y &&
                        v1.y > -v1.z + aabb.min.z + aabb.min.y &&
                        v1.x < v1.z - aabb.min.z + aabb.max.x &&
                        v1.x > -v1.z + aabb.min.z + aabb.min.x)
                    {
                        return true;
                    }
                    if (v2.z > aabb.min.z &&
                        v2.y < v2.z - aabb.min.z + aabb.max.y &&
                        v2.y > -v2.z + aabb.min.z + aabb.min.y &&
                        v2.x < v2.z - aabb.min.z + aabb.max.x &&
                        v2.x > -v2.z + aabb.min.z + aabb.min.x)
                    {
                        return true;
                    }
                    if (v3.z > aabb.min.z &&
                        v3.y < v3.z - aabb.min.z + aabb.max.y &&
                        v3.y > -v3.z + aabb.min.z + aabb.min.y &&
                        v3.x < v3.z - aabb.min.z + aabb.max.x &&
                        v3.x > -v3.z + aabb.min.z + aabb.min.x)
                    {
                        return true;
                    }
                    break;
                default:
                    break;
            }
            return false;
        }

        /// <summary>
        /// Subclasses override this to return the box around their baking points. The default
        /// passes (1,1,1) first and (-1,-1,-1) second; when IsInverted reports that box as
        /// inverted, every triangle is kept unsorted.
        /// </summary>
        protected virtual AxisAlignedBoundingBox GetBakingPointsBounds()
        {
            return new AxisAlignedBoundingBox(new Float3(1.0f, 1.0f, 1.0f), new Float3(-1.0f, -1.0f, -1.0f));
        }
    }
}
