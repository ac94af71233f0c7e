/*
 * Runs one frame's drawing in a fixed order: prepare the source sequence, generate and prepare the
 * support passes, draw the support passes, draw the source sequence, optionally present, then
 * raise the profiling events. PrepareSequence and DrawPreparedSequence share one
 * DrawingPerformance. Each prepared sequence appends its own block of PassTiming entries and
 * remembers the index where that block starts, so later per-pass writes land in the right slots.
 * The flusher is chosen once per frame and is called after every timed step. If loading fails for
 * either sequence, nothing is drawn and no profiling event is raised for the frame.
 */
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.LocalizationResources.DrawingResources;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Interfaces;

namespace Daldarix.LorbeTra.Drawing.Manage
{
    /// <summary>
    /// Draws a frame's pass sequence on the device. The sequence is loaded onto the GPU, culled,
    /// sorted, given its shaders and set up; setting up asks for the shadow, environment and
    /// planar reflection maps its drawables use, so the support passes that build those maps are
    /// generated then and drawn before the sequence itself. Timings go to the profiling listeners.
    /// </summary>
    public class PassSequenceDrawer : IPassSequenceDrawer
    {
        /// <summary>
        /// Injected stage services; each one is called only at its point in the frame order
        /// described above.
        /// </summary>
        private readonly ICullPass cullPass;
        private readonly ISetupPass setupPass;
        private readonly ILoadPass loadPass;
        private readonly IDrawPass drawPass;
        private readonly IPostDrawPass postDrawPass;
        private readonly IPassGeneration passGeneration;
        private readonly IDrawProfiling drawProfiling;

        public PassSequenceDrawer(ICullPass cullPass, ISetupPass setupPass, ILoadPass loadPass, IDrawPass drawPass,
            IPostDrawPass postDrawPass, IPassGeneration passGeneration, IDrawProfiling drawProfiling)
        {
            this.cullPass = cullPass;
            this.setupPass = setupPass;
            this.loadPass = loadPass;
            this.drawPass = drawPass;
            this.postDrawPass = postDrawPass;
            this.passGeneration = passGeneration;
            this.drawProfiling = drawProfiling;
        }

        public void DrawContextPasses(BaseFrameContext frame, IPassSequence sourcePasses, bool doPresent, IProgressState progressState)
        {
            // The count goes up before anything can fail, so a frame that returns early is still
            // counted.
            frame.FrameCount++;

            var performance = new DrawingPerformance();
            // The device-context flusher is built only when sync profiling is on; every timed step
            // below calls SyncFlush before reading the timer.
            SyncFlushWrapper flusher = drawProfiling.ProfilingWithSyncActive
                ? (SyncFlushWrapper)new ActiveSyncFlushWrapper(frame.DeviceContext)
                : new InactiveSyncFlushWrapper();

            // Index of the first PassTiming entry of the source sequence; DrawPreparedSequence
            // needs it to address the same entries later.
            int firstTiming;
            using (progressState.CreateTask(0.2f, DrawingResource.PassSequenceDrawer_Setting_up_Passes_ProgressState))
            {
                if (!PrepareSequence(sourcePasses, flusher, performance, progressState, out firstTiming))
                {
                    // An early return skips support generation, drawing, presenting and both
                    // profiling events.
                    return;
                }
            }

            double start = FrameworkTimer.GetTime();
            // This may return null or an empty sequence; then no support work is done and
            // SupportPassBuildTime keeps its default.
            IPassSequence supportPasses = passGeneration.GenerateSupportPasses(frame);
            performance.PassGenerationTime = Milliseconds(start);

            if (supportPasses != null && supportPasses.Passes.Count > 0)
            {
                start = FrameworkTimer.GetTime();
                int firstSupportTiming;
                // Support timings are appended after the source's, so with 3 source passes they
                // occupy entries 3 onward and firstSupportTiming is 3.
                if (!PrepareSequence(supportPasses, flusher, performance, progressState, out firstSupportTiming))
                {
                    // A support load failure drops the whole frame, including the already prepared
                    // source sequence.
                    return;
                }
                DrawPreparedSequence(supportPasses, firstSupportTiming, flusher, performance, progressState);
                // This span covers support preparation and drawing, so it overlaps the LoadTime
                // and per-pass times already recorded for the support passes.
                performance.SupportPassBuildTime = Milliseconds(start);
            }

            // The source passes are drawn only after all support passes have been drawn and
            // post-drawn.
            DrawPreparedSequence(sourcePasses, firstTiming, flusher, performance, progressState);

            if (doPresent)
            {
                start = FrameworkTimer.GetTime();
                postDrawPass.PresentSwapChain(sourcePasses, frame);
                flusher.SyncFlush();
                performance.PresentTime = Milliseconds(start);
            }

            // Both listeners get the same event args, and both fire when both profiling modes are
            // active.
            var eventArgs = new PassProfilingEventArgs(sourcePasses, performance);
            if (drawProfiling.ProfilingWithSyncActive)
            {
                drawProfiling.OnProfilingWithSyncActive(this, eventArgs);
            }
            if (drawProfiling.ProfilingWithoutSyncActive)
            {
                drawProfiling.OnProfilingWithoutSyncActive(this, eventArgs);
            }
        }

        /// <summary>
        /// Loads, culls, sorts, builds shaders and sets up every pass. Returns false when the GPU
        /// data could not be loaded; nothing is drawn then.
        /// </summary>
        private bool PrepareSequence(IPassSequence passSequence, SyncFlushWrapper flusher, DrawingPerformance performance,
            IProgressState progressState, out int firstTiming)
        {
            // Taken before AppendPasses grows the list, this is the offset of this sequence's
            // first entry.
            firstTiming = performance.PassesTiming.Count;

            double start = FrameworkTimer.GetTime();
            // On failure no timings are appended for this sequence, so a later sequence's offsets
            // stay consistent.
            if (!loadPass.LoadGPUData(passSequence, progressState))
            {
                return false;
            }
            flusher.SyncFlush();
            performance.LoadTime += Milliseconds(start);

            // The firstTiming + i indexing below relies on this adding one entry per pass.
            performance.AppendPasses(passSequence.Passes.Count);

            using (progressState.CreateTask(0.5f, DrawingResource.PassSequenceDrawer_Culling_and_Building_Shaders_ProgressState))
            {
                for (int i = 0; i < passSequence.Passes.Count; i++)
                {
                    IDrawingPass pass = passSequence.Passes[i];
                    PassTiming timing = performance.PassesTiming[firstTiming + i];
                    timing.DrawingPassType = pass.DrawingPassType;

                    start = FrameworkTimer.GetTime();
                    // Per pass, drawables are culled and the render list is sorted before shaders
                    // are built, so shaders are only built for what remains.
                    cullPass.CullUnavailableDrawables(pass);
                    cullPass.RecalculateClippingPlanes(pass);
                    cullPass.CullContextRenderList(pass);
                    cullPass.DoDrawableSorting(pass);
                    setupPass.BuildShaders(pass, progressState);
                    // ShaderBuildTime therefore also includes the cull and sort steps.
                    timing.ShaderBuildTime = Milliseconds(start);
                }
            }

            // Setup runs in a second loop, after every pass has been culled and given its shaders,
            // and receives the pass's index in the sequence.
            for (int i = 0; i < passSequence.Passes.Count; i++)
            {
                start = FrameworkTimer.GetTime();
                setupPass.Setup(passSequence.Passes[i], i);
                flusher.SyncFlush();
                performance.PassesTiming[firstTiming + i].SetupTime = Milliseconds(start);
            }

            return true;
        }

        private void DrawPreparedSequence(IPassSequence passSequence, int firstTiming, SyncFlushWrapper flusher,
            DrawingPerformance performance, IProgressState progressState)
        {
            for (int i = 0; i < passSequence.Passes.Count; i++)
            {
                IDrawingPass pass = passSequence.Passes[i];
                PassTiming timing = performance.PassesTiming[firstTiming + i];

                // Each pass reports progress as step i of the pass count, under a text chosen by
                // its pass type.
                using (progressState.CreateTask(i, passSequence.Passes.Count, GetProgressText(pass.DrawingPassType)))
                {
                    double start = FrameworkTimer.GetTime();
                    // The draw pass receives the flusher so it can sync inside its own work.
                    drawPass.DrawDrawingPass(pass, flusher, progressState);
                    flusher.SyncFlush();
                    timing.DrawTime = Milliseconds(start);

                    start = FrameworkTimer.GetTime();
                    postDrawPass.PostDrawDrawingPass(pass);
                    flusher.SyncFlush();
                    timing.PostDrawTime = Milliseconds(start);
                }
            }
        }

        /// <summary>
        /// Related pass types share one message; any type not listed gets the generic drawing-data
        /// text.
        /// </summary>
        private static string GetProgressText(DrawingPassTypes passType)
        {
            switch (passType)
            {
                case DrawingPassTypes.World:
                    return DrawingResource.PassSequenceDrawer_Drawing_Scene_ProgressState;
                case DrawingPassTypes.ShadowMap:
                case DrawingPassTypes.ModelEnvironmentShadowMap:
                    return DrawingResource.PassSequenceDrawer_Building_Shadow_Maps_ProgressState;
                case DrawingPassTypes.EnvironmentMap:
                    return DrawingResource.PassSequenceDrawer_Building_Environment_Maps_ProgressState;
                case DrawingPassTypes.PlanarReflectionMap:
                    return DrawingResource.PassSequenceDrawer_Building_Planar_Reflection_Maps_ProgressState;
                case DrawingPassTypes.PostProcess:
                    return DrawingResource.PassSequenceDrawer_Postprocessing_ProgressState;
                case DrawingPassTypes.Accumulator:
                case DrawingPassTypes.AccumulationDraw:
                    return DrawingResource.PassSequenceDrawer_Supersampling_ProgressState;
                case DrawingPassTypes.Overlay:
                case DrawingPassTypes.MouseOver:
                    return DrawingResource.PassSequenceDrawer_Drawing_Overlays_ProgressState;
                case DrawingPassTypes.Selection:
                case DrawingPassTypes.SelectionEdgePass:
                    return DrawingResource.PassSequenceDrawer_Drawing_Current_Selection_ProgressState;
                case DrawingPassTypes.Picking:
                case DrawingPassTypes.PickingFace:
                    return DrawingResource.PassSequenceDrawer_Picking_ProgressState;
                case DrawingPassTypes.PickingPosition:
                    return DrawingResource.PassSequenceDrawer_Picking_Position_ProgressState;
                default:
                    return DrawingResource.PassSequenceDrawer_Building_Drawing_Data_ProgressState;
            }
        }

        /// <summary>
        /// The timer difference is multiplied by 1000, so a start of 10.0 read at 10.0125 gives
        /// 12.5 ms.
        /// </summary>
        private static float Milliseconds(double start)
        {
            return (float)((FrameworkTimer.GetTime() - start) * 1000.0);
        }
    }
}
