/*
 * Sets up a one-step post-process that runs the Clown filter over a render target owned by this
 * class. It also changes the scene's input pass so that it draws with a blank-black special output
 * material, with transparency off and wireframe allowed. The constructor creates the target and
 * allocates it at once. FlushTextures releases only the GPU texture when the resolution changes,
 * and RebuildTextures allocates it again only while it is uninitialized, so a flush must be
 * followed by a rebuild before the next draw. The overlay accessor and the source accessor both
 * return that same target.
 */
using System;

using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using SharpDX;
using SharpDX.DXGI;

using static Daldarix.Common.Graphics.Material.MaterialDescription;
namespace Daldarix.LorbeTra.Drawing.PassConstruction
{
    public class ClownFilterPassGenerator : PostProcessingMethodPassGenerator, IDisposable
    {
        /// <summary>
        /// The filter step reads this target, and it is also overlay texture 0 and the source
        /// texture; this class disposes it.
        /// </summary>
        private readonly RenderTarget sourcemap;

        private bool _disposedValue;

        public ClownFilterPassGenerator(Int2 resolution, IPassGeneration passGeneration, IDeviceContext deviceContext, IToolKit toolKit) : base(resolution, passGeneration, toolKit)
        {
            // generate texture data
            Type = PostProcessingType.Clown;
            sourcemap = new RenderTarget("Post Processing Clown Source");
            // Allocating here means the target already exists when the step below references it;
            // later calls do nothing until FlushTextures releases the texture.
            RebuildTextures(deviceContext);

            // build clown filter pass
            Steps = new PassData[(int)ClownFilterSteps.Total_Num_Steps];
            // Every step gets its own PassData and material, so no step has a null PP; only
            // Write_ClownMap is configured below.
            for (int step = 0; step < (int)ClownFilterSteps.Total_Num_Steps; step++)
            {
                Steps[step] = new PassData();
                Steps[step].PP = new PostProcessMaterial();
            }

            Steps[(int)ClownFilterSteps.Write_ClownMap].PP.PostProcessFilter = PostProcessFilterEnum.Clown;
            Steps[(int)ClownFilterSteps.Write_ClownMap].PP.PostProcessMap = sourcemap;
            Steps[(int)ClownFilterSteps.Write_ClownMap].Format = SharpDX.DXGI.Format.R8G8B8A8_UNorm;
            Steps[(int)ClownFilterSteps.Write_ClownMap].PassResolution = resolution;
            Steps[(int)ClownFilterSteps.Write_ClownMap].UseTarget = null;
        }

        // called when resolution changes recreate textures if we have too
        public override void FlushTextures()
        {
            sourcemap.DisposeDirectXTexture();
        }

        // called right before the input has been recorded
        protected override void ControlInputPass(IDrawingPass drawingPass)
        {
            // A new material is built on each call, so no two input passes share one override
            // instance.
            SpecialOutputMaterial specialOutputMaterial = new SpecialOutputMaterial();
            specialOutputMaterial.OutputType = Common.Graphics.Material.MaterialDescription.SpecialOutputEnum.Blank_Black;
            // built special output material for this pass
            drawingPass.DrawingState.MaterialOverride = specialOutputMaterial;
            drawingPass.DrawingState.AllowTransparency = false;
            drawingPass.DrawingState.AllowWireframe = true;
        }

        // this is case that we alocate them
        public override void RebuildTextures(IDeviceContext deviceContext)
        {
            if (!sourcemap.IsInitialized())
            {
                // The format matches the step's Format above, and the antialiasing level is read
                // at allocation time, so a changed setting takes effect only after a flush and
                // rebuild.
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
            // Any index other than 0 yields null, which matches the count of 1.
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
            if (!_disposedValue)
            {
                // The flag makes repeated Dispose calls harmless; the target is released only on
                // the explicit path.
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
