/*
 * Sets up the HDR post-processing chain: the world is drawn into a full-resolution source map,
 * which is reduced to a 1x1 luminance value, tone mapped, blurred and then composited back at full
 * resolution. The constructor picks the render-target formats the device can render to and builds
 * the fixed array of pass steps. That array references three render targets that it shares with
 * the overlay and source accessors. FlushTextures releases the GPU textures and RebuildTextures
 * recreates only those that are missing, so the steps keep pointing at the same RenderTarget
 * objects.
 */
#nullable disable
using System;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using Microsoft.Practices.ObjectBuilder;
using SharpDX.DXGI;

namespace Daldarix.LorbeTra.Drawing.PassConstruction
{
    /// <summary>
    /// Steps holds 12 passes, or 13 when manual bilinear filtering is needed; the composite pass is
    /// always the last one.
    /// </summary>
    public class HDRPassGenerator : PostProcessingMethodPassGenerator, global::System.IDisposable
    {
        private readonly IDrawHelpers drawHelpers;

        private readonly RenderTarget luminancemap;

        private readonly RenderTarget sourcemap;

        private readonly RenderTarget downresmap;

        /// <summary>
        /// These formats are static, so every constructor call overwrites them, and the value from
        /// the most recent constructor applies to all instances.
        /// </summary>
        private static Format worldRenderTargetFormat = Format.R8G8B8A8_UNorm;

        private static Format luminanceTargetFormat = Format.R8G8B8A8_UNorm;

        private bool _disposedValue;

        public static Format WorldRenderTargetFormat => worldRenderTargetFormat;

        public static Format LuminanceTargetFormat => luminanceTargetFormat;

        public HDRPassGenerator(Int2 resolution, IPassGeneration passGeneration, IDeviceContext deviceContext, IToolKit toolKit, IDrawHelpers drawHelpers)
            : base(resolution, passGeneration, toolKit)
        {
            this.drawHelpers = drawHelpers;
            // The formats must be chosen before RebuildTextures and the step setup below, because
            // both read these static properties.
            worldRenderTargetFormat = GetWorldRenderTargetFormat();
            luminanceTargetFormat = GetLuminanceTargetFormat();
            Type = PostProcessingType.HDR;
            // Devices that are not DX10-capable get an extra BilinearGather pass, which moves the
            // composite step from index 11 to 12.
            bool needsBilinearGather = !deviceContext.IsDX10Capable;
            if (needsBilinearGather)
            {
                ConsoleOutput.Print("PostProcessingHDR pass: Requires manual bilinear filtering.");
            }
            else
            {
                ConsoleOutput.Print("PostProcessingHDR pass: Does not require manual bilinear filtering.");
            }
            int stepCount = (needsBilinearGather ? 13 : 12);
            Steps = new PassData[stepCount];
            // Integer division truncates the size: a 1920x1080 resolution gives 480x270 here and
            // 120x67 for the sixteenth resolution.
            Int2 quarterResolution = new Int2(resolution.x / 4, resolution.y / 4);
            Int2 sixteenthResolution = new Int2(resolution.x / 16, resolution.y / 16);
            for (int i = 0; i < stepCount; i++)
            {
                Steps[i] = new PassData();
                Steps[i].PP = new PostProcessMaterial();
            }
            downresmap = new RenderTarget("PostProcessHDR: QuarterResImage");
            sourcemap = new RenderTarget("PostProcessHDR: Source Map");
            luminancemap = new RenderTarget("PostProcessHDR: Average Luminance Storage Map");
            // The render targets must be created before the steps reference them, so
            // RebuildTextures is called at this point with none of them initialized yet.
            RebuildTextures(deviceContext);
            // Steps 0 and 1 bright-pass the source image, first into the quarter-resolution map
            // and then to sixteenth resolution, with no fixed target.
            Steps[0].PP.PostProcessFilter = MaterialDescription.PostProcessFilterEnum.BrightpassAlphaAndFog;
            Steps[0].PP.PostProcessMap = sourcemap;
            Steps[0].UseTarget = downresmap;
            Steps[0].PassResolution = quarterResolution;
            Steps[0].Format = WorldRenderTargetFormat;
            Steps[1].PP.PostProcessFilter = MaterialDescription.PostProcessFilterEnum.BrightpassAlphaAndFog;
            Steps[1].PP.PostProcessMap = downresmap;
            Steps[1].UseTarget = null;
            Steps[1].PassResolution = sixteenthResolution;
            Steps[1].Format = WorldRenderTargetFormat;
            // Steps 2 to 5 shrink the image from 64x64 to 16x16, 4x4 and finally 1x1, and write
            // the result into the luminance map; step 2 also reads that same map.
            Steps[2].PP.PostProcessFilter = MaterialDescription.PostProcessFilterEnum.CalculateAdaptationTempSRGB;
            Steps[2].PP.PostProcessLuminance = luminancemap;
            Steps[2].UseTarget = null;
            Steps[2].UseTemporarySource = true;
            Steps[2].PassResolution = new Int2(64, 64);
            Steps[2].Format = LuminanceTargetFormat;
            Steps[3].PP.PostProcessFilter = MaterialDescription.PostProcessFilterEnum.BrightpassAlphaAndFog;
            Steps[3].UseTemporarySource = true;
            Steps[3].UseTarget = null;
            Steps[3].PassResolution = new Int2(16, 16);
            Steps[3].Format = LuminanceTargetFormat;
            Steps[4].PP.PostProcessFilter = MaterialDescription.PostProcessFilterEnum.BrightpassAlphaAndFog;
            Steps[4].UseTemporarySource = true;
            Steps[4].UseTarget = null;
            Steps[4].PassResolution = new Int2(4, 4);
            Steps[4].Format = LuminanceTargetFormat;
            Steps[5].PP.PostProcessFilter = MaterialDescription.PostProcessFilterEnum.CalculateAdaptationSRGB;
            Steps[5].UseTemporarySource = true;
            Steps[5].UseTarget = luminancemap;
            Steps[5].PassResolution = new Int2(1, 1);
            Steps[5].Format = LuminanceTargetFormat;
            // Applies the HDR filter at full resolution, using the stored luminance and the
            // quarter-resolution bright-pass image.
            Steps[6].PP.PostProcessFilter = MaterialDescription.PostProcessFilterEnum.HDR;
            Steps[6].PP.PostProcessLuminance = luminancemap;
            Steps[6].PP.PostProcessMap = downresmap;
            Steps[6].UseTarget = null;
            Steps[6].PassResolution = resolution;
            Steps[6].Format = WorldRenderTargetFormat;
            // Two vertical blur passes followed by two horizontal blur passes, each one reading
            // the previous pass's output through the temporary source.
            Steps[7].PP.PostProcessFilter = MaterialDescription.PostProcessFilterEnum.VerticalBlurScaleHDR;
            Steps[7].UseTarget = null;
            Steps[7].UseTemporarySource = true;
            Steps[7].PassResolution = resolution;
            Steps[7].Format = WorldRenderTargetFormat;
            Steps[8].PP.PostProcessFilter = MaterialDescription.PostProcessFilterEnum.VerticalBlurScaleHDR;
            Steps[8].UseTarget = null;
            Steps[8].UseTemporarySource = true;
            Steps[8].PassResolution = resolution;
            Steps[8].Format = WorldRenderTargetFormat;
            Steps[9].PP.PostProcessFilter = MaterialDescription.PostProcessFilterEnum.HorizontalBlurAddMapHDR;
            Steps[9].UseTarget = null;
            Steps[9].UseTemporarySource = true;
            Steps[9].PassResolution = resolution;
            Steps[9].Format = WorldRenderTargetFormat;
            Steps[10].PP.PostProcessFilter = MaterialDescription.PostProcessFilterEnum.HorizontalBlurAddMapHDR;
            Steps[10].UseTarget = null;
            Steps[10].UseTemporarySource = true;
            Steps[10].PassResolution = resolution;
            Steps[10].Format = WorldRenderTargetFormat;
            if (needsBilinearGather)
            {
                Steps[11].PP.PostProcessFilter = MaterialDescription.PostProcessFilterEnum.BilinearGather;
                Steps[11].UseTarget = null;
                Steps[11].UseTemporarySource = true;
                Steps[11].PassResolution = resolution;
                Steps[11].Format = WorldRenderTargetFormat;
            }
            int compositeStep = 11;
            if (needsBilinearGather)
            {
                compositeStep = 12;
            }
            // Combines the original source map and the luminance with the accumulated temporary
            // result, because UseTemporarySourceAdd is set.
            Steps[compositeStep].PP.PostProcessFilter = MaterialDescription.PostProcessFilterEnum.HDRAlphaAndFog;
            Steps[compositeStep].PP.PostProcessMap = sourcemap;
            Steps[compositeStep].PP.PostProcessLuminance = luminancemap;
            Steps[compositeStep].UseTemporarySourceAdd = true;
            Steps[compositeStep].PassResolution = resolution;
            Steps[compositeStep].UseTarget = null;
        }

        /// <summary>
        /// Releases only the GPU textures; the RenderTarget objects stay alive so that
        /// RebuildTextures can recreate them later.
        /// </summary>
        public override void FlushTextures()
        {
            luminancemap.DisposeDirectXTexture();
            sourcemap.DisposeDirectXTexture();
            downresmap.DisposeDirectXTexture();
        }

        public override void RebuildTextures(IDeviceContext deviceContext)
        {
            // Each target is created only if it is not initialized, so calling this repeatedly
            // creates nothing new until FlushTextures has run.
            Int2 quarterResolution = new Int2(base.Resolution.x / 4, base.Resolution.y / 4);
            Int2 luminanceResolution = new Int2(1, 1);
            if (!downresmap.IsInitialized())
            {
                downresmap.InitializeRenderTarget(quarterResolution, useMipmaps: false, WorldRenderTargetFormat, 0, deviceContext);
            }
            if (!luminancemap.IsInitialized())
            {
                luminancemap.InitializeRenderTarget(luminanceResolution, useMipmaps: false, LuminanceTargetFormat, 0, deviceContext);
            }
            // The clear color is assigned on every call, including when the luminance target
            // already exists.
            luminancemap.InitializationClearColor = new Color4(128, 128, 128, 128);
            if (!sourcemap.IsInitialized())
            {
                // Only the source map takes the global antialiasing level as its fourth argument;
                // the other targets pass 0.
                sourcemap.InitializeRenderTarget(base.Resolution, useMipmaps: false, WorldRenderTargetFormat, deviceContext.GlobalDrawingSettings.AntialiasingLevel, deviceContext);
            }
        }

        public override RenderTarget GetSourceTexture()
        {
            return sourcemap;
        }

        public override int GetNumOverlayTextures()
        {
            return 3;
        }

        /// <summary>
        /// The indices match GetNumOverlayTextures (0 to 2), and any other index returns null.
        /// </summary>
        public override ITextureUsage GetOverlayTexture(int index)
        {
            switch (index)
            {
                case 0:
                    return sourcemap;
                case 1:
                    return downresmap;
                case 2:
                    return luminancemap;
                default:
                    return null;
            }
        }

        private Format GetWorldRenderTargetFormat()
        {
            // Tries formats from highest preference to lowest: 16-bit float, then 32-bit float,
            // then 8-bit UNorm.
            if (drawHelpers.CanRenderTo(Format.R16G16B16A16_Float, false))
            {
                return Format.R16G16B16A16_Float;
            }
            if (drawHelpers.CanRenderTo(Format.R32G32B32A32_Float, false))
            {
                return Format.R32G32B32A32_Float;
            }
            if (drawHelpers.CanRenderTo(Format.R8G8B8A8_UNorm, false))
            {
                return Format.R8G8B8A8_UNorm;
            }
            // If no format is reported as renderable, this falls back to R8G8B8A8_UNorm without
            // any further check.
            return Format.R8G8B8A8_UNorm;
        }

        private Format GetLuminanceTargetFormat()
        {
            // Prefers a single-channel float format and otherwise falls back to R8G8B8A8_UNorm
            // without checking it.
            if (drawHelpers.CanRenderTo(Format.R16_Float, false))
            {
                return Format.R16_Float;
            }
            if (drawHelpers.CanRenderTo(Format.R32_Float, false))
            {
                return Format.R32_Float;
            }
            return Format.R8G8B8A8_UNorm;
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing after the first one.
            if (!_disposedValue)
            {
                if (disposing)
                {
                    downresmap?.Dispose();
                    luminancemap?.Dispose();
                    sourcemap?.Dispose();
                }
                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            global::System.GC.SuppressFinalize(this);
        }
    }
}
