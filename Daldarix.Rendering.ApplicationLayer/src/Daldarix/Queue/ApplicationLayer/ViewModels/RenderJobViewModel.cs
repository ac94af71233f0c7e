/*
 * View models for one entry in the render queue. CommonJobVM reads resolution, device mode, render
 * time and submission date straight from the abstract RenderOutputSettings and
 * DeviceConfiguration, so these values follow whatever settings object a subclass returns. Callers
 * must invoke UpdateRenderTime or UpdateResolution when those settings change underneath. JobVM
 * takes its settings from its JobInfo and holds the queue-side state: status, progress, timing and
 * position. It forwards most user commands to the QueueViewModel it is given, and handles only
 * opening and revealing the output itself, against OutputPath.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Media;
using Daldarix.Common.Base.General;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Offline;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.RenderOutputSettings;
using Daldarix.Cloud.Common;
using Daldarix.Common.Interfaces.System;
using Daldarix.LocalizationResources.CommonResources;
using Daldarix.LocalizationResources.MainResources;
using Daldarix.LocalizationResources.OfflineRendererResources;
using Daldarix.LocalizationResources.OptionsResources;
using Daldarix.LocalizationResources.QueueResources;
using Daldarix.Presentation.BasicControls;
using Daldarix.Presentation.BasicControls.Converters;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.Common.Base.ExtensionMethods;

namespace Daldarix.Queue.ApplicationLayer.ViewModels
{
    /// <summary>
    /// Base for a queue entry. Properties backed by fields raise their own notifications, while
    /// read-only settings-derived values are recomputed on every read and need an explicit notify.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public abstract class CommonJobVM : BindableObject
    {
        private ImageSource thumbnail;
        private string additionalStatus;
        private bool isPaused;
        private bool saveUnfinishedJobRunning;

        /// <summary>
        /// The id is taken once here; JobVM passes the id of the JobInfo it is built from.
        /// </summary>
        protected CommonJobVM(Guid jobId)
        {
            JobId = jobId;
        }

        public Guid JobId { get; set; }

        public ImageSource Thumbnail
        {
            get => thumbnail;
            set
            {
                thumbnail = value;
                RaiseThisPropertyChanged(nameof(Thumbnail));
            }
        }

        public string Server { get; set; }
        
        public bool IsPaused
        {
            get => isPaused;
            set
            {
                isPaused = value;
                RaiseThisPropertyChanged(nameof(IsPaused));
            }
        }

        public abstract IRenderOutputSettings RenderOutputSettings { get; }

        /// <summary>
        /// Built from the reference size, e.g. 1920 and 1080 give "1920x1080"; requires a non-null
        /// RenderOutputSettings.
        /// </summary>
        public string ResolutionInfo => RenderOutputSettings.SizeSettings.ReferenceWidthPixels + "x" + RenderOutputSettings.SizeSettings.ReferenceHeightPixels;

        public Daldarix.Common.Base.Types.RenderLocation RenderLocation => RenderOutputSettings.RenderLocation;

        public string RenderMode => GetRenderModeString(RenderOutputSettings);

        public TimeSpan RenderTime
        {
            // Null settings read as zero; otherwise the stored millisecond count becomes a
            // TimeSpan.
            get => RenderOutputSettings == null ? TimeSpan.Zero : TimeSpan.FromMilliseconds(RenderOutputSettings.QualitySettings.RenderMilliseconds);
            set
            {
                // Equal values return early to avoid redundant notifications. The value is stored
                // as whole milliseconds, so 2.7 ms is saved as 2 and later reads return 2 ms.
                if (RenderOutputSettings == null || RenderTime == value)
                {
                    return;
                }

                RenderOutputSettings.QualitySettings.RenderMilliseconds = (long)value.TotalMilliseconds;
                RaiseThisPropertyChanged(nameof(RenderTime));
            }
        }

        public RenderingMethodEnum RendererSelection => RenderOutputSettings.QualitySettings.RenderingMethod;

        public string RenderModeDisplayString => $"{OptionsResource.OW_RenderDevice_Header}: {RenderMode}";

        public string AdditionalStatus
        {
            get => additionalStatus;
            set
            {
                additionalStatus = value;
                RaiseThisPropertyChanged(nameof(AdditionalStatus));
            }
        }

        public bool SaveUnfinishedJobRunning
        {
            get => saveUnfinishedJobRunning;
            set
            {
                saveUnfinishedJobRunning = value;
                RaiseThisPropertyChanged(nameof(SaveUnfinishedJobRunning));
            }
        }

        public abstract IRenderDeviceConfiguration DeviceConfiguration { get; }
        
        public abstract DateTime SubmissionDate { get; }

        /// <summary>
        /// Converts the stored submission time from UTC to local with UtcToLocaDateTimeConverter,
        /// then inserts it, formatted for the current UI culture, into the localized submitted-text
        /// template.
        /// </summary>
        public string OriginalSubmissionDate
        {
            get
            {
                var localDate = (DateTime) new UtcToLocaDateTimeConverter().Convert(SubmissionDate, null, null, CultureInfo.CurrentUICulture);
                return string.Format(QueueResource.RJIT_Job_Submitted_Text, localDate.ToString(CultureInfo.CurrentUICulture));
            }
        }

        /// <summary>
        /// RenderTime reads through to the settings, so when they change elsewhere this call is
        /// what makes bindings reread it.
        /// </summary>
        public void UpdateRenderTime()
        {
            RaisePropertyChanged(nameof(RenderTime));
        }


        /// <summary>
        /// The job can either be avtive or finished, so the resolution can come from the finished job or active job.
        /// </summary>
        public void UpdateResolution()
        {
            RaisePropertyChanged(nameof(ResolutionInfo));
        }

        /// <summary>
        /// Picks the label in a fixed order. Cluster rendering wins and shows the head node, as
        /// "Boost: (name)". Next, no device configuration gives Unknown. Then the CPU plus any
        /// enabled GPU gives Hybrid, a GPU alone gives GPU, the CPU alone gives CPU, and nothing
        /// enabled gives Unknown. The cluster check reads RenderOutputSettings through
        /// RendererSelection, while the head node comes from the renderDef argument.
        /// </summary>
        private string GetRenderModeString(IRenderOutputSettings renderDef)
        {
            if (RendererSelection == RenderingMethodEnum.Cluster)
            {
                return $"{"Boost"}: ({renderDef.ClusterHeadNode})";
            }

            if (DeviceConfiguration == null)
            {
                return CommonResource.C_Unknown;
            }

            // Null entries in GpuDevices count as disabled.
            var isGpuEnabled = DeviceConfiguration.GpuDevices.Any(gpuDevice => gpuDevice?.IsEnabled == true);
            if (DeviceConfiguration.IsCpuEnabled && isGpuEnabled)
            {
                return MainResource.NDMV_Hybrid_Content;
            }

            if (isGpuEnabled)
            {
                return CommonResource.C_GPU;
            }

            if (DeviceConfiguration.IsCpuEnabled)
            {
                return CommonResource.C_CPU;
            }

            return CommonResource.C_Unknown;
        }

    }

    /// <summary>
    /// Queue entry backed by a JobInfo; it starts selected and at a default JobPosition.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class JobVM : CommonJobVM
    {
        private JobInfo jobInfo;
        private JobStatus jobStatus;
        private int progress;
        private TimeSpan timeRemaining;
        private string outputPath;
        private string unfinishedJobRenderImagePath;
        private TimeSpan elapsedTime = TimeSpan.Zero;

        private RelayCommand removeRenderJobCommand;
        private RelayCommand requeueCommand;
        private RelayCommand openImageCommand;
        private RelayCommand revealInExplorerCommand;
        private RelayCommand pauseRenderJobCommand;
        private RelayCommand unpauseRenderJobCommand;
        private RelayCommand promoteJobCommand;
        private RelayCommand demoteJobCommand;
        private RelayCommand editJobCommand;
        private RelayCommand renderProgressCommand;

        private bool isSelected = true;
        private JobPosition jobPosition = new JobPosition();

        /// <summary>
        /// jobInfo must not be null here because its JobId is read for the base; replacing JobInfo
        /// later does not change JobId.
        /// </summary>
        public JobVM(JobInfo jobInfo) : base(jobInfo.JobId)
        {
            this.jobInfo = jobInfo;
        }

        /// <summary>
        /// These overrides pass through JobInfo and yield null, or default(DateTime) for the date,
        /// while it is null.
        /// </summary>
        public override IRenderOutputSettings RenderOutputSettings => JobInfo?.RenderOutputSettings;

        public override IRenderDeviceConfiguration DeviceConfiguration => JobInfo?.DeviceConfiguration;

        public override DateTime SubmissionDate => JobInfo?.OriginalSubmissionDate ?? default(DateTime);

        public IRenderJobCollectionVm QueueViewModel { get; set; }

        public JobInfo JobInfo
        {
            get => jobInfo;
            set
            {
                jobInfo = value;
                RaiseThisPropertyChanged(nameof(JobInfo));
            }
        }

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                isSelected = value;
                RaiseThisPropertyChanged(nameof(IsSelected));
            }
        }

        public string ProjectName => JobInfo.ProjectName;

        public string OutputPath
        {
            get => outputPath;
            set
            {
                outputPath = value;
                RaiseThisPropertyChanged(nameof(OutputPath));
            }
        }

        public int Progress
        {
            get => progress;
            set
            {
                // Equal values return early, so repeated progress reports with no change raise no
                // notification.
                if (progress == value)
                {
                    return;
                }

                progress = value;
                RaiseThisPropertyChanged(nameof(Progress));
            }
        }

        public TimeSpan ElapsedTime
        {
            get => elapsedTime;
            set
            {
                elapsedTime = value;
                RaiseThisPropertyChanged(nameof(ElapsedTime));
            }
        }

        /// <summary>
        /// Checks run in order. Both timeRemaining and elapsedTime at zero means no estimate yet
        /// (Unknown). A Complete status wins next. Otherwise a positive remainder is shown via
        /// ToNeatString, and zero or negative shows Completing. E.g. zero remaining with 5 minutes
        /// elapsed on a running job gives Completing.
        /// </summary>
        public string TimeRemainingString
        {
            get
            {
                if (timeRemaining == elapsedTime && timeRemaining == TimeSpan.Zero)
                {
                    return CommonResource.C_Unknown;
                }

                if (JobStatus == JobStatus.Complete)
                {
                    return CommonResource.C_Complete;
                }

                return timeRemaining.TotalSeconds > 0 ? timeRemaining.ToNeatString() : CommonResource.C_Completing;
            }
        }

        public TimeSpan TimeRemaining
        {
            get => timeRemaining;
            set
            {
                if (timeRemaining == value)
                {
                    return;
                }

                timeRemaining = value;
                RaiseThisPropertyChanged(nameof(TimeRemaining));
                // TimeRemainingString is derived from this value, so it is notified as well.
                RaisePropertyChanged(nameof(TimeRemainingString));
            }
        }

        public JobPosition JobPosition
        {
            get => jobPosition;
            set
            {
                // Compared with Equals on the current object, which starts as a new JobPosition,
                // so an equal position raises nothing; JobPositionValue is notified alongside
                // because it is derived from it.
                if (jobPosition.Equals(value))
                {
                    return;
                }

                jobPosition = value;
                RaiseThisPropertyChanged(nameof(JobPosition));
                RaisePropertyChanged(nameof(JobPositionValue));
            }
        }

        /// <summary>
        /// A null position reads as 0.
        /// </summary>
        public int JobPositionValue => jobPosition?.ThisJobsPosition ?? 0;

        public JobStatus JobStatus
        {
            get => jobStatus;
            set
            {
                jobStatus = value;
                RaiseThisPropertyChanged(nameof(JobStatus));
            }
        }

        public string UnfinishedJobRenderImagePath
        {
            get => unfinishedJobRenderImagePath;
            set
            {
                // Stores the value already wrapped in the localized saved-image message, so the
                // getter returns that message text, not the bare path.
                unfinishedJobRenderImagePath =
                    string.Format(OfflineRendererResource.RenderingExecutor_Image_Saved_at_SysTray, value);
                RaiseThisPropertyChanged(nameof(UnfinishedJobRenderImagePath));
            }
        }

        /// <summary>
        /// Commands are created on first access and then reused. Every command that calls into
        /// QueueViewModel needs it assigned before it runs.
        /// </summary>
        public ICommand RemoveRenderJobCommand => removeRenderJobCommand ?? (removeRenderJobCommand = new RelayCommand(param => QueueViewModel.RemoveJob(this, true, false)));

        public ICommand RequeueCommand =>
            requeueCommand ?? (requeueCommand = new RelayCommand(param => Requeue(), param => true));

        public ICommand OpenImageCommand =>
            openImageCommand ?? (openImageCommand = new RelayCommand(param => OpenImage(), param => true));

        public ICommand RevealInExplorerCommand =>
            revealInExplorerCommand ?? (revealInExplorerCommand = new RelayCommand(param => RevealInExplorer(), param => true));

        /// <summary>
        /// Pause and unpause run the same QueueViewModel.PauseJobCommand; only their can-execute
        /// checks, CanPauseJobCommand and CanUnPauseJobCommand, decide which one is enabled.
        /// </summary>
        public ICommand PauseRenderJobCommand => pauseRenderJobCommand ?? (pauseRenderJobCommand = new RelayCommand(param => QueueViewModel.PauseJobCommand(this), param => QueueViewModel.CanPauseJobCommand(this)));

        public ICommand UnPauseRenderJobCommand => unpauseRenderJobCommand ?? (unpauseRenderJobCommand = new RelayCommand(param => QueueViewModel.PauseJobCommand(this), param => QueueViewModel.CanUnPauseJobCommand(this)));

        public ICommand PromoteJobCommand => promoteJobCommand ?? (promoteJobCommand = new RelayCommand(param => QueueViewModel.PromoteJob(JobInfo, this)));

        public ICommand DemoteJobCommand => demoteJobCommand ?? (demoteJobCommand = new RelayCommand(param => QueueViewModel.DemoteJob(JobInfo, this)));

        public ICommand EditJobCommand => editJobCommand ?? (editJobCommand = new RelayCommand(param => QueueViewModel.EditRenderJob(jobInfo, this)));

        public ICommand RenderProgressCommand => renderProgressCommand ?? (renderProgressCommand = new RelayCommand(param => QueueViewModel.SaveUnfinishedRender(jobInfo, this)));

        private void Requeue()
        {
        }

        /// <summary>
        /// Acts only when OutputPath names an existing file or folder, and then hands the path to
        /// Process.Start.
        /// </summary>
        private void OpenImage()
        {
            if (File.Exists(OutputPath) || Directory.Exists(OutputPath))
            {
                Process.Start(OutputPath);
            }
        }

        /// <summary>
        /// A file is shown selected in Explorer through its /select switch, with the path quoted so
        /// spaces survive. A folder is opened directly, and a path that does not exist does
        /// nothing. The file branch returns, so a file never also reaches the folder branch.
        /// </summary>
        private void RevealInExplorer()
        {
            if (File.Exists(OutputPath))
            {
                var param = "/select,\"" + OutputPath + "\"";
                Process.Start(@"explorer.exe", param);
                return;
            }

            if (Directory.Exists(OutputPath))
            {
                Process.Start(OutputPath);
            }
        }

    }


}
