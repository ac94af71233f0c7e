using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Low;
using System;
using static Daldarix.Common.Graphics.Material.MaterialDescription;

namespace Daldarix.LorbeTra.Drawing.PassConstruction
{
    /// <summary>
    /// Post process whose only texture, sourcemap, serves both as the filter input and as the
    /// single overlay output.
    /// </summary>
    public class AlphaOutPostPassGenerator : PostProcessingMethodPassGenerator, IDisposable
    {
        private readonly RenderTarget sourcemap;

        private bool _disposedValue;

        /// <summary>
        /// Simplest of all post processes - it writes a texture containing
        /// the alpha channel of the original final render.
        /// </summary>
        public AlphaOutPostPassGenerator(Int2 resolution, Interfaces.IPassGeneration passGeneration, IDeviceContext deviceContext, IToolKit toolKit) : base(resolution, passGeneration, toolKit)
        {
            // generate texture data
            Type = PostProcessingType.AlphaOut;
            sourcemap = new RenderTarget("Post Processing AlphaOut Source");
            // This runs before Steps exist, and it only allocates when sourcemap is not
            // initialized. Repeated calls do nothing until FlushTextures releases the texture.
            RebuildTextures(deviceContext);

            // build alpha out pass
            Steps = new PassData[(int)AlphaOutPostPassSteps.Total_Num_Steps];
            // Every step gets its own PassData and PostProcessMaterial, so no step is left with a
            // null PP.
            for (int step = 0; step < (int)AlphaOutPostPassSteps.Total_Num_Steps; step++)
            {
                Steps[step] = new PassData();
                Steps[step].PP = new PostProcessMaterial();
            }

            Steps[(int)AlphaOutPostPassSteps.Write_Alpha_Out].PP.PostProcessFilter = PostProcessFilterEnum.AlphaOut;
            Steps[(int)AlphaOutPostPassSteps.Write_Alpha_Out].PP.PostProcessMap = sourcemap;
            Steps[(int)AlphaOutPostPassSteps.Write_Alpha_Out].Format = SharpDX.DXGI.Format.R8G8B8A8_UNorm;
            Steps[(int)AlphaOutPostPassSteps.Write_Alpha_Out].PassResolution = resolution;
            Steps[(int)AlphaOutPostPassSteps.Write_Alpha_Out].UseTarget = null;
        }

        // called when resolution changes recreate textures if we have too
        public override void FlushTextures()
        {
            // Only the DirectX texture is released. The RenderTarget object stays, so
            // RebuildTextures can initialize it again at the new Resolution.
            sourcemap.DisposeDirectXTexture();
        }

        // called right before the input has been recorded
        protected override void ControlInputPass(Interfaces.IDrawingPass drawingPass)
        {
            // no manipulation needed for this one
        }

        // this is case that we alocate them
        public override void RebuildTextures(IDeviceContext deviceContext)
        {
            if (!sourcemap.IsInitialized())
            {
                // The format matches the Write_Alpha_Out step format. The size comes from
                // Resolution rather than a constructor argument, so a rebuild picks up a changed
                // resolution.
                sourcemap.InitializeRenderTarget(Resolution, false, SharpDX.DXGI.Format.R8G8B8A8_UNorm,
                       deviceContext.GlobalDrawingSettings.AntialiasingLevel, deviceContext);
            }
        }

        // how many overlay textures provide in this case it is one 
        public override int GetNumOverlayTextures()
        {
            return 1;
        }

        public override Interfaces.ITextureUsage GetOverlayTexture(int index)
        {
            // Any index other than 0 yields null, which agrees with GetNumOverlayTextures
            // returning 1.
            if (index == 0)
                return sourcemap;
            else
                return null;
        }

        public override RenderTarget GetSourceTexture()
        {
            return sourcemap;
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls harmless. sourcemap is released only on the
            // explicit path.
            if (!_disposedValue)
            {
                if (disposing)
                {
                    sourcemap?.Dispose();
                }
                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
