/*
 * Sets up a one-step HDR post-processing sequence that runs the simple HDR blur filter over an
 * off-screen source render target and writes to the default output. The constructor chooses the
 * source format by probing the device, initializes the target through RebuildTextures, then fills
 * the single entry of the Steps array the base class consumes. The generator reports the
 * post-processing type None, and FlushTextures, RebuildTextures and Dispose manage the one
 * target's lifetime.
 */
using System;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using SharpDX.DXGI;

namespace Daldarix.LorbeTra.Drawing.PassConstruction
{
    public class SimpleHDROutPassGenerator : PostProcessingMethodPassGenerator, IDisposable
    {
        public SimpleHDROutPassGenerator(IDeviceAdapterContext deviceAdapterContext, Int2 resolution,
                                         IPassGeneration passGeneration, IDeviceContext deviceContext, IToolKit toolKit,
                                         IDrawHelpers drawHelpers)
        : base(resolution, passGeneration, toolKit)
        {
            this.deviceAdapterContext = deviceAdapterContext;
            // Must run before RebuildTextures, which reads this format when it creates the source
            // target.
            worldRenderTargetFormat = GetWorldRenderTargetFormat(drawHelpers);

            Type = PostProcessingType.None;
            sourceMap = new RenderTarget("Post Process SimpleHDROut Source");

            // sourceMap has to exist before this call; the texture is created at the base-class
            // Resolution with the global antialiasing level.
            RebuildTextures(deviceContext);

            Steps = new PassData[1];  // the number of passes in this sequence
            for (int i = 0; i < 1; ++i)
            {
                Steps[i] = new PassData();
                Steps[i].PP = new PostProcessMaterial();
            }

            // The step reads sourceMap with the HDR blur filter and writes 8-bit RGBA at full
            // resolution, even when the source holds float data.
            Steps[0].PP.PostProcessFilter = MaterialDescription.PostProcessFilterEnum.HdrSimpleBlur;
            Steps[0].PP.PostProcessMap = sourceMap;
            Steps[0].Format = Format.R8G8B8A8_UNorm;
            Steps[0].PassResolution = resolution;
            Steps[0].UseTarget = null; // take the default target as final output;
        }

        public override void PrepareForGeneratePasses(BaseFrameContext frame)
        {
        }

        protected override void ControlInputPass(IDrawingPass drawingPass)
        {
            // don't stream this scene.
        }

        public override void FlushTextures()
        {
            // Drops just the GPU texture, leaving the RenderTarget object for RebuildTextures to
            // re-create when IsInitialized reports false.
            sourceMap.DisposeDirectXTexture();
        }

        public override void RebuildTextures(IDeviceContext deviceContext)
        {
            // Re-creating only an uninitialized target keeps a live texture untouched when this is
            // called repeatedly.
            if (!sourceMap.IsInitialized())
            {
                sourceMap.InitializeRenderTarget(Resolution, false, worldRenderTargetFormat,
                                                 deviceContext.GlobalDrawingSettings.AntialiasingLevel, deviceContext);
            }
        }

        public override int GetNumOverlayTextures()
        {
            return 1;
        }

        public override ITextureUsage GetOverlayTexture(int index)
        {
            // Only index 0 maps to a texture, in line with a count of one; every other index
            // returns null.
            return index == 0 ? sourceMap : null;
        }

        public override RenderTarget GetSourceTexture()
        {
            return sourceMap;
        }

        private readonly Format worldRenderTargetFormat = Format.R8G8B8A8_UNorm;

        private readonly RenderTarget sourceMap;

        private readonly IDeviceAdapterContext deviceAdapterContext;

        /// <summary>
        /// Float formats win when the device can render to them, 16-bit before 32-bit; otherwise
        /// R8G8B8A8_UNorm is returned regardless of the last check.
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
        /// Guarded by _disposedValue so it acts once; managed cleanup of sourceMap happens only on
        /// the disposing path.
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
