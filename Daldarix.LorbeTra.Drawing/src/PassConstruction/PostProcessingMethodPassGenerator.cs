using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.Drawing.Pass;
using SharpDX.DXGI;

namespace Daldarix.LorbeTra.Drawing.PassConstruction
{
    /// <summary>
    /// Base for all post processing methods.
    /// </summary>
    public abstract class PostProcessingMethodPassGenerator
    {
        /// <summary>
        /// The output size this generator was built for. The owner uses it as part of the cache
        /// key, together with Type.
        /// </summary>
        public Int2 Resolution
        {
            get;
        }

        /// <summary>
        /// The ordered filter steps. Each step's output feeds the next step, and the last step
        /// writes to the target set from outside.
        /// </summary>
        protected PassData[] Steps { get; set; }

        protected IToolKit ToolKit
        {
            get;
        }

        protected IPassGeneration PassGeneration
        {
            get;
        }

        public PostProcessingType Type { get; protected set; }

        /// <summary>
        /// The window output surface this generator belongs to, or null. The owner flushes the
        /// generator when that surface is destroyed.
        /// </summary>
        public SwapChainEntry AttachedToSwapChain
        {
            get
            {
                return attachedToSwapChain;
            }
            set
            {
                attachedToSwapChain = value;
            }
        }

        public bool IsComputeVersion
        {
            get; set;
        }

        private SwapChainEntry attachedToSwapChain;

        public virtual void PrepareForGeneratePasses(BaseFrameContext frame)
        {
        }

        public PostProcessingMethodPassGenerator(Int2 resolution, IPassGeneration passGeneration, IToolKit toolKit)
        {
            Resolution = resolution;
            this.PassGeneration = passGeneration;
            ToolKit = toolKit;
            IsComputeVersion = false;
        }

        public void SetInputPassRenderTarget(IDrawingPass drawingPass)
        {
            // Only custom, backbuffer and bitmap-dump targets get the input pass adjustment. Other
            // target types are left unchanged.
            if (drawingPass.DrawingTarget.TargetType == Base.TargetSurfaces.TargetCustom ||
                drawingPass.DrawingTarget.TargetType == Base.TargetSurfaces.TargetBackbuffer ||
                drawingPass.DrawingTarget.DumpToBitMap ||
                drawingPass.DrawingTarget.DumpToBitmapImage)
            {
                ControlInputPass(drawingPass);
            }
        }

        /// <summary>
        /// Modifies the DrawingPass so that the Post Processing source is
        /// available for writing
        /// D3D11 alows to read from the source and write to it at the same time, but not D3D9.
        /// </summary>
        /// <param name="drawingPass">Pass displaying dynamic materials.</param>
        protected virtual void ControlInputPass(IDrawingPass drawingPass)
        {
        }

        /// <summary>
        /// Generates the required passes for the post processing method. 
        /// </summary>
        public virtual IPassSequence GeneratePasses(BaseFrameContext frame, PostProcessingData postData)
        {
            // Textures are rebuilt before each generation, so GetSourceTexture below returns a
            // current target.
            RebuildTextures(frame.DeviceContext);
            PrepareForGeneratePasses(frame);

            IPassSequence passes = new PassSequence();
            passes.PassSequenceInput = GetSourceTexture();
            // The delegate lets the sequence's consumer redirect the scene pass into this method's
            // source texture.
            passes.SetContextToInputDelegate = SetInputPassRenderTarget;

            // If a pass requires an additional rendertarget, we use a temporary 
            // rendertarget from the frame context.
            RenderTarget temporaryTarget = null;

            for (int i = 0; i < Steps.Length; i++)
            {
                // Each pass is added before it is configured, so pass order matches step order.
                DrawingPass pass = new DrawingPass(frame, PassGeneration, Base.DrawingPassTypes.PostProcess);
                passes.Passes.Add(pass);

                // The camera is blocked from recalculating distances, since the pass draws only a
                // screen quad.
                pass.DrawingCamera.BlockDistanceRecalculation = true;
                pass.DrawingTarget.ClearColor = new Color4(0, 0, 0, 0);
                pass.DrawingTarget.EnableClearColor = true;
                pass.DrawingTarget.EnableClearDepth = true;

                // If data is used from the previous temporary target we assign it to the post processing map.
                if (Steps[i].UseTemporarySource)
                {
                    Steps[i].PP.PostProcessMap = temporaryTarget;
                    // The previous output may fill only part of its texture, so its viewport size
                    // is passed along for correct sampling.
                    Steps[i].PP.UsePartialResolution = Steps[i - 1].PassResolution;
                }

                // Also put the data to the second PostProcess map
                if (Steps[i].UseTemporarySourceAdd)
                {
                    Steps[i].PP.PostProcessAdd = temporaryTarget;
                    Steps[i].PP.UsePartialResolutionAdd = Steps[i - 1].PassResolution;
                }

                // Every step except the last one writes to a temporary or supplied target. The
                // last step's target is set by the caller of the sequence.
                if (i < Steps.Length - 1)
                {
                    // Either assign a temporary target for output, or use a supplied target in Passinfo.UseTarget.
                    if (Steps[i].UseTarget == null)
                    {
                        // Passing the current temporary target lets the manager avoid handing back
                        // the texture this step is reading from.
                        temporaryTarget = frame.DrawTargetManager.GetTemporaryRenderTarget(Steps[i].PassResolution, Steps[i].Format, 0, temporaryTarget, frame.DeviceContext);
                        pass.DrawingTarget.SetRenderTarget(temporaryTarget, true);
                    }
                    else
                    {
                        pass.DrawingTarget.SetRenderTarget(Steps[i].UseTarget, true);
                        // After a supplied target, the temporary target is reset to null, so the
                        // next step does not read a stale temporary target.
                        temporaryTarget = null;
                    }
                }
                else
                {
                    // This is the final pass, supplied by outside.
                    temporaryTarget = null;
                }

                // Define the sub-rendertarget used in this step.
                pass.DrawingTarget.SetRenderTargetViewport(Steps[i].PassResolution);

                // Draw the fullscreen quad with the associated post processing material.
                pass.DrawList.AddDrawable(Steps[i].PP, ToolKit.ScreenQuad, Matrix34.Identity);
            }

            return passes;
        }

        /// <summary>
        /// This function must release all vram resources and drop all memory.
        /// </summary>
        public abstract void FlushTextures();

        /// <summary>
        /// Builds the render textures for post processing.
        /// </summary>
        public abstract void RebuildTextures(IDeviceContext deviceContext);

        public abstract RenderTarget GetSourceTexture();
        public abstract int GetNumOverlayTextures();
        public abstract ITextureUsage GetOverlayTexture(int index);

        /// <summary>
        /// Helper class for post processing passes.
        /// </summary>
        protected class PassData
        {
            /// <summary>
            /// Size this step renders at. For example, a 1920x1080 source could have steps at
            /// 960x540 that draw only part of a reused target.
            /// </summary>
            public Int2 PassResolution { get; set; } = new Int2(0, 0);

            public RenderTarget UseTarget { get; set; }

            public bool UseTemporarySource { get; set; } = false;

            public bool UseTemporarySourceAdd { get; set; } = false;

            public Format Format { get; set; } = Format.R8G8B8A8_UNorm;

            public PostProcessMaterial PP { get; set; }
        }
    }
}
