/*
 * Builds a post-processing sequence that applies either white balance or a camera tone mapper to
 * an off-screen source target, using a second mask target. GeneratePasses makes sure both targets
 * exist, turns the drawing strategy's post-processing data into a PostProcessMaterial, and, only
 * when camera tone mapping is enabled, first adds a pass that draws the scene with a flat white
 * material into the mask. A final full-screen quad pass then applies the chosen filter to the
 * source target with the mask bound as its luminance input. Both targets are created, flushed and
 * disposed together and both are exposed as overlay textures.
 */
using System;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.Drawing.Pass;
using SharpDX.DXGI;

namespace Daldarix.LorbeTra.Drawing.PassConstruction
{
    public class WhiteBalanceBackgroundMaskedPassGenerator : PostProcessingMethodPassGenerator, IDisposable
    {
        public WhiteBalanceBackgroundMaskedPassGenerator(IDeviceAdapterContext deviceAdapterContext, Int2 resolution,
                                                         IPassGeneration passGeneration, IDeviceContext deviceContext, IToolKit toolKit,
                                                         IDrawHelpers drawHelpers)
        : base(resolution, passGeneration, toolKit)
        {
            this.deviceAdapterContext = deviceAdapterContext;
            // Has to precede RebuildTextures, which reads this format for both targets.
            worldRenderTargetFormat = GetWorldRenderTargetFormat(drawHelpers);

            Type = PostProcessingType.WhiteBalanceBackgroundMasked;
            sourceMap = new RenderTarget("Post Process Background-Masked WhiteBalance Source");
            sourceMask = new RenderTarget("Post Process Background-Masked Mask");
            // Both targets must exist before this call, which gives each a GPU texture at the
            // base-class Resolution.
            RebuildTextures(deviceContext);
        }

        public PostProcessMaterial BuildPostShaderFromPostdata(PostProcessingData postData)
        {
            // A null input gives a null material instead of a default one.
            if (postData == null)
            {
                return null;
            }

            var ppm = new PostProcessMaterial();
            ppm.OutputBrightness = postData.Brightness;
            ppm.OutputGammaCorrection = postData.Gamma;

            // Use the 'postData.CameraPostData.Enabled' flag...
            // Otherwise, use the non-tonemapping PPS filter.
            if (postData.CameraPostData != null && postData.CameraPostData.Enabled)
            {
                // Camera tone mapping is chosen only when CameraPostData is present and Enabled;
                // the material then copies the camera settings one by one.
                ppm.PostProcessFilter = MaterialDescription.PostProcessFilterEnum.BackgroundMaskToneMapper;
                ppm.ToneMapBurnHighlights = postData.CameraPostData.BurnHighlights;
                ppm.ToneMapCameraShutter = postData.CameraPostData.CameraShutter;
                // Output brightness is folded into this factor; for example a Cm2Factor of 2 with
                // brightness 0.5 gives 1.0.
                ppm.ToneMapCM2Factor = postData.CameraPostData.Cm2Factor * ppm.OutputBrightness;
                ppm.ToneMapCrushBlacks = postData.CameraPostData.CrushBlacks;
                ppm.ToneMapFilmIso = postData.CameraPostData.FilmIso;
                ppm.ToneMapFNumber = postData.CameraPostData.FNumber;
                ppm.ToneMapSaturation = postData.CameraPostData.Saturation;
                ppm.ToneMapVignetting = postData.CameraPostData.Vignette;
                ppm.ToneMapWhitePoint = postData.CameraPostData.WhitePoint;
                ppm.ToneMapCameraFocalLength = postData.CameraFocalLength;
                // Set from a fixed constant rather than from postData.
                ppm.ToneMapCameraAperture = 0.024f;
            }
            else
            {
                ppm.PostProcessFilter = MaterialDescription.PostProcessFilterEnum.WhiteBalance;
            }

            return ppm;
        }

        public override IPassSequence GeneratePasses(BaseFrameContext frame, PostProcessingData postData)
        {
            // Runs first so both targets have textures, for example after FlushTextures, before
            // any pass refers to them.
            RebuildTextures(frame.DeviceContext);

            PrepareForGeneratePasses(frame);

            // The sequence input is sourceMap, and the base-class delegate is handed over to bind
            // the input pass's render target.
            var ps = new PassSequence { PassSequenceInput = GetSourceTexture(), SetContextToInputDelegate = SetInputPassRenderTarget };

            // The material comes from the drawing strategy's own post-processing data; its filter
            // decides below whether a mask pass is needed.
            var localPPM = BuildPostShaderFromPostdata(frame.DrawingStrategy.GetPostProcessingData());

            // So the sequence has two passes with camera tone mapping and one with plain white
            // balance; the mask pass must come first so the mask is filled before the filter
            // samples it.
            if (localPPM.PostProcessFilter == MaterialDescription.PostProcessFilterEnum.BackgroundMaskToneMapper)
            {
                // Background (MASK)
                var p = GenerateMaskPass(frame);
                ps.Passes.Add(p);
            }

            // White Balance
            var p3 = GenerateTonemapPass(frame, localPPM);
            ps.Passes.Add(p3);

            return ps;
        }

        private DrawingPass GenerateMaskPass(BaseFrameContext frame)
        {
            var p = new DrawingPass(frame, PassGeneration, DrawingPassTypes.PostProcess);
            // Renders into the mask, clearing color to Color4.Clear and depth, so uncovered pixels
            // stay clear while every drawn object comes out white through the material override.
            p.DrawingTarget.SetRenderTarget(sourceMask, true);
            p.DrawingTarget.EnableClearColor = true;
            p.DrawingTarget.EnableClearDepth = true;
            p.DrawingTarget.ClearColor = Color4.Clear;
            p.DrawingState.MaterialOverride = new ColorMaterial
                                              {
                                                  Color = Color4F.White
                                              };
            // The strategy fills the pass with its picking-pass drawables, which are what end up
            // in the mask.
            frame.DrawingStrategy.BuildPickingPassData(p);
            return p;
        }

        private DrawingPass GenerateTonemapPass(BaseFrameContext frame, PostProcessMaterial ppm)
        {
            var pass = new DrawingPass(frame, PassGeneration, DrawingPassTypes.PostProcess);
            // Clears to transparent black and draws one screen quad with an identity transform, so
            // the filter covers the whole output.
            pass.DrawingCamera.BlockDistanceRecalculation = true;
            pass.DrawingTarget.ClearColor = new Color4(0, 0, 0, 0);
            pass.DrawingTarget.EnableClearColor = true;
            pass.DrawingTarget.EnableClearDepth = true;
            // The mask is bound even on the white-balance path, where no mask pass ran this frame.
            ppm.PostProcessLuminance = sourceMask;
            ppm.PostProcessMap = sourceMap;
            pass.DrawList.AddDrawable(ppm, ToolKit.ScreenQuad, Matrix34.Identity);
            return pass;
        }

        protected override void ControlInputPass(IDrawingPass drawingPass)
        {
            // don't stream this scene.
        }

        public override void FlushTextures()
        {
            sourceMap.DisposeDirectXTexture();
            // Both GPU textures are dropped together, so RebuildTextures re-creates them as a
            // pair.
            sourceMask.DisposeDirectXTexture();
        }

        public override void RebuildTextures(IDeviceContext deviceContext)
        {
            if (!sourceMap.IsInitialized())
            {
                sourceMap.InitializeRenderTarget(Resolution, false, worldRenderTargetFormat,
                                                 deviceContext.GlobalDrawingSettings.AntialiasingLevel, deviceContext);
            }
            if (!sourceMask.IsInitialized())
            {
                // The mask is created with antialiasing level 0, unlike the source, which uses the
                // global setting.
                sourceMask.InitializeRenderTarget(Resolution, false, worldRenderTargetFormat, 0, deviceContext);
            }
        }

        public override int GetNumOverlayTextures()
        {
            return 2;
        }

        /// <summary>
        /// Index 0 is the source map, 1 the mask, and any other index returns null, matching the
        /// count of two.
        /// </summary>
        public override ITextureUsage GetOverlayTexture(int index)
        {
            if (index == 0)
            {
                return sourceMap;
            }
            return index == 1 ? sourceMask : null;
        }

        public override RenderTarget GetSourceTexture()
        {
            return sourceMap;
        }

        private readonly Format worldRenderTargetFormat = Format.R8G8B8A8_UNorm;

        private readonly RenderTarget sourceMap;
        private readonly RenderTarget sourceMask;

        private readonly IDeviceAdapterContext deviceAdapterContext;

        /// <summary>
        /// Prefers 16-bit float, then 32-bit float, and otherwise returns R8G8B8A8_UNorm whatever
        /// CanRenderTo reports for it.
        /// </summary>
        private static Format GetWorldRenderTargetFormat(IDrawHelpers drawHelpers)
        {
            if (drawHelpers.CanRenderTo(Format.R16G16B16A16_Float, false))
            {
                return Format.R16G16B16A16_Float;
            }
            if (drawHelpers.CanRenderTo(Format.R32G32B32A32_Float, false))
            {
                return Format.R32G32B32A32_Float;
            }
            return drawHelpers.CanRenderTo(Format.R8G8B8A8_UNorm, false) ? Format.R8G8B8A8_UNorm : Format.R8G8B8A8_UNorm;
        }

        #region IDisposable Support

        private bool _disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Acts only on the first call; both targets are released only when disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    sourceMap?.Dispose();
                    sourceMask?.Dispose();
                }

                _disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
