/*
 * Builds the per-frame pass sequence for progressive accumulation, in which successive frames are
 * blended into one image. GenerateAccumulationPasses chains an accumulator pass, which blends the
 * accumulation input into the back buffer, with a blit pass that copies that back buffer out. It
 * then swaps the accumulation buffers. It also installs SetPassToAccumulationMode as the
 * sequence's input delegate, which changes lights and camera per pass using sampling sequences
 * indexed by the accumulation frame, so each frame samples differently. The running accumulation
 * count lives in the draw target manager, while the sample light IDs persist in this instance
 * across frames.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.Drawing.Pass;
using Daldarix.LorbeTra.Drawing.Shader.Base;
using System;
using System.Collections.Generic;
using static Daldarix.Common.Graphics.Material.MaterialDescription;

namespace Daldarix.LorbeTra.Drawing.PassConstruction
{
    public class AccumulationPassGenerator : IAccumulationPassGenerator
    {
        private readonly IShadowPassGenerator shadowPassGenerator;
        private readonly IPassGeneration passGeneration;
        private readonly IGlobalDrawingSettings globalDrawingSettings;
        private readonly IToolKit toolKit;
        /// <summary>
        /// Grows on demand in GetLightIDGuid, so the i-th sample light keeps the same ID on every
        /// frame for the life of this generator.
        /// </summary>
        private readonly List<Guid> accumulationLightIDs = new List<Guid>();

        public AccumulationPassGenerator(IShadowPassGenerator shadowPassGenerator,
                                         IPassGeneration passGeneration,
                                         IGlobalDrawingSettings globalDrawingSettings,
                                         IToolKit toolKit)
        {
            this.shadowPassGenerator = shadowPassGenerator;
            this.passGeneration = passGeneration;
            this.globalDrawingSettings = globalDrawingSettings;
            this.toolKit = toolKit;
        }

        /// <summary>
        /// This function is called for every state object generated from the accumulation frame, 
        /// and allows for simple perturbation of the drawing state for that generated pass.
        /// </summary>
        /// <param name="pass">The generated pass to set up.</param>
        void SetPassToAccumulationMode(IDrawingPass pass)
        {
            // FrameBlending passes are left unperturbed, so blending mode gets no light sampling
            // or jitter, only the blend done by the accumulator pass.
            if (pass.FrameContext.AccumulationMode == AccumulationModes.None ||
                pass.FrameContext.AccumulationMode == AccumulationModes.FrameBlending)
            {
                return;
            }

            if (pass.DrawingPassType == DrawingPassTypes.World && globalDrawingSettings.EnablePostMoveBRDFSampling)
            {
                var frame = pass.FrameContext.AccumulationFrame;
                // With PostMoveBRDFLightsSampleCount N = 4, frames 1, 5, 9 and so on are base
                // frames; frames 2 to 4 and 6 to 8 replace the lights with sample lights.
                var isBaseFrame = (frame - 1) % globalDrawingSettings.PostMoveBRDFLightsSampleCount == 0;
                // For N = 4 and frame 6: patternBaseFrame = 5 / 4 - 1 = 0, and the next line gives
                // patternFrame = 6 - 1 = 5. For frame 2 it is 1 / 4 - 1 = -1, giving patternFrame
                // 2.
                var patternBaseFrame = (frame - 1) / globalDrawingSettings.PostMoveBRDFLightsSampleCount - 1;
                var patternFrame = frame - (patternBaseFrame + 1);

                if (!isBaseFrame)
                {
                    // Scene lights are dropped on sampling frames so only the environment sample
                    // directions light this pass.
                    pass.DrawingLighting.ClearLights();

                    // The loop count is PostMoveBRDFSampleCount, a different setting from the N
                    // that sets the base-frame period.
                    for (int i = 0; i < globalDrawingSettings.PostMoveBRDFSampleCount; ++i)
                    {
                        var data = new LightData();
                        data.LightID = GetLightIDGuid(i);
                        data.LightIntensity = new Float4(0, 0, 0, 0);
                        data.LightType = LightType.EnvironmentSample;
                        // The sequence index patternFrame * count + i gives every light of every
                        // sampling frame its own stratified direction; for count 2 and
                        // patternFrame 5 the indices are 10 and 11.
                        data.LightPosition = SamplingPatterns.StratifiedSphereSequence(
                          patternFrame * globalDrawingSettings.PostMoveBRDFSampleCount + i);

                        IShadowMapSet set = null;

                        // With shadowing off, the light is added with a null shadow map set.
                        if (globalDrawingSettings.EnablePostMoveBRDFShadowing)
                        {
                            set = shadowPassGenerator.RequestShadowMap(data, pass.DeviceContext);
                        }

                        pass.DrawingLighting.AddLight(data, set);
                    }

                    // IBL is turned off on sampling frames as well as on base frames.
                    pass.DrawingState.DisableIBLLighting = true;
                }
                else
                {
                    // Base frames keep the scene lights and scale them by N.
                    pass.DrawingLighting.AmplifyLighting(globalDrawingSettings.PostMoveBRDFLightsSampleCount);
                    pass.DrawingState.DisableIBLLighting = true;
                }
            }

            if (pass.DrawingPassType == DrawingPassTypes.World ||
                pass.DrawingPassType == DrawingPassTypes.Selection)
            {
                // All three conditions must hold; a camera without a set focal point keeps its eye
                // unjittered.
                if (globalDrawingSettings.EnablePostMoveAccumulationDepthOfField &&
                    pass.DrawingCamera.EnableDepthOfField &&
                    pass.DrawingCamera.FocalPointSet)
                {
                    var focalPoint = pass.DrawingCamera.FocalPoint;
                    var aperture = pass.DrawingCamera.ApertureRadius * globalDrawingSettings.DepthOfFieldApertureExaggeration;

                    //
                    // Create a stratified DOF jitter scaled by the aperture
                    // Apply the jitter to the eyepoint (DOF works by averaging multiple viewpoints)
                    //
                    var jitter = SamplingPatterns.StratifiedDiscSequence(pass.FrameContext.AccumulationFrame);
                    // The eye starts at the camera matrix's d row and is shifted within the plane
                    // spanned by axes a and b by the disc jitter times the exaggerated aperture.
                    var usableEye = pass.DrawingCamera.ViewFrustum.CameraMatrix.d;
                    usableEye += pass.DrawingCamera.ViewFrustum.CameraMatrix.a * jitter.X * aperture;
                    usableEye += pass.DrawingCamera.ViewFrustum.CameraMatrix.b * jitter.Y * aperture;

                    // The camera is re-aimed from the shifted eye at the fixed focal point, so
                    // points on that focal point stay aligned across frames while others spread.
                    // The up vector is read before the assignment, so it is the unmodified b axis.
                    pass.DrawingCamera.ViewFrustum.CameraMatrix = Matrix34.LookAt(
                      usableEye,
                      focalPoint,
                      pass.DrawingCamera.ViewFrustum.CameraMatrix.b);
                }

                if (globalDrawingSettings.EnablePostMoveAccumulationMultisampleCameraJitter)
                {
                    // Each accumulation frame gets a different sub-pixel offset. The offset is
                    // multiplied by ShiftCrop, then scaled by 1.5 over the target resolution on
                    // each axis.
                    var jitter = SamplingPatterns.StratifiedPlaneSequence(pass.FrameContext.AccumulationFrame);
                    var cameraSampleDistance = pass.DrawingTarget.TargetResolution;

                    var jitterCenter = pass.DrawingCamera.ViewFrustum.ShiftCenter;
                    jitter *= pass.DrawingCamera.ViewFrustum.ShiftCrop;
                    // For a width of 1920 and a scaled jitter X of 0.5, the centre moves by 0.5 *
                    // 1.5 / 1920, about 0.00039.
                    jitterCenter.X += jitter.X * (1.5f / cameraSampleDistance.x);
                    jitterCenter.Y += jitter.Y * (1.5f / cameraSampleDistance.y);
                    pass.DrawingCamera.ViewFrustum.ShiftCenter = jitterCenter;
                }
            }
        }

        /// <summary>
        /// This function generates all accumulation passes from the accumulation frame.
        /// </summary>
        public IPassSequence GenerateAccumulationPasses(BaseFrameContext frame)
        {
            // With no accumulation the caller receives null instead of a sequence.
            if (frame.AccumulationMode == AccumulationModes.None)
            {
                return null;
            }

            var subPassSequence = new PassSequence();

            // The accumulation input is the target that the delegate-adjusted passes draw into,
            // and the accumulator pass reads it back as its source.
            subPassSequence.PassSequenceInput = frame.DrawTargetManager.GetAccumulationInput(
                frame.DeviceContext, frame.DrawControl, frame.Viewport.Size.ToInt2());

            subPassSequence.SetContextToInputDelegate = SetPassToAccumulationMode;

            // If the input has not been written as a render target yet, the accumulator pass is
            // forced into Clear mode, so no stale history is blended in.
            bool forceClear = !subPassSequence.PassSequenceInput.IsWrittenRenderTarget();

            subPassSequence.Passes.Add(GenerateAccumulatorPass(frame, forceClear));
            subPassSequence.Passes.Add(GenerateAccumulationBlitPass(frame));

            // Both passes fetched their buffers before this swap, so they keep the buffers as they
            // were before it.
            frame.DrawTargetManager.SwapAccumulationBuffer(frame.DeviceContext, frame.DrawControl, frame.Viewport.Size.ToInt2());

            return subPassSequence;
        }

        /// <summary>
        /// This function constructs the drawing pass that performs the framebuffer blending (accumulation) logic
        /// </summary>
        IDrawingPass GenerateAccumulatorPass(BaseFrameContext frame, bool forceClear)
        {
            var pass = new DrawingPass(frame, passGeneration, DrawingPassTypes.Accumulator);
            var accumulatorMode = frame.AccumulationMode;

            pass.DrawingTarget.SetRenderTarget(frame.DrawTargetManager.GetAccumulationBackBuffer(
                frame.DeviceContext, frame.DrawControl, frame.Viewport.Size.ToInt2()), true);

            // A forced clear overrides the frame's mode, which also resets the stored accumulation
            // count to 1 below.
            if (forceClear)
            {
                accumulatorMode = AccumulationModes.Clear;
            }

            // Depth is always cleared; colour is cleared to black only when restarting
            // accumulation.
            pass.DrawingTarget.EnableClearDepth = true;
            pass.DrawingTarget.EnableClearColor = false;

            if (accumulatorMode == AccumulationModes.Clear)
            {
                pass.DrawingTarget.EnableClearColor = true;
                pass.DrawingTarget.ClearColor = Color4.Black;
            }

            var material = new PostProcessMaterial();
            material.PostProcessMap = frame.DrawTargetManager.GetAccumulationInput(
                frame.DeviceContext, frame.DrawControl, frame.Viewport.Size.ToInt2());

            material.PostProcessFilter = PostProcessFilterEnum.Copy;

            switch (accumulatorMode)
            {
                case AccumulationModes.Clear:
                    {
                        // A blend value of 1 copies the input as is, starting a new history of one
                        // frame.
                        material.CopyBlendValue = 1.0f;
                        frame.DrawTargetManager.SetAccumulationCount(
                            frame.DrawControl, frame.Viewport.Size.ToInt2(), 1);
                        break;
                    }
                case AccumulationModes.FrameAveraging:
                    {
                        material.PostProcessFilter = PostProcessFilterEnum.CopyBlend;
                        int accumulationCount = frame.DrawTargetManager.GetAccumulationCount(
                            frame.DrawControl, frame.Viewport.Size.ToInt2());

                        // The value shrinks as frames build up: with a stored count of 3 it is 1 /
                        // 4 = 0.25, and the count stored back becomes 4.
                        material.CopyBlendValue = 1.0f / (accumulationCount + 1);
                        material.PostProcessAdd = frame.DrawTargetManager.GetAccumulationFrontBuffer(
                            frame.DeviceContext, frame.DrawControl, frame.Viewport.Size.ToInt2());

                        // The count is stored per draw control and viewport size, so it is read
                        // back on the next frame's call.
                        frame.DrawTargetManager.SetAccumulationCount(
                            frame.DrawControl, frame.Viewport.Size.ToInt2(), accumulationCount + 1);
                        break;
                    }
                case AccumulationModes.FrameBlending:
                    {
                        material.PostProcessFilter = PostProcessFilterEnum.CopyBlend;
                        // FrameBlending uses a fixed per-frame blend value from the frame context
                        // and leaves the accumulation count unchanged.
                        material.CopyBlendValue = frame.AccumulationBlendValue;
                        material.PostProcessAdd = frame.DrawTargetManager.GetAccumulationFrontBuffer(
                            frame.DeviceContext, frame.DrawControl, frame.Viewport.Size.ToInt2());
                        break;
                    }
            }

            // A full-screen quad with an identity transform runs the post-process material over
            // the whole target.
            pass.DrawList.AddDrawable(material, toolKit.ScreenQuad, Matrix34.Identity);

            return pass;
        }

        /// <summary>
        /// This function constructs the drawing pass that performs the frontbuffer blending (accumulation) logic
        /// </summary>
        IDrawingPass GenerateAccumulationBlitPass(BaseFrameContext frame)
        {
            // No render target is set here, so the pass draws to the target the DrawingPass sets
            // up. Both colour and depth are cleared before the copy.
            var pass = new DrawingPass(frame, passGeneration, DrawingPassTypes.AccumulationDraw);
            pass.DrawingTarget.EnableClearColor = true;
            pass.DrawingTarget.EnableClearDepth = true;

            var material = new PostProcessMaterial();
            material.PostProcessFilter = PostProcessFilterEnum.Copy;
            // The blit reads the same back buffer the accumulator pass has just written.
            material.PostProcessMap = frame.DrawTargetManager.GetAccumulationBackBuffer(
                frame.DeviceContext, frame.DrawControl, frame.Viewport.Size.ToInt2());

            pass.DrawList.AddDrawable(material, toolKit.ScreenQuad, Matrix34.Identity);
            return pass;
        }
        
        Guid GetLightIDGuid(int sample)
        {
            // The list is extended with fresh Guids up to the requested index, so IDs are created
            // once and then reused.
            while (sample >= accumulationLightIDs.Count)
            {
                accumulationLightIDs.Add(Guid.NewGuid());
            }
            return accumulationLightIDs[sample];
        }
    }
}
