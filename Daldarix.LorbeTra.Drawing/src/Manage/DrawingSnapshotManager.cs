/*
 * Takes offscreen snapshots of drawing strategies on one device adapter context, through the
 * drawing manager. Every frame goes through PrepareFrame, which gives it the strategy, the
 * settings, a target of the requested size and this manager's device context. Single snapshots
 * draw one BaseFrameContext straight into the result. Accumulated snapshots go through
 * DrawAccumulated, which draws numbered frames with DrawFrame and hands the last one to a
 * FinalFrameDrawer that picks the output type.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Framework;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Exchange.Imaging.Types;
using Daldarix.LocalizationResources.DrawingResources;
using Daldarix.LorbeTra.Drawing.Interfaces;

namespace Daldarix.LorbeTra.Drawing.Manage
{
    /// <summary>
    /// Draws strategies into offscreen images on its own adapter, so no viewport is disturbed.
    /// Accumulated snapshots draw the same strategy several times and average the frames; the
    /// last frame is the one read back. A result is null when a frame could not be drawn.
    /// </summary>
    public class DrawingSnapshotManager : IDrawingSnapshotManager
    {
        /// <summary>
        /// Lets DrawAccumulated share one loop for bitmap, image and stream results by taking the
        /// final draw as a function.
        /// </summary>
        private delegate T FinalFrameDrawer<T>(BaseFrameContext frame);

        private readonly IDrawingManager drawingManager;
        private readonly IDeviceAdapterContext deviceAdapterContext;

        public DrawingSnapshotManager(IDrawingManager drawingManager, IDeviceAdapterContext deviceAdapterContext)
        {
            this.drawingManager = drawingManager;
            this.deviceAdapterContext = deviceAdapterContext;
        }

        #region IDrawingSnapshotManager Members

        public BitmapImage DoSimpleSnapshot(IDrawingStrategy strategy, DrawingSettings settings, Int2 size, bool includeAlpha, IProgressState progressState)
        {
            return drawingManager.DrawFrameIntoBitmapImage(PrepareFrame(new BaseFrameContext(), strategy, settings, size), includeAlpha, progressState);
        }

        public MemoryStream DoSimpleSnapshotIntoMemoryStream(IDrawingStrategy strategy, DrawingSettings settings, Int2 size, IProgressState progressState)
        {
            return drawingManager.DrawFrameIntoMemoryStream(PrepareFrame(new BaseFrameContext(), strategy, settings, size), progressState);
        }

        /// <summary>
        /// Each strategy gives one frame of the accumulation, so the image is the average of what
        /// the strategies draw.
        /// </summary>
        public MemoryStream DoSimpleMultiStrategySnapshotIntoMemoryStream(IList<IDrawingStrategy> strats, DrawingSettings settings, Int2 size, IProgressState progressState)
        {
            using (progressState.CreateTask(1.0f, DrawingResource.DrawingSnapshotManager_Multiframe_Snapshot_ProgressState))
            {
                // With two strategies, strats[0] is drawn as frame 1 through DrawFrame and
                // strats[1] as frame 2 into the stream. An empty list draws nothing and gives
                // null.
                for (int i = 0; i < strats.Count; i++)
                {
                    // The frame is prepared before its progress subtask opens; no initialization
                    // delegate is offered here.
                    var frame = PrepareFrame(new AccumulatorSimpleFrameContext(i + 1), strats[i], settings, size);
                    // Subtask i of strats.Count, so each strategy takes an equal share of the
                    // outer task.
                    using (progressState.CreateTask(i, strats.Count))
                    {
                        if (i == strats.Count - 1)
                        {
                            return drawingManager.DrawFrameIntoMemoryStream(frame, progressState);
                        }

                        // A frame that cannot be drawn ends the snapshot with null, and the frames
                        // after it are not drawn.
                        if (!drawingManager.DrawFrame(frame, progressState, false))
                        {
                            return null;
                        }
                    }
                }
            }

            return null;
        }

        public BitmapImage DoAccumulatedSnapshot(IDrawingStrategy strategy, DrawingSettings settings, int accumulationCount, Int2 size, bool includeAlpha, IProgressState progressState, AccumulationFrameInitializationDelegate frameInitializationDelegate)
        {
            return DrawAccumulated(strategy, settings, accumulationCount, size, progressState, frameInitializationDelegate,
                frame => drawingManager.DrawFrameIntoBitmapImage(frame, includeAlpha, progressState));
        }

        public Image DoAccumulatedSnapshotIntoImage(IDrawingStrategy strategy, DrawingSettings settings, int accumulationCount, Int2 size, bool includeAlpha, IProgressState progressState, AccumulationFrameInitializationDelegate frameInitializationDelegate)
        {
            return DrawAccumulated(strategy, settings, accumulationCount, size, progressState, frameInitializationDelegate,
                frame => drawingManager.DrawFrameIntoDaldarixImage(frame, includeAlpha, progressState));
        }

        public MemoryStream DoAccumulatedSnapshotIntoMemoryStream(IDrawingStrategy strategy, DrawingSettings settings, int accumulationCount, Int2 size, IProgressState progressState, AccumulationFrameInitializationDelegate frameInitializationDelegate)
        {
            return DrawAccumulated(strategy, settings, accumulationCount, size, progressState, frameInitializationDelegate,
                frame => drawingManager.DrawFrameIntoMemoryStream(frame, progressState));
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Draws frames 1 to accumulationCount (at least one); the delegate sees each frame before
        /// it is drawn.
        /// </summary>
        private T DrawAccumulated<T>(IDrawingStrategy strategy, DrawingSettings settings, int accumulationCount, Int2 size, IProgressState progressState,
            AccumulationFrameInitializationDelegate frameInitializationDelegate, FinalFrameDrawer<T> drawFinalFrame) where T : class
        {
            // Zero or a negative count still draws one frame: Max(1, 0) is 1, and that frame is
            // both first and final, so it goes straight to drawFinalFrame.
            int frameCount = System.Math.Max(1, accumulationCount);

            using (progressState.CreateTask(1.0f, DrawingResource.DrawingSnapshotManager_Accumulating_Snapshot_ProgressState))
            {
                // With accumulationCount 4, frames 1 to 3 go through DrawFrame, and frame 4 is
                // drawn into the result by drawFinalFrame.
                for (int accumulationFrame = 1; accumulationFrame <= frameCount; accumulationFrame++)
                {
                    var frame = new AccumulatorSimpleFrameContext(accumulationFrame);
                    PrepareFrame(frame, strategy, settings, size);
                    // The delegate runs after PrepareFrame, so it receives the frame already
                    // prepared for this pass.
                    frameInitializationDelegate?.Invoke(frame);

                    // The subtask is accumulationFrame - 1 of frameCount, so frame 1 of 4 reports
                    // as part 0.
                    using (progressState.CreateTask(accumulationFrame - 1, frameCount))
                    {
                        if (accumulationFrame == frameCount)
                        {
                            return drawFinalFrame(frame);
                        }

                        if (!drawingManager.DrawFrame(frame, progressState, false))
                        {
                            return null;
                        }
                    }
                }
            }

            return null;
        }

        private BaseFrameContext PrepareFrame(BaseFrameContext frame, IDrawingStrategy strategy, DrawingSettings settings, Int2 size)
        {
            frame.DrawingStrategy = strategy;
            frame.DrawingSettings = settings;
            // The target covers the whole image from the origin: a size of 800 by 600 gives the
            // rectangle 0, 0, 800, 600, in an 8-bit RGBA format.
            frame.DrawIntoOffscreenTarget(new Int32Rect(0, 0, size.x, size.y), Format.R8G8B8A8_UNorm);
            // Every frame is bound to the adapter context given to the constructor.
            frame.SetDeviceContext(deviceAdapterContext, deviceAdapterContext.DeviceContext);
            // Returns the same frame it was given, so the call can be nested or its result
            // ignored.
            return frame;
        }

        #endregion
    }
}
