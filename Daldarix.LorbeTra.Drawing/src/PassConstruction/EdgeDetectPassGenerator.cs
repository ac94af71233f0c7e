/*
 * Configures a one-step edge-detection post-processing pass whose filter reads from a render
 * target owned by this generator. The constructor creates that target, allocates it through
 * RebuildTextures, then points the single step's edge-color filter at it at the given resolution
 * in R8G8B8A8 format. ControlInputPass makes the scene pass that feeds it draw depth only, with
 * transparency and wireframe turned off. FlushTextures releases the DirectX texture and
 * RebuildTextures allocates only while it is uninitialized, so a flush followed by a rebuild
 * reallocates it, while a rebuild alone leaves an existing texture untouched.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using SharpDX.DXGI;
using System;
using static Daldarix.Common.Graphics.Material.MaterialDescription;
using static Daldarix.LorbeTra.Drawing.Low.PostProcessMaterial;

namespace Daldarix.LorbeTra.Drawing.PassConstruction {
    public class EdgeDetectPassGenerator : PostProcessingMethodPassGenerator, IDisposable {
        private readonly RenderTarget sourceMap;

        public EdgeDetectPassGenerator(Int2 resolution, IPassGeneration passGeneration, IDeviceContext deviceContext, IToolKit toolKit)
            : base(resolution, passGeneration, toolKit)
        {
            Type = PostProcessingType.EdgeDetect;
            sourceMap = new("Post Processing EdgeDetect Source");
            // sourceMap was just created and is still uninitialized, so the guard in
            // RebuildTextures lets this first allocation through.
            RebuildTextures(deviceContext);

            // 1 step, use own special render target
            Steps = new PassData[1];
            for (int k = 0; k < 1; ++k) {
                Steps[k] = new PassData();
                Steps[k].PP = new();
            }

            Steps[0].PP.PostProcessFilter = PostProcessFilterEnum.PostProcess_EdgeColor;
            Steps[0].PP.PostProcessMap = sourceMap;
            Steps[0].Format = Format.R8G8B8A8_UNorm;
            Steps[0].PassResolution = resolution;
            Steps[0].UseTarget = null;
        }

        protected override void ControlInputPass(IDrawingPass drawingPass)
        {
            SpecialOutputMaterial forceDepthMat = new SpecialOutputMaterial();
            forceDepthMat.OutputType = SpecialOutputEnum.DepthOnly;
            // Every drawn material is replaced by a depth-only output.
            drawingPass.DrawingState.MaterialOverride = forceDepthMat;

            drawingPass.DrawingState.AllowTransparency = false;
            drawingPass.DrawingState.AllowWireframe = false;
        }

        public override void FlushTextures() {
            sourceMap.DisposeDirectXTexture();
        }

        public override void RebuildTextures(IDeviceContext deviceContext) {
            if (!sourceMap.IsInitialized()) {
                // The sample count is read from the global antialiasing setting at allocation
                // time, so a later change to that setting only applies after a flush and rebuild.
                sourceMap.InitializeRenderTarget(Resolution, false, Format.R8G8B8A8_UNorm, deviceContext.GlobalDrawingSettings.AntialiasingLevel, deviceContext);
            }
        }

        public override int GetNumOverlayTextures() {
            return 1;
        }

        public override ITextureUsage GetOverlayTexture(int index) {
            // Only index 0 exists, matching GetNumOverlayTextures; any other index yields null
            // rather than throwing.
            if (index == 0) {
                return sourceMap;
            }
            else {
                return null;
            }
        }

        public override RenderTarget GetSourceTexture() {
            return sourceMap;
        }

        #region IDisposable Support
        private bool _disposedValue;

        protected virtual void Dispose(bool disposing) {
            // The flag makes repeated Dispose calls harmless; with disposing false, only the flag
            // is set.
            if (!_disposedValue) {
                if (disposing) {
                    sourceMap?.Dispose();
                }

                _disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose() {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
