/*
 * Shows the progress of one long job at a time. After build-up it listens for new jobs on the
 * progress manager, adopts the first job that is not in a suppressed category, and mirrors that
 * job's updates into bindable properties until the job is disposing. Job events can arrive on
 * other threads and are re-dispatched to the owning thread before any property is touched. The
 * cancel command is enabled only while the shown job has an abortion delegate, and EnableThreading
 * forwards to the long job manager.
 */
using System.Windows.Input;
using Daldarix.Common.DataModel.Base;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.Threading;
using Daldarix.Presentation.BasicControls;
using Microsoft.Practices.ObjectBuilder;

namespace Daldarix.Rendering.ApplicationLayer.LongJobs
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public class ProgressViewModel : DispatcherViewModel, IProgressViewModel, IBuilderAware
    {
        private readonly IProgressManager progressManager;
        private readonly ILongJobManager longJobManager;
        /// <summary>
        /// The job being displayed, or null when none is. It is set only in JobCreated and cleared
        /// only in JobDisposing, and the progress and disposing handlers ignore calls while it is
        /// null.
        /// </summary>
        private ProgressJob progressJob;
        /// <summary>
        /// Turns the manager's EnableThreading changes into this object's own EnableThreading
        /// notification.
        /// </summary>
        private PropertyObserver<ILongJobManager> longJobManagerPropertyObserver;
        private RelayCommand testThreading;
        private RelayCommand toggleThreading;
        private DelegateCommand cancelCommand;

        /// <summary>
        /// Initial values only; JobCreated resets Progress to 0 and the message to the job
        /// description before showing it.
        /// </summary>
        private double progress = 0.5;
        private string progressMessage = "Progress";
        private bool showProgress;
        private bool progressIsIndeterminate;
        private bool progressIsAbortable;

        public ProgressViewModel(IProgressManager progressManager, ILongJobManager longJobManager)
        {
            this.progressManager = progressManager;
            this.longJobManager = longJobManager;

            longJobManagerPropertyObserver = new PropertyObserver<ILongJobManager>(longJobManager)
               .RegisterHandler(x => x.EnableThreading, x => RaisePropertyChanged("EnableThreading"));
        }

        public ICommand TestThreading
        {
            get
            {
                if (testThreading == null)
                {
                    // Runs a ten-step dummy job through the long job manager.
                    testThreading = new RelayCommand(param => HandleTestThreading());
                }
                return testThreading;
            }
        }

        public ICommand ToggleThreading
        {
            get
            {
                if (toggleThreading == null)
                {
                    toggleThreading = new RelayCommand(param => longJobManager.EnableThreading = !longJobManager.EnableThreading);
                }
                return toggleThreading;
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                if (cancelCommand == null)
                {
                    // CanCancel reads progressIsAbortable, so the ProgressIsAbortable setter
                    // invalidates this command to refresh its enabled state.
                    cancelCommand = new DelegateCommand(CancelHandler, CanCancel);
                }

                return cancelCommand;
            }
        }
        /// <summary>
        /// Every bound property checks dispatcher access, which is why the job handlers below
        /// marshal to the dispatcher first.
        /// </summary>
        public double Progress
        {
            get
            {
                VerifyAccess();
                return progress;
            }
            set
            {
                VerifyAccess();

                if (progress == value)
                {
                    return;
                }

                progress = value;
                RaiseThisPropertyChanged("Progress");
            }
        }

        public string ProgressMessage
        {
            get
            {
                VerifyAccess();
                return progressMessage;
            }
            set
            {
                VerifyAccess();

                if (progressMessage == value)
                {
                    return;
                }

                progressMessage = value;
                RaiseThisPropertyChanged("ProgressMessage");
            }
        }

        public bool ShowProgress
        {
            get
            {
                VerifyAccess();
                return showProgress;
            }
            set
            {
                VerifyAccess();

                if (showProgress == value)
                {
                    return;
                }

                showProgress = value;
                RaiseThisPropertyChanged("ShowProgress");
            }
        }

        public bool ProgressIsIndeterminate
        {
            get
            {
                VerifyAccess();
                return progressIsIndeterminate;
            }
            set
            {
                VerifyAccess();

                if (progressIsIndeterminate == value)
                {
                    return;
                }

                progressIsIndeterminate = value;
                RaiseThisPropertyChanged("ProgressIsIndeterminate");
            }
        }

        public bool ProgressIsAbortable
        {
            get
            {
                VerifyAccess();
                return progressIsAbortable;
            }
            set
            {
                VerifyAccess();

                if (progressIsAbortable == value)
                {
                    return;
                }

                progressIsAbortable = value;
                RaiseThisPropertyChanged("ProgressIsAbortable");

                // The command is created on first read of CancelCommand; before that there is
                // nothing to refresh.
                cancelCommand?.Invalidate();
            }
        }

        /// <summary>
        /// Change notification for this property comes through the observer set up in the
        /// constructor.
        /// </summary>
        public bool EnableThreading
        {
            get { return longJobManager.EnableThreading; }
            set { longJobManager.EnableThreading = value; }
        }

        public void OnBuiltUp(string id)
        {
            VerifyAccess();
            // Jobs are only picked up from here on; OnTearingDown removes this handler.
            progressManager.JobCreated += JobCreated;
        }

        private void JobCreated(object sender, ProgressJobCreatedEventArgs eventArgs)
        {
            if (!Dispatcher.CheckAccess())
            {
                // Invoke blocks the creating thread until the job is adopted and its handlers
                // attached, so its first progress report cannot pass unnoticed; the other two
                // handlers only queue with BeginInvoke.
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new System.EventHandler<ProgressJobCreatedEventArgs>(this.JobCreated), sender, eventArgs);
                return;
            }

            VerifyAccess();

            // Jobs created while another is shown are not queued and stay hidden even after it
            // ends.
            if (progressJob != null)
            {
                // One job simultaneously gets displayed
                return;
            }

            if (eventArgs.ProgressJob.Category == ProgressCategories.Suppressed || eventArgs.ProgressJob.Category == ProgressCategories.ExternalImporter)
            {
                return;
            }

            // Handlers are attached before the properties change, so the display starts from the
            // job's own state.
            progressJob = eventArgs.ProgressJob;
            progressJob.ProgressChanged += UpdateProgress;
            progressJob.Disposing += JobDisposing;

            ShowProgress = true;
            Progress = 0;
            ProgressIsIndeterminate = eventArgs.ProgressJob.IsIndeterminate;
            ProgressMessage = eventArgs.ProgressJob.Description;
            ProgressIsAbortable = eventArgs.ProgressJob.AbortionDelegate != null;
        }

        private void JobDisposing(object sender, System.EventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                // Queued rather than awaited, so a worker raising Disposing does not block on the
                // dispatcher.
                Dispatcher.BeginInvoke(new System.EventHandler(this.JobDisposing), sender, e);
                return;
            }

            VerifyAccess();

            // A queued call can run after the job was already released.
            if (progressJob == null)
            {
                return;
            }

            ShowProgress = false;
            // Detaching and clearing the field lets the next JobCreated adopt a new job.
            progressJob.Disposing -= JobDisposing;
            progressJob.ProgressChanged -= UpdateProgress;
            progressJob = null;
        }

        private void UpdateProgress(object sender, ProgressUpdateEventArgs eventArgs)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new System.EventHandler<ProgressUpdateEventArgs>(this.UpdateProgress), sender, eventArgs);
                return;
            }

            VerifyAccess();

            // An update queued before the job was released is dropped.
            if (progressJob == null)
            {
                return;
            }

            if (progressJob != eventArgs.ProgressJob)
            {
                throw new System.Exception();
            }

            // A null OverallProgress switches to indeterminate and keeps the last value: 0.4
            // followed by null leaves Progress at 0.4 with ProgressIsIndeterminate true.
            if (eventArgs.OverallProgress.HasValue)
            {
                Progress = eventArgs.OverallProgress.Value;
            }

            ProgressIsIndeterminate = !eventArgs.OverallProgress.HasValue;

            ProgressMessage = eventArgs.Message;

            // Abortability is re-read on each update, which also refreshes the cancel command.
            ProgressIsAbortable = eventArgs.ProgressJob.AbortionDelegate != null;
        }

        public void OnTearingDown()
        {
            progressManager.JobCreated -= JobCreated;
        }

        private void HandleTestThreading()
        {
            longJobManager.RunLongJob(() =>
            {
                // The job is disposed when the loop ends, even if it throws.
                using (var j = progressManager.CreateJob("Something"))
                {
                    SomethingTimeConsuming(j);
                }
            });
        }

        private bool CanCancel()
        {
            return progressIsAbortable;
        }

        private void CancelHandler()
        {
            // The long job is cancelled first, then the job's own abort runs and the job is
            // disposed; ShowProgress is cleared directly so the display hides even when no job is
            // held.
            longJobManager.CancelLongJob();
            progressJob?.AbortionDelegate?.Invoke();
            progressJob?.Dispose();
            ShowProgress = false;
        }

        private static void SomethingTimeConsuming(IProgressState progressState)
        {
            // Ten tasks of 500 ms, passing i + 1 and 10, so the calls run 1 to 10 of 10, about
            // five seconds in all.
            for (int i = 0; i < 10; i++)
            {
                using (progressState.CreateTask(i + 1, 10))
                {
                    System.Threading.Thread.Sleep(500);
                }
            }
        }
    }
}
