/*
 * Builds a five-step bloom post-processing chain around one offscreen render target. The
 * constructor picks a render format, creates the target through RebuildTextures, and then
 * configures the steps. The first step is a bright pass that reads the target. Four blur steps
 * follow, and the last one is also given the target as an add map. FlushTextures drops only the
 * GPU texture, so RebuildTextures can recreate it later, while Dispose releases the target itself.
 * The same target is returned both as the source texture and as the only overlay texture.
 */
using System;
using static Daldarix.Common.Graphics.Material.MaterialDescription;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Low;
using SharpDX.DXGI;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types;
using Daldarix.LorbeTra.Drawing.Interfaces;

namespace Daldarix.LorbeTra.Drawing.PassConstruction
{
    public class BloomPassGenerator : PostProcessingMethodPassGenerator, IDisposable
    {
        private readonly RenderTarget sourcemap;

        /// <summary>
        /// Replaced in the constructor by the format the device can render to, so this initializer
        /// only holds until then.
        /// </summary>
        private readonly Format worldRenderTargetFormat = Format.R8G8B8A8_UNorm;

        public BloomPassGenerator(Int2 resolution, IPassGeneration passGeneration, IDeviceContext deviceContext, IToolKit toolKit, IDrawHelpers drawHelpers)
            : base(resolution, passGeneration, toolKit)
        {
            this.worldRenderTargetFormat = GetWorldRenderTargetFormat(drawHelpers);
            this.Type = PostProcessingType.Bloom;
            // The DX10 check only prints a message here and changes none of the step settings
            // below.
            if (!deviceContext.IsDX10Capable)
            {
                ConsoleOutput.Print("PostProcessingHDR pass: Requires manual bilinear filtering.");
            }
            else
            {
                ConsoleOutput.Print("PostProcessingHDR pass: Does not require manual bilinear filtering.");
            }

            // The step count is fixed, and the code below fills indices 0 to 4 explicitly, so
            // changing this count means editing those assignments too.
            int stepCount = 5;
            this.Steps = new PostProcessingMethodPassGenerator.PassData[stepCount];
            for (int i = 0; i < stepCount; i++)
            {
                this.Steps[i] = new PostProcessingMethodPassGenerator.PassData();
                this.Steps[i].PP = new PostProcessMaterial();
            }

            this.sourcemap = new RenderTarget("Post Process Bloom Source Texture");
            // Must run after the source map exists and after the format is chosen, because it
            // reads both that format and Resolution from the base class.
            this.RebuildTextures(deviceContext);
            this.Steps[0].PP.PostProcessFilter = PostProcessFilterEnum.BrightPass;
            this.Steps[0].PP.PostProcessMap = this.sourcemap;
            this.Steps[0].UseTarget = null;
            this.Steps[0].PassResolution = resolution;
            this.Steps[0].Format = this.worldRenderTargetFormat;
            this.Steps[1].PP.PostProcessFilter = PostProcessFilterEnum.BloomBlur1;
            this.Steps[1].UseTarget = null;
            // Steps 1 to 4 set UseTemporarySource, whereas the bright pass reads the source map
            // directly through PostProcessMap.
            this.Steps[1].UseTemporarySource = true;
            this.Steps[1].PassResolution = resolution;
            this.Steps[1].Format = this.worldRenderTargetFormat;
            this.Steps[2].PP.PostProcessFilter = PostProcessFilterEnum.BloomBlur1;
            this.Steps[2].UseTarget = null;
            this.Steps[2].UseTemporarySource = true;
            this.Steps[2].PassResolution = resolution;
            this.Steps[2].Format = this.worldRenderTargetFormat;
            this.Steps[3].PP.PostProcessFilter = PostProcessFilterEnum.BloomBlur2;
            this.Steps[3].UseTarget = null;
            this.Steps[3].UseTemporarySource = true;
            this.Steps[3].PassResolution = resolution;
            this.Steps[3].Format = this.worldRenderTargetFormat;
            this.Steps[4].PP.PostProcessFilter = PostProcessFilterEnum.BloomBlur2;
            // Only the final step receives the source map as PostProcessAdd, so the first and last
            // steps both refer to the same target.
            this.Steps[4].PP.PostProcessAdd = this.sourcemap;
            this.Steps[4].UseTarget = null;
            this.Steps[4].UseTemporarySource = true;
            this.Steps[4].PassResolution = resolution;
            this.Steps[4].Format = this.worldRenderTargetFormat;
        }

        public override void FlushTextures()
        {
            // Keeps the RenderTarget object itself, so a later RebuildTextures can initialize it
            // again.
            this.sourcemap.DisposeDirectXTexture();
        }

        public override void RebuildTextures(IDeviceContext deviceContext)
        {
            // The guard makes repeated calls harmless, because an already initialized target is
            // left untouched.
            if (!this.sourcemap.IsInitialized())
            {
                this.sourcemap.InitializeRenderTarget(this.Resolution, false, this.worldRenderTargetFormat, deviceContext.GlobalDrawingSettings.AntialiasingLevel, deviceContext);
            }
        }

        public override RenderTarget GetSourceTexture()
        {
            return this.sourcemap;
        }

        public override int GetNumOverlayTextures()
        {
            return 1;
        }

        public override ITextureUsage GetOverlayTexture(int index)
        {
            // Index 0 is the only valid index, matching the count of 1 above, and any other index
            // returns null.
            if (index == 0)
            {
                return this.sourcemap;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Prefers 16-bit float, then 32-bit float, and otherwise returns R8G8B8A8_UNorm whatever
        /// the last check reports.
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
            else
            {
                drawHelpers.CanRenderTo(Format.R8G8B8A8_UNorm, false);

                return Format.R8G8B8A8_UNorm;
            }
        }

        #region IDisposable Support

        private bool _disposedValue; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            // A second call does nothing, so the source map is disposed at most once.
            if (!_disposedValue)
            {
                if (disposing)
                {
                    this.sourcemap?.Dispose();
                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Dispose(true) has already released the source map, so finalization is suppressed.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
