/*
 * Sends render jobs to a queue service through a process-wide outgoing queue that one low-priority
 * background thread drains. The public entry makes sure the queue service is running and resolves
 * the host, then adds the job to the queue and starts or restarts the worker. For each job the
 * worker sets the render location and thumbnail size, maps host keywords to a host and port,
 * probes the port, creates the job on the service, uploads the files the service reports missing,
 * queues the job, records it in the shared settings and deletes the temporary unpacked project.
 * User messages are passed to the UI dispatcher.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Threading;
using Daldarix.Cloud.Common;
using Daldarix.Common.AppFramework.IO;
using Daldarix.Common.AppFramework.ProductSettings;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Process;
using Daldarix.Common.Base.Services;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.RenderJob;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.UI;
using Daldarix.LocalizationResources.QueueResources;
using Daldarix.Queue.Client.Interfaces;

namespace Daldarix.Queue.Client.Manage
{
    public class QueueClient : IQueueClient
    {
        private static readonly ILog Logger = LogManager.GetLogger();

        #region Private fields

        /// <summary>
        /// Pairs a job with the host string exactly as the caller passed it, so the keyword is
        /// resolved again for each job when the worker takes it.
        /// </summary>
        private struct RenderQueueContainer
        {
            public IRenderJobDm RenderJobDm;
            public string host;
        }

        private delegate void NotifyDelegate(string msg, INotificationType notificationType);

        /// <summary>
        /// Static, so every instance shares it: service checking and starting run one caller at a
        /// time across all clients.
        /// </summary>
        private static object serviceStartLock = new object();
        private static object clientStartLock = new object();
        private static bool serviceRunning = false;

        /// <summary>
        /// Guards the one-time creation of the outgoing queue that all instances share.
        /// </summary>
        private static object singleQueueLock = new object();
        private static ConcurrentQueue<RenderQueueContainer> renderQueueOut = null;

        /// <summary>
        /// Guards creating, checking and restarting the single worker thread shared by all
        /// instances.
        /// </summary>
        private static object singleThreadLock = new object();
        private static Thread renderQueueOutThread = null;

        private readonly INotifications notifications;
        private readonly Dispatcher mainDispatcher;

        /// <summary>
        /// ValidateServiceUrl loops while its counter is at most this value, so 1 means two ports
        /// are tried: the given one and the next.
        /// </summary>
        private const int MAX_PORT_SCANS = 1;

        private ISharedApplicationSettings sharedSettings;
        private IProgressManager progressManager;
        private IProductSettings productSettings;
        private IUserSettings userSettings;

        /// <summary>
        /// These three are written by SetupServer and read just afterwards by the upload, both on
        /// the caller's thread and on the worker thread.
        /// </summary>
        private string _queueHost;
        private int _queuePort;
        private bool _serviceValidated;
        #endregion

        public QueueClient(
            INotifications notifications,
            ISharedApplicationSettings sharedSettings, 
            Dispatcher mainDispatch,
            IProgressManager progressManager,
            IProductSettings productSettings,
            IUserSettings userSettings)
        {
            this.notifications = notifications;
            this.mainDispatcher = mainDispatch;
            this.sharedSettings = sharedSettings;
            this.progressManager = progressManager;
            this.productSettings = productSettings;
            this.userSettings = userSettings;

            // Only the first constructed instance creates the queue, so later instances add to the
            // same one.
            lock (singleQueueLock)
            {
                if (renderQueueOut == null)
                {
                    Logger.InfoFormat("QueueClient constructor. Creating singleton concurrent queue from thread {0}",
                        Thread.CurrentThread.ManagedThreadId);
                    renderQueueOut = new ConcurrentQueue<RenderQueueContainer>();
                }
            }
        }

        /// <summary>
        /// The instance fields set here are read by the upload that follows; the worker thread
        /// calls it again with each job's host before that job's upload.
        /// </summary>
        private void SetupServer(string queueHost)
        {
            // Reload data model in case something amended it since we last checked
            sharedSettings.ReloadFromDisk();

            _queueHost = queueHost;
            _queuePort = sharedSettings.LocalQueuePort;

            bool usePowerboost = false;
            int serviceQueuePort = sharedSettings.LocalQueuePort;
            // Both keywords are matched without regard to case; "powerboost" switches to the
            // PowerboostServer and PowerboostPort settings, "local" becomes localhost, and any
            // other host keeps LocalQueuePort.
            if (_queueHost.ToLower() == "powerboost")
            {
                usePowerboost = true;
                serviceQueuePort = sharedSettings.PowerboostPort;
                _queueHost = sharedSettings.PowerboostServer;
            }
            else if (_queueHost.ToLower() == "local")
            {
                serviceQueuePort = sharedSettings.LocalQueuePort;
                _queueHost = "localhost";
            }

            int newValueForPort = -99;
            // For example, with stored port 5000 and a service answering on 5001, this returns
            // true with 5001, so the block below stores 5001 in the matching setting and saves it.
            _serviceValidated = ValidateServiceUrl(_queueHost, serviceQueuePort, out newValueForPort);

            // A failed scan returns port 0; the stored port is kept then.
            if (_serviceValidated && newValueForPort != serviceQueuePort)
            {
                // Use the new port number
                serviceQueuePort = newValueForPort;

                // See if this is a powerboost port we're testing
                if (usePowerboost)
                {
                    // Write to sharedSettings
                    sharedSettings.PowerboostPort = newValueForPort;
                }
                else
                {
                    // Only the setting for the kind of host that was probed is updated, so the
                    // local and remote ports stay apart.
                    sharedSettings.LocalQueuePort = newValueForPort;
                }

                // Save to disk
                sharedSettings.Save();
            }

            // Replaces the stored port set earlier, so a port found by the scan is used even when
            // it is not saved.
            _queuePort = serviceQueuePort;
        }

        /// <summary>
        /// The worker exits whenever the queue is empty, so every enqueue calls this to bring it
        /// back.
        /// </summary>
        private void CheckRenderQueueOutThread()
        {
            lock (singleThreadLock)
            {
                if (renderQueueOutThread == null)
                {
                    Logger.InfoFormat("QueueClient CheckRenderQueueOutThread: creating singleton queue thread from thread {0}", Thread.CurrentThread.ManagedThreadId);
                    StartRenderQueueOutThread();
                }
                else if (renderQueueOutThread.IsAlive == true)
                {
                    Logger.InfoFormat("Thread is already running when checked from instance in thread {0}", Thread.CurrentThread.ManagedThreadId);
                    return;
                }
                else
                {
                    try
                    {
                        Logger.Info("Queue thread no longer alive; restarting...");
                        // Start on a thread that has already run throws ThreadStateException, so
                        // the catch below ends up creating a fresh thread.
                        renderQueueOutThread.Start();
                    }
                    catch (Exception ex)
                    {
                        Logger.ErrorFormat("Exception in Start(): {0}. Will create new thread", ex.ToString());
                        StartRenderQueueOutThread();
                    }
                }
            }
        }

        private void StartRenderQueueOutThread()
        {
            // The thread runs ManageOutgoingJobs on the instance that creates it, so jobs added
            // through other instances are uploaded with that instance's settings, dispatcher,
            // progress manager and notifications. As a background thread it does not keep the
            // process alive.
            renderQueueOutThread = new Thread(ManageOutgoingJobs)
            {
                Priority = ThreadPriority.Lowest,
                IsBackground = true,
                Name = "Outgoing Job Queue"
            };

            try
            {
                Logger.Info("*** Starting NEW thread for managing outgoing queue jobs ***");
                renderQueueOutThread.Start();
            }
            catch (Exception ex)
            {
                Logger.ErrorFormat("Exception in StartRenderQueueOutThread -> Start(): {0}. Giving up!", ex.ToString());
                // Failing to start even a new thread makes the enqueue call fail, after the job is
                // already in the queue.
                throw new ApplicationException("Cannot start enqueue export thread. Total disaster!");
            }
        }

        public void DoEnqueueFileInQueueInParallel(IRenderJobDm renderJobDm, string queuehost)
        {
            // The service check and SetupServer run under the shared lock, so two callers cannot
            // both try to start the service or write the host fields at once.
            lock (serviceStartLock)
            {
                // The service is started at most three times; only a third failure throws.
                int retry = 3;

                //1. Check the queue service
                serviceRunning = ServicesUtility.IsServiceRunning(ServicesUtility.QUEUE_SERVICE_NAME);
                // Loops until the service reports running, with the counter above capping the
                // start attempts.
                while (serviceRunning == false)
                {
                    serviceRunning = StartQueueService();
                    if (!serviceRunning && --retry < 1)
                    {
                        throw new ApplicationException("Cannot start Queue service.");
                    }
                }

                // This is called here, but also lower down in the stack after we know the service is running
                // Do it here to stop unnecessary startup of Powerboost
                SetupServer(queuehost);
            }

            Logger.InfoFormat("QueueClient: adding project {0} to outgoing list", renderJobDm.JobInfoDm.RenderOutputSettings.ProjectName);

            // Adding to re-processing queue
            RenderQueueContainer container = new RenderQueueContainer();
            container.RenderJobDm = renderJobDm;
            container.host = queuehost;
            // The job is queued before the worker is checked, so a worker that is still running
            // will pick it up before it sees an empty queue.
            renderQueueOut.Enqueue(container);

            // Wake up the queue OUT thread to handle it
            CheckRenderQueueOutThread();
        }

        /// <summary>
        /// Takes jobs one at a time until the queue is empty, then returns and ends the thread; an
        /// exception from a job also ends it.
        /// </summary>
        private void ManageOutgoingJobs()
        {
            while (true)
            {
                // If there are no more jobs, get out
                if (renderQueueOut.Count == 0)
                {
                    Logger.Info("No more jobs in outgoing queue.");
                    return;
                }

                RenderQueueContainer container;
                // A failed TryDequeue only logs, and the loop checks the count again.
                if (renderQueueOut.TryDequeue(out container))
                {
                    Logger.InfoFormat("Popped project {0} off head of queue for processing. {1} job(s) left", container.RenderJobDm.JobInfoDm.RenderOutputSettings.ProjectName, renderQueueOut.Count);
                    // Packs the job and host into an object array, the form
                    // HandleEnqueueFileInQueue checks for.
                    HandleEnqueueFileInQueue(new object[]{ container.RenderJobDm, container.host });
                }
                else
                {
                    Logger.Error("Dequeue failed!");
                }
            }
        }

        private void HandleEnqueueFileInQueue(object args)
        {
            // VALIDATE ARGUMENTS
            if (!(args is object[]))
            {
                throw new ApplicationException("Thread received incorrect arguments.");
            }
            // Index 0 is the job and index 1 the host; an empty host string is rejected as well as
            // a null one.
            if ((args as object[]).Length < 1)
            {
                throw new ApplicationException("Thread received incorrect arguments.");
            }
            var argsArray = (object[])args;
            var renderJobDm = argsArray[0] as IRenderJobDm;
            if (renderJobDm == null)
            {
                throw new ApplicationException("Thread received incorrect argument type (0).");
            }
            var queuehost = argsArray[1] as string;
            if (string.IsNullOrEmpty(queuehost))
            {
                throw new ApplicationException("Thread received incorrect argument type (2).");
            }

            // We may ignore local vs server here if it's an iray queue job - it's always done on GPU
            if (renderJobDm.JobInfoDm.RenderOutputSettings.QualitySettings.RenderingMethod == RenderingMethodEnum.Accurate)
            {
                // Accurate rendering is always marked remote, whatever the host.
                renderJobDm.JobInfoDm.RenderOutputSettings.RenderLocation = RenderLocation.Remote;
            }
            else
            {
                // Any host containing "local" in any case, such as "localhost" or "Local", gives a
                // local render; every other host gives a remote one.
                renderJobDm.JobInfoDm.RenderOutputSettings.RenderLocation = (queuehost.IndexOf("Local", StringComparison.OrdinalIgnoreCase) < 0) ? RenderLocation.Remote : RenderLocation.Local;
            }

            renderJobDm.JobInfoDm.RenderOutputSettings.EnableFinalThumbnail = true;

            // Handle thumbnail stuff
            // Set thumbnail resolution
            Double sourceAspect = (double)renderJobDm.JobInfoDm.RenderOutputSettings.SizeSettings.ReferenceWidthPixels / (double)renderJobDm.JobInfoDm.RenderOutputSettings.SizeSettings.ReferenceHeightPixels;
            // The thumbnail keeps the source aspect ratio inside 128 by 72: a wider source fills
            // the width and a narrower one fills the height. For example, 4000 by 1000 has aspect
            // 4, above 1.78, giving 128 by 32; 1000 by 1000 gives 72 by 72.
            Int2 thumbResolution = new Int2();
            Int2 maxThumbResSize = new Int2(128, 72);
            double maxThumbAspect = (double)maxThumbResSize.X / (double)maxThumbResSize.Y;
            if (sourceAspect > maxThumbAspect)
            {
                thumbResolution.X = maxThumbResSize.X;
                thumbResolution.Y = (int)(maxThumbResSize.X / sourceAspect);
            }
            else
            {
                thumbResolution.X = (int)(maxThumbResSize.Y * sourceAspect);
                thumbResolution.Y = maxThumbResSize.Y;
            }
            renderJobDm.JobInfoDm.RenderOutputSettings.ThumbnailResolution = thumbResolution;

            // These checks run after the settings above have been changed, so a job stopped here
            // still has its location and thumbnail values set.
            if (queuehost.ToLower() == "powerboost" && string.IsNullOrEmpty(sharedSettings.PowerboostUserName))
            {
                Notify(QueueResource.QueueClient_Not_entered_a_Powerboost_Server_NotificationText, NotificationTypes.GenericError);
                return;
            }

            UploadProjectToServer(renderJobDm, queuehost);
        }

        private void UploadProjectToServer(IRenderJobDm renderJobDm, string serverName)
        {
            try
            {
                // The job's own host is set up again here, as the worker thread uploads the jobs
                // of every client; an exception here is caught below like any other upload failure.
                SetupServer(serverName);
                // A failed port probe becomes an exception, so it takes the same
                // notify-and-clean-up path as any other failure below.
                if (!_serviceValidated)
                {
                    Logger.InfoFormat("ValidateServiceUrl failed for input port {0}", _queuePort);
                    throw new System.ApplicationException("Unable to find queue server. Please check your port number.");
                }

                // Built from the resolved host and port, so keywords like "local" never reach the
                // proxy.
                string serviceUrl = EndpointUtils.Format(_queueHost, _queuePort);

                // Send job to actual target Queue service
                string username = System.Environment.UserName;

                JobInfo jobInfo;
                // The job is created, its missing files are uploaded and it is queued inside one
                // progress job, with the file uploads reported as numbered tasks.
                using (var progressState = progressManager.CreateJob(QueueResource.QueueClient_Sending_job_to_queue_ProgressState))
                {
                    using (progressState.CreateTask(1, QueueResource.QueueClient_Adding_job_to_queue_ProgressState))
                    {
                        // Tell the remote service about the job
                        jobInfo = QueueServiceProxy.CreateJob(serviceUrl,
                                                              username,
                                                              (renderJobDm.JobInfoDm.RenderOutputSettings),
                                                              renderJobDm.JobInfoDm.DeviceConfiguration as RenderDeviceConfiguration,
                                                              renderJobDm.Guid);

                        // Set output folder
                        jobInfo.OutputFolder = renderJobDm.JobInfoDm.RenderOutputSettings.OutputSettings.OutputFolder;
                        
                        // Upload any missing files
                        UploadAnyMissingFiles(serviceUrl, renderJobDm.JobInfoDm.RenderOutputSettings, progressState, jobInfo.JobId);

                        // Do the job
                        QueueServiceProxy.QueueJob(serviceUrl, jobInfo);
                    }
                }

                // Add to queued jobs
                sharedSettings.ReloadFromDisk();
                // Reloading just before adding keeps changes other code saved since the last load;
                // the job is stored under its ID with the URL it was sent to.
                sharedSettings.QueuedJobs.Add(jobInfo.JobId, serviceUrl);
                sharedSettings.Save();
                sharedSettings.ReloadFromDisk();

                // Should we launch/activate the queue client window?
                if (userSettings.AutoOpenQueueClient)
                {
                    // When auto-open is on, the user gets the queue window instead of the sent
                    // notification.
                    LaunchQueueClient();
                }
                else
                {
                    Notify(QueueResource.QueueClient_Job_has_been_sent_to_the_queue_NotificationText, NotificationTypes.QueueInformation);
                }

                // Delete original data from temp folder
                RemoveTemporaryUnpackedProject(renderJobDm.JobInfoDm.RenderOutputSettings.Filename);
            }
            catch (Exception ex)
            {
                Logger.InfoFormat("Exception uploading project: {0}", ex.ToString());
                // The message is picked from the resolved host: a local-queue error for localhost
                // and a remote-server error for anything else. The temporary project is removed on
                // failure as well as on success.
                Notify(_queueHost.ToLower() != "localhost" ? QueueResource.QueueClient_Unable_to_connect_to_remote_queue_server_NotificationText : QueueResource.QueueClient_Unable_to_connect_to_the_local_queue_NotificationText, NotificationTypes.RenderingError);
                RemoveTemporaryUnpackedProject(renderJobDm.JobInfoDm.RenderOutputSettings.Filename);
            }
        }

        private void LaunchQueueClient()
        {
            lock (clientStartLock)
            {
                // The queue window executable is looked for next to this assembly, and the lock
                // stops two uploads launching it at once.
                string assemblyLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                Process[] pList = null;
                string path = string.Empty;

                pList = Process.GetProcessesByName("VelroRo.Queue");
                path = Path.Combine(assemblyLocation, "VelroRo.Queue.exe");

                // It is launched only when no process of that name is running; a missing
                // executable falls back to the plain sent notification.
                if (pList != null && pList.Any() == false)
                {
                    if (File.Exists(path))
                    {
                        ProcessLauncher processLauncher = new ProcessLauncher();
                        processLauncher.LaunchProcess(path, string.Empty);
                    }
                    else
                    {
                        Notify(QueueResource.QueueClient_Job_has_been_sent_to_the_queue_NotificationText, NotificationTypes.QueueInformation); //some kind or renderer launch issue - so lets tell the user
                    }
                }
            }
        }

        private void UploadAnyMissingFiles(string serviceUrl, Common.Interfaces.RenderOutputSettings.IRenderOutputSettings renderOutputSettings, IProgressState progressState, Guid jobId)
        {
            Logger.Debug("Uploading missing files...");

            // Call into the local queue service via the proxy to see which files are missing; if any, send them to the service

            string username = Environment.UserName;
            // The service returns paths relative to the project root, taken from
            // renderOutputSettings.Filename.
            var missingFileNames = QueueServiceProxy.GetMissingFileNames(serviceUrl, username, renderOutputSettings.ProjectName, jobId).ToList();

            var dirCache = new Dictionary<string, FileInfo[]>();

            for (int i = 0; i < missingFileNames.Count; ++i)
            {
                using (progressState.CreateTask(i + 1, missingFileNames.Count,
                                                string.Format(QueueResource.QueueClient_Uploading_file_to_queue_ProgressState, i + 1,
                                                              missingFileNames.Count)))
                {
                    // Work out which folder to look in based on the relative filename
                    string relativeFilename = missingFileNames[i];

                    // Each requested name's folder is resolved under the project root, and names
                    // that resolve outside it, such as ones climbing with "..", are skipped.
                    var folderLocation = new DirectoryInfo(Path.Combine(renderOutputSettings.Filename, Path.GetDirectoryName(relativeFilename)));
                    if (!IsWithinFolder(renderOutputSettings.Filename, folderLocation.FullName))
                    {
                        Logger.InfoFormat("Skipping requested file outside of project folder: {0}", missingFileNames[i]);
                        continue;
                    }

                    FileInfo[] projectFolderFiles;
                    // Recursive listings are cached by full folder path, so many missing files
                    // from one folder cost one scan.
                    if (dirCache.TryGetValue(folderLocation.FullName, out projectFolderFiles) == false)
                    {
                        // Cache it
                        projectFolderFiles = folderLocation.GetFiles("*.*", SearchOption.AllDirectories);
                        dirCache[folderLocation.FullName] = projectFolderFiles;
                    }

                    relativeFilename = Path.GetFileName(relativeFilename);
                    // Matching is by file name alone, compared case-sensitively, so the first file
                    // of that name anywhere below the folder is taken, even in a subfolder.
                    var matchingFile = projectFolderFiles.FirstOrDefault(fi => fi.Name.Equals(relativeFilename));

                    if (matchingFile != null)
                    {
                        // The uploaded path comes from where the match was found, not from the
                        // requested name, so it can differ when the match sits in a subfolder.
                        string reducedRelativeFilepath = UploadEngine.RelativizeFilePathFromRoot(
                            matchingFile.FullName, renderOutputSettings.Filename);

                        try
                        {
                            byte[] bytes = File.ReadAllBytes(matchingFile.FullName);
                            QueueServiceProxy.UploadFile(serviceUrl, username, renderOutputSettings.ProjectName,
                                                         jobId,
                                                         reducedRelativeFilepath,
                                                         bytes);
                        }
                        catch (OutOfMemoryException ex)
                        {
                            // When reading the whole file into memory fails, the service is sent
                            // the file's local full path instead of its bytes.
                            Log.Error(
                                "OutOfMemoryException while uploading to Queue: {0}. Attempting to upload file reference instead.",
                                ex);
                            QueueServiceProxy.UploadFileReference(serviceUrl, username, renderOutputSettings.ProjectName,
                                                                  jobId,
                                                                  reducedRelativeFilepath, matchingFile.FullName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Compares full paths without regard to case after trimming trailing separators; a path
        /// counts as inside when it equals the root or starts with the root plus a separator. For
        /// example, with root C:\proj, C:\proj\sub passes and C:\proj2\x fails. An empty base
        /// folder means the current directory.
        /// </summary>
        private static bool IsWithinFolder(string baseFolder, string path)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string full = Path.GetFullPath(path)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return full.Equals(root, StringComparison.OrdinalIgnoreCase)
                || full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        private void RemoveTemporaryUnpackedProject(string filename)
        {
            try
            {
                // Only delete files if all files were deleted
                if (DirectoryOperations.DeleteAllFiles(filename, true))
                {
                    // First get rid of all empty directories, deepest first
                    var directories = Directory.GetDirectories(filename, "*.*", SearchOption.AllDirectories)
                        .OrderByDescending(d => d.Length);

                    // Delete them all
                    foreach(var directory in directories)
                    {
                        // Sorting by descending path length removes each child before its parent,
                        // since a child's path is always longer; a directory that is still not
                        // empty throws and ends the cleanup.
                        Directory.Delete(directory);
                    }

                    // Finally delete folder itself
                    if (System.IO.Directory.Exists(filename))
                    {
                        Directory.Delete(filename);
                    }
                }
            }
            catch
            {
                // Whatever happens we don't care....
            }
        }

        /// <summary>
        /// Probes the given port up to three times, then the next port up to three times, returning
        /// the first port whose public monitor answers. For example, starting at 5000 it tries 5000
        /// three times and then 5001; if neither answers, it returns false with port 0.
        /// </summary>
        private bool ValidateServiceUrl(string serverName, int port, out int newPort)
        {
            int scanCounter = 0;
            int reScans = 0;
            while (scanCounter <= MAX_PORT_SCANS)
            {
                string serviceUrl = EndpointUtils.Format(serverName, port);
                Logger.InfoFormat("ValidateServiceUrl: testing serviceUrl {0}", serviceUrl);

                // reScans is reset after each port, so every port gets its own three attempts.
                while (reScans < 3)
                {
                    if (QueueServiceProxy.GetPublicMonitor(serviceUrl))
                    {
                        // Connection successful
                        newPort = port;
                        Logger.InfoFormat("Found public monitor. Returning port {0}", newPort);
                        return true;
                    }
                    else
                    {
                        ++reScans;
                    }
                }

                ++scanCounter;
                ++port;
                reScans = 0;

                Logger.InfoFormat("Completed 3 iterations. Testing port: {0}", port);
            }

            Logger.InfoFormat("Failed to connect to public monitor via QueueServiceProxy. Returning with dud port!");
            newPort = 0;
            return false;
        }

        private void Notify(string msg, INotificationType notificationType)
        {
            if (mainDispatcher.CheckAccess() == false)
            {
                // Off the UI thread the call is made with Invoke, which waits, so the worker
                // pauses until the dispatcher has run the notification.
                mainDispatcher.Invoke(new NotifyDelegate(DoNotification), new object[] { msg, notificationType });
            }
            else
            {
                DoNotification(msg, notificationType);
            }
        }

        private void DoNotification(string msg, INotificationType notificationType)
        {
            notifications.Show(msg, NotificationButtons.OK, notificationType);
        }

        // Returns if Queue service started OK.
        private bool StartQueueService()
        {
            // Returns true only when a start was attempted and the service state read afterwards
            // is Running; a service already running at this check, or a missing queue product
            // entry, gives false.
            if (ServicesUtility.GetCurrentServiceState(ServicesUtility.QUEUE_SERVICE_NAME) != WindowsServiceState.Running)
            {
                IProductSettings queueProduct = RelatedProductsHelper.GetQueueProductSettings(productSettings.RelatedProducts);
                if (queueProduct != null)
                {
                    // The service executable is expected next to this assembly, under the queue
                    // product's ExeName.
                    var path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), $"{queueProduct.ExeName}.exe");
                    Logger.InfoFormat("Attempting to start Queue service at {0}", path);
                    ServicesUtility.StartQueueService(path, null);

                    var state = ServicesUtility.GetCurrentServiceState(ServicesUtility.QUEUE_SERVICE_NAME);
                    if (state != WindowsServiceState.Running)
                    {
                        Logger.InfoFormat("Failed to start service! Current state is {0}", state.ToString());
                    }

                    return state == WindowsServiceState.Running;
                }
                else
                {
                    Logger.Info("queueProduct settings null!!");
                }
            }

            return false;
        }
    }
}
