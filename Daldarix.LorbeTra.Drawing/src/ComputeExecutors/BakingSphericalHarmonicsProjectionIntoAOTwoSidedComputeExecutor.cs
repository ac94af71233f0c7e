/*
 * Bakes a two-sided greyscale ambient-occlusion value for each baking point into SHMap0 of
 * TargetMaps, one texel at a time. Setup acquires three compute shaders, a 32×32 single-channel
 * cube target and three float4 columns of 64, 8 and 1 rows. For every baking point, DoExecute does
 * four steps in order. It renders mesh visibility into the cube and rebuilds the mips, projects a
 * reduced mip against the surface normal into the 64-row column, folds that column 64→8→1, and
 * writes the single result to the point's texel. All points share the same cube and columns.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.Drawing.Manage;
using Daldarix.LorbeTra.Drawing.Pass;
using Daldarix.LorbeTra.Drawing.Shader.Interfaces;
using Daldarix.LorbeTra.Drawing.Shader.Manage;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;
using System.Collections.Generic;

namespace Daldarix.LorbeTra.Drawing.ComputeExecutors
{
    /// <summary>
    /// SourceData, TargetMaps, ResultResolution and Transform are dereferenced in DoExecute, so
    /// they must be set first, and Setup must have run to fill the shaders and targets used there.
    /// </summary>
    public class BakingSphericalHarmonicsProjectionIntoAOTwoSidedComputeExecutor : BakingProjectionCommonComputeExecutor, IComputeExecutor
    {
        private GeneratedComputeShader projectionCompute;
        private GeneratedComputeShader summationCompute;
        private GeneratedComputeShader shWriteCompute;
        
        private IToolKit toolkit;
        private ITextureAssetStorage textureAssetStorage;

        private RenderTarget visibilityTarget;

        /// <summary>
        /// Reduction chain addressed only by index: 0 (64 rows) receives the projection, 1 (8 rows)
        /// and 2 (1 row) receive the two summation passes.
        /// </summary>
        private List<RenderTarget> temporaryTargets = new List<RenderTarget>();

        public BakingSphericalHarmonicsProjectionIntoAOTwoSidedComputeExecutor(IToolKit toolkit, ITextureAssetStorage textureAssetStorage)
        {
            this.toolkit = toolkit;
            this.textureAssetStorage = textureAssetStorage;
        }

        public GeometryBakingMaps TargetMaps { get; set; }

        public GeometryBakingSourceData SourceData { get; set; }

        public Int2 ResultResolution { get; set; }

        public Matrix34 Transform { get; set; }

        public override void Setup(IDeviceContext deviceContext, IShaderManager shaderManager, IDrawTargetManager drawTargetManager)
        {
            base.Setup(deviceContext, shaderManager, drawTargetManager);

            this.projectionCompute = shaderManager.AcquireLocalResourceComputeShader("aoprojectionprojectcubeface_greyscale_bidir_givennormal");
            this.summationCompute = shaderManager.AcquireLocalResourceComputeShader("aoprojectionsummation_greyscale_twosided");
            this.shWriteCompute = shaderManager.AcquireLocalResourceComputeShader("aoprojectionsummation_greyscale_aowrite_twosided");

            // DoExecute reads mip 2 of this cube, which at 32×32 is 8×8 per face.
            this.visibilityTarget = drawTargetManager.GetTemporaryRenderCubeTarget(new Int2(32, 32), SharpDX.DXGI.Format.R8_UNorm, true, true, deviceContext);

            // Row counts match the summation, which folds groups of 8 rows: 64 → 8 → 1.
            temporaryTargets.Add(drawTargetManager.GetTemporaryRenderTarget(new Int2(1, 64), SharpDX.DXGI.Format.R32G32B32A32_Float, 0, true, deviceContext));
            temporaryTargets.Add(drawTargetManager.GetTemporaryRenderTarget(new Int2(1, 8), SharpDX.DXGI.Format.R32G32B32A32_Float, 0, true, deviceContext));
            temporaryTargets.Add(drawTargetManager.GetTemporaryRenderTarget(new Int2(1, 1), SharpDX.DXGI.Format.R32G32B32A32_Float, 0, true, deviceContext));
        }

        public override void DoExecute(IDrawingPass pass, IDeviceContext deviceContext, IDeviceAdapterContext adapterContext)
        {
            InitializePass(pass);

            // The six cube faces are viewed as a texture array starting at mip 2, so the
            // projection shader sees only the 8×8 level per face.
            ShaderResourceViewDescription visibilityViewDescription = new ShaderResourceViewDescription();
            visibilityViewDescription.Format = SharpDX.DXGI.Format.R8_UNorm;
            visibilityViewDescription.Dimension = ShaderResourceViewDimension.Texture2DArray;
            visibilityViewDescription.Buffer.FirstElement = 0;
            visibilityViewDescription.Buffer.ElementCount = 1;
            visibilityViewDescription.Texture2DArray.ArraySize = 6;
            visibilityViewDescription.Texture2DArray.FirstArraySlice = 0;
            visibilityViewDescription.Texture2DArray.MipLevels = 1;
            visibilityViewDescription.Texture2DArray.MostDetailedMip = 2;
            visibilityViewDescription.BufferEx.Flags = ShaderResourceViewExtendedBufferFlags.None;

            ShaderResourceView visibilityView = new ShaderResourceView(deviceContext.Device, visibilityTarget.GetUnderlyingResource(), visibilityViewDescription);

            // Normals take the inverse transpose of Transform so they stay perpendicular to
            // surfaces under uneven scaling; the call below renormalizes because this matrix can
            // change vector length.
            Matrix34 toOccluderSpace = Matrix34.Transpose(Transform.Invert());

            // The cube and the columns are overwritten on every iteration, so each point's
            // projection, summation and write complete before the next point renders.
            foreach (GeometryBakingPoint bakePoint in this.SourceData.GetCurrentResolutionBakingPoints(this.ResultResolution))
            {
                this.ComputeVisibilityOfMeshesFromPoint(pass, visibilityTarget, Transform.Transform(bakePoint.Position));
                // Without rebuilding here, mip 2 would still hold the previous point's visibility.
                visibilityTarget.BuildCubeMipMaps(pass.FrameContext.DeviceContext);

                this.ExecuteProjection(pass, deviceContext, visibilityView, toOccluderSpace.Transform3x3(bakePoint.Normal).Normalize());
                this.ExecuteSummation(pass, deviceContext);

                this.ExecuteAOWrite(pass, deviceContext, bakePoint.Texel);

                pass.ImmediateContext.ComputeShader.Set(null);
            }
        }

        /// <summary>
        /// Binds the visibility view at slot 0, the cube solid-angle texture at slot 1 and column 0
        /// as UAV 0, uploads the normal, and runs one thread group. If the UAV, the visibility
        /// target or the solid-angle wrapper is null, it returns without dispatching and column 0
        /// is left unchanged.
        /// </summary>
        private void ExecuteProjection(IDrawingPass pass, IDeviceContext deviceContext, ShaderResourceView visibilityView, Float3 normal)
        {
            RenderTarget destinationTarget = this.temporaryTargets[0];
            var destUav = destinationTarget.GetUnorderedAccessView(deviceContext);
            destinationTarget.RenderTargetWrittenTo();

            var cubeSolidAngleWrapper = this.textureAssetStorage.AcquireDirectXTextureWrapper(toolkit.CubeSolidAngle8Tex);

            if (destUav == null || visibilityTarget == null || cubeSolidAngleWrapper == null)
            {
                return;
            }

            deviceContext.Device.ImmediateContext.ComputeShader.Set(this.projectionCompute.Shader);
            pass.ImmediateContext.ComputeShader.SetShaderResource(0, visibilityView);
            cubeSolidAngleWrapper.ActivateTextureForCompute(1, -1, deviceContext, new SamplerStateDescription());
            deviceContext.Device.ImmediateContext.ComputeShader.SetUnorderedAccessView(0, destUav);

            Dictionary<string, object> projectionConstants = new Dictionary<string, object>();
            projectionConstants.Add("SurfaceNormal", normal);
            this.projectionCompute.ConstantMap.UploadProvidedConstantsForShader(projectionConstants, Shader.Base.ShaderConstantMap.ShaderTypeEnum.Compute);

            deviceContext.Device.ImmediateContext.Dispatch(1, 1, 1);
        }

        /// <summary>
        /// The second pass reads the first pass's output, so the two calls cannot swap.
        /// </summary>
        private void ExecuteSummation(IDrawingPass pass, IDeviceContext deviceContext)
        {
            if (temporaryTargets[0] == null)
            {
                return;
            }

            deviceContext.Device.ImmediateContext.ComputeShader.Set(this.summationCompute.Shader);

            this.DoSummationFromTo(deviceContext, this.temporaryTargets[0], this.temporaryTargets[1], 8);
            this.DoSummationFromTo(deviceContext, this.temporaryTargets[1], this.temporaryTargets[2], 8);
        }

        private void DoSummationFromTo(IDeviceContext deviceContext, RenderTarget shColumnSource, RenderTarget shColumnDest, int sumCount)
        {
            var destUav = shColumnDest.GetUnorderedAccessView(deviceContext);
            shColumnDest.RenderTargetWrittenTo();

            Dictionary<string, object> constants = new Dictionary<string, object>();
            constants.Add("WriteOffsetX", 0);
            constants.Add("WriteOffsetY", 0);
            this.summationCompute.ConstantMap.UploadProvidedConstantsForShader(constants, Shader.Base.ShaderConstantMap.ShaderTypeEnum.Compute);

            deviceContext.ImmediateContext.ComputeShader.SetUnorderedAccessView(0, destUav);
            shColumnSource.ActivateTextureForCompute(0, -1, deviceContext, new SamplerStateDescription());

            // Rounds up so a partial group of rows still gets a group: 64 rows with sumCount 8
            // give (64 + 7) / 8 = 8, and 8 rows give (8 + 7) / 8 = 1.
            int dispatchCount = (shColumnSource.Resolution.y + (sumCount - 1)) / sumCount;
            deviceContext.Device.ImmediateContext.Dispatch(1, dispatchCount, 1);
        }

        private void ExecuteAOWrite(IDrawingPass pass, IDeviceContext deviceContext, Int2 texel)
        {
            if(this.temporaryTargets[2] == null)
            {
                return;
            }

            // Clearing state unbinds the UAV that the last summation left on temporaryTargets[2].
            // Direct3D 11 does not let a resource be bound as an input while it stays bound as an
            // output.
            deviceContext.Device.ImmediateContext.ClearState();

            deviceContext.Device.ImmediateContext.ComputeShader.Set(this.shWriteCompute.Shader);
            temporaryTargets[2].ActivateTextureForCompute(0, -1, deviceContext, new SamplerStateDescription());

            var destUav = this.TargetMaps.SHMap0.GetUnorderedAccessView(deviceContext);
            deviceContext.ImmediateContext.ComputeShader.SetUnorderedAccessView(0, destUav);

            Dictionary<string, object> constants = new Dictionary<string, object>();
            constants.Add("TargetTexel", texel);
            this.shWriteCompute.ConstantMap.UploadProvidedConstantsForShader(constants, Shader.Base.ShaderConstantMap.ShaderTypeEnum.Compute);

            deviceContext.Device.ImmediateContext.Dispatch(1, 1, 1);
            this.TargetMaps.SHMap0.RenderTargetWrittenTo();
        }


        /// <summary>
        /// Reports the visibility cube, SHMap0 and each temporary column when initialized but
        /// lacking a DirectX texture. It then checks the cube solid-angle texture through a new
        /// wrapper and adds that wrapper if it is not usable.
        /// </summary>
        public override void BuildLoadingLists(ICollection<ITextureUsage> texturesToBeRebuilt, ICollection<IMeshWrapper> meshesToBeRebuilt)
        {
            base.BuildLoadingLists(texturesToBeRebuilt, meshesToBeRebuilt);

            if (this.visibilityTarget != null && this.visibilityTarget.IsInitialized() && !this.visibilityTarget.HasDirectXTexture())
            {
                texturesToBeRebuilt.Add(this.visibilityTarget);
            }

            var mapTarget = this.TargetMaps.SHMap0;
            if (mapTarget != null && mapTarget.IsInitialized() && !mapTarget.HasDirectXTexture())
            {
                texturesToBeRebuilt.Add(mapTarget);
            }

            foreach (var tempTarget in this.temporaryTargets)
            {
                if (tempTarget != null && tempTarget.IsInitialized() && !tempTarget.HasDirectXTexture())
                {
                    texturesToBeRebuilt.Add(tempTarget);
                }
            }

            var solidAngleTex = this.toolkit.CubeSolidAngle8Tex;
            var solidAngleUsage = new AssetTextureWrapperUsage(this.textureAssetStorage);
            solidAngleUsage.Initialize(solidAngleTex, new TextureOperations(), new TextureSettings());
            if(solidAngleUsage != null && !solidAngleUsage.IsUsableTexture())
            {
                texturesToBeRebuilt.Add(solidAngleUsage);
            }
        }
    }
}
