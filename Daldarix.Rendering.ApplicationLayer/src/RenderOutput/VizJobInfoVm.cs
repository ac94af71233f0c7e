/*
 * A view model wraps one render job's data model for display in a job list. It exposes the job's
 * details, such as its name, settings, submission date and thumbnail, and flags any output item
 * whose checksum no longer matches. Property changes from the job info are passed on unchanged.
 * Changes on the render job are moved to the UI thread, where a FileInfo change reloads the
 * thumbnail. The Remove and Retrigger commands do no work themselves; they raise
 * RenderJobCommandEvent and leave the action to its subscriber.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Daldarix.Cloud.Common;
using Daldarix.Common.Base;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.RenderJob;
using Daldarix.Common.Interfaces.DataStore;
using Daldarix.Common.Interfaces.Offline;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.RenderOutputSettings;
using Daldarix.Queue.ApplicationLayer.ViewModels;
using Daldarix.Presentation.BasicControls;
using Daldarix.Rendering.ApplicationLayer.RenderJob;

namespace Daldarix.Rendering.ApplicationLayer.RenderOutput
{
    [Obfuscation(Exclude = true)]
    public class VizJobInfoVm : CommonJobVM
    {
        /// <summary>
        /// Carries the job and the requested command kind to RenderJobCommandEvent subscribers.
        /// </summary>
        public class RenderJobCommandHandlerArgs : EventArgs
        {
            public RnderJobCommand RenderJobCommand { get; set; }
            public RenderJobDm RenderJobDm { get; set; }
        }

        public enum RnderJobCommand
        {
            Remove,
            Retrigger
        }

        /// <summary>
        /// The cast to RenderJobDm throws if jobInfo is another IRenderJobDm implementation. The
        /// processor status view model and both subscriptions use the JobInfo present at
        /// construction time.
        /// </summary>
        public VizJobInfoVm(IUndoRedoDataProvider undoRedoDataProvider, IRenderJobDm jobInfo) : base(jobInfo.Guid)
        {
            renderJob = (RenderJobDm)jobInfo;
            this.undoRedoDataProvider = undoRedoDataProvider;
            ProcessorStatusVm = new VizProcessorStatusVm(JobInfo.ProcessorStatus);
            JobInfo.PropertyChanged += JobInfoOnPropertyChanged;
            renderJob.PropertyChanged += RenderJobPropertyChanged;
            // A failed thumbnail lookup is only logged as a warning, so the view model is still
            // built with no thumbnail.
            try
            {
                Thumbnail = undoRedoDataProvider.ProjectDataStore.ThumbnailStore.GetValue(renderJob);
            }
            catch (Exception e)
            {
                logger.Warn("Unable to find thumbnail for: " + e.Message);
            }
        }

        public override IRenderOutputSettings RenderOutputSettings => JobInfo?.RenderOutputSettings;

        public override IRenderDeviceConfiguration DeviceConfiguration => JobInfo?.DeviceConfiguration;

        /// <summary>
        /// With no job info this returns default(DateTime), which is DateTime.MinValue.
        /// </summary>
        public override DateTime SubmissionDate => JobInfo?.OriginalSubmissionDate ?? new DateTime();

        /// <summary>
        /// Uses an "as" cast, so the getter returns null when JobInfoDm is not a VizJobInfoDm.
        /// </summary>
        public VizJobInfoDm JobInfo
        {
            get { return RenderJob.JobInfoDm as VizJobInfoDm; }
            set { RenderJob.JobInfoDm = value; RaiseThisPropertyChanged();}
        }

        public RenderJobDm RenderJob
        {
            get { return renderJob; }
            set {
                renderJob = value;
                RaiseThisPropertyChanged();
                }
        }

        public VizProcessorStatusVm ProcessorStatusVm { get; set; }

        /// <summary>
        /// Returns true if any reference is missing
        /// </summary>
        public bool AnyReferenceMissing => RenderJob.RenderOutputDm.Any(x => !((OutputItemDm)x).IsChecksumValid);

        /// <summary>
        /// return the name of the job
        /// </summary>
        public string JobName => JobInfo.JobName;

        /// <summary>
        /// Returns the application used for rendering
        /// </summary>
        public RenderApplication RenderApplication => (RenderApplication)JobInfo.RenderOutputSettings.RenderApplication;
        /// <summary>
        /// Render Type
        /// </summary>
        public string Type => JobInfo?.RenderOutputSettings?.CaptureMode.ToString()??string.Empty;
        /// <summary>
        /// Raised by both commands; with no subscriber, running a command has no effect.
        /// </summary>
        public event EventHandler<RenderJobCommandHandlerArgs> RenderJobCommandEvent;

        #region Commands

        private readonly ILog logger = LogManager.GetLogger();

        private readonly IUndoRedoDataProvider undoRedoDataProvider;

        private RelayCommand removeRenderJobCommand;
        public ICommand RemoveRenderJobCommand
        {
            get
            {
                // The command is created on first access and cached, so every binding gets the
                // same instance.
                return removeRenderJobCommand ??
                  (removeRenderJobCommand = new RelayCommand((param) =>
                     {
                         // The command parameter is ignored; the args always carry the current
                         // RenderJob.
                         RenderJobCommandEvent?.Invoke(this, new RenderJobCommandHandlerArgs { RenderJobDm = RenderJob, RenderJobCommand = RnderJobCommand.Remove});
                     }));
            }
        }

        private RelayCommand retriggerRenderJobCommand;
        public ICommand RetriggerRenderJobCommand
        {
            get
            {
                return retriggerRenderJobCommand ??
                  (retriggerRenderJobCommand = new RelayCommand((param) =>
                  {
                      RenderJobCommandEvent?.Invoke(this, new RenderJobCommandHandlerArgs {RenderJobDm = RenderJob, RenderJobCommand = RnderJobCommand.Retrigger});
                  }));
            }
        }

        #endregion

        private RenderJobDm renderJob;

        private void JobInfoOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(e.PropertyName);
        }

        private void RenderJobPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Render job changes may arrive on a worker thread. The thumbnail update and change
            // notification must run on the UI dispatcher.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                // Queues this same handler with the original sender and args on the UI thread,
                // then returns. The second call passes the access check and does the work.
                Application.Current.Dispatcher.BeginInvoke(new PropertyChangedEventHandler(RenderJobPropertyChanged), new[] { sender, e });
                return;
            }

            // Only a change named FileInfo counts here; all other render job property changes are
            // ignored.
            if (e.PropertyName.Equals(nameof(OutputItemDm.FileInfo)))
            {
                Thumbnail = undoRedoDataProvider.ProjectDataStore.ThumbnailStore.GetValue(RenderJob);
                // A changed file may change its checksum validity, so bindings re-read the
                // computed flag.
                RaisePropertyChanged(nameof(AnyReferenceMissing));
            }
        }

        /// <summary>
        /// Update the "AnyReferenceMissing" property label by directly invoking the RaisePropertyChanged method
        /// </summary>
        public void UpdateAnyReferenceMissing()
        {
            // Lets callers refresh the flag when checksum validity changes without a FileInfo
            // notification on the render job.
            RaisePropertyChanged(nameof(AnyReferenceMissing));
        }
    }
}
