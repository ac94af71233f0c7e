/*
 * Bakes per-vertex two-sided spherical harmonics visibility coefficients into a mesh on the GPU.
 * Setup acquires three compute shaders, a 32x32 single-channel visibility cube and three float4
 * scratch targets, so it must run before DoExecute. DoExecute then handles each vertex in turn. It
 * renders visibility from the transformed vertex position into the cube and projects the cube
 * against the vertex normal. Two summation passes then reduce the result into one row of a
 * 1024-row batch target. Every 1024 vertices, and once more for any remainder, that target is read
 * back and each row is appended to the mesh's coefficient list in vertex order.
 */
namespace Daldarix.LorbeTra.Drawing.ComputeExecutors
{
    using Daldarix.Common.Base;
    using Daldarix.Common.Base.GeometryMath;
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.Interfaces.Asset;
    using Daldarix.Common.Interfaces.Draw;
    using Daldarix.LorbeTra.Drawing.Base;
    using Daldarix.LorbeTra.Drawing.Interfaces;
    using Daldarix.LorbeTra.Drawing.Low;
    using Daldarix.LorbeTra.Drawing.Manage;
    using Daldarix.LorbeTra.Drawing.Shader.Base;
    using Daldarix.LorbeTra.Drawing.Shader.Interfaces;
    using Daldarix.LorbeTra.Drawing.Shader.Manage;
    using SharpDX.Direct3D;
    using SharpDX.Direct3D11;
    using SharpDX.DXGI;
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// Computes and element op
    /// </summary>
    public class BakingSphericalHarmonicsProjectionIntoVerticesSHComputeExecutor : BakingProjectionCommonComputeExecutor, IComputeExecutor, System.IDisposable
    {
        /// <summary>
        /// Compute shaders acquired by name in Setup; they stay null until Setup runs.
        /// </summary>
        private GeneratedComputeShader projectionCompute;
        private GeneratedComputeShader summationCompute;
        private GeneratedComputeShader shWriteCompute;

        private readonly IToolKit toolkit;

        private readonly ITextureAssetStorage textureAssetStorage;

        private readonly SurfaceToBitmap surfaceToBitmap;

        /// <summary>
        /// Cube target that each vertex's visibility is rendered into; DoExecute reads it through
        /// visibilityTargetShaderView at mip 2.
        /// </summary>
        private RenderTarget visibilityTarget;

        /// <summary>
        /// Filled in Setup and addressed by index, so the add order matters: [0] is the 5x64
        /// projection output, [1] the 5x8 first reduction, [2] the 5x1024 batch holding one reduced
        /// row per vertex.
        /// </summary>
        private List<RenderTarget> temporaryTargets = new List<RenderTarget>();

        /// <summary>
        /// Reused for every readback; ExecuteSHWrite rewinds it rather than allocating a new
        /// stream.
        /// </summary>
        private MemoryStream readbackStream = new MemoryStream();

        /// <summary>
        /// Rebuilt on each DoExecute call after the previous view is disposed, and disposed with
        /// the executor.
        /// </summary>
        private ShaderResourceView visibilityTargetShaderView;

        /// <summary>
        /// Initializes a new instance of the <see cref="BakingSphericalHarmonicsProjectionIntoVerticesSHComputeExecutor"/> class.        
        /// </summary>
        public BakingSphericalHarmonicsProjectionIntoVerticesSHComputeExecutor(
            IToolKit toolkit,
            ITextureAssetStorage textureAssetStorage,
            SurfaceToBitmap surfaceToBitmap)
        {
            this.toolkit = toolkit;
            this.surfaceToBitmap = surfaceToBitmap;
            this.textureAssetStorage = textureAssetStorage;
        }

        /// <summary>
        /// The mesh whose vertices receive the baked coefficients.
        /// </summary>
        public IMesh TargetMesh { get; set; }

        /// <summary>
        /// The transform to get to the TargetMesh local space
        /// </summary>
        public Matrix34 Transform { get; set; }

        /// <inheritdoc/>
        public override void Setup(
            Common.Interfaces.Framework.IDeviceContext deviceContext,
            IShaderManager shaderManager,
            IDrawTargetManager drawTargetManager)
        {
            base.Setup(deviceContext, shaderManager, drawTargetManager);

            this.projectionCompute = shaderManager.AcquireLocalResourceComputeShader("shprojectionprojectcubeface_greyscale_bidir_givennormal");
            this.summationCompute = shaderManager.AcquireLocalResourceComputeShader("shprojectionsummation_greyscale_twosided_offsetwrite");
            this.shWriteCompute = shaderManager.AcquireLocalResourceComputeShader("shprojectionsummation_greyscale_shwrite_twosided");

            // A 32x32 R8_UNorm cube; once mipmaps are built, mip 2 is 32 >> 2 = 8 texels per face
            // side, the level the projection view reads.
            this.visibilityTarget = drawTargetManager.GetTemporaryRenderCubeTarget(
                new Int2(32, 32),
                SharpDX.DXGI.Format.R8_UNorm,
                true,
                true,
                deviceContext);

            // All three scratch targets are 5 texels wide, so the reductions only shrink height:
            // 64 rows become 8, then 1 row placed at the vertex's batch slot.
            this.temporaryTargets.Add(drawTargetManager.GetTemporaryRenderTarget(
                new Int2(5, 64),
                SharpDX.DXGI.Format.R32G32B32A32_Float,
                0,
                true,
                deviceContext));

            this.temporaryTargets.Add(drawTargetManager.GetTemporaryRenderTarget(
                new Int2(5, 8),
                SharpDX.DXGI.Format.R32G32B32A32_Float,
                0,
                true,
                deviceContext));

            // The 1024 rows match the batch size in DoExecute, which flushes before the row index
            // could reach 1024.
            this.temporaryTargets.Add(drawTargetManager.GetTemporaryRenderTarget(
                new Int2(5, 1024),
                SharpDX.DXGI.Format.R32G32B32A32_Float,
                0,
                true,
                deviceContext));
        }

        /// <summary>
        /// Bakes the two-sided spherical harmonics visibility coefficients into every vertex of the target mesh.
        /// </summary>
        /// <param name="pass">  The render pass passed along within a pipeline. </param>
        /// <param name="deviceContext">    Information describing the adapter context. </param>
        /// <param name="adapterContext">   Context for the adapter graphics. </param>
        public override void DoExecute(
            IDrawingPass pass,
            Common.Interfaces.Framework.IDeviceContext deviceContext,
            IDeviceAdapterContext adapterContext)
        {
            this.InitializePass(pass);

                // The cube is exposed as a six-slice 2D array, one slice per face, for the compute
                // shaders.
                ShaderResourceViewDescription visibilityCubeDescription;

                visibilityCubeDescription = new ShaderResourceViewDescription();
                visibilityCubeDescription.Format = SharpDX.DXGI.Format.R8_UNorm;
                visibilityCubeDescription.Dimension = ShaderResourceViewDimension.Texture2DArray;

                visibilityCubeDescription.Buffer.FirstElement = 0;
                visibilityCubeDescription.Buffer.ElementCount = 1;

                visibilityCubeDescription.Texture2DArray.ArraySize = 6;
                visibilityCubeDescription.Texture2DArray.FirstArraySlice = 0;
                visibilityCubeDescription.Texture2DArray.MipLevels = 1;
                // MostDetailedMip 2 with a single level limits the view to the 8x8 mip.
                visibilityCubeDescription.Texture2DArray.MostDetailedMip = 2;
                visibilityCubeDescription.BufferEx.Flags = ShaderResourceViewExtendedBufferFlags.None;

                // Disposing before replacing keeps repeated DoExecute calls from leaking the
                // previous view.
                this.visibilityTargetShaderView?.Dispose();
                this.visibilityTargetShaderView = new ShaderResourceView(
                deviceContext.Device, this.visibilityTarget.GetUnderlyingResource(), visibilityCubeDescription);

            // Clearing and recreating the list sized to the vertex count means ExecuteSHWrite's
            // appends start again from the first vertex.
            this.TargetMesh.ClearPRTData();
            this.TargetMesh.CreateTwoSidedPRTCoeffList(this.TargetMesh.Vertices.Count);

            // Normals use the inverse transpose of Transform, which keeps them perpendicular to
            // the surface under non-uniform scale, while positions use Transform itself.
            Matrix34 invTran = Matrix34.Transpose(Transform.Invert());
            // Row of the current vertex in temporaryTargets[2], and also the count of rows waiting
            // for readback.
            int processCount = 0;

            for (int i = 0; i < this.TargetMesh.Vertices.Count; i++)
            {
                this.ComputeVisibilityOfMeshesFromPoint(pass, this.visibilityTarget, this.Transform.Transform(this.TargetMesh.Vertices[i]));
                // Mipmaps must be rebuilt after every visibility render because the projection
                // view reads mip 2, not the level just rendered.
                this.visibilityTarget.BuildCubeMipMaps(pass.FrameContext.DeviceContext);

                // Projection fills temporaryTargets[0] and summation reduces it into row
                // processCount at once, before the next vertex overwrites it.
                this.ExecuteProjection(pass, deviceContext, this.visibilityTargetShaderView, invTran.Transform3x3(this.TargetMesh.Normals[i]).Normalize());
                this.ExecuteSummation(pass, deviceContext, new Int2(0, processCount));

                processCount++;

                // When rows 0..1023 are full, the batch is read back and appended and the row
                // index restarts; for 2500 vertices this flushes at 1024 and 2048, leaving 452 for
                // after the loop.
                if (processCount == 1024)
                {
                    this.ExecuteSHWrite(pass, deviceContext, processCount);

                    processCount = 0;
                }

                // Unbinds the compute shader from the immediate context at the end of each vertex.
                pass.ImmediateContext.ComputeShader.Set(null);
            }

            // Flushes the partial last batch; when the vertex count is zero or a multiple of 1024
            // nothing is pending and no readback happens.
            if (processCount > 0)
            {
                this.ExecuteSHWrite(pass, deviceContext, processCount);
            }
        }

        private void ExecuteProjection(IDrawingPass pass, Common.Interfaces.Framework.IDeviceContext deviceContext, ShaderResourceView visibilityView, Float3 normal)
        {
            RenderTarget target = this.temporaryTargets[0];
            UnorderedAccessView unorderedView = target.GetUnorderedAccessView(deviceContext);
            target.RenderTargetWrittenTo();

            var solidAngleTexture = this.textureAssetStorage.AcquireDirectXTextureWrapper(this.toolkit.CubeSolidAngle8Tex);

            // If the output view, visibility cube or solid-angle texture is missing, the method
            // returns without dispatching and temporaryTargets[0] keeps its previous contents.
            if (unorderedView == null || this.visibilityTarget == null || solidAngleTexture == null)
            {
                return;
            }

            deviceContext.Device.ImmediateContext.ComputeShader.Set(this.projectionCompute.Shader);
            pass.ImmediateContext.ComputeShader.SetShaderResource(0, visibilityView);
            // Slot 0 holds the visibility array and slot 1 the solid-angle cube texture; the
            // transformed normal goes in as the SurfaceNormal constant.
            solidAngleTexture.ActivateTextureForCompute(1, -1, deviceContext, new SamplerStateDescription());
            deviceContext.Device.ImmediateContext.ComputeShader.SetUnorderedAccessView(0, unorderedView);
            this.projectionCompute.ConstantMap.UploadProvidedConstantsForShader(new Dictionary<string, object> { { "SurfaceNormal", normal } }, ShaderConstantMap.ShaderTypeEnum.Compute);
            // One thread group is dispatched for the whole projection.
            deviceContext.Device.ImmediateContext.Dispatch(1, 1, 1);
        }

        private void ExecuteSummation(IDrawingPass pass, Common.Interfaces.Framework.IDeviceContext deviceContext, Int2 writeOffset)
        {
            // Skips both reductions when the projection target was not created.
            if (this.temporaryTargets[0] == null)
            {
                return;
            }

            deviceContext.Device.ImmediateContext.ComputeShader.Set(this.summationCompute.Shader);

            //Execute projection is called before execute summation, so that's why this is zero
            this.DoSummationFromTo(deviceContext, this.temporaryTargets[0], this.temporaryTargets[1], 8, new Int2(0, 0));
            // The second pass reduces 8 rows to one and writes it at writeOffset, which is row
            // processCount of the batch target.
            this.DoSummationFromTo(deviceContext, this.temporaryTargets[1], this.temporaryTargets[2], 8, writeOffset);
        }

        /// <summary>
        /// Reduces shColumnSource in height by sumCount into shColumnDest, binding the destination
        /// as UAV 0, the source as texture slot 0, and the offset as the WriteOffsetX/Y constants;
        /// summationCompute must already be set.
        /// </summary>
        private void DoSummationFromTo(
            Common.Interfaces.Framework.IDeviceContext deviceContext,
            RenderTarget shColumnSource,
            RenderTarget shColumnDest,
            int sumCount,
            Int2 writeOffset)
        {
            UnorderedAccessView unorderedView = shColumnDest.GetUnorderedAccessView(deviceContext);
            shColumnDest.RenderTargetWrittenTo();
            deviceContext.ImmediateContext.ComputeShader.SetUnorderedAccessView(0, unorderedView);

            shColumnSource.ActivateTextureForCompute(
                0,
                -1,
                deviceContext,
                new SamplerStateDescription());

            this.summationCompute.ConstantMap.UploadProvidedConstantsForShader(
                new Dictionary<string, object> {
                    { "WriteOffsetX", writeOffset.X },
                    { "WriteOffsetY", writeOffset.Y }
                }, ShaderConstantMap.ShaderTypeEnum.Compute);

            // Thread groups in Y are the ceiling of source height over sumCount: 64 rows give (64
            // + 7) / 8 = 8 groups, and 8 rows give (8 + 7) / 8 = 1.
            deviceContext.Device.ImmediateContext.Dispatch(1, (shColumnSource.Resolution.y + (sumCount - 1)) / sumCount, 1);
        }

        /// <summary>
        /// Reads the batch target back to the CPU and appends its first vertexInd rows to
        /// TargetMesh as 18-float coefficient sets; vertexInd is a row count, not an index.
        /// </summary>
        private void ExecuteSHWrite(IDrawingPass pass, Common.Interfaces.Framework.IDeviceContext deviceContext, int vertexInd)
        {
            if (this.temporaryTargets[2] == null)
            {
                return;
            }

            this.readbackStream.Seek(0, SeekOrigin.Begin);
            // Rewinding before conversion makes each batch write from the start of the stream, and
            // rewinding after makes reading begin at the first row.
            this.surfaceToBitmap.ConvertGPUSurfaceToHDRMemoryStream(this.temporaryTargets[2].GetUnderlyingResource(), this.readbackStream);
            this.readbackStream.Seek(0, SeekOrigin.Begin);
            BinaryReader binReader = new BinaryReader(this.readbackStream);

            // The same array is refilled for each row and passed to AddTwoSidedPRTCoeffs each
            // time.
            float[] singleRowArr = new float[18];

            for (int i = 0; i < vertexInd; i++)
            {
                // Each row is five float4 texels, 5 x 4 x 4 = 80 bytes, so row i starts at byte 80
                // * i.
                binReader.BaseStream.Seek(80 * i, SeekOrigin.Begin);

                // The first two floats go to indices 0 and 9, the starts of the two nine-value
                // halves; floats 3 and 4 follow, then floats 5-12 fill indices 1-8 and floats
                // 13-20 fill 10-17, covering all 20 floats of the row.
                singleRowArr[0] = binReader.ReadSingle();
                singleRowArr[9] = binReader.ReadSingle();

                float neg = binReader.ReadSingle();
                float pos = binReader.ReadSingle();

                for (int j = 1; j < 9; j++)
                {
                    singleRowArr[j] = binReader.ReadSingle();
                }

                for (int j = 10; j < 18; j++)
                {
                    singleRowArr[j] = binReader.ReadSingle();
                }

                this.TargetMesh.AddTwoSidedPRTCoeffs(singleRowArr);
            }
        }

        /// <inheritdoc/>
        public override void BuildLoadingLists(
            System.Collections.Generic.ICollection<ITextureUsage> texturesToBeRebuilt,
            System.Collections.Generic.ICollection<IMeshWrapper> meshesToBeRebuilt)
        {
            base.BuildLoadingLists(texturesToBeRebuilt, meshesToBeRebuilt);

            // Targets that are initialized but have no DirectX texture yet are queued for
            // creation.
            if (this.visibilityTarget != null &&
                this.visibilityTarget.IsInitialized() &&
                !this.visibilityTarget.HasDirectXTexture())
            {
                texturesToBeRebuilt.Add(this.visibilityTarget);
            }

            foreach (var target in this.temporaryTargets)
            {
                if (target != null &&
                    target.IsInitialized() &&
                    !target.HasDirectXTexture())
                {
                    texturesToBeRebuilt.Add(target);
                }
            }

            // The solid-angle cube gets a fresh usage on every call and is queued only when it is
            // not yet usable.
            ITextureWrapper solidWrapper = this.toolkit.CubeSolidAngle8Tex;
            var solidParams = new AssetTextureWrapperUsage(this.textureAssetStorage);
            solidParams.Initialize(solidWrapper, new Common.Graphics.Direct3DWrapper.TextureOperations(), new Common.Graphics.Direct3DWrapper.TextureSettings());

            if (solidParams != null &&
                !solidParams.IsUsableTexture())
            {
                texturesToBeRebuilt.Add(solidParams);
            }
        }

        /// <inheritdoc/>
        protected override AxisAlignedBoundingBox GetBakingPointsBounds()
        {
            //Blindly create a baking box out of the passed box, regardless of scale rotation or any other BS
            OrientedBox oriented = new OrientedBox(this.TargetMesh.BoundingBox, this.Transform);
            // The mesh's local bounds, placed by Transform, are turned back into axis-aligned
            // bounds that enclose every corner of the oriented box.
            return oriented.GetBoundingBox();
        }

        #region IDisposable
        private bool _disposedValue;

        /// <inheritdoc/>
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated calls no-ops; managed resources are released only when
            // disposing is true.
            if (!this._disposedValue)
            {
                if (disposing)
                {
                    this.readbackStream?.Dispose();

                    this.visibilityTargetShaderView?.Dispose();
                    this.visibilityTarget?.Dispose();
                }

                this._disposedValue = true;
            }
        }

        /// <inherit/>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            this.Dispose(disposing: true);
            System.GC.SuppressFinalize(this);
        }

        #endregion
    }
}
