/*
 * Drives an offline render job for a SolidWorks model and relays its progress to the caller's
 * notification handler. RenderOptions is built lazily, and its output settings are handed to a new
 * ConnectedOfflineRenderer on each start. Render blocks until the job status shows the job has
 * ended, then returns whether it finished. StartRender and StartRender2 return at once; they
 * forward progress, frame, time, status and preview changes to the handler, while the handler's
 * stop and preview requests come back through HandleRenderActionChanged and
 * HandlePreviewRequested. _connectedOfflineRenderer and _previewRequestInProgress are shared by
 * all of these and are replaced or reset on each start.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Daldarix.Common.Base.Renderer;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Image;
using Daldarix.Common.Interfaces.IO;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.System;
using Daldarix.Exchange;
using Daldarix.Raytrace.RendererApi.Mapper.Offline;
using Daldarix.Rendering.ApplicationLayer;
using SolidWorks.Visualize.Implementation.Utils;
using SolidWorks.Visualize.Interfaces;
using ImageOutputFormats = Daldarix.Common.Base.Types.ImageOutputFormats;

namespace SolidWorks.Visualize.Implementation.Render
{
    public class RenderManager
    {
        private readonly IProductSettings _productSettings;
        private readonly ICommandLine _commandLine;
        private readonly ISharedApplicationSettings _sharedApplicationSettings;

        /// <summary>
        /// Renderer of the most recent start; each start replaces it, and the event handlers and
        /// CancelRender act on whatever it holds at the time they run.
        /// </summary>
        private ConnectedOfflineRenderer _connectedOfflineRenderer;
        /// <summary>
        /// Set when a preview is requested and cleared when a preview arrives or a render starts,
        /// so at most one preview request is outstanding.
        /// </summary>
        private bool _previewRequestInProgress;
        private IRenderNotificationHandler RenderNotificationHandler { get; set; }
        private IRenderNotificationHandler2 RenderNotificationHandler2 { get; set; }
        private RenderCallbackHandler RenderCallbackHandler { get; set; }
        /// <summary>
        /// Last preview bitmap translated from the renderer; it is kept here after being sent to
        /// the handlers.
        /// </summary>
        private BitmapSource BitmapImage { get; set; }
        private readonly ImageTranslatorNoAlphaBitmapSource _bitmapSourceTranslator;
        private IRenderOptions _renderOptions;
        
        public RenderManager(IProductSettings productSettings, ICommandLine commandLine, ISharedApplicationSettings sharedApplicationSettings)
        {
            _productSettings = productSettings;
            _commandLine = commandLine;
            _sharedApplicationSettings = sharedApplicationSettings;
            _bitmapSourceTranslator = new ImageTranslatorNoAlphaBitmapSource();
        }
        
        public SolidWorks.Interop.sldworks.ModelDoc2 ModelDoc { get; set; }

        public IRenderOptions RenderOptions
        {
            get
            {
                // Created on first read only, so JobName comes from ModelDoc as it stands at that
                // moment. Set ModelDoc before anything reads RenderOptions or AspectRatio, because
                // later changes to ModelDoc do not update the job name.
                if (_renderOptions == null)
                {
                    _renderOptions = new RenderOptions
                    {
                        RenderOutputSettings =
                        {
                            OutputSettings =
                            {
                                JobName = SwHelpers.GetModelName(ModelDoc),
                                OutputFolder = _sharedApplicationSettings.ImagesFolder
                            }
                        }
                    };
                }

                return _renderOptions;
            }
        }

        /// <summary>
        /// Width and height as a pair rather than a quotient: 1920 by 1080 gives (1920, 1080).
        /// </summary>
        public Float2 AspectRatio => new Float2(RenderOptions.Width, RenderOptions.Height);
        
        public bool Render(string projectDir)
        {
            // Returns false without starting anything when the project directory does not exist.
            if (!(RenderOptions is RenderOptions swRenderOptions) || !Directory.Exists(projectDir))
            {
                return false;
            }
            // The project directory goes into the output settings' Filename, and the output is
            // marked for deletion when complete; both values stay on the shared options and carry
            // over to later starts.
            swRenderOptions.RenderOutputSettings.Filename = projectDir;
            swRenderOptions.RenderOutputSettings.DeleteFileWhenComplete = true;

            var tcs = new TaskCompletionSource<bool>();
            _connectedOfflineRenderer = new ConnectedOfflineRenderer();
            _connectedOfflineRenderer.DispatchEvents = false;   
            // Completes the task only on a JobStatus change that HasJobEnded accepts; all other
            // property changes are ignored.
            _connectedOfflineRenderer.PropertyChanged += (s, e) =>
                                                         {
                                                             if (HasJobEnded(e, out var result))
                                                             {
                                                                 tcs.SetResult(result);
                                                             }
                                                         };
            _connectedOfflineRenderer.StartProcess(swRenderOptions.RenderOutputSettings, _productSettings, new Daldarix.Cloud.Common.RenderDeviceConfiguration(), _commandLine);
            // Blocks the calling thread until the job ends, then returns true only if the job
            // finished.
            return tcs.Task.Result;
        }
        
        
        /// <summary>
        /// Non-blocking start: it subscribes to the handler's stop and preview events, then
        /// launches the job, and progress reaches the handler through
        /// ConnectedOfflineRendererPropertyChanged. A null handler still starts the job, with
        /// nobody notified.
        /// </summary>
        public void StartRender(IRenderNotificationHandler renderNotificationHandler, string projectDir)
        {
            if (!(RenderOptions is RenderOptions swRenderOptions) || !Directory.Exists(projectDir))
            {
                return;
            }
            swRenderOptions.RenderOutputSettings.Filename = projectDir;
            swRenderOptions.RenderOutputSettings.DeleteFileWhenComplete = true;
            
            RenderNotificationHandler = renderNotificationHandler;
            
            if (RenderNotificationHandler != null)
            {
                RenderNotificationHandler.RenderActionChanged += HandleRenderActionChanged;
                RenderNotificationHandler.PreviewRequested += HandlePreviewRequested;
            }

            // Cleared before the new renderer exists, so a preview left pending by an earlier job
            // cannot block requests to this one.
            _previewRequestInProgress = false;
            _connectedOfflineRenderer = new ConnectedOfflineRenderer();
            _connectedOfflineRenderer.PropertyChanged += ConnectedOfflineRendererPropertyChanged;
            _connectedOfflineRenderer.ThumbnailComplete += ConnectedOfflineRendererPreviewComplete;
            _connectedOfflineRenderer.StartProcess(swRenderOptions.RenderOutputSettings, _productSettings, new Daldarix.Cloud.Common.RenderDeviceConfiguration(), _commandLine);
        }

        /// <summary>
        /// Works like StartRender, but the handler receives its events through a
        /// RenderCallbackHandler that this method creates, subscribes to and passes to it with
        /// SetCallbackHandler.
        /// </summary>
        public void StartRender2(IRenderNotificationHandler2 renderNotificationHandler, string projectDir)
        {
            if (!(RenderOptions is RenderOptions swRenderOptions) || !Directory.Exists(projectDir))
            {
                return;
            }
            swRenderOptions.RenderOutputSettings.Filename = projectDir;
            swRenderOptions.RenderOutputSettings.DeleteFileWhenComplete = true;

            RenderNotificationHandler2 = renderNotificationHandler;
            
            if (RenderNotificationHandler2 != null)
            {
                RenderCallbackHandler = new RenderCallbackHandler();
                RenderCallbackHandler.RenderActionChanged += HandleRenderActionChanged;
                RenderCallbackHandler.PreviewRequested += HandlePreviewRequested;
                renderNotificationHandler.SetCallbackHandler(RenderCallbackHandler);
            }

            _previewRequestInProgress = false;
            _connectedOfflineRenderer = new ConnectedOfflineRenderer();
            _connectedOfflineRenderer.PropertyChanged += ConnectedOfflineRendererPropertyChanged;
            _connectedOfflineRenderer.ThumbnailComplete += ConnectedOfflineRendererPreviewComplete;
            _connectedOfflineRenderer.StartProcess(swRenderOptions.RenderOutputSettings, _productSettings, new Daldarix.Cloud.Common.RenderDeviceConfiguration(), _commandLine);
        }
        
        /// <summary>
        /// First detaches this class's handlers from the renderer, so no status or preview events
        /// arrive after a stop. Then it saves if asked and kills the renderer on a thread-pool
        /// task, without waiting for that task.
        /// </summary>
        private void CancelRender(bool save = false)
        {
            _connectedOfflineRenderer.PropertyChanged -= ConnectedOfflineRendererPropertyChanged;
            _connectedOfflineRenderer.ThumbnailComplete -= ConnectedOfflineRendererPreviewComplete;
            // The lambda captures this local rather than the field, so it kills the renderer being
            // cancelled even if a render started afterward has replaced the field.
            var renderer = _connectedOfflineRenderer;
            System.Threading.Tasks.Task.Run(() =>
                                            {
                                                if (save)
                                                {
                                                    renderer.SaveNow();
                                                }
                                                renderer.KillMonitorThread();
                                                renderer.Kill();
                                            }).ConfigureAwait(false);
        }
        
        /// <summary>
        /// The renderer's job status as the add-in API names it; a status without a counterpart
        /// there reads as none.
        /// </summary>
        private RenderJobStatus_e JobStatus
        {
            get
            {
                switch (_connectedOfflineRenderer.JobStatus)
                {
                    case Daldarix.Cloud.Common.JobStatus.Completed:
                        return RenderJobStatus_e.eRenderStoppedJobFinished;
                    case Daldarix.Cloud.Common.JobStatus.Failed:
                    case Daldarix.Cloud.Common.JobStatus.FailedNoLicense:
                    case Daldarix.Cloud.Common.JobStatus.Error:
                        return RenderJobStatus_e.eRenderStopFailed;
                    default:
                        return RenderJobStatus_e.eRenderJobStatusNone;
                }
            }
        }

        /// <summary>
        /// Returns true only for a JobStatus change that ends the job, with result saying whether
        /// the job finished. Completed gives true with result true, Failed gives true with result
        /// false, and a status that maps to none gives false.
        /// </summary>
        private bool HasJobEnded(System.ComponentModel.PropertyChangedEventArgs e, out bool result)
        {
            result = false;
            // A change to any other property never ends the job.
            if (e.PropertyName != "JobStatus")
            {
                return false;
            }
            
            if (JobStatus == RenderJobStatus_e.eRenderStoppedJobFinished)
            {
                result = true;
                return true;
            }
            if (JobStatus == RenderJobStatus_e.eRenderStoppedForRestart ||
                JobStatus == RenderJobStatus_e.eRenderStoppedSaveFailed ||
                JobStatus == RenderJobStatus_e.eRenderStopFailed)
            {
                result = false;
                return true;
            }

            return false;
        }
        
        private void ConnectedOfflineRendererPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Copies each renderer property change into a RendererPropertiesStatus and sends it to
            // both handlers, skipping any handler that is null. Property names other than the four
            // listed here are ignored.
            switch (e.PropertyName)
            {
                case "CurrentProgress":
                {
                    var status = new RendererPropertiesStatus(RenderJobStatus_e.eRenderJobStatusNone)
                                 {
                                     CurrentProgress = _connectedOfflineRenderer.CurrentProgress
                                 };
                    RenderNotificationHandler?.RendererPropertyChangedNotify(RenderProperty_e.eRenderProperty_Progress, status);
                    RenderNotificationHandler2?.RendererPropertyChangedNotify(RenderProperty_e.eRenderProperty_Progress, status);
                    break;
                }
                case "FramesRendered":
                {
                    var status = new RendererPropertiesStatus(RenderJobStatus_e.eRenderJobStatusNone)
                                 {
                                     FramesRendered = _connectedOfflineRenderer.FramesRendered
                                 };
                    RenderNotificationHandler?.RendererPropertyChangedNotify(RenderProperty_e.eRenderProperty_FramesRendered, status);
                    RenderNotificationHandler2?.RendererPropertyChangedNotify(RenderProperty_e.eRenderProperty_FramesRendered, status);
                    break;
                }
                case "ElapsedTime":
                {
                    var status = new RendererPropertiesStatus(RenderJobStatus_e.eRenderJobStatusNone)
                                 {
                                     ElapsedTime = _connectedOfflineRenderer.ElapsedTime
                                 };
                    RenderNotificationHandler?.RendererPropertyChangedNotify(RenderProperty_e.eRenderProperty_ElapsedTime, status);
                    RenderNotificationHandler2?.RendererPropertyChangedNotify(RenderProperty_e.eRenderProperty_ElapsedTime, status);
                    break;
                }
                case "JobStatus":
                {
                    var status = new RendererPropertiesStatus(JobStatus);
                    RenderNotificationHandler?.RendererPropertyChangedNotify(RenderProperty_e.eRenderProperty_JobStatus, status);
                    RenderNotificationHandler2?.RendererPropertyChangedNotify(RenderProperty_e.eRenderProperty_JobStatus, status);

                    // On a terminal status the stop and preview events are detached and the
                    // references dropped, so later requests from the handler no longer reach this
                    // renderer.
                    if (JobStatus == RenderJobStatus_e.eRenderStoppedJobFinished ||
                        JobStatus == RenderJobStatus_e.eRenderStoppedForRestart ||
                        JobStatus == RenderJobStatus_e.eRenderStoppedSaveFailed ||
                        JobStatus == RenderJobStatus_e.eRenderStopFailed)
                    {
                        if (RenderNotificationHandler != null)
                        {
                            RenderNotificationHandler.RenderActionChanged -= HandleRenderActionChanged;
                            RenderNotificationHandler.PreviewRequested -= HandlePreviewRequested;
                            RenderNotificationHandler = null;
                        }
                        
                        if (RenderCallbackHandler != null)
                        {
                            RenderCallbackHandler.RenderActionChanged -= HandleRenderActionChanged;
                            RenderCallbackHandler.PreviewRequested -= HandlePreviewRequested;
                            RenderCallbackHandler = null;
                        }
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Ignores the request while an earlier preview is still pending; otherwise the coordinates
        /// go to the renderer as an Int2.
        /// </summary>
        private void HandlePreviewRequested(int x, int y)
        {
            if (_previewRequestInProgress)
            {
                return;
            }

            _connectedOfflineRenderer.RequestPreview(new Int2(x, y));
            _previewRequestInProgress = true;
        }

        /// <summary>
        /// Stop kills the renderer without saving, StopAndSave saves first, and any other action is
        /// ignored.
        /// </summary>
        private void HandleRenderActionChanged(RenderAction_e renderAction)
        {
            switch (renderAction)
            {
                case RenderAction_e.eRenderAction_Stop:
                    CancelRender();
                    break;
                case RenderAction_e.eRenderAction_StopAndSave:
                    CancelRender(true);
                    break;
            }
        }

        private void ConnectedOfflineRendererPreviewComplete(object sender, RemotePreviewEventArgs e)
        {
            // Cleared before the size check, so an empty preview still lets the next request
            // through.
            _previewRequestInProgress = false;
            var image = e.PreviewData;
            // A preview with zero width or zero height is dropped without notifying anyone.
            if (image.PrimaryImageBuffer.Width == 0 || image.PrimaryImageBuffer.Height == 0)
            {
                return;
            }

            BitmapImage = _bitmapSourceTranslator.Translate(image, new DummyProgressState(), 96d);
            GC.Collect(0);
            // The same status object, wrapping the new bitmap, goes to both handlers.
            var status = new RendererPropertiesStatus(new BitmapImageSource(BitmapImage));
            RenderNotificationHandler?.RendererPropertyChangedNotify(RenderProperty_e.eRenderProperty_PreviewImage, status);
            RenderNotificationHandler2?.RendererPropertyChangedNotify(RenderProperty_e.eRenderProperty_PreviewImage, status);
        }
    }
}
