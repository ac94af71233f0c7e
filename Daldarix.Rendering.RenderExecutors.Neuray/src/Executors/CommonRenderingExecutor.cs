/*
 * Renders one output frame and saves it, optionally once per selected render pass, and reports
 * progress into a shared status object. The render target is split into tiles, and each tile is
 * refined either for a slice of the time budget or to an iteration count. The renderer's
 * RenderEvent is subscribed in the constructor, and that handler also writes to the status.
 * DoTimeSpan and DoFrameCount store the current progress slice in _progressMult and
 * _progressOffset, and the handler reads those fields to turn iteration events into overall
 * progress. Subclasses supply DoInbetweenFrameStuff, which runs once per rendered frame and once
 * per paused poll; returning false from it aborts the render.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Media.Imaging;
using Daldarix.Cloud.Common;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Exceptions;
using Daldarix.Common.Base.Renderer;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Base.TypeConverters;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Image;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Image;
using Daldarix.Common.Interfaces.Offline;
using Daldarix.Common.Interfaces.System;
using Daldarix.LocalizationResources.EnumResources;
using Daldarix.LocalizationResources.GlobalExceptionResources;
using Daldarix.LocalizationResources.RenderingResources;
using Daldarix.Rendering.RenderExecutors.Context;
using Daldarix.Rendering.RenderExecutors.Manage;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;
using IDelayedBatchOperator = Daldarix.Raytrace.RendererApi.Mapper.Interfaces.IDelayedBatchOperator;
using RefineUntils = Daldarix.Common.Interfaces.Offline.RefineUntils;
using StereoPostfix = Daldarix.Common.Base.Types.StereoPostfix;

namespace Daldarix.Rendering.RenderExecutors.Executors
{
    /// <summary>
    /// Abstract base class; a subclass must implement DoInbetweenFrameStuff, and it inherits the
    /// camera helpers used for stereo postfixes and 360 metadata.
    /// </summary>
    public abstract class CommonRenderingExecutor
    {
        protected static readonly ILog log = LogManager.GetLogger();

        /// <summary>
        /// Written both by the render loops and by FrameRendererOnRenderEvent, so progress, frame
        /// count and state text can come from either path.
        /// </summary>
        protected readonly OfflineRenderingStatus status;

        private readonly IRenderExecutorExecutorContext viewContext;
        protected readonly IRenderDefinitionProvider renderDefinitionProvider;
        private readonly IDelayedBatchOperator delayedBatchOperator;

        private readonly IDataProvider dataProvider;

        private readonly IUserSettings userSettings;

        private readonly OfflineImageSaving offlineImageSaving;
        private readonly IImageManager imageManager;
        private readonly IProjectCurrents projectCurrents;
        private readonly RenderPasses renderPasses;

        protected IRenderExecutorExecutorContext ViewContext { get { return viewContext; } }
        protected RenderDefinition RenderDef { get { return renderDefinitionProvider.RenderDefinition; } }
        protected IDataProvider DataProvider { get { return dataProvider; } }
        protected OfflineImageSaving OfflineImageSaving { get { return offlineImageSaving; } }
        protected IImageManager ImageManager { get { return imageManager; } }
        protected IProjectCurrents ProjectCurrents { get { return projectCurrents; } }

        /// <summary>
        /// Upload byte counters: the total is set by SendBridgeDataProgress events and the sent
        /// count by RecvBridgeDataProgress events. SendFlowStart, NotifySend and NotifyReady reset
        /// both to zero.
        /// </summary>
        int bridgeUploadBytesToSend;
        int bridgeUploadBytesSent;
        /// <summary>
        /// Tracks the bridge upload phase; the byte-count status text is only written while this is
        /// RecvFlow.
        /// </summary>
        private RenderProgressEventArgs.BridgeUploadStateEnum bridgeUploadState = RenderProgressEventArgs.BridgeUploadStateEnum.NotifySend;

        /// <summary>
        /// Progress slice of the tile currently rendering, set by DoTimeSpan and DoFrameCount so
        /// the event handler can place iteration counts inside that slice.
        /// </summary>
        float _progressOffset;
        float _progressMult;

        protected CommonRenderingExecutor(OfflineRenderingStatus status, IRenderExecutorExecutorContext viewContext,
            IRenderDefinitionProvider renderDefinitionProvider, IDelayedBatchOperator delayedBatchOperator, IDataProvider dataProvider, IUndoRedoManager changer, 
            OfflineImageSaving offlineImageSaving, IImageManager imageManager, RenderPasses renderPasses, IUserSettings userSettings,
            IProjectCurrents projectCurrents)
        {
            this.status = status;
            this.renderPasses = renderPasses;
            this.delayedBatchOperator = delayedBatchOperator;
            this.renderDefinitionProvider = renderDefinitionProvider;
            this.viewContext = viewContext;
            this.dataProvider = dataProvider;
            this.offlineImageSaving = offlineImageSaving;
            this.imageManager = imageManager;
            this.userSettings = userSettings;
            this.projectCurrents = projectCurrents;
            // From construction onward, renderer events update status, including the error state
            // raised by error-level log events.
            viewContext.FrameRenderer.RenderEvent += FrameRendererOnRenderEvent;
        }

        /// <summary>
        /// current is the zero-based index of this frame among total frames, and it sets which part
        /// of the overall progress bar this call fills.
        /// </summary>
        protected bool RenderAndSave(string outframeFilename, int current, int total)
        {
            if (RenderDef.EnableRenderPasses)
            {
                // RenderAndSaveImage is passed as the callback, so each pass goes through the same
                // render-and-save path. The definition names render layers; each selects the pass
                // of the same name.
                var passOptions = Enum.GetValues(typeof(RenderPassesOptions)).Cast<RenderPassesOptions>()
                    .Where(x => Enum.IsDefined(typeof(RenderLayers), x.ToString()) && RenderDef.RenderPassesOptions.HasFlag((RenderLayers)Enum.Parse(typeof(RenderLayers), x.ToString())))
                    .Aggregate(RenderPassesOptions.None, (all, x) => all | x);
                // Because of the short-circuit &&, Enum.Parse only runs on names that IsDefined
                // has confirmed, so option names with no matching layer are skipped instead of
                // throwing. If no layer is flagged, the mask stays None.
                return (renderPasses.Render(outframeFilename, current, total, passOptions, RenderAndSaveImage));
            }
            else
            {
                // Without render passes, the frame is rendered and saved once under the given file
                // name.
                return RenderAndSaveImage(outframeFilename, current, total);
            }
        }

        /// <summary>
        /// Splits progress evenly across frames; for example current=2 and total=5 give offset 0.4
        /// and multiplier 0.2, so this frame moves progress from 0.4 to 0.6.
        /// </summary>
        private bool RenderAndSaveImage(string outframefilename, int current, int total)
        {
            float progressOffset = ((float)current) / ((float)total);
            float progressMult = 1.0f / ((float)total);
            if (!DoRendering(progressMult, progressOffset))
            {
                return false;
            }
            // Images are saved only after a successful render. The metadata argument is null
            // unless the output is a spherical, non-raster JPEG.
            offlineImageSaving.SaveImages(outframefilename, Get360ImageMetadata());
            return true;
        }

        /// <summary>
        /// Returns false as soon as a tile loop reports an abort, and in that case nothing is
        /// saved. A RendererException marks the status as failed and is rethrown.
        /// </summary>
        private bool DoRendering(float progressMult, float progressOffset)
        {
            // Process any delayed invocations before rendering the frame.
            delayedBatchOperator.ExecuteInvocations();
            
            // Tile sizes and the time share of each tile are derived from the current render
            // target's pixel size.
            var rt = viewContext.FrameRenderer.CurrentRenderTarget;
            var sz = new Int2(rt.Width, rt.Height);

            // Only the Iray engine requests manual tiling, using a splitter constructed with 3840
            // * 960. Other engines get the default splitter and whatever SplitTiles returns for
            // false.
            bool useManualTiling = RenderDef.RenderEngine == RenderEngine.Iray;
            var splitter = useManualTiling ? new TileSplitter(3840 * 960) : new TileSplitter();
            var tiles = splitter.SplitTiles(sz, useManualTiling);

            try
            {
                // Starts as the configured frame count; under a time limit with several tiles, it
                // is replaced by the iteration count that the first tile reached.
                var totalIter = RenderDef.FrameCount;

                // Tile count used as the divisor that gives each tile an equal share of this
                // frame's progress slice.
                var totalFrames = tiles.Count;

                for (int i=0;i<tiles.Count;i++)
                {
                    var tile = tiles[i];
                    // A tile that SetCurrentTile rejects is not rendered, but compositing below
                    // still runs for it when there are several tiles.
                    if (viewContext.FrameRenderer.SetCurrentTile(tile))
                    {
                        log.InfoFormat("Rendering tile {0} of {1}: {2}", i+1, tiles.Count, tile);

                        // If we are rendering to a specific time limit, only do the time limit on the first tile. 
                        // The remaining tiles will be determined by the number of frames rendered for the first tile
                        if(i == 0 && RenderDef.RefineUntil == RefineUntils.TimeLimit)
                        {
                            // Fraction of the image area covered by this tile; for example, a tile
                            // holding half the pixels of the target gets half of this frame's time
                            // share.
                            var tMult = Math.Abs((float)tile.Pixels / (float) sz.Area);
                            // Time budget for the first tile: total render time × this frame's
                            // share × the tile's area share. For example, 60 s × 0.2 × 0.5 = 6 s.
                            var t = TimeSpan.FromMilliseconds(RenderDef.RenderTime.TotalMilliseconds * progressMult * tMult);
                            // Each tile gets progressMult / tiles.Count of the bar; with
                            // progressMult 0.2 and 4 tiles, tile i covers offset + 0.05·i up to
                            // offset + 0.05·(i+1).
                            if (!DoTimeSpan(t, progressMult / tiles.Count, (i * progressMult / tiles.Count) + progressOffset))
                            {
                                return false;
                            }

                            if (tiles.Count > 1) 
                            {
                                // Rendering the remaining tiles to the first tile's iteration
                                // count keeps noise levels matched across tile seams.
                                totalIter = viewContext.FrameRenderer.Iterations;
                                log.InfoFormat("Remaining tiles will be rendered at {0} iterations for consistency. (Overall timing may be approximate)", totalIter);
                            }
                        } 
                        else 
                        {
                            // Used for every tile when refining by frame count, and for tiles
                            // after the first under a time limit, then with totalIter taken from
                            // the first tile.
                            if (!DoFrameCount(totalIter, progressMult / totalFrames, (i * progressMult / totalFrames) + progressOffset)) 
                            {
                                return false;
                            }
                        }
                    }
                    // With several tiles, the partial image is composited after each tile. A
                    // compositing failure is only logged and the loop continues.
                    if (tiles.Count > 1) 
                    {
                        // Composite for every tile (although neuray image doesn't render until after first frame is done so this can't be helped there)
                        try
                        {
                            viewContext.OutputCompositionHandler.CompositeImage();
                        } 
                        catch (Exception tileEx) 
                        {
                            // Issue with compositing, but not fatal
                            log.Error("Error trying to apply manual tiling: ", tileEx);
                        }
                    }
                }

                // Snaps progress to the end of this frame's slice, whatever the per-iteration
                // estimates reached.
                status.RenderProgress = progressOffset + progressMult;
            }
            catch (RendererException)
            {
                // Only RendererException sets the failure state before rethrowing; other
                // exceptions propagate without touching status.
                status.CurrentState = GlobalExceptionResource.GlobalException_Rendering;
                throw;
            }
            return true;
        }

        /// <summary>
        /// Turns renderer events into status updates: iteration counts become progress, upload
        /// events drive the bridge byte counters and upload phase, and error-level log events mark
        /// the render as failed.
        /// </summary>
        private void FrameRendererOnRenderEvent(object sender, EventArgs eventArgs)
        {
            var args = eventArgs as RenderProgressEventArgs;
            if (args != null)
            {
                if (args.Kind == RenderProgressEventArgs.ProgressEnum.IterationProgress)
                {
                    // A non-empty series state text takes precedence over the generic rendering
                    // label.
                    status.CurrentState = string.IsNullOrEmpty(status.CurrentSeriesState) ? EnumResource.JobStatus_Rendering : status.CurrentSeriesState;
                    status.Frames = (int)args.Value;
                    // Under a time limit, progress comes from elapsed time in DoTimeSpan, so
                    // iteration events do not overwrite it.
                    if (RenderDef.RefineUntil != RefineUntils.TimeLimit)
                        status.RenderProgress = _progressMult * (status.Frames + (float)1.0) / RenderDef.FrameCount + _progressOffset;
                    // Once iterations are reported, the upload is treated as complete.
                    status.UploadProgress = 1.0f;
                }
                else if (args.Kind == RenderProgressEventArgs.ProgressEnum.UploadProgress)
                {
                    // The event value is a marker code that moves the upload phase forward.
                    switch ((int)args.Value)
                    {
                        case RenderProgressEventArgs.SendFlowStart:
                        case RenderProgressEventArgs.NotifySend:
                        case RenderProgressEventArgs.NotifyReady:
                            // A new flow or notification restarts the byte accounting, so stale
                            // counts from an earlier transfer are not shown.
                            bridgeUploadState = RenderProgressEventArgs.BridgeUploadStateEnum.NotifySend;
                            bridgeUploadBytesToSend = 0;
                            bridgeUploadBytesSent = 0;
                            break;
                        case RenderProgressEventArgs.RecvFlowStart:
                            // Publishes the current ratio when the receive flow begins, but only
                            // if both counters are positive, which also prevents division by zero.
                            if (bridgeUploadState != RenderProgressEventArgs.BridgeUploadStateEnum.RecvFlow && bridgeUploadBytesToSend > 0 && bridgeUploadBytesSent > 0)
                            {
                                status.UploadProgress = ((float) bridgeUploadBytesSent)/((float) bridgeUploadBytesToSend);
                                if (bridgeUploadState == RenderProgressEventArgs.BridgeUploadStateEnum.RecvFlow)
                                {
                                    status.CurrentState = RenderingOptionsResource.NeurayRenderDriver_Uploading_data_for_Cluster_rendering_StatusMessage + " ( " + BytesToString(bridgeUploadBytesSent) + " / " + BytesToString(bridgeUploadBytesToSend) + " )";
                                }
                            }
                            // Entering RecvFlow lets later RecvBridgeDataProgress events show the
                            // byte counts in the state text.
                            bridgeUploadState = RenderProgressEventArgs.BridgeUploadStateEnum.RecvFlow;
                            break;
                        case RenderProgressEventArgs.SendFlowFinish:
                            bridgeUploadState = RenderProgressEventArgs.BridgeUploadStateEnum.SendFinish;
                            break;
                        case RenderProgressEventArgs.RecvFlowFinish:
                            bridgeUploadState = RenderProgressEventArgs.BridgeUploadStateEnum.RecvFinish;
                            break;
                    }
                }
                else if (args.Kind == RenderProgressEventArgs.ProgressEnum.SendBridgeDataProgress)
                {
                    // The total byte count for the transfer; a value of zero or less keeps the
                    // ratio from being published.
                    bridgeUploadBytesToSend = (int)args.Value;
                }
                else if (args.Kind == RenderProgressEventArgs.ProgressEnum.RecvBridgeDataProgress)
                {
                    bridgeUploadBytesSent = (int)args.Value;
                    // Both counts must be positive before dividing; for example, 300000 of 1200000
                    // bytes gives an upload progress of 0.25.
                    if (bridgeUploadBytesToSend > 0 && bridgeUploadBytesSent > 0)
                    {
                        status.UploadProgress = ((float)bridgeUploadBytesSent) / ((float)bridgeUploadBytesToSend);
                        if (bridgeUploadState == RenderProgressEventArgs.BridgeUploadStateEnum.RecvFlow)
                        {
                            // Shows, for example, "( 300KB / 1MB )" after the localized uploading
                            // message.
                            status.CurrentState = RenderingOptionsResource.NeurayRenderDriver_Uploading_data_for_Cluster_rendering_StatusMessage + " ( " + BytesToString(bridgeUploadBytesSent) + " / " + BytesToString(bridgeUploadBytesToSend) + " )";
                        }
                    }
                }
            }
            else
            {
                // This local variable shadows the static log field for the rest of this block.
                var log = eventArgs as LogEventArgs;
                if (log != null)
                {
                    // An error-level log from the renderer marks the job as failed and fills the
                    // progress bar. Other levels are ignored.
                    if (log.Level == MessageLevel.Error)
                    {
                        status.CurrentState = GlobalExceptionResource.GlobalException_Rendering;
                        status.RenderProgress = 1.0f;
                    }
                }
            }
        }

        /// <summary>
        /// Uses decimal units with integer division, so values truncate: 999 gives "999b", 1536000
        /// gives "1MB". The sign is dropped by Math.Abs.
        /// </summary>
        public static string BytesToString(int inbytes)
        {
            var count = Math.Abs(inbytes);
            if (count < 1000)  return count + "b";
            if (count < 1000000) return (count / 1000) + "KB";
            if (count < 1000000000) return (count / 1000000) + "MB";
            return (count / 1000000000) + "GB";
        }

        /// <summary>
        /// Refines the current tile until the accumulated wall-clock render time reaches total.
        /// Returns false only when DoInbetweenFrameStuff asks to stop.
        /// </summary>
        bool DoTimeSpan(TimeSpan total, float progressMultiplier, float progressOffset)
        {
            _progressMult = progressMultiplier;
            _progressOffset = progressOffset;

            var curRendered = TimeSpan.Zero;

            // The do-while runs at least one pass even when total is zero.
            do
            {
                if (!status.IsPaused)
                {
                    var start = DateTime.Now;
                    viewContext.FrameRenderer.StartRenderFrame();
                    // Subclass work runs between starting and ending the frame, so it overlaps the
                    // render. Its result is checked only after timing and status have been
                    // updated.
                    var frameStuffContinue = DoInbetweenFrameStuff();
                    var sawFinishedEvent = true;
                    try
                    {
                        // Returns false when the frame did not finish normally. An
                        // OperationInterrupted exception is swallowed and leaves sawFinishedEvent
                        // true; any other renderer error propagates.
                        sawFinishedEvent = viewContext.FrameRenderer.EndRenderFrame();
                        viewContext.OutputCompositionHandler.DirtyImage();
                    }
                    catch (RendererException ex)
                    {
                        if (ex.ErrorCode != RendererErrorCodeEnum.OperationInterrupted) throw;
                    }
                    var end = DateTime.Now;
                    
                    // Time render in UI / status counter
                    curRendered += end - start;
                    status.Frames = viewContext.FrameRenderer.Iterations;
                    status.ElapsedTime = status.ElapsedTime + (end - start);
                    // Progress grows with time used; for example, 15 s of a 30 s budget with a
                    // multiplier of 0.05 and an offset of 0.4 gives 0.425.
                    status.RenderProgress = (progressMultiplier * (float)(curRendered.TotalMilliseconds / total.TotalMilliseconds)) + progressOffset;

                    if (!frameStuffContinue)
                    {
                        return false;
                    }

                    // If render was manually interrupted (probably progress bar reached 100%)
                    if (!sawFinishedEvent)
                    {
                        // An interrupted frame ends this tile early, and progress is pushed to the
                        // end of its slice.
                        status.RenderProgress = progressMultiplier + progressOffset;
                        break;
                    }
                }
                else
                {
                    // While paused, no time is added to curRendered, so a pause does not use up
                    // the budget. The subclass hook is still polled every 100 ms so it can abort.
                    Thread.Sleep(100);
                    if (!DoInbetweenFrameStuff())
                    {
                        return false;
                    }
                }
            } while (curRendered < total);

            return true;
        }

        /// <summary>
        /// Refines until the renderer's own iteration count reaches frames. status.Frames is reset
        /// first and then taken from FrameRenderer.Iterations after each pass.
        /// </summary>
        bool DoFrameCount(int frames, float progressMultiplier, float progressOffset)
        {
            _progressMult = progressMultiplier;
            _progressOffset = progressOffset;

            status.Frames = 0;

            while (status.Frames < frames) 
            {
                if (!status.IsPaused)
                {
                    var start = DateTime.Now;
                    viewContext.FrameRenderer.StartRenderFrame();

                    var frameStuffContinue = DoInbetweenFrameStuff();
                    var sawFinishedEvent = true;
                    try
                    {
                        sawFinishedEvent = viewContext.FrameRenderer.EndRenderFrame();
                        viewContext.OutputCompositionHandler.DirtyImage();
                    }
                    catch (RendererException ex)
                    {
                        if (ex.ErrorCode != RendererErrorCodeEnum.OperationInterrupted) throw;
                    }
                    var end = DateTime.Now;

                    status.Frames = viewContext.FrameRenderer.Iterations;
                    status.ElapsedTime = status.ElapsedTime + (end - start);
                    // Same formula as the iteration event handler, so both update paths give
                    // consistent values.
                    status.RenderProgress = (progressMultiplier * (status.Frames + (float)1.0) / ((float)frames)) + progressOffset;

                    // Logs the overall percentage after each rendered frame.
                    log.Info("Rendering Progress: " + (status.RenderProgress * 100) + "%");

                    // The render is aborted only after this frame's status has been recorded.
                    if (!frameStuffContinue)
                    {
                        return false;
                    }

                    // If render was manually interrupted (probably progress bar reached 100%)
                    if (!sawFinishedEvent)
                    {
                        status.RenderProgress = progressMultiplier + progressOffset;
                        break;
                    }
                }
                else
                {
                    // Paused: the renderer is not advanced, and the hook is polled every 100 ms
                    // and may cancel the render.
                    Thread.Sleep(100);
                    if (!DoInbetweenFrameStuff())
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Called once after each StartRenderFrame and once per 100 ms poll while paused; returning
        /// false aborts the current render without saving.
        /// </summary>
        protected abstract bool DoInbetweenFrameStuff();

        protected CameraTypes CurrentCameraType()
        {
            // With no current camera, the enum's default value is returned.
            return CurrentCamera()?.CameraType ?? default(CameraTypes);
        }

        protected CameraStereoTypes CurrentCameraStereoMode()
        {
            return CurrentCamera()?.StereoMode ?? default(CameraStereoTypes);
        }

        protected ICameraDataModel CurrentCamera()
        {
            // Returns null when either the project currents or its current camera is missing.
            return ProjectCurrents?.CurrentCamera;
        }

        protected bool IsSpherical()
        {
            return CurrentCameraType() == CameraTypes.Spherical;
        }

        protected bool Is3DTopBottom()
        {
            // True for spherical cameras in top-bottom (StereoTwoUp) stereo mode.
            return IsSpherical() && CurrentCameraStereoMode() == CameraStereoTypes.StereoTwoUp;
        }

        private bool Write360Metadata()
        {
            // 360 metadata is written for spherical cameras unless the raster renderer is
            // selected.
            return IsSpherical() && !(renderDefinitionProvider.RenderDefinition.RendererSelection == RenderingMethodEnum.Raster);
        }

        private static string PrintFloat3(Float3 vec)
        {
            return $"{PrintFloat(vec.x)},{PrintFloat(vec.y)},{PrintFloat(vec.z)}";
        }

        private static string PrintFloat(float f)
        {
            // Three decimal places; for example, 1.5 becomes "1.500".
            return f.ToString("0.000");
        }

        /// <summary>
        /// Returns null unless the output is a spherical, non-raster render saved with a ".jpg"
        /// extension, checked case-insensitively.
        /// </summary>
        protected BitmapMetadata Get360ImageMetadata()
        {
            if (!Write360Metadata())
            {
                return null;
            }
            // Ricoh theta doesn't support pngs with 360 metadata
            if (renderDefinitionProvider.RenderDefinition.OutputExtension.ToLowerInvariant() != ".jpg")
            {
                return null;
            }

            var ret = new BitmapMetadata("jpg") { CameraManufacturer = "RICOH", CameraModel = "RICOH THETA S" };
            // The camera maker and model, together with the GPano equirectangular projection type,
            // mark the JPEG as a 360 panorama for viewers that read this XMP.
            ret.SetQuery("/xmp/GPano:ProjectionType", "equirectangular");
            var camera = CurrentCamera();
            if (camera != null)
            {
                var pos = camera.Position.d;
                var lookat = camera.SphericalCameraOrientation.Transform(Float3.NegZAxis);
                // Stores "position;look direction" as two x,y,z triples, with the look direction
                // being -Z rotated by the spherical orientation. For example,
                // "0.000,1.000,0.000;0.000,0.000,-1.000".
                ret.Copyright = PrintFloat3(pos) + ";" + PrintFloat3(lookat);
            }
            return ret;
        }

        protected bool Write360MovieMetadata()
        {
            // Only animated render commands can produce a movie, so every other command returns
            // false.
            var animDef = renderDefinitionProvider.RenderDefinition.Command as AnimatedRenderDefinitionCommand;
            if (animDef != null)
            {
                return Write360Metadata() 
                    // If we aren't encoding a movie directly, don't Write 360Metadata
                    && animDef.DoMovieEncoding
                    // If we aren't encoding h264, don't Write 360Metadata
                    && animDef.AnimationExtension == AnimationOutputFormats.MP4;
            }
            return false;
        }

        protected string GetStereoPostfix()
        {
            // Uses the current camera's stereo mode.
            return GetStereoPostfix(CurrentCameraStereoMode());
        }

        /// <summary>
        /// Top-bottom and anaglyph stereo map to localized file name postfixes; mono and every
        /// other mode get an empty string.
        /// </summary>
        private static string GetStereoPostfix(CameraStereoTypes cameraStereoType)
        {
            switch (cameraStereoType)
            {
                case CameraStereoTypes.StereoTwoUp:
                    return new EnumLocalizedValueConverter().Convert(StereoPostfix.TopBottom);
                case CameraStereoTypes.StereoAnaglyph:
                    return new EnumLocalizedValueConverter().Convert(StereoPostfix.Anaglyph);
                default:
                    return string.Empty;
            }
        }
    }
}
