/*
 * Bakes two-sided ambient occlusion for each vertex of a mesh on the GPU. For each vertex, the
 * base class renders visibility into a small cube map from the transformed vertex position. A
 * projection shader then reads a reduced mip of that cube, a solid-angle cube texture and the
 * vertex normal, and writes a 64-row column. Two summation passes reduce that column to 8 rows and
 * then to one texel in a 1024-wide staging row. When 1024 vertices are gathered, and once more at
 * the end, the row is read back and the first two channels of each texel are appended to the mesh.
 * Setup must run before DoExecute, which needs TargetMesh and Transform set.
 */
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.Drawing.Manage;
using Daldarix.LorbeTra.Drawing.Shader.Base;
using Daldarix.LorbeTra.Drawing.Shader.Interfaces;
using Daldarix.LorbeTra.Drawing.Shader.Manage;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Format = SharpDX.DXGI.Format;
using System;
using System.Collections.Generic;
using System.IO;
namespace Daldarix.LorbeTra.Drawing.ComputeExecutors
{
    public class BakingSphericalHarmonicsProjectionIntoVerticesAOComputeExecutor : BakingProjectionCommonComputeExecutor, IComputeExecutor, IDisposable
    {
        /// <summary>
        /// Turns the visibility cube and the vertex normal into the 64-row column in
        /// temporaryTargets[0].
        /// </summary>
        private GeneratedComputeShader projectionCompute;

        /// <summary>
        /// Shared by both reduction steps in DoSummationFromTo, with the destination offset passed
        /// as constants.
        /// </summary>
        private GeneratedComputeShader summationCompute;

        private GeneratedComputeShader shWriteCompute;

        private readonly IToolKit toolkit;

        private readonly ITextureAssetStorage textureAssetStorage;

        private readonly SurfaceToBitmap surfaceToBitmap;

        /// <summary>
        /// A 32x32 single-channel cube map with mips, rendered once per vertex; the projection
        /// reads only its mip 2.
        /// </summary>
        private RenderTarget visibilityTarget;

        /// <summary>
        /// Recreated on each DoExecute, and the previous view is disposed before the new one
        /// replaces it.
        /// </summary>
        private ShaderResourceView visibilityTargetShaderView;

        /// <summary>
        /// Index 0 is the 1x64 projection output, index 1 the 1x8 partial sum, and index 2 the
        /// 1024x1 row with one texel per vertex of the current batch. Code uses these by index, so
        /// the Add order in Setup matters.
        /// </summary>
        private List<RenderTarget> temporaryTargets = new List<RenderTarget>();

        /// <summary>
        /// Reused for every readback; it is rewound but not truncated, and only the texels of the
        /// current batch are read from it.
        /// </summary>
        private MemoryStream readbackStream = new MemoryStream();

        private bool _disposedValue;

        /// <summary>
        /// Hides the base member of the same name, so a value assigned through a base-typed
        /// reference is not seen here; DoExecute, ExecuteSHWrite and GetBakingPointsBounds read
        /// this one.
        /// </summary>
        public new IMesh TargetMesh { get; set; }

        /// <summary>
        /// Also hides the base member; it maps mesh-space positions into render space, and its
        /// inverse transpose is used for the normals.
        /// </summary>
        public new Matrix34 Transform { get; set; }

        public BakingSphericalHarmonicsProjectionIntoVerticesAOComputeExecutor(IToolKit toolkit, ITextureAssetStorage textureAssetStorage, SurfaceToBitmap surfaceToBitmap)
        {
            this.toolkit = toolkit;
            this.surfaceToBitmap = surfaceToBitmap;
            this.textureAssetStorage = textureAssetStorage;
        }

        public override void Setup(IDeviceContext deviceContext, IShaderManager shaderManager, IDrawTargetManager drawTargetManager)
        {
            base.Setup(deviceContext, shaderManager, drawTargetManager);
            projectionCompute = shaderManager.AcquireLocalResourceComputeShader("aoprojectionprojectcubeface_greyscale_bidir_givennormal");
            summationCompute = shaderManager.AcquireLocalResourceComputeShader("aoprojectionsummation_greyscale_twosided");
            shWriteCompute = shaderManager.AcquireLocalResourceComputeShader("aoprojectionsummation_greyscale_aowrite_twosided");
            // Created with unordered access and mips because DoExecute rebuilds the mip chain
            // after each visibility render and then samples a lower mip.
            visibilityTarget = drawTargetManager.GetTemporaryRenderCubeTarget(new Int2(32, 32), Format.R8_UNorm, allowUnorderedAccess: true, isMipmapped: true, deviceContext);
            // The sizes form a reduction chain in which 64 rows become 8 and then 1 texel, and the
            // 1024-wide row sets the batch size in DoExecute.
            temporaryTargets.Add(drawTargetManager.GetTemporaryRenderTarget(new Int2(1, 64), Format.R32G32B32A32_Float, 0, allowUnorderedAccess: true, deviceContext));
            temporaryTargets.Add(drawTargetManager.GetTemporaryRenderTarget(new Int2(1, 8), Format.R32G32B32A32_Float, 0, allowUnorderedAccess: true, deviceContext));
            temporaryTargets.Add(drawTargetManager.GetTemporaryRenderTarget(new Int2(1024, 1), Format.R32G32B32A32_Float, 0, allowUnorderedAccess: true, deviceContext));
        }

        public override void DoExecute(IDrawingPass pass, IDeviceContext deviceContext, IDeviceAdapterContext adapterContext)
        {
            InitializePass(pass);
            // Views the six cube faces as a texture array limited to mip 2, which is 8x8 per face
            // for the 32x32 cube.
            ShaderResourceViewDescription visibilityDesc = default(ShaderResourceViewDescription);
            visibilityDesc.Format = Format.R8_UNorm;
            visibilityDesc.Dimension = SharpDX.Direct3D.ShaderResourceViewDimension.Texture2DArray;
            visibilityDesc.Buffer.FirstElement = 0;
            visibilityDesc.Buffer.ElementCount = 1;
            visibilityDesc.Texture2DArray.ArraySize = 6;
            visibilityDesc.Texture2DArray.FirstArraySlice = 0;
            visibilityDesc.Texture2DArray.MipLevels = 1;
            visibilityDesc.Texture2DArray.MostDetailedMip = 2;
            visibilityDesc.BufferEx.Flags = ShaderResourceViewExtendedBufferFlags.None;
            visibilityTargetShaderView?.Dispose();
            visibilityTargetShaderView = new ShaderResourceView(deviceContext.Device, visibilityTarget.GetUnderlyingResource(), visibilityDesc);
            // Existing data is cleared and a list sized to the vertex count is created, so the
            // coefficients from ExecuteSHWrite are appended in vertex order.
            TargetMesh.ClearPRTData();
            TargetMesh.CreateTwoSidedAOCoeffList(TargetMesh.Vertices.Count);
            // Normals use the inverse transpose so they stay perpendicular to surfaces under
            // non-uniform scaling.
            Matrix34 normalMatrix = Matrix34.Transpose(Transform.Invert());
            // Counts the vertices in the current batch and is also the column in
            // temporaryTargets[2] where the next vertex's sum is written.
            int numVerticesProcessed = 0;
            for (int vertexIndex = 0; vertexIndex < TargetMesh.Vertices.Count; vertexIndex++)
            {
                ComputeVisibilityOfMeshesFromPoint(pass, visibilityTarget, Transform.Transform(TargetMesh.Vertices[vertexIndex]));
                // Mips are rebuilt after every render because the projection reads mip 2, not the
                // rendered level.
                visibilityTarget.BuildCubeMipMaps(pass.FrameContext.DeviceContext);
                ExecuteProjection(pass, deviceContext, visibilityTargetShaderView, normalMatrix.Transform3x3(TargetMesh.Normals[vertexIndex]).Normalize());
                ExecuteSummation(pass, deviceContext, new Int2(numVerticesProcessed, 0));
                numVerticesProcessed++;
                // The staging row has 1024 columns, so it is read back when full. With 2500
                // vertices, flushes happen after vertices 1024 and 2048, and the final flush reads
                // the remaining 452.
                if (numVerticesProcessed == 1024)
                {
                    ExecuteSHWrite(pass, deviceContext, numVerticesProcessed);
                    numVerticesProcessed = 0;
                }
                // Unbinds the compute shader before the next vertex's visibility render.
                pass.ImmediateContext.ComputeShader.Set(null);
            }
            // Flushes a partial last batch; when the vertex count is zero or an exact multiple of
            // 1024, nothing is left to read.
            if (numVerticesProcessed > 0)
            {
                ExecuteSHWrite(pass, deviceContext, numVerticesProcessed);
            }
        }

        private void ExecuteProjection(IDrawingPass pass, IDeviceContext deviceContext, ShaderResourceView visibilityView, Float3 normal)
        {
            RenderTarget projectRenderTarget = temporaryTargets[0];
            UnorderedAccessView normalizedBakingTarget = projectRenderTarget.GetUnorderedAccessView(deviceContext);
            projectRenderTarget.RenderTargetWrittenTo();
            DirectXTextureWrapper solidAngleTexture = textureAssetStorage.AcquireDirectXTextureWrapper(toolkit.CubeSolidAngle8Tex);
            // Returns without dispatching when the output view, the visibility target or the
            // solid-angle texture is unavailable.
            if (normalizedBakingTarget == null || visibilityTarget == null || solidAngleTexture == null)
            {
                return;
            }
            deviceContext.Device.ImmediateContext.ComputeShader.Set(projectionCompute.Shader);
            // The mip-2 visibility array is bound at slot 0 and the solid-angle texture at slot 1;
            // the single output is UAV 0.
            pass.ImmediateContext.ComputeShader.SetShaderResource(0, visibilityView);
            solidAngleTexture.ActivateTextureForCompute(1, -1, deviceContext, new SamplerStateDescription());
            deviceContext.Device.ImmediateContext.ComputeShader.SetUnorderedAccessView(0, normalizedBakingTarget);
            Dictionary<string, object> constantOverrideSubstitutes = new Dictionary<string, object>();
            // The world-space normal is supplied per vertex as the SurfaceNormal constant.
            constantOverrideSubstitutes.Add("SurfaceNormal", normal);
            projectionCompute.ConstantMap.UploadProvidedConstantsForShader(constantOverrideSubstitutes, ShaderConstantMap.ShaderTypeEnum.Compute);
            // A single thread group produces the whole 64-row column.
            deviceContext.Device.ImmediateContext.Dispatch(1, 1, 1);
        }

        private void ExecuteSummation(IDrawingPass pass, IDeviceContext deviceContext, Int2 writeOffset)
        {
            if (temporaryTargets[0] == null)
            {
                return;
            }
            deviceContext.Device.ImmediateContext.ComputeShader.Set(summationCompute.Shader);
            // The first step reduces the 64 rows to 8 at offset (0,0); the second reduces those 8
            // rows into one texel at column writeOffset.X of the 1024-wide row.
            DoSummationFromTo(deviceContext, temporaryTargets[0], temporaryTargets[1], 8, new Int2(0, 0));
            DoSummationFromTo(deviceContext, temporaryTargets[1], temporaryTargets[2], 8, writeOffset);
        }

        private void DoSummationFromTo(IDeviceContext deviceContext, RenderTarget shColumnSource, RenderTarget shColumnDest, int sumCount, Int2 writeOffset)
        {
            UnorderedAccessView summedShBuffersView = shColumnDest.GetUnorderedAccessView(deviceContext);
            shColumnDest.RenderTargetWrittenTo();
            deviceContext.ImmediateContext.ComputeShader.SetUnorderedAccessView(0, summedShBuffersView);
            shColumnSource.ActivateTextureForCompute(0, -1, deviceContext, new SamplerStateDescription());
            Dictionary<string, object> constantOverrideSubstitutes = new Dictionary<string, object>();
            constantOverrideSubstitutes.Add("WriteOffsetX", writeOffset.X);
            constantOverrideSubstitutes.Add("WriteOffsetY", writeOffset.Y);
            summationCompute.ConstantMap.UploadProvidedConstantsForShader(constantOverrideSubstitutes, ShaderConstantMap.ShaderTypeEnum.Compute);
            // Rounds the group count up. For 64 rows and sumCount 8, (64+7)/8 gives 8 groups; for
            // 8 rows, (8+7)/8 gives 1 group.
            deviceContext.Device.ImmediateContext.Dispatch(1, (shColumnSource.Resolution.y + (sumCount - 1)) / sumCount, 1);
        }

        private void ExecuteSHWrite(IDrawingPass pass, IDeviceContext deviceContext, int verticesToRead)
        {
            if (temporaryTargets[2] == null)
            {
                return;
            }
            // Rewinds before writing so each batch overwrites the start of the stream, then
            // rewinds again to read from texel 0.
            readbackStream.Seek(0L, SeekOrigin.Begin);
            surfaceToBitmap.ConvertGPUSurfaceToHDRMemoryStream(temporaryTargets[2].GetUnderlyingResource(), readbackStream);
            readbackStream.Seek(0L, SeekOrigin.Begin);
            BinaryReader binaryReader = new BinaryReader(readbackStream);
            // Reads columns 0 to verticesToRead-1, the ones written in this batch; any later
            // columns may still hold an earlier batch and are ignored.
            for (int vertexIndex = 0; vertexIndex < verticesToRead; vertexIndex++)
            {
                // Each texel is read as four floats, matching the four-channel float format, and
                // only the first two are kept as the two-sided AO pair.
                float occlusionValue = binaryReader.ReadSingle();
                float secondOcclusionValue = binaryReader.ReadSingle();
                float unused3 = binaryReader.ReadSingle();
                float unused4 = binaryReader.ReadSingle();
                TargetMesh.AddTwoSidedAOCoeffs(new float[2]
                {
                    occlusionValue,
                    secondOcclusionValue
                });
            }
        }

        public override void BuildLoadingLists(ICollection<ITextureUsage> texturesToBeRebuilt, ICollection<IMeshWrapper> meshesToBeRebuilt)
        {
            base.BuildLoadingLists(texturesToBeRebuilt, meshesToBeRebuilt);
            // Render targets that are initialized but have no DirectX texture are queued for
            // rebuild.
            if (visibilityTarget != null && visibilityTarget.IsInitialized() && !visibilityTarget.HasDirectXTexture())
            {
                texturesToBeRebuilt.Add(visibilityTarget);
            }
            foreach (RenderTarget t in temporaryTargets)
            {
                if (t != null && t.IsInitialized() && !t.HasDirectXTexture())
                {
                    texturesToBeRebuilt.Add(t);
                }
            }
            // The solid-angle texture gets a fresh usage wrapper on each call so its readiness can
            // be checked and queued when it is not usable.
            ITextureWrapper texture = toolkit.CubeSolidAngle8Tex;
            AssetTextureWrapperUsage cubeAngleTexture = new AssetTextureWrapperUsage(textureAssetStorage);
            cubeAngleTexture.Initialize(texture, new TextureOperations(), new TextureSettings());
            if (cubeAngleTexture != null && !cubeAngleTexture.IsUsableTexture())
            {
                texturesToBeRebuilt.Add(cubeAngleTexture);
            }
        }

        protected override AxisAlignedBoundingBox GetBakingPointsBounds()
        {
            // Transforms the mesh's local bounding box by Transform and returns the axis-aligned
            // box that encloses the result.
            return new OrientedBox(TargetMesh.BoundingBox, Transform).GetBoundingBox();
        }

        protected virtual void Dispose(bool disposing)
        {
            // Releases readbackStream, visibilityTarget and its view only on the first call made
            // with disposing true.
            if (!_disposedValue && disposing)
            {
                readbackStream?.Dispose();
                visibilityTarget?.Dispose();
                visibilityTargetShaderView?.Dispose();
            }
            _disposedValue = true;
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
