/*
 * Submits a render job to a remote render queue, then polls the queue's files until the job ends.
 * StartRenderingInNewViewport adds a new job to the project and sends it to the queue on a
 * BackgroundWorker. It then starts a background watcher thread, and ReWatchJob starts the same
 * watcher for a job that already exists. Each watcher reads job-info, cancel-list and output files
 * from StorageEngine paths and loads a thumbnail once. When output files appear, it builds a
 * RenderOutputDm from them. The watcher applies data-model changes through Dispatcher.Invoke.
 * Initialize must run first, because it sets the render definition and device configuration that
 * submission reads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Daldarix.Cloud.Common;
using Daldarix.Cloud.Common.Server;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.DataModel.Base;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.RenderJob;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Image;
using Daldarix.Common.Interfaces.Offline;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.RenderOutputSettings;
using Daldarix.Common.Base.ExtensionMethods;
using Daldarix.Common.Base.Renderer;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Queue.Client.Manage;
using Daldarix.Rendering.ApplicationLayer.Contexts;
using Daldarix.Rendering.ApplicationLayer.LongJobs;
using Daldarix.Rendering.ApplicationLayer.RenderOutput;
using Daldarix.Rendering.ApplicationLayer.Properties;
using Daldarix.Rendering.RenderExecutors.Helpers;
using Daldarix.Raytrace.Neuray.Viewer.Interfaces;
using Daldarix.ObjectPanarchy.Panarchy;
using MindTouch.Dream;
using MindTouch.Xml;
using RenderDefinition = Daldarix.Cloud.Common.RenderDefinition;
using RenderDeviceConfiguration = Daldarix.Cloud.Common.RenderDeviceConfiguration;


namespace Daldarix.Rendering.ApplicationLayer.RenderJob
{
    public class QueueRenderOutputController : DispatcherObject, IRenderOutputController
    {
        private static readonly ILog Logger = LogManager.GetLogger();

        private readonly IViewComplexityHeuristicAnalyzer _viewComplexityHeuristicAnalyzer;
        private readonly ISharedApplicationSettings _sharedSettings;
        private readonly IMainDocumentContext _mainDocumentContext;
        private readonly IUndoRedoDataProvider _undoRedoDataProvider;
        private readonly IMainWindowController _mainWindowController;
        private readonly IProjectDocument _projectDocument;
        private readonly IProductSettings _productSettings;
        private readonly IUserSettings _userSettings;
        private readonly IImageManager _imageManager;
        private readonly IContext _context;
        private readonly OutputController _outputController;

        private RenderDeviceConfiguration _renderDeviceConfig;
        private RenderDefinition _renderDefinition;
        /// <summary>
        /// Jobs known to the watchers. The list is locked on itself because callers add to it while
        /// watcher threads read it.
        /// </summary>
        private List<RenderJobDm> _renderJobDmList = new List<RenderJobDm>();
        /// <summary>
        /// Per job, true once its thumbnail has been stored. It is set on the dispatcher thread and
        /// read by watcher threads.
        /// </summary>
        private Dictionary<Guid, bool> _thumbnailLoaded = new Dictionary<Guid, bool>();
        /// <summary>
        /// Per job, whether its watcher should load a thumbnail. Jobs submitted here get true. Jobs
        /// first added through ReWatchJob get false, so they never load one.
        /// </summary>
        private Dictionary<Guid, bool> _checkThumbnail = new Dictionary<Guid, bool>();

        #region Constructor

        public QueueRenderOutputController(IProjectDocument projectDocument, IMainDocumentContext mainDocumentContext, IContext context, IViewComplexityHeuristicAnalyzer viewComplexityHeuristicAnalyzer,
            ISharedApplicationSettings sharedSettings, IProductSettings productSettings, IMainWindowController mainWindowController, IUserSettings userSettings,
            IImageManager imageManager, IUndoRedoDataProvider undoRedoDataProvider, OutputController outputController)

        {
            _undoRedoDataProvider = undoRedoDataProvider;
            _mainDocumentContext = mainDocumentContext;
            _projectDocument = projectDocument;
            _mainWindowController = mainWindowController;
            _viewComplexityHeuristicAnalyzer = viewComplexityHeuristicAnalyzer;
            _context = context;
            _sharedSettings = sharedSettings;
            _productSettings = productSettings;
            _userSettings = userSettings;
            _imageManager = imageManager;
            _outputController = outputController;
        }

        #endregion

        #region IRenderOutputController Implementation

        /// <summary>
        /// The casts need the concrete Cloud.Common types, and any other implementation throws
        /// InvalidCastException. The complexity estimate reflects the view as it is at this call,
        /// not at submission. Always returns true.
        /// </summary>
        public bool Initialize(IProjectCurrents projectCurrents, IRenderDefinition renderDefinition, IRenderDeviceConfiguration deviceConfiguration, IComposerProductSettings settings)
        {
            _renderDefinition = (RenderDefinition)renderDefinition;
            _renderDeviceConfig = (RenderDeviceConfiguration)deviceConfiguration;
            _renderDefinition.FrameComplexityEstimate = _viewComplexityHeuristicAnalyzer.EstimateCurrentViewComplexity();
            return true;
        }

        /// <summary>
        /// A non-null argument returns at once and does nothing. Only the null default submits a
        /// new job, built from the definition and configuration stored by Initialize.
        /// </summary>
        public void StartRenderingInNewViewport(RenderJobDm renderJobDm = null)
        {
            if (renderJobDm != null)
                return;

            RenderJobDm renderJob;

            // The job is tagged with the current Windows user name and an empty Guid, and stamped
            // with a UTC submission time.
            var jobData = new VizJobInfoDm(Environment.UserName, default(Guid), _renderDefinition.ToRenderOutputSettings(_undoRedoDataProvider.Project), _renderDeviceConfig)
            {
                OriginalSubmissionDate = DateTime.UtcNow,
            };

            renderJob = new RenderJobDm
            {
                JobInfoDm = jobData
            };

            // The job becomes part of the project before it is enqueued, so it is shown even if
            // sending fails.
            _undoRedoDataProvider.Project.RenderJobs.Add(renderJob);
            renderJob.JobInfoDm.ProcessorStatus.JobStatus = JobStatus.New;

            // create new workerthread for each render job send, to avoid lockups of main UI thread
            var bw = new BackgroundWorker();
            // A new queue client is built on the worker thread for each job. A failed enqueue is
            // logged and marks the job Error but is not rethrown, and the watcher below still
            // starts.
            bw.DoWork += (s, e) =>
            {
                var progressManager = _context.GetService<ProgressManager>();
                var queueClient = new QueueClient(_context.GetService<INotifications>(), _sharedSettings, Dispatcher, progressManager, _productSettings, _userSettings);
                try
                {
                    queueClient.DoEnqueueFileInQueueInParallel(renderJob, Settings.Default.QueueHost);
                }
                catch (Exception ex)
                {
                    renderJob.JobInfoDm.ProcessorStatus.JobStatus = JobStatus.Error;
                    Logger.Error("error sending job to queue: " + ex);
                }
            };
            // The job is registered and flagged for a thumbnail before the worker and watcher
            // start, so the watcher's first pass finds it.
            lock (_renderJobDmList)
                _renderJobDmList.Add(renderJob);
            _checkThumbnail[renderJob.Guid] = true;
            bw.RunWorkerAsync(Dispatcher);

            // Start watcher thread for job progress
            var thread = new Thread(() => WatchQueueJob(renderJob.Guid))
            {
                IsBackground = true,
                Name = "Queue Job Progress Watcher"
            };
            thread.Start();
        }

        /// <summary>
        /// Only adds the job if it is missing from the list. The watcher thread is started
        /// regardless, so each call starts another thread for the same job.
        /// </summary>
        public void ReWatchJob(IRenderJobDm renderJobDm)
        {
            lock (_renderJobDmList)
            {
                if (!_renderJobDmList.Contains(renderJobDm as RenderJobDm))
                {
                    _renderJobDmList.Add(renderJobDm as RenderJobDm);
                    _checkThumbnail[renderJobDm.Guid] = false;
                }
            }
            // Start watcher thread for job progress
            var thread = new Thread(() => WatchQueueJob(renderJobDm.Guid))
            {
                IsBackground = true,
                Name = "Queue Job Progress Watcher"
            };
            thread.Start();
        }

        /// <summary>
        /// Polls every 2 seconds and returns only when the job is canceled, has failed or its output
        /// files are found; a job that never reaches one of these states keeps this thread alive
        /// until the process exits. The list is read from this thread under a lock, while other
        /// threads may add to it.
        /// </summary>
        private void WatchQueueJob(Guid jobId)
        {
            // Each pass copies the list under the lock and then does file I/O without holding it,
            // so callers adding jobs are not blocked.
            while (true)
            {
                RenderJobDm[] jobs;
                lock (_renderJobDmList)
                    jobs = _renderJobDmList.ToArray();
                foreach (var rj in jobs)
                {
                    if (rj is null || rj.Guid != jobId)
                        continue;

                    HandleThumbnail(jobId);
                    // If the queue's job-info file exists, its status decides the outcome.
                    // Otherwise the job has left the queue, and the cancel list and output
                    // directory are checked instead.
                    var ji = LoadRegularJobInfo(rj);
                    if (ji != null)
                    {
                        // Exceptions from status handling are swallowed, and the job is polled
                        // again on the next pass.
                        try
                        {
                            switch (ji.JobStatus)
                            {
                                case JobStatus.Canceled:
                                    return;
                                case JobStatus.Error:
                                    // change output status here
                                    UpdateRenderJobFromJobInfo(rj);
                                    Dispatcher.Invoke(() => rj.JobInfoDm.ProcessorStatus.JobStatus = JobStatus.Error);
                                    return;
                                case JobStatus.Completed:
                                    // Completed returns only once matching output files exist.
                                    // With none yet, polling continues.
                                    if (CreateRenderOutputDmFromOutputPath(rj, ReadJobOutputDir(jobId), Dispatcher))
                                        return;
                                    break;
                                case JobStatus.Submitted:
                                    // Nothing to do :)
                                    break;
                                default:
                                    Log.Info($@"Unexpected job status in Queue: {ji.JobStatus}, Checking again next iteration.");
                                    break;
                            }
                        }
                        catch (Exception)
                        {
                            // ignored
                        }
                        // Skips the fallback checks whenever a job-info file was read.
                        continue;
                    }
                    if (HandleJobCanceledInQueue(rj))
                        return;
                    if (HandleJobCompletedUnwatched(rj))
                        return;
                }
                Thread.Sleep(2000); // 2 seconds
            }
        }

        /// <summary>
        /// Cache of the queue's canceled-job list and the file write time it was read at, shared by
        /// all watcher threads of this instance. The time starts at DateTime.MinValue, so the first
        /// check reads the file.
        /// </summary>
        private JobIdList CanceledJobs { get; set; }
        private DateTime CanceledJobsFileLastChanged { get; set; }
        private bool HandleJobCanceledInQueue(RenderJobDm renderjob)
        {
            if (renderjob == null)
                return false;
            var cancelJobsPath = StorageEngine.GetCanceledJobsFilename();
            if (!File.Exists(cancelJobsPath))
                return false;

            var fsLastChanged = File.GetLastWriteTime(cancelJobsPath);
            // The list is re-read only when the file's write time is newer than the cached one. An
            // unchanged file reuses the cached list.
            if (DateTime.Compare(fsLastChanged, CanceledJobsFileLastChanged) > 0) // the file has changed since last read
            {
                CanceledJobs = JobIdList.Read(cancelJobsPath);
                CanceledJobsFileLastChanged = fsLastChanged;
            }

            if (CanceledJobs is null || !CanceledJobs.Contains(renderjob.Guid))
                return false;
            // A canceled job is shown at 100 percent progress with its status flagged as unknown.
            Dispatcher.Invoke(() =>
            {
                renderjob.JobInfoDm.ProcessorStatus.JobStatus = JobStatus.Canceled;
                renderjob.JobInfoDm.ProcessorStatus.Progress = 100;
                renderjob.JobInfoDm.ProcessorStatus.UnknownStatus = true;
            });
            return true;
        }

        /// <summary>
        /// Covers a job that finished while not watched. Its configured final output directory is
        /// scanned directly.
        /// </summary>
        private bool HandleJobCompletedUnwatched(RenderJobDm renderjob)
        {
            if (renderjob == null)
                return false;

            // job is removed from queue, no longer available as regular job 
	    // search for expected output file directly 
            var outputDir = renderjob.JobInfoDm?.FinalOutputDir;
            // A null outputDir, from a missing JobInfoDm, also returns false here.
            if (!Directory.Exists(outputDir))
                return false;

            // setStatusUnknown is true because completion is inferred from files, not reported by
            // the queue.
            return CreateRenderOutputDmFromOutputPath(renderjob, outputDir, Dispatcher, true);
        }

        /// <summary>
        /// The first line of the job's temp file is read as a file path, and its directory is
        /// returned. A missing file or a read error yields an empty string. Passing that empty
        /// string to Directory.GetFiles throws, the watcher's catch swallows it, and the job is
        /// polled again.
        /// </summary>
        private string ReadJobOutputDir(Guid jobId)
        {
            var outputDir = string.Empty;
            var jobTempFile = StorageEngine.GetJobTempFilenamePath(jobId);
            if (File.Exists(jobTempFile))
            {
                try
                {
                    outputDir = new FileInfo(File.ReadAllLines(jobTempFile)[0]).DirectoryName;
                }
                catch (Exception e)
                {
                    Log.Error("Error while reading job output directory from Queue {0}.", e.Message);
                }
            }
            return outputDir;
        }

        /// <summary>
        /// Copies progress, frames rendered and elapsed time from the per-user job-info file and
        /// sets the status to Rendering. Nothing changes when that file is absent.
        /// </summary>
        private void UpdateRenderJobFromJobInfo(RenderJobDm renderJob)
        {
            if (renderJob is null)
                return;

            var bifJobInfo = LoadBifJobInfo(renderJob);
            if (bifJobInfo == null)
                return;

            // on UI Thread Dispatcher		
            Dispatcher.Invoke(() =>
            {
                renderJob.JobInfoDm.ProcessorStatus.Progress = bifJobInfo.ProcessorStatus.Progress;
                renderJob.JobInfoDm.ProcessorStatus.FramesRendered = bifJobInfo.ProcessorStatus.FramesRendered;
                renderJob.JobInfoDm.ProcessorStatus.ElapsedTime = bifJobInfo.ProcessorStatus.ElapsedTime;
                renderJob.JobInfoDm.ProcessorStatus.JobStatus = JobStatus.Rendering;

            });
        }

        /// <summary>
        /// Returns true only when at least one output file passes the command filter. In that case
        /// the job gets the output list, Completed status and 100 percent progress. With no
        /// matching files, the job is left unchanged.
        /// </summary>
        public static bool CreateRenderOutputDmFromOutputPath(RenderJobDm renderJob, string outputDir, Dispatcher dispatcher, bool setStatusUnknown = false)
        {
            var rjDefCmd = renderJob?.JobInfoDm?.RenderOutputSettings;
            if (rjDefCmd == null)
            {
                return false;
            }

            // Directory.GetFiles lists only the top level of outputDir.
            var foo = FilterBasedOnCommand(Directory.GetFiles(outputDir), rjDefCmd);
            var resultDm = new RenderOutputDm();
            foreach (var resultFilePath in foo)
                resultDm.Add(new OutputItemDm(resultFilePath));

            if (resultDm.Any())
            {
                dispatcher.Invoke(() =>
                {
                    renderJob.RenderOutputDm = resultDm;
                    renderJob.JobInfoDm.ProcessorStatus.JobStatus = JobStatus.Completed;
                    renderJob.JobInfoDm.ProcessorStatus.Progress = 100;
                    if (setStatusUnknown)
                        renderJob.JobInfoDm.ProcessorStatus.UnknownStatus = true;
                });
                return true;
            }

            return false;
        }

        private static IEnumerable<string> FilterBasedOnPredicate(string[] filePaths, Predicate<string> predicate)
        {
            // ToArray evaluates the predicate once per path, not again each time the result is
            // enumerated.
            return filePaths.Where(path => predicate(path)).ToArray();
        }

        //
        // filter filenames in output dir accoring to command
        //
        private static IEnumerable<string> FilterBasedOnCommand(string[] filePaths, IRenderOutputSettings command)
        {
            // An animation-sequence bake keeps movie files with the configured video extension.
            // Panoramic keeps panorama executables, and the turntable mode keeps its HTML file.
            // Any other mode, including other bake animation types, keeps every existing file.
            switch (command.CaptureMode)
            {
                case RenderOutputCaptureMode.BakeAnimation
                    when command.AnimationSettings.AnimationType == RenderOutputAnimationType.AnimationSequence:
                    return FilterBasedOnPredicate(filePaths, (x) => File.Exists(x) && RenderAnimHelper.IsMovieFile(x, command.MediaSettings.VideoFormat.GetExtension()));
                case RenderOutputCaptureMode.Panoramic:
                    return FilterBasedOnPredicate(filePaths, x => File.Exists(x) && RenderPanoHelper.IsPanoExecutable(x));
                case RenderOutputCaptureMode.PanoTurntableHtml:
                    return FilterBasedOnPredicate(filePaths, x => File.Exists(x) && RenderVrHelper.IsPanoTurntableHtml(x));
            }
            return FilterBasedOnPredicate(filePaths, File.Exists);
        }
        /// <summary>
        /// Returns null when the file is missing, and the XML is parsed on each call with no
        /// caching.
        /// </summary>
        private JobInfo LoadJobInfoFromPath(string path)
        {
            if (!File.Exists(path))
            {
                return null;
            }
            return JobInfo.DeSerialize(XDocFactory.LoadFrom(path, MimeType.XML));

        }

        private JobInfo LoadRegularJobInfo(RenderJobDm rj)
        {
            return LoadJobInfoFromPath(StorageEngine.GetJobInfoAbsoluteFilename(rj.Guid));
        }

        private JobInfo LoadBifJobInfo(RenderJobDm rj)
        {
            // This per-user file is located by user name, job name and job Guid, unlike the
            // queue's own job-info file, which uses only the Guid.
            return LoadJobInfoFromPath(StorageEngine.GetHashedJobInfoBifPath(Environment.UserName, rj.JobInfoDm.JobName, rj.Guid));
        }

        /// <summary>
        /// Tries again on every poll until the thumbnail is stored, so a thumbnail file that
        /// appears late is still picked up.
        /// </summary>
        private void HandleThumbnail(Guid jobId)
        {
            if (!_checkThumbnail.ContainsKey(jobId) || !_checkThumbnail[jobId])
                return;
            if (_thumbnailLoaded.ContainsKey(jobId) && _thumbnailLoaded[jobId])
                return;
            LoadThumbnail(jobId);
        }

        private void LoadThumbnail(Guid jobId)
        {
            RenderJobDm renderJob;
            lock (_renderJobDmList)
                renderJob = _renderJobDmList.FirstOrDefault(x => x.Guid == jobId);
            if (renderJob == null)
                return;

            // The thumbnail path depends on user name and job name only, so jobs with the same
            // name share one file.
            var thumbPath = StorageEngine.GetProjectBifThumbnailPath(Environment.UserName, renderJob.JobInfoDm.JobName);
            if (!File.Exists(thumbPath))
                return;

            var resizedThumb = _imageManager.LoadBitmapSource(thumbPath, new DummyProgressState());
            // Freezing lets the bitmap, created on the watcher thread, be used on the dispatcher
            // thread.
            resizedThumb.Freeze();
            // on UI Thread Dispatcher
            Dispatcher.Invoke(() =>
            {
                // The thumbnail is stored per job in the project, and also shown on the output
                // panel when that panel's view model exists.
                _undoRedoDataProvider.ProjectDataStore.ThumbnailStore.UpdateValue(renderJob, resizedThumb);
                if (_mainDocumentContext.OutputController.OutputVm != null)
                {
                    _mainDocumentContext.OutputController.OutputVm.RenderingJobInfoVm.Thumbnail = resizedThumb;
                }
                _thumbnailLoaded[jobId] = true;
            });
        }

        public bool CheckOfflineRunning()
        {
            // Always reports true, with no check of the queue.
            return true;
        }

        /// <summary>
        /// A queued job is paused and saved by the queue server, not from the output panel.
        /// </summary>
        public void PauseResumeRendering()
        {
            throw new NotSupportedException();
        }

        public void SaveCurrentState()
        {
            // Like pause and resume, saving state is not available for queued jobs and always
            // throws.
            throw new NotSupportedException();
        }

        /// <summary>
        /// The queue server keeps rendering a job after its document is closed, so nothing holds
        /// the close.
        /// </summary>
        public void ClosingDocument(object sender, CancelEventArgs args)
        {
        }

        #endregion
    }
}
