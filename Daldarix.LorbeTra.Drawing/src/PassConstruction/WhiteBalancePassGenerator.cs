/*
 * Runs a one-step white-balance post-processing pass that reads from its own offscreen render
 * target, sourceMap. The constructor probes the device for a renderable format, creates sourceMap
 * in that format and sets up a single AddOnly step. While white balance is enabled,
 * PrepareForGeneratePasses replaces that step's material with one built from the drawing
 * strategy's post-processing data, pointed back at sourceMap. FlushTextures releases the GPU
 * texture and RebuildTextures recreates it only when it is not initialized, so size or
 * antialiasing changes take effect after a flush followed by a rebuild.
 */
using Daldarix.Common.Base.Types;
using static Daldarix.Common.Graphics.Material.MaterialDescription;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using System;
using Format = SharpDX.DXGI.Format;

namespace Daldarix.LorbeTra.Drawing.PassConstruction
{
    public class WhiteBalancePassGenerator : PostProcessingMethodPassGenerator, IDisposable
    {
        RenderTarget sourceMap;
        /// <summary>
        /// The constructor replaces this default with the probed format before any texture is
        /// created.
        /// </summary>
        private readonly Format worldRenderTargetFormat = Format.R8G8B8A8_UNorm;
        private IDeviceAdapterContext deviceAdapterContext;
        public WhiteBalancePassGenerator(IDeviceAdapterContext deviceAdapterContext, Int2 resolution, IPassGeneration passGeneration, IDeviceContext deviceContext, IToolKit toolKit, IDrawHelpers drawHelpers)
            : base(resolution, passGeneration, toolKit)
        {
            this.deviceAdapterContext = deviceAdapterContext;
            // Must run before RebuildTextures below, because RebuildTextures creates sourceMap in
            // this format.
            this.worldRenderTargetFormat = GetWorldRenderTargetFormat(drawHelpers);

            Type = Common.Interfaces.Framework.PostProcessingType.WhiteBalance;

            sourceMap = new RenderTarget("Post Process WhiteBalance Source");
            RebuildTextures(deviceContext);

            // Only one step exists, so the loop fills index 0 alone.
            Steps = new PassData[1];

            for (int i = 0; i < 1; i++)
            {
                Steps[i] = new PassData();
                Steps[i].PP = new PostProcessMaterial();
            }

            Steps[0].PP.PostProcessFilter = PostProcessFilterEnum.AddOnly;
            Steps[0].PP.PostProcessMap = sourceMap;
            // The step's output stays 8-bit UNorm even when sourceMap uses a float format.
            Steps[0].Format = Format.R8G8B8A8_UNorm;
            Steps[0].PassResolution = resolution;
            Steps[0].UseTarget = null;
        }

        public override void PrepareForGeneratePasses(BaseFrameContext frame)
        {
            // When white balance is disabled, Steps[0] keeps whatever material it already had.
            if (frame.DrawingSettings.EnableWhiteBalance)
            {
                PostProcessMaterial post = BuildPostShaderFromPostdata(frame.DrawingStrategy.GetPostProcessingData());
                if (post != null)
                {
                    // BuildPostShaderFromPostdata never sets a map, so the new material must be
                    // pointed back at sourceMap.
                    post.PostProcessMap = sourceMap;
                    Steps[0].PP = post;

                    return;
                }

                // With no post-processing data, the previous material is kept but forced to
                // AddOnly.
                Steps[0].PP.PostProcessFilter = PostProcessFilterEnum.AddOnly;
            }
        }

        public PostProcessMaterial BuildPostShaderFromPostdata(PostProcessingData postData)
        {
            if (postData == null)
            {
                return null;
            }

            PostProcessMaterial pp = new PostProcessMaterial();

            pp.OutputBrightness = postData.Brightness;
            pp.OutputGammaCorrection = postData.Gamma;

            if (postData.CameraPostData != null && postData.CameraPostData.Enabled)
            {
                pp.PostProcessFilter = PostProcessFilterEnum.ToneMapAndAdd;
                pp.ToneMapBurnHighlights = postData.CameraPostData.BurnHighlights;
                pp.ToneMapCameraShutter = postData.CameraPostData.CameraShutter;
                // Scaled by brightness, so a Cm2Factor of 2 with Brightness 0.5 gives 1.
                pp.ToneMapCM2Factor = postData.CameraPostData.Cm2Factor * pp.OutputBrightness;
                pp.ToneMapCrushBlacks = postData.CameraPostData.CrushBlacks;
                pp.ToneMapFilmIso = postData.CameraPostData.FilmIso;
                pp.ToneMapFNumber = postData.CameraPostData.FNumber;
                pp.ToneMapSaturation = postData.CameraPostData.Saturation;
                pp.ToneMapVignetting = postData.CameraPostData.Vignette;
                pp.ToneMapWhitePoint = postData.CameraPostData.WhitePoint;
                pp.ToneMapCameraFocalLength = postData.CameraFocalLength;
                // Fixed at 0.024 whatever the post-processing data holds.
                pp.ToneMapCameraAperture = 24e-3f;
            }
            else
            {
                // Brightness and gamma are still copied when camera data is missing or disabled.
                pp.PostProcessFilter = PostProcessFilterEnum.AddOnly;
            }

            return pp;
        }

        protected override void ControlInputPass(IDrawingPass drawingPass)
        {
        }

        public override void FlushTextures()
        {
            // Only the GPU texture is released; the RenderTarget object stays and can be
            // initialized again.
            sourceMap.DisposeDirectXTexture();
        }

        public override void RebuildTextures(IDeviceContext deviceContext)
        {
            // Repeated calls do nothing while the texture exists, and resolution and antialiasing
            // level are read only at initialization.
            if (!sourceMap.IsInitialized())
            {
                sourceMap.InitializeRenderTarget(Resolution, false, worldRenderTargetFormat, deviceContext.GlobalDrawingSettings.AntialiasingLevel, deviceContext);
            }
        }

        public override int GetNumOverlayTextures()
        {
            return 1;
        }

        /// <summary>
        /// Matches GetNumOverlayTextures: index 0 returns sourceMap and any other index returns
        /// null.
        /// </summary>
        public override ITextureUsage GetOverlayTexture(int index)
        {
            if (index == 0)
            {
                return sourceMap;
            }
            return null;
        }
        public override RenderTarget GetSourceTexture()
        {
            return sourceMap;
        }
        /// <summary>
        /// Prefers 16-bit float, then 32-bit float, then 8-bit UNorm. It also returns 8-bit UNorm
        /// when no format is reported renderable.
        /// </summary>
        private static Format GetWorldRenderTargetFormat(IDrawHelpers drawHelpers)
        {
            if (drawHelpers.CanRenderTo(Format.R16G16B16A16_Float, false))
            {
                return Format.R16G16B16A16_Float;
            }
            else if (drawHelpers.CanRenderTo(Format.R32G32B32A32_Float, false))
            {
                return Format.R32G32B32A32_Float;
            }
            else if (drawHelpers.CanRenderTo(Format.R8G8B8A8_UNorm, false))
            {
                return Format.R8G8B8A8_UNorm;
            }

            return Format.R8G8B8A8_UNorm;
        }

        #region IDisposable Support
        private bool _disposedValue = false; // Bestimmen Sie redundante Aufrufe.

        /// <summary>
        /// After the first call, later calls do nothing. When disposing is false, sourceMap is not
        /// released, but the flag is still set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    sourceMap?.Dispose();
                }


                _disposedValue = true;
            }
        }


        public void Dispose()
        {
            Dispose(true);
            // Resources are already released, so the finalizer call is skipped.
            GC.SuppressFinalize(this);
        }
        #endregion

    }
}
