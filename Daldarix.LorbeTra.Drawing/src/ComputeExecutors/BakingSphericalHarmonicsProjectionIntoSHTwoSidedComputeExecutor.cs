/*
 * For each baking point chosen for the current resolution, renders mesh visibility into a cube
 * target around the transformed point position. It then projects that visibility into greyscale
 * coefficients using a solid-angle texture and the transformed surface normal, and reduces the
 * result on the GPU in two summation passes. The final coefficients are written into five SH maps
 * at the point's texel. Setup must run before DoExecute, because it acquires the three compute
 * shaders and allocates the visibility and temporary targets that DoExecute uses.
 * BuildLoadingLists reports which of these targets, and the solid-angle texture, still need a
 * DirectX texture.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Image;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.Drawing.Manage;
using Daldarix.LorbeTra.Drawing.Pass;
using Daldarix.LorbeTra.Drawing.Shader.Base;
using Daldarix.LorbeTra.Drawing.Shader.Interfaces;
using Daldarix.LorbeTra.Drawing.Shader.Manage;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;
using System.Collections.Generic;

namespace Daldarix.LorbeTra.Drawing.ComputeExecutors
{
   public class BakingSphericalHarmonicsProjectionIntoSHTwoSidedComputeExecutor : BakingProjectionCommonComputeExecutor, IComputeExecutor
   {
      /// <summary>
      /// Cube target of 32x32 per face in R8_UNorm, redrawn for every baking point and read back at
      /// a reduced mip.
      /// </summary>
      private RenderTarget visibilityTarget = null;
      /// <summary>
      /// Reduction chain whose order matters: index 0 receives the projection, index 1 the first
      /// summation and index 2 the final row read by the SH write.
      /// </summary>
      private List<RenderTarget> temporaryTargets = new List<RenderTarget>();
      private GeneratedComputeShader projectionCompute = null;
      private GeneratedComputeShader summationCompute = null;
      private GeneratedComputeShader shWriteCompute = null;
      IToolKit toolkit;
      ITextureAssetStorage textureAssetStorage;

      /// <summary>
      /// The toolkit and texture storage are kept to reach the solid-angle cube texture in
      /// ExecuteProjection and BuildLoadingLists.
      /// </summary>
      public BakingSphericalHarmonicsProjectionIntoSHTwoSidedComputeExecutor(IToolKit toolkit, ITextureAssetStorage textureAssetStorage)
      {
         this.toolkit            = toolkit;
         this.textureAssetStorage = textureAssetStorage;
      }

      /// <summary>
      /// Its SHMap0 to SHMap4 receive the results and are read without a null check, so it must be
      /// assigned before DoExecute or BuildLoadingLists runs.
      /// </summary>
      public GeometryBakingMaps TargetMaps { get; set; }

      public GeometryBakingSourceData SourceData { get; set; }

      public Int2 ResultResolution { get; set; }

      /// <summary>
      /// Applied in full to point positions, and only in its 3x3 part to normals.
      /// </summary>
      public Matrix34 Transform { get; set; }

      public override void Setup( IDeviceContext deviceContext, IShaderManager shaderManager, IDrawTargetManager drawTargetManager )
      {
         base.Setup(deviceContext, shaderManager, drawTargetManager);

         projectionCompute = shaderManager.AcquireLocalResourceComputeShader("shprojectionprojectcubeface_greyscale_bidir_givennormal");
         summationCompute = shaderManager.AcquireLocalResourceComputeShader("shprojectionsummation_greyscale_twosided");
         shWriteCompute = shaderManager.AcquireLocalResourceComputeShader("shprojectionsummation_greyscale_shwrite_twosided");

         visibilityTarget = drawTargetManager.GetTemporaryRenderCubeTarget(new Int2(32, 32), Format.R8_UNorm, true, true, deviceContext);

         // All three targets are 5 wide; height drops by a factor of 8 at each summation step, 64
         // to 8 to 1.
         temporaryTargets.Add(drawTargetManager.GetTemporaryRenderTarget(new Int2(5, 64), Format.R32G32B32A32_Float, 0, true, deviceContext));
         temporaryTargets.Add(drawTargetManager.GetTemporaryRenderTarget(new Int2(5, 8), Format.R32G32B32A32_Float, 0, true, deviceContext));
         temporaryTargets.Add(drawTargetManager.GetTemporaryRenderTarget(new Int2(5, 1), Format.R32G32B32A32_Float, 0, true, deviceContext));
      }

      public override void DoExecute(IDrawingPass pass, IDeviceContext deviceContext, IDeviceAdapterContext adapterContext)
      {
         InitializePass(pass);

         // Views the cube as a 6-slice array limited to mip 2, so the projection reads 8x8 texels
         // per face (32, then 16, then 8).
         ShaderResourceViewDescription descr = new ShaderResourceViewDescription();
         descr.Format = Format.R8_UNorm;
         descr.Dimension = SharpDX.Direct3D.ShaderResourceViewDimension.Texture2DArray;
         descr.Buffer.FirstElement = 0;
         descr.Buffer.ElementCount = 1;
         descr.Texture2DArray.ArraySize = 6;
         descr.Texture2DArray.FirstArraySlice = 0;
         descr.Texture2DArray.MipLevels = 1;
         descr.Texture2DArray.MostDetailedMip = 2;
         descr.BufferEx.Flags = 0;

         // Created once and reused for every point, since it wraps the same resource that each
         // point redraws.
         ShaderResourceView visibilityView = new ShaderResourceView(deviceContext.Device, visibilityTarget.GetUnderlyingResource(), descr);
         foreach (var point in SourceData.GetCurrentResolutionBakingPoints(ResultResolution))
         {
            // Each point runs visibility, mip build, projection, summation and write in this
            // order, as each step reads the previous step's output.
            ComputeVisibilityOfMeshesFromPoint(pass, visibilityTarget, Transform.Transform(point.Position));
            // Mips must be rebuilt after each redraw, because the projection view reads mip 2 and
            // would otherwise see the previous point.
            visibilityTarget.BuildCubeMipMaps(pass.FrameContext.DeviceContext);
            // The normal is renormalized because the 3x3 part may scale it.
            ExecuteProjection(pass, deviceContext, visibilityView, Transform.Transform3x3(point.Normal).Normalize());
            ExecuteSummation(pass, deviceContext);
            ExecuteSHWrite(pass, deviceContext, point.Texel);
            // Unbinds the compute shader so nothing stays bound between points.
            pass.ImmediateContext.ComputeShader.Set(null);
         }
         
      }

      /// <summary>
      /// Fills temporaryTargets[0] with one dispatch of a single group; if the target view, the
      /// visibility target or the solid-angle texture is unavailable, it returns without
      /// dispatching.
      /// </summary>
      private void ExecuteProjection(IDrawingPass pass, IDeviceContext deviceContext, ShaderResourceView visibilityView, Float3 normal)
      {
         RenderTarget temporaryTarget = temporaryTargets[0];
         UnorderedAccessView view = temporaryTarget.GetUnorderedAccessView(deviceContext);
         temporaryTarget.RenderTargetWrittenTo();
         var solidAngleTexture = textureAssetStorage.AcquireDirectXTextureWrapper(toolkit.CubeSolidAngle8Tex);

         if (view == null || visibilityTarget == null || solidAngleTexture == null)
         {
            return;
         }

         deviceContext.Device.ImmediateContext.ComputeShader.Set(projectionCompute.Shader);

         // Slot 0 holds the visibility view, slot 1 the solid-angle texture, and UAV slot 0 the
         // temporary target.
         pass.ImmediateContext.ComputeShader.SetShaderResource(0, visibilityView);
         solidAngleTexture.ActivateTextureForCompute(1, -1, deviceContext, new SamplerStateDescription());
         deviceContext.Device.ImmediateContext.ComputeShader.SetUnorderedAccessView(0, view);

         Dictionary<string, object> update = new Dictionary<string, object>();
         // The normal is passed by constant name and uploaded only for the compute stage.
         update.Add("SurfaceNormal", normal);
         projectionCompute.ConstantMap.UploadProvidedConstantsForShader(update, ShaderConstantMap.ShaderTypeEnum.Compute);
         deviceContext.Device.ImmediateContext.Dispatch(1, 1, 1);
      }

      /// <summary>
      /// Collapses the 64-row projection result into one row in two passes of 8 rows each, both
      /// using the summation shader bound here.
      /// </summary>
      private void ExecuteSummation(IDrawingPass pass, IDeviceContext deviceContext)
      {
         if (temporaryTargets[0] == null)
         {
            return;
         }

         deviceContext.Device.ImmediateContext.ComputeShader.Set(summationCompute.Shader);

         DoSummationFromTo(deviceContext, temporaryTargets[0], temporaryTargets[1], 8);

         DoSummationFromTo(deviceContext, temporaryTargets[1], temporaryTargets[2], 8);
      }

      /// <summary>
      /// Binds the destination as UAV 0 and the source as texture slot 0, then dispatches one group
      /// column per block of sumCount source rows.
      /// </summary>
      private void DoSummationFromTo(IDeviceContext deviceContext, RenderTarget shColumnSource, RenderTarget shColumnDest, int sumCount)
      {
         UnorderedAccessView dataColView = shColumnDest.GetUnorderedAccessView(deviceContext);
         shColumnDest.RenderTargetWrittenTo();
         deviceContext.ImmediateContext.ComputeShader.SetUnorderedAccessView(0, dataColView);
         shColumnSource.ActivateTextureForCompute(0, -1, deviceContext, new SamplerStateDescription());

         // The Y group count is the ceiling of rows divided by sumCount: (64 + 7) / 8 = 8 for the
         // first pass and (8 + 7) / 8 = 1 for the second.
         deviceContext.Device.ImmediateContext.Dispatch( 1, (shColumnSource.Resolution.y + (sumCount - 1)) / sumCount, 1 );
      }

      private void ExecuteSHWrite(IDrawingPass pass, IDeviceContext deviceContext, Int2 texel)
      {
         if (temporaryTargets[2] == null)
         {
            return;
         }

         // Clearing the state drops the UAV binding left on temporaryTargets[2] by the last
         // summation, so it can be bound as an input below.
         deviceContext.Device.ImmediateContext.ClearState();
         deviceContext.Device.ImmediateContext.ComputeShader.Set(shWriteCompute.Shader);
         temporaryTargets[2].ActivateTextureForCompute(0, -1, deviceContext, new SamplerStateDescription());

         // UAV slots 0 to 4 correspond in order to SHMap0 to SHMap4.
         UnorderedAccessView targetView = TargetMaps.SHMap0.GetUnorderedAccessView(deviceContext);
         deviceContext.ImmediateContext.ComputeShader.SetUnorderedAccessView(0, targetView);
         UnorderedAccessView targetView1 = TargetMaps.SHMap1.GetUnorderedAccessView(deviceContext);
         deviceContext.ImmediateContext.ComputeShader.SetUnorderedAccessView(1, targetView1);
         UnorderedAccessView targetView2 = TargetMaps.SHMap2.GetUnorderedAccessView(deviceContext);
         deviceContext.ImmediateContext.ComputeShader.SetUnorderedAccessView(2, targetView2);
         UnorderedAccessView targetView3 = TargetMaps.SHMap3.GetUnorderedAccessView(deviceContext);
         deviceContext.ImmediateContext.ComputeShader.SetUnorderedAccessView(3, targetView3);
         UnorderedAccessView targetView4 = TargetMaps.SHMap4.GetUnorderedAccessView(deviceContext);
         deviceContext.ImmediateContext.ComputeShader.SetUnorderedAccessView(4, targetView4);

         Dictionary<string, object> update = new Dictionary<string, object>();
         // Selects which texel of each SH map receives this point's coefficients; one group writes
         // them all.
         update.Add("TargetTexel", texel);
         shWriteCompute.ConstantMap.UploadProvidedConstantsForShader(update, ShaderConstantMap.ShaderTypeEnum.Compute);
         deviceContext.Device.ImmediateContext.Dispatch(1, 1, 1);
         // The maps are marked as written only after the dispatch that fills them.
         TargetMaps.SHMap0.RenderTargetWrittenTo();
         TargetMaps.SHMap1.RenderTargetWrittenTo();
         TargetMaps.SHMap2.RenderTargetWrittenTo();
         TargetMaps.SHMap3.RenderTargetWrittenTo();
         TargetMaps.SHMap4.RenderTargetWrittenTo();
      }

      /// <summary>
      /// Adds every owned target that is initialized but has no DirectX texture yet, so it is
      /// created before DoExecute binds its views.
      /// </summary>
      public override void BuildLoadingLists(ICollection<ITextureUsage> texturesToBeRebuilt, ICollection<Common.Interfaces.Asset.IMeshWrapper> meshesToBeRebuilt)
      {
         base.BuildLoadingLists(texturesToBeRebuilt, meshesToBeRebuilt);

         if (visibilityTarget != null && visibilityTarget.IsInitialized() && !visibilityTarget.HasDirectXTexture())
         {
            texturesToBeRebuilt.Add(visibilityTarget);
         }

         RenderTarget renderTarget = TargetMaps.SHMap0;
         if (renderTarget != null && renderTarget.IsInitialized() && !renderTarget.HasDirectXTexture())
         {
            texturesToBeRebuilt.Add(renderTarget);
         }
         renderTarget = TargetMaps.SHMap1;
         if (renderTarget != null && renderTarget.IsInitialized() && !renderTarget.HasDirectXTexture())
         {
            texturesToBeRebuilt.Add(renderTarget);
         }
         renderTarget = TargetMaps.SHMap2;
         if (renderTarget != null && renderTarget.IsInitialized() && !renderTarget.HasDirectXTexture())
         {
            texturesToBeRebuilt.Add(renderTarget);
         }
         renderTarget = TargetMaps.SHMap3;
         if (renderTarget != null && renderTarget.IsInitialized() && !renderTarget.HasDirectXTexture())
         {
            texturesToBeRebuilt.Add(renderTarget);
         }
         renderTarget = TargetMaps.SHMap4;
         if (renderTarget != null && renderTarget.IsInitialized() && !renderTarget.HasDirectXTexture())
         {
            texturesToBeRebuilt.Add(renderTarget);
         }

         // Covers all three reduction targets, which Setup allocates.
         foreach (var tempTarget in temporaryTargets)
         {
            if (tempTarget != null && tempTarget.IsInitialized() && !tempTarget.HasDirectXTexture())
            {
               texturesToBeRebuilt.Add(tempTarget);
            }
         }

         // A fresh usage wrapper is built on each call; if it reports the solid-angle texture
         // unusable, it is queued so ExecuteProjection can acquire it later.
         ITextureWrapper defaultTexture = toolkit.CubeSolidAngle8Tex;
         AssetTextureWrapperUsage textureUsage = new AssetTextureWrapperUsage(textureAssetStorage);
         textureUsage.Initialize(defaultTexture, new TextureOperations(), new TextureSettings());
         if (textureUsage != null && !textureUsage.IsUsableTexture())
         {
            texturesToBeRebuilt.Add(textureUsage);
         }
      }
   }
}
