/*
 * Base class for offline render executors. It times a subclass's rendering work and turns each
 * requested output frame into tiled renders, driven either by an iteration count or by a time
 * budget, and then saves the resulting images. DoRender subscribes to the frame renderer's events
 * and then calls DoRenderWork, which in turn calls RenderAndSave once per output frame. Both the
 * render loops and the event handler write to the shared Status, and they map progress into one
 * slice of the whole job through _progressMult and _progressOffset. _transactionDone stops a new
 * multi-tile render from starting until the transactor reports that the previous one has finished.
 */
using System;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Daldarix.Rendering.RenderExecutors.Manage;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Exceptions;
using Daldarix.Common.Base.Types;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using Daldarix.Common.Base.ExtensionMethods;
using Daldarix.Common.Base.Renderer;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Rendering.RenderExecutors.Helpers;
using Daldarix.Common.Interfaces.RenderOutputSettings;
using Daldarix.Common.DataModel.RenderJob;
using Daldarix.Rendering.RenderExecutors.Context;
using Daldarix.Common.Interfaces.Image;
using Daldarix.Common.DataModel.Currents;

namespace Daldarix.Rendering.RenderExecutors.Executors
{
    /// <summary>
    /// Subclasses provide DoRenderWork and DoInbetweenFrameStuff. GetRenderingExecutor picks which
    /// subclass instance from the context runs a job.
    /// </summary>
    public abstract class CommonRenderingExecutor
    {
        protected static readonly ILog Log = LogManager.GetLogger();

        /// <summary>
        /// Used to allow batching of operations in the backend
        /// </summary>
        private readonly IDelayedBatchOperator _delayedBatchOperator;

        /// <summary>
        /// Byte totals reported by the renderer during an upload. They are reset to zero when an
        /// upload starts, so that a stale ratio is never shown.
        /// </summary>
        private Int32 _bridgeUploadBytesToSend;
        private Int32 _bridgeUploadBytesSent;

        /// <summary>
        /// The slice of overall progress that the current DoTimeSpan or DoFrameCount call covers.
        /// The renderer event handler reads these values so that its iteration updates land in the
        /// same slice.
        /// </summary>
        private float _progressOffset;
        private float _progressMult;

        /// <summary>
        /// Do actual rendering assumes that setup work has been completed
        /// </summary>
        protected abstract void DoRenderWork();

        protected abstract String ExecutorDescription { get; }

        /// <summary>
        /// Do work in between rendering frames.  Wherein any results are output
        /// This function returns true if frames are to continue being generated.
        /// </summary>
        /// <returns>bool should continue rendering</returns>
        protected abstract bool DoInbetweenFrameStuff();

        /// <summary>
        /// Shared job state, written by the render loops and by the renderer event handler.
        /// </summary>
        protected OfflineRenderingStatus Status { get; private set; }

        protected IRenderDefinitionProv RenderDefinitionProv { get; private set; }

        protected IRenderExecutorExecutorContext  ViewContext { get; private set; }

        protected IRenderOutputSettings RenderOutputSettings
        {
            get { return RenderDefinitionProv.RenderOutputSettings; }
        }

        protected IDataProvider DataProvider { get; private set; }

        protected OfflineImageSaving OfflineImageSaving { get; private set; }

        protected IImageManager ImageManager { get; private set; }

        protected IProjectCurrents ProjectCurrents { get; private set; }

        #region public methods

        protected CommonRenderingExecutor(OfflineRenderingStatus status,
            IRenderExecutorExecutorContext viewContext,
            IRenderDefinitionProv renderDefinitionProv,
            IDelayedBatchOperator delayedBatchOperator,
            IDataProvider dataProvider,
            OfflineImageSaving offlineImageSaving,
            IImageManager imageManager,
            IProjectCurrents projectCurrents)
        {
            _delayedBatchOperator = delayedBatchOperator;
            Status = status;
            RenderDefinitionProv = renderDefinitionProv;
            DataProvider = dataProvider;
            OfflineImageSaving = offlineImageSaving;
            ImageManager = imageManager;
            ProjectCurrents = projectCurrents;
            ViewContext = viewContext;
        }

        protected String JobOutputPath { get; private set; }

        protected RenderOutputDm RenderOutput { get; private set; }

        /// <summary>
        /// Resets _transactionDone so that each job starts by rendering tiles. It also creates a
        /// fresh RenderOutput for the subclass to fill during DoRenderWork.
        /// </summary>
        public RenderOutputDm DoRender()
        {
            _transactionDone = true;
            JobOutputPath = RenderOutputNamingHelper.BuildJobOutputPath(this.RenderOutputSettings);

            RenderOutput = new RenderOutputDm();

            // Subscribes before any frame runs, so that iteration, upload and error events from
            // the renderer update Status throughout DoRenderWork.
            ViewContext.FrameRenderer.RenderEvent += FrameRendererOnRenderEvent;

            using (var ft = new FunctionTimer("Time to render"))
            {
                DoRenderWork();

                var s = "Time to render " + ExecutorDescription +  ": " + ft.GetElapsed();
                Console.Out.WriteLine(s);
                Log.Info(s);
            }

            // Unsubscribes once the work has returned normally.
            ViewContext.FrameRenderer.RenderEvent -= FrameRendererOnRenderEvent;            

            return RenderOutput;
        }

        /// <summary>
        /// Checks the conditions in priority order, and the first match wins. Animation capture
        /// outranks everything else, then multiple model sets, multiple cameras, spherical capture,
        /// panoramic turntable and multiple configurations. For example, Spherical with
        /// multiCameras true returns MultiCamerasExecutor. PanoramicTurntable with
        /// interactiveAsAnimation returns the animation executor.
        /// </summary>
        public static CommonRenderingExecutor GetRenderingExecutor(IRenderExecutorExecutorContext viewContext, RenderOutputCaptureMode captureMode, bool multiCameras, bool multiConfigs, bool multiModelSets, bool interactiveAsAnimation)
        {
            if(captureMode == RenderOutputCaptureMode.Animation)
            {
                return viewContext.AnimationExecutor;
            }
            
            if(multiModelSets)
            {
                return viewContext.MultiModelSetsExecutor;
            }

            else if(multiCameras)
            {
                return viewContext.MultiCamerasExecutor;
            }

            else if(captureMode == RenderOutputCaptureMode.Spherical)
            {
                return viewContext.PanoramicExecutor;
            }

            if (captureMode == RenderOutputCaptureMode.PanoramicTurntable)
            {
                if (interactiveAsAnimation)
                {
                    return viewContext.AnimationExecutor;
                }
                return viewContext.PanoTurntableExecutor;
            }

            else if(multiConfigs)
            {
                return viewContext.MultiConfigurationsExecutor;
            }

            // single frame or tiled
            return viewContext.SingleFrameExecutor;
        }

        #endregion
        
        /// <summary>
        /// Tracks which upload phase the renderer last reported, so that entering the data-upload
        /// phase can restore the last known byte ratio.
        /// </summary>
        private RenderProgressEventArgs.BridgeUploadStateEnum _bridgeUploadState = RenderProgressEventArgs.BridgeUploadStateEnum.Idle;
        /// <summary>
        /// When true, the next DoRendering starts a new tiled render. When false, a multi-tile
        /// render is still waiting for the transactor, and DoRendering only polls.
        /// </summary>
        private Boolean _transactionDone = true;

        /// <summary>
        /// Returns the paths of the saved images. The list is empty when rendering was cancelled or
        /// stopped, and in that case nothing is saved.
        /// </summary>
        protected List<String> RenderAndSave(string outframeFilename, int current, int total)
        {
            return RenderAndSaveImage(outframeFilename, current, total);
        }

        private List<string> RenderAndSaveImage(string outframefilename, int current, int total)
        {
            var listOfOutPaths = new List<string>();
            // Maps frame "current" of "total" onto one slice of overall progress. For example,
            // current 2 and total 5 give an offset of 0.4 and a multiplier of 0.2, so this frame
            // reports progress from 0.4 to 0.6.
            var progressOffset = (float)current / (float)total; 
            var progressMultiplier = 1.0f / (float)total;
            if (!DoRendering(progressMultiplier, progressOffset))
            {
                return listOfOutPaths;
            }

            // The metadata may be null, which happens for any output that is not a 360 JPEG.
            OfflineImageSaving.SaveImages(outframefilename, ref listOfOutPaths, Get360ImageMetadata());
            return listOfOutPaths;
        }

        /// <summary>
        /// Returns false when the loop or the subclass asks to stop. Returns true when the frame's
        /// progress slice is complete, or when this call only polled a pending multi-tile
        /// transaction.
        /// </summary>
        private bool DoRendering(float progressMult, float progressOffset)
        {
            // Flushes the queued backend operations before the render size and tiles are read, so
            // that the render sees them.
            _delayedBatchOperator.ExecuteInvocations();

            // if stereo enabled then we need to generate twice as many tiles
            // since rendering is forced to half
            var renderSize = new Int2(ViewContext.FrameRenderer.CurrentRenderTarget.Width, ViewContext.FrameRenderer.CurrentRenderTarget.Height);

            // With side-by-side stereo the splitter receives a factor of 2, so that it produces
            // twice as many tiles.
            var eyeMultiplier = CurrentCamera().StereoMode == CameraStereoTypes.StereoTwoUp ? 2.0f : 1.0f;

            try
            {
                int iterations = (int)RenderOutputSettings.QualitySettings.FrameCount;
                
                List<Tile> tiles = ViewContext.FrameRenderer.TileSplitter.SplitTiles(RenderOutputSettings.TilingStrategy, renderSize, eyeMultiplier);
                if (_transactionDone)
                {
                    // A single tile needs no transaction wait. With several tiles, later calls
                    // poll in the else branch until CommonRenderingExecutorTransactionComplete
                    // sets the flag back.
                    _transactionDone = tiles.Count <= 1;

                    for (int index = 0; index < tiles.Count; index++)
                    {
                        Tile currentTile = tiles[index];

                        // A tile the renderer refuses is not rendered, but compositing still runs
                        // for it below.
                        if (ViewContext.FrameRenderer.SetCurrentTile(currentTile))
                        {
                            Log.InfoFormat("Rendering tile {0} of {1}: {2}", index + 1, tiles.Count, currentTile);

                            if (index == 0 && RenderOutputSettings.QualitySettings.TerminationCriterion == RefineUntils.TimeLimit)
                            {
                                // timed rendering approximation mode, we only render the first tile, then estimate the remaining ones
                                // based on the total number of pixels.  we set the iteration count to that of the first iteration
                                // as we cannot have consistent timing without using the same quality
                                var areaRatio = Math.Abs(currentTile.Pixels / (float)renderSize.Area);
                                // The time budget is scaled by this frame's progress share and by
                                // the tile's share of the image. For example, 60000 ms,
                                // progressMult 0.5 and a tile covering a quarter of the area give
                                // 7500 ms.
                                var span = TimeSpan.FromMilliseconds(RenderOutputSettings.QualitySettings.RenderMilliseconds * progressMult * areaRatio);
                                // Each tile gets an equal sub-slice of the frame's slice. For
                                // example, progressMult 0.2, offset 0.4 and 4 tiles give tile 2 a
                                // multiplier of 0.05 and an offset of 0.5.
                                if (!DoTimeSpan(span, progressMult / tiles.Count, index * progressMult / tiles.Count + progressOffset))
                                {
                                    return false;
                                }
                                if (tiles.Count <= 1)
                                {
                                    continue;
                                }
                                // The iteration count that the first tile reached becomes the
                                // fixed target that DoFrameCount uses for every remaining tile.
                                iterations = ViewContext.FrameRenderer.Iterations;
                                Log.InfoFormat("Remaining tiles will be rendered at {0} iterations for consistency. (Overall timing may be approximate)", iterations);
                            }
                            else
                            {
                                // Count-based tiles, plus all tiles after the first in timed mode,
                                // render to the same iteration target.
                                if (!DoFrameCount(iterations, progressMult / tiles.Count, index * progressMult / tiles.Count + progressOffset))
                                {
                                    return false;
                                }
                            }
                        }

                        if (tiles.Count > 1)
                        {
                            try
                            {
                                // Compositing failures are logged and do not stop the remaining
                                // tiles.
                                ViewContext.OutputCompositionHandler.CompositeImage();
                            }
                            catch (Exception ex)
                            {
                                Log.Error("Error trying to apply manual tiling: ", ex);
                            }
                        }
                    }
                }
                else
                {
                    // Waiting on a pending multi-tile transaction still lets the subclass output
                    // results or cancel.
                    if (!DoInbetweenFrameStuff())
                    {
                        return false;
                    }

                    Status.RenderUpdateCount += 1;
                }

                Status.RenderProgress = progressOffset + progressMult; // set this last in case we finish with only one render update
				if (tiles.Count > 1)
				{
                    // The render is complete only when the transactor fires. Until then,
                    // _transactionDone stays false.
                    ViewContext.Get<ITransactor>().TransactionComplete += CommonRenderingExecutorTransactionComplete;
				}
			}
            catch (RendererException)
            {
                // Only renderer errors mark the job as failed here, and they are rethrown. Other
                // exceptions propagate without a status change.
                Status.CurrentState = Daldarix.Cloud.Common.JobStatus.Failed;
                throw;
            }

            return true;
        }

        private void CommonRenderingExecutorTransactionComplete(object sender, EventArgs e)
        {
            // Detaches itself, so that each subscription releases the gate once.
            ViewContext.Get<ITransactor>().TransactionComplete -= CommonRenderingExecutorTransactionComplete;
            _transactionDone = true;
        }

        /// <summary>
        /// Runs on renderer events for the whole of DoRender. It updates Status from progress
        /// events and marks the job failed on error-level log events.
        /// </summary>
        void FrameRendererOnRenderEvent(object sender, EventArgs e)
        {
            var progressArgs = e as RenderProgressEventArgs;
            if (progressArgs != null)
            {
                switch (progressArgs.Kind)
                {
                    case RenderProgressEventArgs.ProgressEnum.Iteration:
                        Status.Frames = (int)progressArgs.Value;
                        // In timed mode, DoTimeSpan computes progress from elapsed time, so
                        // iteration events update only the frame count. Count mode uses the same
                        // (Frames + 1) / FrameCount formula as DoFrameCount, mapped into the
                        // current slice.
                        if(RenderOutputSettings.QualitySettings.TerminationCriterion != RefineUntils.TimeLimit)
                            Status.RenderProgress = _progressMult * (Status.Frames + 1f) / (float)RenderOutputSettings.QualitySettings.FrameCount + _progressOffset;
                        // reset upload bar
                        Status.UploadProgress = 1;
                        break;
                    case RenderProgressEventArgs.ProgressEnum.Upload:
                        switch ((int)progressArgs.Value)
                        {
                            // The start, upload and receive values restart byte tracking for a new
                            // transfer.
                            case 0: // started
                            case 1:// uploading
                            case 2://receiving
                                _bridgeUploadState = RenderProgressEventArgs.BridgeUploadStateEnum.Idle;
                                _bridgeUploadBytesToSend = 0;
                                _bridgeUploadBytesSent = 0;
                                break;
                            case 3: // DataUpload
                                // The ratio is restored only on entering this phase, and only if
                                // both byte counts are known.
                                if (_bridgeUploadState != RenderProgressEventArgs.BridgeUploadStateEnum.DataUpload)
                                {
                                    // just transitioned from reporting size to sending, 
                                    // grab old progress and set the current progress display to it
                                    if (_bridgeUploadBytesToSend > 0 && _bridgeUploadBytesSent > 0)
                                        Status.UploadProgress = _bridgeUploadBytesSent / (float)_bridgeUploadBytesToSend;
                                }
                                _bridgeUploadState = RenderProgressEventArgs.BridgeUploadStateEnum.DataUpload;
                                break;
                            case 4: // DataReceive
                                _bridgeUploadState = RenderProgressEventArgs.BridgeUploadStateEnum.DataReceive;
                                break;
                            case 5: // Done
                                _bridgeUploadState = RenderProgressEventArgs.BridgeUploadStateEnum.Done;
                                break;
                            default: break;
                        }
                        break;
                    case RenderProgressEventArgs.ProgressEnum.UploadSize:
                        _bridgeUploadBytesToSend = (int)progressArgs.Value;
                        break;
                    case RenderProgressEventArgs.ProgressEnum.UploadCount:
                        _bridgeUploadBytesSent = (int)progressArgs.Value;
                        // Both counts must be positive, which also avoids dividing by a zero
                        // total.
                        if (_bridgeUploadBytesToSend > 0 && _bridgeUploadBytesSent > 0)
                        {
                            Status.UploadProgress = _bridgeUploadBytesSent / (float)_bridgeUploadBytesToSend;
                        }
                        break;
                    default:
                        break;
                }
            }

            var logArgs = e as LogEventArgs;
            if (logArgs != null)
            {
                if (logArgs.Level == MessageLevel.Error)
                {
                    Status.CurrentState = Daldarix.Cloud.Common.JobStatus.Failed;
                    // Forces progress to complete so that observers stop waiting on a failed job.
                    Status.RenderProgress = 1.0f; // we are done since it has failed
                }
            }
        }

        /// <summary>
        /// Call this to loop on rendering until a certain amount of time has passed
        /// </summary>
        /// <param name="total"></param>
        /// <returns></returns>
        private bool DoTimeSpan(TimeSpan total, float progressMultiplier, float progressOffset)
        {
            // Loops until the accumulated render time reaches total. At least one frame runs even
            // for a zero span. Returns false only when the subclass cancels.
            _progressMult = progressMultiplier;
            _progressOffset = progressOffset;
            var duration = TimeSpan.Zero;
            do
            {
                // While paused, it sleeps in 100 ms steps and adds no time to duration, so paused
                // time does not consume the budget. Cancellation is still checked.
                if (Status.IsPaused)
                {
                    Thread.Sleep(100);
                    if (!DoInbetweenFrameStuff())
                    {
                        return false;
                    }
                    continue;
                }

                var start = DateTime.Now;
                ViewContext.FrameRenderer.StartRenderFrame();
                // The in-between work runs while the frame renders, so its wall time is counted in
                // duration.
                var cont = DoInbetweenFrameStuff();
                var rv = true;
                try
                {
                    rv = ViewContext.FrameRenderer.EndRenderFrame();
                    // this makes the image refresh 
                    ViewContext.OutputCompositionHandler.DirtyImage();
                }
                catch (RendererException ex)
                {
                    // An interrupted frame is treated as finished and leaves rv true. Any other
                    // renderer error propagates.
                    if (ex.ErrorCode != Daldarix.Common.Base.Types.ErrorCodes.Interrupted)
                    {
                        throw;
                    }
                }
                var end = DateTime.Now;
                duration += end - start;
                Status.Frames = ViewContext.FrameRenderer.Iterations;
                Status.ElapsedTime += end - start;

                // Linear in elapsed time. For example, 3000 of 7500 ms with multiplier 0.05 and
                // offset 0.5 gives 0.52.
                Status.RenderProgress = (progressMultiplier * (float)(duration.TotalMilliseconds / total.TotalMilliseconds) + progressOffset);
                
                if (!cont)
                {
                    return false;
                }

                if (rv)
                    continue;

                // The renderer reported that it has no more work, so the slice is marked complete
                // and the call counts as success.
                Status.RenderProgress = progressMultiplier + progressOffset;
                break;
            }
            while(duration < total);
            return true;
        }

        /// <summary>
        /// Loops until the renderer's iteration count reaches frames. If frames is zero or less, no
        /// frame runs and the method returns true.
        /// </summary>
        private bool DoFrameCount(int frames, float progressMultiplier, float progressOffset)
        {
            _progressMult = progressMultiplier;
            _progressOffset = progressOffset;
            TimeSpan duration = TimeSpan.Zero;
            // Resets the counter so that the loop starts fresh for each tile.
            Status.Frames = 0;
            while (Status.Frames < frames)
            {
                var start = DateTime.Now;
                // Remembers the iteration count before this pass, so that the image is refreshed
                // only when new iterations arrive.
                var lastIter = Status.Frames;
                if (Status.IsPaused)
                {
                    Thread.Sleep(100);
                    if (!DoInbetweenFrameStuff())
                    {
                        return false;
                    }
                    continue;
                }

                ViewContext.FrameRenderer.StartRenderFrame();

                var cont = DoInbetweenFrameStuff();

                // the task has been cancelled if false is returned

                var rv = true; 
                try
                {
                    rv = ViewContext.FrameRenderer.EndRenderFrame();
                    if (!rv && lastIter == 0)
                    {
                        // workaround for time out because of sample starvation.
                        lastIter = ViewContext.FrameRenderer.Iterations;
                    }

                    // This skips a refresh when the frame produced no new iterations.
                    if(ViewContext.FrameRenderer.Iterations != lastIter)
                        ViewContext.OutputCompositionHandler.DirtyImage();
                }
                catch (RendererException ex)
                {
                    if (ex.ErrorCode != Daldarix.Common.Base.Types.ErrorCodes.Interrupted)
                    {
                        throw;
                    }
                }

                var end = DateTime.Now;
                Status.Frames = ViewContext.FrameRenderer.Iterations;
                Status.RenderUpdateCount = ViewContext.FrameRenderer.RenderUpdateCount;
                Status.ElapsedTime += end - start;

                // Uses Frames + 1, so progress runs one step ahead. For example, 49 of 100 frames
                // with multiplier 0.2 and offset 0.4 gives 0.5.
                Status.RenderProgress = (progressMultiplier * ((Status.Frames+1) / (float)frames) + progressOffset);

                duration += end - start;
                Log.Info("Rendering Progress: " + (Status.RenderProgress*100).ToString() + "%");
                // The status is updated before cancelling, so the final values stay visible.
                if (!cont)
                {
                    return false;
                }

                if (rv)
                    continue;

                // The renderer stopped early, so the slice is marked complete and the method
                // returns true.
                Status.RenderProgress = progressMultiplier + progressOffset;
                break;
            } 
            return true;
        }

        /// <summary>
        /// Convenience function to get the owning camera of the context
        /// </summary>
        /// <returns></returns>
        protected ICameraDataModel CurrentCamera()
        {
            // Returns null when there is no project currents object.
            return ProjectCurrents? .CurrentCamera;
        }

        static string PrintFloat3(Float3 vec)
        {
            // Formats a vector as "x,y,z", each part with three decimals. PrintFloat uses the
            // current culture, and 1.23456 becomes "1.235".
            return String.Format("{0},{1},{2}", PrintFloat(vec.x), PrintFloat(vec.y), PrintFloat(vec.z));
        }

        static string PrintFloat(float f)
        {
            return f.ToString("0.000");
        }

        /// <summary>
        /// Returns null unless RenderAnimHelper allows 360 metadata for this camera and the output
        /// extension is ".jpg", compared case-insensitively. Otherwise it builds JPEG metadata that
        /// tags the image as equirectangular.
        /// </summary>
        protected BitmapMetadata Get360ImageMetadata()
        {
            if (!RenderAnimHelper.Write360Metadata(this.RenderOutputSettings, CurrentCamera()))
            {
                return null;
            }

            if (RenderDefinitionProv.RenderOutputSettings.MediaSettings.ImageFormat.GetExtension().ToLowerInvariant() != ".jpg")
            {
                return null;
            }

            //
            //   For Theta S images, produced with Pano Turntable
            //   Metadata fields copied from looking at one produced off the device.
            //

            var rv = new BitmapMetadata("jpg")
            {
                CameraManufacturer = "RICOH",
                CameraModel = "RICOH THETA S",
            };
            // The XMP projection tag is what marks the image as a 360 panorama for viewers.
            rv.SetQuery("/xmp/GPano:ProjectionType", "equirectangular");

            var cam = CurrentCamera();
            if (cam != null)
            {
                var p = cam.Position;
                // The view direction is the camera's spherical orientation applied to the negative
                // Z axis.
                var dir = cam.SphericalCameraOrientation.Transform(Float3.NegZAxis);
                rv.Copyright = PrintFloat3(p.d) + ";" + PrintFloat3(dir);
            }

            return rv;
        }
    }
}
