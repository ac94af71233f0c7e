/*
 * Sets up a one-step half-tone post-processing sequence around an off-screen source render target,
 * which it exposes through GetSourceTexture and the overlay accessors. The constructor picks the
 * target's pixel format from what the device can render to, creates the target through
 * RebuildTextures, and then fills the Steps array the base class works from. FlushTextures and
 * RebuildTextures pair up to drop and re-create the GPU texture, while Dispose releases the target
 * for good.
 */
using System;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.Drawing.Pass;
using SharpDX.DXGI;

namespace Daldarix.LorbeTra.Drawing.PassConstruction
{
    public class HalfTonePostPassGenerator : PostProcessingMethodPassGenerator, IDisposable
    {
        public HalfTonePostPassGenerator(IDeviceAdapterContext deviceAdapterContext, Int2 resolution,
                                         IPassGeneration passGeneration, IDeviceContext deviceContext, IToolKit toolKit,
                                         IDrawHelpers drawHelpers)
        : base(resolution, passGeneration, toolKit)
        {
            this.deviceAdapterContext = deviceAdapterContext;
            // The format must be chosen before RebuildTextures runs below, because that call reads
            // it when creating the source target.
            worldRenderTargetFormat = GetWorldRenderTargetFormat(drawHelpers);

            Type = PostProcessingType.HalfTone;
            sourceMap = new RenderTarget("Post Process HalfTone Source");

            // Creates the GPU texture now, at the base-class Resolution, so the target is usable
            // as soon as the generator exists; sourceMap has to be constructed first.
            RebuildTextures(deviceContext);

            Steps = new PassData[1];  // the number of passes in this sequence
            for (int i = 0; i < 1; ++i)
            {
                Steps[i] = new PassData();
                Steps[i].PP = new PostProcessMaterial();
            }

            // The single step samples sourceMap through the half-tone filter, while its own output
            // is 8-bit RGBA at full resolution, whatever float format the source target uses.
            Steps[0].PP.PostProcessFilter = MaterialDescription.PostProcessFilterEnum.HalfTone;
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
            // Releases only the GPU texture and keeps the RenderTarget object, so a later
            // RebuildTextures call can re-create it when IsInitialized reports false.
            sourceMap.DisposeDirectXTexture();
        }

        public override void RebuildTextures(IDeviceContext deviceContext)
        {
            // An already initialized target is left alone, so repeated calls keep the existing
            // texture; the source uses the global antialiasing level.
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
            // Index 0 is the only valid slot, matching the count of one; any other index, negative
            // included, yields null.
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
        /// Tries 16-bit float first, then 32-bit float, via CanRenderTo; if neither is supported
        /// the result is R8G8B8A8_UNorm either way.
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
        /// The flag makes every call after the first a no-op; sourceMap is released only when
        /// disposing is true.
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
