/*
 * Sets up a single-pass line-drawing post-process that applies a hatching filter to a
 * full-resolution source map. It changes the input drawing pass so that the scene is drawn with a
 * velocity-only material override, with transparency disabled, wireframe allowed and non-part
 * items removed from the draw list. Only one render target exists, created through RebuildTextures
 * and exposed as both the source and the only overlay texture.
 */
#nullable disable
using System;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using Microsoft.Practices.ObjectBuilder;
using SharpDX.DXGI;

namespace Daldarix.LorbeTra.Drawing.PassConstruction
{
    public class LineDrawingPassGenerator : PostProcessingMethodPassGenerator, global::System.IDisposable
    {
        private readonly RenderTarget sourcemap;

        private bool _disposedValue;

        public LineDrawingPassGenerator(Common.Base.Types.Int2 resolution, IPassGeneration passGeneration, IDeviceContext deviceContext, IToolKit toolKit)
            : base(resolution, passGeneration, toolKit)
        {
            Type = PostProcessingType.LineDrawing;
            sourcemap = new RenderTarget("Post Processing LineDrawing Source");
            // The source map has to exist before step 0 references it.
            RebuildTextures(deviceContext);
            Steps = new PassData[1];
            for (int i = 0; i < 1; i++)
            {
                Steps[i] = new PassData();
                Steps[i].PP = new PostProcessMaterial();
            }
            // The hatching step reads the source map and writes at full resolution in 8-bit UNorm,
            // with no fixed target.
            Steps[0].PP.PostProcessFilter = MaterialDescription.PostProcessFilterEnum.HatchingPost;
            Steps[0].PP.PostProcessMap = sourcemap;
            Steps[0].Format = Format.R8G8B8A8_UNorm;
            Steps[0].PassResolution = resolution;
            Steps[0].UseTarget = null;
        }

        protected override void ControlInputPass(IDrawingPass drawingPass)
        {
            // A new override material is assigned on every call, so scene materials are replaced
            // by velocity-only output for this pass.
            SpecialOutputMaterial specialOutputMaterial = new SpecialOutputMaterial();
            specialOutputMaterial.OutputType = MaterialDescription.SpecialOutputEnum.VelocityOnly;
            drawingPass.DrawingState.MaterialOverride = specialOutputMaterial;
            drawingPass.DrawingState.AllowTransparency = false;
            drawingPass.DrawingState.AllowWireframe = true;
            // Strips everything that is not a part from the draw list, so only parts are drawn
            // into the source map.
            drawingPass.DrawList.RemoveAllNonPartsFromDrawList();
        }

        public override void FlushTextures()
        {
            sourcemap.DisposeDirectXTexture();
        }

        public override void RebuildTextures(IDeviceContext deviceContext)
        {
            // Creates the target only when it is missing, using the global antialiasing level;
            // FlushTextures makes it missing again.
            if (!sourcemap.IsInitialized())
            {
                sourcemap.InitializeRenderTarget(base.Resolution, useMipmaps: false, Format.R8G8B8A8_UNorm, deviceContext.GlobalDrawingSettings.AntialiasingLevel, deviceContext);
            }
        }

        public override int GetNumOverlayTextures()
        {
            return 1;
        }

        public override ITextureUsage GetOverlayTexture(int index)
        {
            // Index 0 is the only valid overlay, and every other index returns null.
            if (index == 0)
            {
                return sourcemap;
            }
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
            global::System.GC.SuppressFinalize(this);
        }
    }
    /// <summary>
    /// A plain data holder with public fields and no behavior in this file.
    /// </summary>
    internal class OverlayIdentifier
    {
        public OverlayTypes type;

        public int index;

        public int index2;

        public PostProcessMaterial mat;
    }
}
