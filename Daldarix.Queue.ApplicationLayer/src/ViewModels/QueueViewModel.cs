/*
 * Keeps RenderJobs in step with the job servers. Refresh reloads the shared settings from disk and
 * asks each recorded server for its job's info on a worker task. It then adds or updates JobVM
 * items on the thread that called it, and RenderJobsView filters them by render location. Commands
 * and the RenderJobCollectionVm overrides call QueueServiceProxy against each job's own server.
 * Removing a job also drops it from the shared settings file. All proxy calls outside Refresh run
 * synchronously on the calling thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Daldarix.Cloud.Common;
using Daldarix.Common.DataModel.RenderJob;
using Daldarix.Common.Interfaces.System;
using Daldarix.Presentation.BasicControls;
using Daldarix.Queue.Client.Interfaces;
using Daldarix.Queue.UI;
using Daldarix.Queue.UI.ViewModels;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using OutputSettings = Daldarix.RenderOutputSettings.Settings.RenderOutputSettings;

namespace Daldarix.Queue.ApplicationLayer.ViewModels
{
    /// <summary>
    /// View model of the queue window: the jobs the queue client recorded as sent (the shared
    /// settings' QueuedJobs), read from their servers every few seconds, and the commands on the
    /// local queue and its jobs.
    /// </summary>
    public class QueueViewModel : RenderJobCollectionVm
    {
        /// <summary>
        /// The host name the queue client resolves to the local queue port.
        /// </summary>
        private const string LocalQueueHost = "local";

        /// <summary>
        /// Read fresh from disk before each use, because other processes write the same settings.
        /// RemoveJob saves it back.
        /// </summary>
        private readonly ISharedApplicationSettings sharedSettings;
        private readonly IQueueClient queueClient;
        private readonly DispatcherTimer refreshTimer;
        /// <summary>
        /// Set while a refresh is in flight, so timer ticks during a slow server call are skipped
        /// instead of stacking up. It is cleared in the continuation even when the task fails.
        /// </summary>
        private bool refreshing;
        private JobVM selectedJob;
        private QueueFilter currentQueueFilter;
        private ICollectionView renderJobsView;
        private QueueStatus queueStatus;

        public QueueViewModel(ISharedApplicationSettings sharedSettings, IQueueClient queueClient)
        {
            this.sharedSettings = sharedSettings;
            this.queueClient = queueClient;
            PauseQueueCommand = new RelayCommand(param => ToggleQueueStatus());
            ClearCompletedCommand = new RelayCommand(param => RemoveJobs(JobStatus.Completed));
            ClearFailedCommand = new RelayCommand(param => RemoveJobs(JobStatus.Failed));
            ShowOptionsCommand = new RelayCommand(param => ShowOptions());
            ApplicationExitCommand = new RelayCommand(param => UserExited?.Invoke(this, EventArgs.Empty));
            // Dispatcher.CurrentDispatcher ties the timer to the constructing thread, so the view
            // model must be built on the UI thread for Refresh to run there. Background priority
            // lets input and rendering go first.
            refreshTimer = new DispatcherTimer(TimeSpan.FromSeconds(3.0), DispatcherPriority.Background, (sender, e) => Refresh(), Dispatcher.CurrentDispatcher);
        }

        public event EventHandler UserExited;

        public IProductSettings ProductSettings { get; set; }

        /// <summary>
        /// Changed only by the Refresh continuation and by RemoveJob. RenderJobsView wraps this
        /// collection and applies IsShown to each item.
        /// </summary>
        public ObservableCollection<JobVM> RenderJobs { get; } = new ObservableCollection<JobVM>();

        /// <summary>
        /// The jobs the current filter shows.
        /// </summary>
        public ICollectionView RenderJobsView => renderJobsView ?? (renderJobsView = new ListCollectionView(RenderJobs) { Filter = job => IsShown((JobVM)job) });

        public JobVM SelectedJob
        {
            get => selectedJob;
            set
            {
                selectedJob = value;
                RaiseThisPropertyChanged(nameof(SelectedJob));
            }
        }

        public QueueFilter CurrentQueueFilter
        {
            get => currentQueueFilter;
            set
            {
                currentQueueFilter = value;
                RaiseThisPropertyChanged(nameof(CurrentQueueFilter));
                // Re-runs IsShown over every job. The null check skips this until RenderJobsView
                // has been read once.
                renderJobsView?.Refresh();
            }
        }

        public QueueStatus QueueStatus
        {
            get => queueStatus;
            private set
            {
                queueStatus = value;
                RaiseThisPropertyChanged(nameof(QueueStatus));
            }
        }

        public ICommand PauseQueueCommand { get; }
        public ICommand ClearCompletedCommand { get; }
        public ICommand ClearFailedCommand { get; }
        public ICommand ShowOptionsCommand { get; }
        public ICommand ApplicationExitCommand { get; }

        /// <summary>
        /// Rebuilt from the port in the shared settings on each read, so a changed port takes
        /// effect after the next reload.
        /// </summary>
        private string LocalQueueUrl => EndpointUtils.Format("localhost", sharedSettings.LocalQueuePort);

        /// <summary>
        /// Unpacks the project package into a temporary folder, which the queue client uploads and
        /// then removes, and sends it with the package's name to the local queue.
        /// </summary>
        public void AddProjectFile(string filename)
        {
            // Example: C:\jobs\Scene.zip unpacks to the temp folder, then a 32-hex-digit folder,
            // then Scene. The random level keeps two packages of the same name apart, and the last
            // level makes the folder name equal the project name. If the file is not a valid zip,
            // ExtractToDirectory throws and nothing is enqueued.
            string projectFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), Path.GetFileNameWithoutExtension(filename));
            ZipFile.ExtractToDirectory(filename, projectFolder);

            var renderOutputSettings = new OutputSettings { Filename = projectFolder, ProjectName = Path.GetFileNameWithoutExtension(filename) };
            var renderJob = new RenderJobDm { JobInfoDm = new VizJobInfoDm(Environment.UserName, Guid.NewGuid(), renderOutputSettings, new RenderDeviceConfiguration()) };
            queueClient.DoEnqueueFileInQueueInParallel(renderJob, LocalQueueHost);
        }

        /// <summary>
        /// Reads the queued jobs from their servers off the UI thread, then updates the list on
        /// it. A job its server no longer knows is left as it was.
        /// </summary>
        public void Refresh()
        {
            if (refreshing)
            {
                return;
            }

            refreshing = true;
            // Reloading first picks up jobs that another process added since the last tick. The
            // copy is taken on this thread so the worker never touches the settings object.
            sharedSettings.ReloadFromDisk();
            var queuedJobs = sharedSettings.QueuedJobs.ToList();
            // LocalQueueUrl reads sharedSettings, so it is evaluated here and not on the worker.
            string localQueueUrl = LocalQueueUrl;
            // Each entry's value is the server and its key is the job id. Jobs whose lookup
            // returns null are dropped, so their rows stay as last shown. Status comes from the
            // local queue only. The continuation runs on the synchronization context current at
            // this call, which is the UI when the timer calls it; without one,
            // FromCurrentSynchronizationContext throws.
            Task.Run(() => new
                {
                    Jobs = queuedJobs.Select(job => new { Server = job.Value, Info = QueueServiceProxy.TryGetJobInfo(job.Value, job.Key, out _) }).Where(job => job.Info != null).ToList(),
                    Status = QueueServiceProxy.GetQueueStatus(localQueueUrl)
                })
                .ContinueWith(task =>
                {
                    // Cleared before the fault check, so one failed refresh does not block later
                    // ones. On a fault, the list and status keep their old values.
                    refreshing = false;
                    if (task.IsFaulted)
                    {
                        return;
                    }

                    QueueStatus = task.Result.Status;
                    foreach (var job in task.Result.Jobs)
                    {
                        // Jobs are matched by id, and a new id gets a JobVM tied to its server.
                        // Every match, including one just created, has its fields overwritten from
                        // the server's info.
                        var jobVm = RenderJobs.FirstOrDefault(vm => vm.JobId == job.Info.JobId);
                        if (jobVm == null)
                        {
                            jobVm = new JobVM(job.Info) { QueueViewModel = this, Server = job.Server };
                            RenderJobs.Add(jobVm);
                        }

                        jobVm.JobInfo = job.Info;
                        jobVm.JobStatus = job.Info.JobStatus;
                        jobVm.IsPaused = job.Info.IsPausedForEditing;
                        jobVm.OutputPath = job.Info.OutputFolder;
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Any filter value other than the two listed shows every job.
        /// </summary>
        private bool IsShown(JobVM job)
        {
            switch (CurrentQueueFilter)
            {
                case QueueFilter.OnlyLocal:
                    return job.RenderLocation == Common.Base.Types.RenderLocation.Local;
                case QueueFilter.OnlyRemote:
                    return job.RenderLocation == Common.Base.Types.RenderLocation.Remote;
                default:
                    return true;
            }
        }

        /// <summary>
        /// The local queue starts paused; this runs it, or pauses it when it runs.
        /// </summary>
        private void ToggleQueueStatus()
        {
            // Every status other than Running, including an unknown one, becomes Running. The
            // status is then read back from the server instead of assumed, so the display shows
            // what the queue reports.
            var newStatus = QueueStatus == QueueStatus.Running ? QueueStatus.Paused : QueueStatus.Running;
            QueueServiceProxy.SetQueueStatus(LocalQueueUrl, newStatus);
            QueueStatus = QueueServiceProxy.GetQueueStatus(LocalQueueUrl);
        }

        private void RemoveJobs(JobStatus jobStatus)
        {
            // ToList takes a snapshot first, because RemoveJob removes items from RenderJobs and
            // enumerating it during that would throw.
            foreach (var job in RenderJobs.Where(job => job.JobStatus == jobStatus).ToList())
            {
                RemoveJob(job, false, true);
            }
        }

        private void ShowOptions()
        {
            // Needs a running WPF application, because Application.Current.MainWindow is read
            // without a null check.
            new QueueOptionsWindow { DataContext = new QueueOptionsViewModel(sharedSettings, ProductSettings), Owner = Application.Current.MainWindow }.ShowDialog();
        }

        #region RenderJobCollectionVm

        /// <summary>
        /// Removes the job from its server and from the jobs this user sent.
        /// </summary>
        public override void RemoveJob(JobVM job, bool notifyUser, bool batch = false)
        {
            // The server is told first; if that call throws, the job stays listed and recorded.
            // Reloading before the removal keeps entries other processes wrote since the last
            // read, which would otherwise be lost when Save writes the file.
            QueueServiceProxy.RemoveJob(job.Server, job.JobId);
            sharedSettings.ReloadFromDisk();
            sharedSettings.QueuedJobs.Remove(job.JobId);
            sharedSettings.Save();
            RenderJobs.Remove(job);
        }

        /// <summary>
        /// Pauses a job, or lets a paused one go on.
        /// </summary>
        public override void PauseJobCommand(JobVM job)
        {
            // IsPaused is flipped locally right after the call. The next refresh overwrites it
            // with the server's IsPausedForEditing.
            if (job.IsPaused)
            {
                QueueServiceProxy.UnPauseJob(job.Server, job.JobInfo);
            }
            else
            {
                QueueServiceProxy.PauseJob(job.Server, job.JobId);
            }

            job.IsPaused = !job.IsPaused;
        }

        public override bool CanPauseJobCommand(JobVM job)
        {
            return !job.IsPaused;
        }

        public override bool CanUnPauseJobCommand(JobVM job)
        {
            return job.IsPaused;
        }

        public override bool PromoteJob(JobInfo jobInfo, JobVM job)
        {
            // A step of -1 moves the job one place toward the start of its server's list, and 1
            // moves it toward the end.
            return MoveJob(jobInfo, job, -1);
        }

        public override bool DemoteJob(JobInfo jobInfo, JobVM job)
        {
            return MoveJob(jobInfo, job, 1);
        }

        public override bool SaveUnfinishedRender(JobInfo jobInfo, JobVM job)
        {
            return QueueServiceProxy.SaveUnfinishedRender(job.Server, jobInfo).IsSuccessful;
        }

        /// <summary>
        /// Runs the window's edit command on the job, whose handler opens the edit dialog.
        /// </summary>
        public override bool EditRenderJob(JobInfo jobInfo, JobVM job)
        {
            // Always reports success, since the edit itself happens in the command's handler.
            QueueCommands.EditRenderJob.Execute(job, Application.Current.MainWindow);
            return true;
        }

        /// <summary>
        /// Swaps the job with its neighbour in its server's job order.
        /// </summary>
        private static bool MoveJob(JobInfo jobInfo, JobVM job, int step)
        {
            // Example: list [A, B, C], job B, step -1 gives index 1 and target 0, so the result is
            // [B, A, C]. A null list, a job missing from the list, or a move past either end
            // returns false without calling SetJobList.
            List<Guid> jobList = QueueServiceProxy.GetJobList(job.Server, jobInfo)?.ToList();
            int index = jobList?.IndexOf(job.JobId) ?? -1;
            if (index < 0 || index + step < 0 || index + step >= jobList.Count)
            {
                return false;
            }

            jobList[index] = jobList[index + step];
            jobList[index + step] = job.JobId;
            return QueueServiceProxy.SetJobList(job.Server, jobList).IsSuccessful;
        }

        #endregion
    }
}
