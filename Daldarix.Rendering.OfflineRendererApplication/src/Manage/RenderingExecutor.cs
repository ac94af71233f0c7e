/*
 * Runs one offline render job from start to finish and turns it into a process result of 0 or -1.
 * DoOfflineRendering initializes and loads the document, picks the render engine, creates the view
 * context and publishes it to two shared providers, initializes the renderer API and, when the
 * head node setting asks for it, connects a cluster through the Boost connection manager. It then
 * calls InitializeViewContext, renders once or once per material file through DoRenderWork, runs
 * PostRenderCleanup and reports completion or failure. Progress is published through the shared
 * OfflineRenderingStatus, and a kill flag in NextFrameCommandStore is polled between setup phases.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Exceptions;
using Daldarix.Common.Base.Renderer;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Boost;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.System;
using Daldarix.LocalizationResources.ApplicationLayerResources;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Rendering.RenderExecutors.Context;
using Daldarix.Rendering.RenderExecutors.Executors;
using Daldarix.Rendering.RenderExecutors.Manage;
using Daldarix.Raytrace.RendererApi.Mapper.Mappers;
using Daldarix.Raytrace.Stellar.Adapter.Api;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using Daldarix.Common.AppFramework.IO;
using Daldarix.Cloud.Common;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.RenderJob;
using System.Windows;
using System.Reflection;

namespace Daldarix.Rendering.OfflineRendererApplication.Manage
{
    /// <summary>
    /// Each instance holds the injected collaborators plus the view context created by
    /// DoOfflineRendering, which the private helpers read.
    /// </summary>
    public class RenderingExecutor
    {
        //
        // INITIALIZATION
        //

        #region Initialization.

        private readonly DocumentInitialization _documentInitialization;
        private readonly IRendererApiManager _rendererApiManager;
        private readonly IHierarchicalContext _documentContext;
        private readonly IRenderDefinitionProv _renderDefinitionProv;
        private readonly IBoostConnectionManager _boostConnectionManager;

        /// <summary>
        /// Shared job state that the run moves through Preparing, Initializing, Preparing again and
        /// Rendering, ending at Complete, Failed or Cancelled; it also carries the current
        /// resolution.
        /// </summary>
        private readonly OfflineRenderingStatus _status;

        private readonly OfflineCommunicationManagement _offlineCommunicationManagement;
        private readonly ViewRenderContextProvider _viewRenderContextProvider;
        /// <summary>
        /// Its DoKillRenderer flag is polled after document loading and after view context
        /// creation, and the cluster cancel action sets it under a lock on this object.
        /// </summary>
        private readonly NextFrameCommandStore _nextFrameCommandStore;

        // Global Exe.
        private readonly RenderExecutorContextProv _renderExecutorContextProv;

        // Render job status values reported to Boost.
        private const int BoostJobStatusFailed = 1;
        /// <summary>
        /// Passed to UpdateRenderJobStatus only when a cluster manager was connected.
        /// </summary>
        private const int BoostJobStatusRendered = 3;

        public RenderingExecutor(DocumentInitialization documentInitialization, IRendererApiManager rendererApiManager, IHierarchicalContext documentContext, IRenderDefinitionProv renderDefinitionProv, IBoostConnectionManager boostConnectionManager, OfflineRenderingStatus status, OfflineCommunicationManagement offlineCommunicationManagement, ViewRenderContextProvider viewRenderContextProvider, NextFrameCommandStore nextFrameCommandStore, RenderExecutorContextProv renderExecutorContextProv)
        {
            _documentInitialization = documentInitialization;
            _nextFrameCommandStore = nextFrameCommandStore;
            _viewRenderContextProvider = viewRenderContextProvider;
            _offlineCommunicationManagement = offlineCommunicationManagement;
            _status = status;
            _renderDefinitionProv = renderDefinitionProv;
            _documentContext = documentContext;
            _rendererApiManager = rendererApiManager;
            _renderExecutorContextProv = renderExecutorContextProv;
            _boostConnectionManager = boostConnectionManager;
        }
        #endregion
        //
        // SETUP and RENDER
        //

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Stays null until DoOfflineRendering creates it, so InitializeViewContext, DoRenderWork
        /// and PostRenderCleanup must only run after that point; the outer catch copes with the
        /// null case through null-conditional calls.
        /// </summary>
        private IOfflineRendererViewContext _viewContext;

        /// <summary>
        /// Returns 0 only when the run reaches the end and at least one output path was produced;
        /// every failed step, kill request or caught exception returns -1.
        /// </summary>
        public int DoOfflineRendering()
        {
            try
            {
                Logger.Info("Initializing OfflineRenderer.");
                // Both document steps report failure by returning false rather than throwing, and
                // either failure ends the run with -1 before any renderer work starts.
                if (!_documentInitialization.DoInitialization())
                {
                    Logger.Fatal("Failed 'documentInitialization.DoInitialization'.");
                    return -1;
                }

                // The engine flag is set before the document is loaded and before the renderer API
                // is initialized; an engine other than these two sets neither flag. EnableStellar
                // is read again in InitializeViewContext.
                if (_renderDefinitionProv.RenderOutputSettings.RenderEngine == RenderEngine.ProRender)
                {
                    _rendererApiManager.EnableProRender = true;
                }
                else if (_renderDefinitionProv.RenderOutputSettings.RenderEngine == RenderEngine.Stellar)
                {
                    _rendererApiManager.EnableStellar = true;
                }
                // Initial Communication State.
                _status.CurrentState = JobStatus.Preparing;

                if (!_documentInitialization.DoDocumentLoading())
                {
                    Logger.Fatal("Failed 'documentInitialization.DoDocumentLoading'.");
                    return -1;
                }

                // Checked between setup phases so that a kill request stops the run before more
                // work is done.
                if (_nextFrameCommandStore.DoKillRenderer)
                    return -1;

                // Document context with access to view and asset data.
                _viewContext = _documentContext.CreateChildContext<IOfflineRendererViewContext>();

                // Establish the view context for the post-generation scene.
                _viewRenderContextProvider.ViewRenderContext = _viewContext;

                // Set it globally
                _renderExecutorContextProv.RenderExecutorContext = _viewContext;
                
                if (_nextFrameCommandStore.DoKillRenderer)
                    return -1;

                // Initial Communication State.
                _status.CurrentState = JobStatus.Initializing;

                // Sets the current resolution to the reference resolution.
                _status.CurrentResolution = new Int2((int)_renderDefinitionProv.RenderOutputSettings.SizeSettings.ReferenceWidthPixels, (int)_renderDefinitionProv.RenderOutputSettings.SizeSettings.ReferenceHeightPixels);

                // The third argument enables GPU use only when the device configuration lists GPU
                // devices; no separate API object is passed, unlike the adapter initialization
                // below, which passes StellarVizApi.
                if (!_rendererApiManager.IsInitialized)
                {
                    _rendererApiManager.InitializeRenderer(_renderDefinitionProv.DeviceConfiguration, false, _renderDefinitionProv.DeviceConfiguration.GpuDevices != null, null);
                }

                // Runs when the active renderer lacks either MDL or AxF support; with both
                // supported, neither the adapter nor the static DistillationManager is set up
                // here. Both steps are guarded so an earlier initialization is not repeated.
                if (!_rendererApiManager.RendererApi.Details.MaterialsSupportMDL || !_rendererApiManager.RendererApi.Details.MaterialsSupportAxF)
                {
                    // Initialize the Stellar adapter. This is needed to leverage the material conversion capabilities of
                    // StellarViz until such time that MDL or AxF are supported by the selected renderer in use here.
                    if (!_rendererApiManager.StellarVizApi.IsInitialized)
                    {                        
                        _rendererApiManager.InitializeRenderer(_renderDefinitionProv.DeviceConfiguration, false, _renderDefinitionProv.DeviceConfiguration.GpuDevices != null, _rendererApiManager.StellarVizApi);
                    }

                    // Initialize the Distillation Manager.
                    if (!DistillationManager.Initialized)
                        DistillationManager.Initialize(_rendererApiManager, _documentContext.Get<IUserSettings>(), _documentContext.Get<IAnimationChanger>(), null, _documentContext, false);
                }

                // Stays null unless the cluster connection succeeds; a non-null value is disposed
                // by the using block after rendering, and its null checks decide whether Boost is
                // told the outcome.
                IClusterManager clusterManager = null;

                // The RenderApi can be EITHER ProRender or Stellar, at this point.  If it is Stellar, we need a cluster.
                if (!String.IsNullOrEmpty(_renderDefinitionProv.RenderOutputSettings.ClusterHeadNode) && _renderDefinitionProv.RenderOutputSettings.ClusterHeadNode.Contains(':'))
                {
                    // Clustering applies only when the renderer API is an IStellarApi; for any
                    // other API the head node setting is ignored and the job proceeds without a
                    // cluster.
                    IStellarApi stellarApi = _rendererApiManager.RendererApi as IStellarApi;
                    if (stellarApi != null)
                    {
                        // Example: a head node value of "node1:4000" gives host "node1" and port
                        // 4000. Only the text between the first and second colon is parsed, and if
                        // it is not an integer clustering is skipped without a log message.
                        var parts = _renderDefinitionProv.RenderOutputSettings.ClusterHeadNode.Split(':');
                        string hostName = parts[0];
                        int port;
                        if (int.TryParse(parts[1], out port))
                        {
                            Common.Base.Diagnostics.Log.Info($"Enabling clustered rendering with boost: {hostName}:{port}");

                            // Switching the method to Cluster before connecting also keeps
                            // InitializeViewContext from forcing CPU mode, since that check
                            // applies only to the Accurate method.
                            _renderDefinitionProv.RenderOutputSettings.QualitySettings.RenderingMethod = RenderingMethodEnum.Cluster;
                            // An existing Boost connection skips the connect, prepare and
                            // cluster-connect steps entirely, so clusterManager stays null in that
                            // case.
                            if (!_boostConnectionManager.Connected)
                            {
                                // Result blocks this thread until the asynchronous connect
                                // completes.
                                bool connected = _boostConnectionManager.TryConnectAsync(hostName, port, false).Result;
                                if (!connected)
                                {
                                    Logger.Debug("Failed to connect to Boost");
                                    _status.CurrentState = JobStatus.Failed;
                                    // Each cluster failure path marks the job Failed, waits one
                                    // second and returns -1 before any rendering starts.
                                    Thread.Sleep(1000);
                                    return -1;
                                }
                                if (!_boostConnectionManager.PrepareToRender().Result)
                                {
                                    Logger.Debug("Failed to Prepare Boost");

                                    _status.CurrentState = JobStatus.Failed;
                                    Thread.Sleep(1000);
                                    return -1;
                                }
                                
                                clusterManager = stellarApi.ClusterManager;
                                // The cluster is reached at the parsed host but on the port
                                // reported by the Boost connection manager, not the port parsed
                                // from the head node setting.
                                if (clusterManager.Connect(hostName, _boostConnectionManager.NordaTorPort, _boostConnectionManager.GPURender))
                                {
                                    Logger.Debug("Successfully connected to cluster " + _renderDefinitionProv.RenderOutputSettings.ClusterHeadNode);
                                    
                                    // The case for animations is tricky, since the Boost "job" cloud be several frames.  This could
                                    // conceivably hose someone.  We just need to prevent the cancel from happening from Boost.
                                    if (_renderDefinitionProv.RenderOutputSettings.CaptureMode == RenderOutputCaptureMode.Animation)
                                    {
                                        _boostConnectionManager.UpdateCancellationAction(null);
                                    }
                                    else
                                    {
                                        // For non-animation captures the action asks the user
                                        // through a modal message box; a Yes answer sets the kill
                                        // flag under the same lock object used elsewhere and marks
                                        // the job Cancelled.
                                        _boostConnectionManager.UpdateCancellationAction(() =>
                                        {
                                            Logger.Debug("Notified of intent to cancel");

                                            if (MessageBox.Show(ApplicationLayerResource.Boost_Cancel_Request, string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                                            {
                                                lock (_nextFrameCommandStore)
                                                {
                                                    _nextFrameCommandStore.DoKillRenderer = true;
                                                }
                                                _status.CurrentState = JobStatus.Cancelled;
                                            }

                                            Log.Error($"A previous instance of OfflineRenderer is still running! Exiting.");
                                        });
                                    }
                                }
                                else
                                {
                                    Logger.Debug("Failed to connect to cluster " + _renderDefinitionProv.RenderOutputSettings.ClusterHeadNode);
                                    _status.CurrentState = JobStatus.Failed;
                                    Thread.Sleep(1000);
                                    return -1;
                                }
                            }
                        }
                    }
                }

                // Initialize view context
                InitializeViewContext();

                // Filled by one of the two branches below; when the materials file holds only
                // comment or blank lines it stays empty, which later yields -1.
                RenderOutputDm renderResults = null;

                // A using statement on a null reference is allowed and simply skips disposal, so
                // the non-cluster path shares this block; disposal happens only after cleanup and
                // the Boost status calls.
                using (clusterManager)
                {
                    // This is the primary job execution
                    try
                    {
                        // Handle Materials File
                        var materialsFile = _renderDefinitionProv.RenderOutputSettings.MaterialsFile;

                        if (materialsFile != null)
                        {
                            var materialsLocation = _renderDefinitionProv.RenderOutputSettings.MaterialsLocation;

                            // Each line names one material file. Lines starting with "##" and
                            // blank lines are skipped.
                            var materials = File.ReadAllLines(materialsFile);

                            // If MaterialsTarget is null, materialTargets is null and no material
                            // override is set below.
                            var materialTargets = _renderDefinitionProv.RenderOutputSettings.MaterialsTarget?.Split(',');

                            renderResults = new RenderOutputDm();

                            foreach (var materialFile in materials)
                            {
                                // Lines that start with ## are comments and documentation.
                                if (!materialFile.StartsWith("##") && !string.IsNullOrWhiteSpace(materialFile))
                                {
                                    // Each line is taken relative to MaterialsLocation;
                                    // Path.Combine returns the line unchanged if it is already a
                                    // rooted path.
                                    var materialPath = Path.Combine(materialsLocation, materialFile);
                                    // The job name gets a per-material suffix and is restored
                                    // after each render so suffixes do not pile up; for example
                                    // JobName "Car" and line "Red Paint.mdl" render as
                                    // "Car_Red_Paint" and then revert to "Car".
                                    var originalJobName = _renderDefinitionProv.RenderOutputSettings.OutputSettings.JobName;

                                    var outputSuffix = Path.GetFileNameWithoutExtension(materialFile).Replace(" ", "_");

                                    _renderDefinitionProv.RenderOutputSettings.OutputSettings.JobName += "_" + outputSuffix;

                                    foreach (var materialTarget in materialTargets ?? Enumerable.Empty<string>())
                                    {
                                        // Every listed target gets the same material file before
                                        // this line's render.
                                        _viewContext.RendererViewInitialization.SetMaterialOverride(materialPath, materialTarget);
                                    }
                                    var partialRenderResult = DoRenderWork();

                                    foreach (var item in partialRenderResult)
                                    {
                                        // Only each item's path is copied into the combined
                                        // result, as new OutputItemDm objects.
                                        renderResults.Add(new OutputItemDm(item.Path));
                                    }

                                    _renderDefinitionProv.RenderOutputSettings.OutputSettings.JobName = originalJobName;
                                }
                            }

                            // The combined list is written to standard output, whereas the
                            // single-render branch logs its list instead.
                            Console.Out.WriteLine("Output files: " + string.Join(",", renderResults.Select(x => x.Path)));
                        }
                        else
                        {
                            renderResults = DoRenderWork();
                            Logger.InfoFormat("DoRenderWork() returned filename(s): {0}", string.Join(",", renderResults.Select(x => x.Path)));
                        }
                    }
                    catch (RendererException e)
                    {
                        // Only RendererException is handled here, and its error code is forwarded
                        // with the failure message; any other exception from rendering reaches the
                        // outer catch, which reports RendererErrorCodeEnum.Other. When clustered,
                        // Boost is told the render was cancelled and the job failed.
                        Logger.ErrorFormat($"RendererException from DoRenderWork(): Code {e.ErrorCode}, '{e.ToString()}'.");
                        Logger.Error("Sending failure communication.");
                        _offlineCommunicationManagement.SendFailure(e.ErrorCode, e.Message);

                        if (clusterManager is not null)
                        {
                            _boostConnectionManager.FinalizeRender((int)RenderCallbackType.RenderCancelled);
                            _boostConnectionManager.UpdateRenderJobStatus(BoostJobStatusFailed);
                        }

                        return -1;
                    }

                    // final execution cleanup work 
                    PostRenderCleanup();

                    // Cleanup the cluster pieces.
                    if (clusterManager is not null)
                    {
                        // Runs after PostRenderCleanup has shut down the renderer and before the
                        // cluster manager is disposed at the end of the using block.
                        _boostConnectionManager.FinalizeRender((int)RenderCallbackType.RenderFinished);

                        _boostConnectionManager.UpdateRenderJobStatus(BoostJobStatusRendered);
                    }
                }

                var success = 0;

                // Did we produce any output?
                var hasOutput = renderResults.Select(x => x.Path).Any();
                // Complete is set before the thumbnail and completion messages are sent, so the
                // status already shows completion while they go out.
                if (hasOutput)
                {
                    // Communicating job complete at this point since we're about to output.
                    _status.CurrentState = JobStatus.Complete;
                    if (_renderDefinitionProv.RenderOutputSettings.EnableFinalThumbnail)
                    {
                        // When enabled, the thumbnail is sent ahead of JobComplete.
                        _offlineCommunicationManagement.SendThumbnail(_renderDefinitionProv.RenderOutputSettings.ThumbnailResolution);
                    }
                    _offlineCommunicationManagement.JobComplete(renderResults);
                    // Stall to let communications catch up (which seem to be async).
                    Thread.Sleep(2000);
                }
                else
                {
                    success = -1;
                }

                // Reached on both the output and the no-output paths.
                _offlineCommunicationManagement.Shutdown();

                return success;
            }
            catch (Exception e)
            {
                Logger.Fatal("Fatal exception: ", e);

                // The failure goes out with the generic error code; temporary project assets are
                // then cleaned only when the view context exists and its acquisition manager is
                // the simple implementation, which also covers a failure before the view context
                // was created.
                _offlineCommunicationManagement.SendFailure(RendererErrorCodeEnum.Other, e.Message);

                (_viewContext?.Get<IProjectAssetAcquisitionManager>() as SimpleProjectAssetAcquisitionManager)?.CleanTemp();

                return -1;
            }
        }

        /// <summary>
        /// Must run after rendering and before the cluster manager is disposed. It ends the
        /// rendering communication phase, shuts down the frame renderer and its target, clears
        /// composed pixel data and shuts down the renderer API, in that order, and then removes
        /// temporary assets.
        /// </summary>
        private void PostRenderCleanup()
        {
            _offlineCommunicationManagement.CompleteWhileRenderingPhase();

            _viewContext.FrameRenderer.ShutdownRenderer();
            _viewContext.FrameRenderer.ShutdownTarget();
            _viewContext.OutputCompositionHandler.ClearPixelData();

            _rendererApiManager.ShutdownRenderer(true);

            (_viewContext.Get<IProjectAssetAcquisitionManager>() as SimpleProjectAssetAcquisitionManager)?.CleanTemp();

            // Filename may name a file or a directory and both cases are checked; a directory has
            // its file attributes reset and its contents removed before the recursive delete. Only
            // IOException is swallowed, so other exceptions such as UnauthorizedAccessException
            // reach the outer catch in DoOfflineRendering.
            if (_renderDefinitionProv.RenderOutputSettings.DeleteFileWhenComplete)
            {
                try
                {
                    if (File.Exists(_renderDefinitionProv.RenderOutputSettings.Filename))
                    {
                        File.Delete(_renderDefinitionProv.RenderOutputSettings.Filename);
                    }

                    if (Directory.Exists(_renderDefinitionProv.RenderOutputSettings.Filename))
                    {
                        var directory = new DirectoryInfo(_renderDefinitionProv.RenderOutputSettings.Filename);
                        if (directory.Exists)
                            SetAttributesNormal(directory);
                        DirectoryOperations.DeleteAllFiles(_renderDefinitionProv.RenderOutputSettings.Filename, true);
                        Directory.Delete(_renderDefinitionProv.RenderOutputSettings.Filename, true);
                    }
                }
                catch (IOException)
                {
                    // nothing to do here
                }
                
            }
        }

        /// <summary>
        /// Walks the tree depth first and sets every file to Normal so attributes such as read-only
        /// do not block the deletes that follow; the directories' own attributes are left as they
        /// are.
        /// </summary>
        private void SetAttributesNormal(DirectoryInfo dir)
        {
            foreach (var subDir in dir.GetDirectories())
            {
                SetAttributesNormal(subDir);
            }
            foreach (var file in dir.GetFiles())
            {
                file.Attributes = FileAttributes.Normal;
            }            
        }

        /// <summary>
        /// Does the rendering work.  This handles output and animations.
        /// </summary>
        /// <returns></returns>
        private RenderOutputDm DoRenderWork()
        {
            // Communication State.
            _status.CurrentState = JobStatus.Rendering;

            // The executor type is picked from the capture mode, whether cameras, configurations
            // or model sets are listed, and whether the interactive output follows the animation.
            var rendering = CommonRenderingExecutor.GetRenderingExecutor(_viewContext,
                  _renderDefinitionProv.RenderOutputSettings.CaptureMode,
                  _renderDefinitionProv.RenderOutputSettings.OutputSettings.Cameras.Any(),
                  _renderDefinitionProv.RenderOutputSettings.OutputSettings.Configurations.Any(),
                  _renderDefinitionProv.RenderOutputSettings.OutputSettings.ModelSets.Any(),
                  _renderDefinitionProv.RenderOutputSettings.InteractiveSettings.InteractiveType == RenderOutputInteractiveType.Animation
                );
            // Each call builds a fresh executor from the current settings; the materials branch
            // makes one such call per material line.
            return rendering.DoRender();
        }

        /// <summary>
        /// Called once after the renderer API, any cluster connection and the view context exist;
        /// it moves the status back to Preparing before DoRenderWork sets Rendering.
        /// </summary>
        private void InitializeViewContext()
        {
            // Communication State.
            _status.CurrentState = JobStatus.Preparing;

            // Apply any render settings that need to be applied.
            _viewContext.RendererViewInitialization.InitializeView();

            // Force "CPU" rendering (RenderMode), if it's in CPU format and it's not supported on the current device config.
            if (_renderDefinitionProv.RenderOutputSettings.QualitySettings.RenderingMethod == RenderingMethodEnum.Accurate
                && _rendererApiManager.EnableStellar
                && !_rendererApiManager.RendererApi.SupportsAccurateRenderModeWithActiveConfiguration())
            {
                // The CPU fallback applies only when Stellar was enabled earlier, the method is
                // still Accurate (a cluster run has already switched it to Cluster) and the active
                // configuration cannot run the accurate mode.
                _rendererApiManager.RendererApi.EnableCpu(true);
            }
            
            // Initialize render loop services.
            _viewContext.FrameRenderer.Initialize();
            // The output composition handler is initialized after the frame renderer, and the
            // communication rendering phase starts only once both are ready; PostRenderCleanup
            // undoes these steps.
            _viewContext.OutputCompositionHandler.Initialize();

            // Paired with CompleteWhileRenderingPhase in PostRenderCleanup. Afterwards the status
            // resolution is replaced by the size of the actual render target, which can differ
            // from the reference size set earlier.
            _offlineCommunicationManagement.InitializeWhileRenderingPhase();

            // Sets the current resolution to the actual rendered resolution       
         
            _status.CurrentResolution = new Int2(_viewContext.FrameRenderer.CurrentRenderTarget.Width, _viewContext.FrameRenderer.CurrentRenderTarget.Height);
        }

    }
}
